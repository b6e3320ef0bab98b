/*
 * Stores environment scan units of type T in a database handle created for that type, and writes
 * them out per user as a CSV report. Save and CleanUp log and rethrow failures. GenerateReport
 * instead logs the failure and returns false, so callers must check its result.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.Interfaces;
using CsvHelper;
using CsvHelper.Configuration;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{

    public class ScanReportUnitsManager<T> : IScanReportUnitsManager where T : BaseEnvironmentScanUnit, new()
    {
        private readonly IDbAccess _dbAccess;
        private readonly Logger _logger = LogManager.GetLogger(typeof(ScanReportUnitsManager<T>).ToString());

        public ScanReportUnitsManager(Configuration configuration, IDbAccessCreator dbAccessCreator)
        {
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsNull(dbAccessCreator, "dbAccessCreator");
            // The handle is bound to typeof(T), so Save and the report query both act on that unit
            // type's storage.
            _dbAccess = dbAccessCreator.Create(configuration, typeof(T), configuration.ApplicationName, true);
        }

        public void Save(BaseEnvironmentScanUnit unit)
        {
            try
            {
                // A new GUID is hashed on each call, so saving the same instance twice gives it a
                // new InternalId each time.
                unit.InternalId = StringUtil.SHA1(Guid.NewGuid().ToString());
                _dbAccess.Save(unit);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to Save item");
                throw;
            }
        }

        public void CleanUp()
        {
            try
            {
                // Delegates to DatabaseCreator.SQLiteClearAllPools; exceptions are logged and
                // rethrown.
                DatabaseCreator.SQLiteClearAllPools();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to cleanup database");
                throw;
            }
        }

        /// <summary>
        /// Generates the report for the passed user ids. 
        /// </summary>
        public bool GenerateReport(string fileName, ClassMap mapping, IEnumerable<string> userIds)
        {
            var isSuccess = false;
            try
            {
                _logger.Debug("Generate report to file: {0}", fileName);
                // FileMode.Create overwrites any existing file. Passing false as leaveOpen lets
                // disposing the CSV writer also dispose the StreamWriter.
                using (var writer = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                using (var csvWriter = new CsvWriter(new StreamWriter(writer, Encoding.UTF8), CultureInfo.InvariantCulture, false))
                {
                    // One writer and one class map serve every user, so all users' rows land in a
                    // single file. An empty userIds yields no records.
                    csvWriter.Context.RegisterClassMap(mapping);
                    foreach (var userId in userIds)
                    {
                        // Selects only the units whose Owner equals the current user id.
                        var items = _dbAccess.GetObjectsDeferred<T>(new Dictionary<string, object>() { { "Owner", userId } });
                        csvWriter.WriteRecords(items);
                    }
                }
                // Set only after both using blocks have disposed, so a failure while flushing to
                // disk still returns false.
                isSuccess = true;
                _logger.Debug("Done generating report to file: {0}", fileName);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to generate report to file: {0}", fileName);
            }
            return isSuccess;
        }
    }
}
