/*
 * Collects file scan results for one scanned id. It writes to the unique file, unique folder and
 * scan error tables, which are the same entity types the statistics aggregator reads back. The
 * constructor opens those tables under the application name, checks the statistics table schema,
 * and builds the statistics entity. The scanner updates that entity through Entity and persists it
 * with Save. Errors and unique items are written immediately, one row per call.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.File
{
    public class FileScanStatistics
    {
        private readonly Logger _logger = LogManager.GetLogger(nameof(FileScanStatistics));
        private readonly string _appName;
        private readonly IDbAccess _uniqueFileAccess;
        private readonly IDbAccess _uniqueFolderAccess;
        private readonly IDbAccess _scanErrorAccess;
        private FileScanStatisticsEntity _entity;

        public FileScanStatistics(Configuration configuration,
                                  string id,
                                  IDbAccessCreator dbAccessCreator,
                                  string exportType = null)
        {

            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(dbAccessCreator, nameof(dbAccessCreator));

            _appName = configuration.ApplicationName;
            _uniqueFileAccess = dbAccessCreator.Create(configuration, typeof(UniqueFileEntity), _appName, true, false);
            _uniqueFolderAccess = dbAccessCreator.Create(configuration, typeof(UniqueFolderEntity), _appName, true, false);
            _scanErrorAccess = dbAccessCreator.Create(configuration, typeof(ScanErrorEntity), _appName, true, false);

            // The statistics access is created through an overload without the application name.
            // It is used for the schema check and then handed to the entity, which saves itself
            // through it.
            var tempStatisticsAccess = dbAccessCreator.Create(configuration, typeof(FileScanStatisticsEntity), true, false);
            // The schema check runs through MutexLocker.LockAndExecute with the class name as key,
            // and it finishes before the entity is created on that access.
            MutexLocker.LockAndExecute(() => tempStatisticsAccess.CheckSchema(), nameof(FileScanStatistics));

            SetEntity(new FileScanStatisticsEntity(configuration, _appName, id, tempStatisticsAccess)
            {
                ExportType = exportType
            });
        }

        public FileScanStatisticsEntity Entity => _entity;

        private void SetEntity(FileScanStatisticsEntity entity)
        {
            _entity = entity;
        }

        /// <summary>
        /// Records an error that occurred during the file scan.
        /// </summary>
        /// <param name="userId">The identifier of the user the error belongs to.</param>
        /// <param name="message">The error description.</param>
        /// <param name="isUserLevel">Indicates whether the error is a user-level error.</param>
        public void AddError(string userId, string message, bool isUserLevel)
        {
            // Each error gets a fresh GUID as its Id, so repeated identical messages are stored as
            // separate rows and all count toward the aggregator's error totals.
            var entity = new ScanErrorEntity
            {
                Id = Guid.NewGuid().ToString(),
                UserId = userId,
                Message = message,
                ScanType = ScanType.File,
                UserLevelError = isUserLevel,
            };

            _scanErrorAccess.Save(entity);
        }

        /// <summary>
        /// Save environment scan count to db
        /// </summary>
        public void Save()
        {
            try
            {
                // Failures are logged and not rethrown, so a failed save does not stop the scan,
                // and the caller cannot tell that it failed.
                Entity.Save(true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error Save");
            }
        }

        /// <summary>
        /// Add unique file id
        /// </summary>
        public bool AddUniqueFile(string id, long size)
        {
            // The file id and its size are stored as one row. The method returns whatever the
            // table's Save reports for it.
            var entity = new UniqueFileEntity()
            {
                Id = id,
                Size = size
            };

            return _uniqueFileAccess.Save(entity);
        }

        /// <summary>
        /// Add unique folder id
        /// </summary>
        public bool AddUniqueFolder(string id)
        {
            // The folder id is the only value stored. As with files, the result of the table's
            // Save is returned unchanged.
            var entity = new UniqueFolderEntity()
            {
                Id = id,
            };

            return _uniqueFolderAccess.Save(entity);
        }
    }
}
