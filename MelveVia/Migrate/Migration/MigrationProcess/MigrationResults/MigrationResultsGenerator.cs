/*
 * Writes migration outcomes from the database into CSV files in a results directory and can then
 * run an external report program over them. GenerateResults first calls WriteUserStatistics, which
 * writes the per-user statistics files and the DeviceMigration.csv mapping file and returns the
 * ids of users with item results. Those ids then drive parallel WriteItemResults calls, which
 * stream each user's export and import item rows through WriteDataSetToFile into one file per type
 * and user. Most files are opened for append and get a header only when new or when their first
 * line differs. The report process is kept in the static Process property while it runs.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Migrate.Migration.Core.Windows;

namespace MelveVia.Migrate.Migration.MigrationProcess.MigrationResults
{
    /// <summary>
    ///     Processes the migration results.
    /// </summary>
    public partial class MigrationResultsGenerator
    {
        /// <summary>
        /// One shared logger; each method here logs its own failures through it rather than
        /// rethrowing.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(MigrationResultsGenerator));

        /// <summary>
        ///     The results generator process.
        /// </summary>
        public static Process Process { get; set; }

        /// <summary>
        ///     Generates the results.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The GenerateResultsStatus object.</returns>
        public static GenerateResultsStatus GenerateResults(Configuration configuration, GenerateResultsParameters parameters)
        {
            // Errors are reported through this object instead of thrown. If the CSV step succeeds
            // and the report step fails, WrittenCsv is true and HadError is true together.
            var generateResultsStatus = new GenerateResultsStatus();
            // Any exception in either step stops the rest of the method. If the CSV step fails,
            // the report is not attempted.
            try
            {
                if(parameters.GenerateCsv)
                {
                    // This call must run first, because its result is the list of users whose item
                    // files are written below. It also writes the statistics CSVs for all users,
                    // since no id is passed.
                    List<string> usersWithItemResults = WriteUserStatistics(configuration, parameters.DirectoryName);

                    // Up to ten users are processed at once. Each user gets its own non-cached
                    // database access and its own output files.
                    var options = new ParallelOptions { MaxDegreeOfParallelism = 10 };
                    
                    // If any iteration throws, Parallel.ForEach rethrows an AggregateException
                    // after the loop ends. Its Message, not the inner message, is what lands in
                    // ErrorMessage.
                    Parallel.ForEach(usersWithItemResults, options, id =>
                    {
                        // The lambda's return type only selects the generic type T, and with it
                        // the table and the output file name. Export and import results for one
                        // user go to two separate files.
                        WriteItemResults(() => new ItemResultExport(configuration), configuration, parameters.DirectoryName, id);
                        WriteItemResults(() => new ItemResultImport(configuration), configuration, parameters.DirectoryName, id);
                    });

                    // Reached only when every user's item files were written without an exception.
                    generateResultsStatus.WrittenCsv = true;
                }

                // The report step does not depend on the CSV step having run in this call. It
                // reads whatever is already in the results directory.
                if(parameters.GenerateReport)
                {
                    // These values are handed to the child process as environment variables.
                    var envVars = new Dictionary<string, string>
                    {
                        { "CONFIGURATION", parameters.ConfigurationLocation },
                        { "RESULTS_DIR", parameters.DirectoryName[..^1] },
                        { "RUNTIME", parameters.RunTime.ToStringWithoutFractionalDigits() },
                        { "DATE_TIME_STRING_DEFERRED", parameters.DateTimeString },
                        { "AVERAGE_ITEM_IMPORT", parameters.AverageItemImport },
                        { "AVERAGE_ITEM_EXPORT", parameters.AverageItemExport }
                    };

                    var installationPath = RegistryHelper.GetResultsGeneratorInstallationPath();
                    // A null or empty path from the registry means the report step cannot run, so
                    // it is recorded as an error.
                    if (string.IsNullOrEmpty(installationPath))
                    {
                        throw new Exception("Migration Result C# Program is not installed.");
                    }

                    // The process is stored in the static property before it starts, so it can be
                    // reached from outside while WaitForExit blocks this thread.
                    Process = ProcessUtils.CreateProcessWithPath(installationPath, "MigrationResults.exe", envVars);

                    Process.Start();
                    // PriorityClass can only be set on a started process, so this line must stay
                    // after Start.
                    Process.PriorityClass = ProcessPriorityClass.BelowNormal;
                    // This blocks until the report program ends. There is no timeout.
                    Process.WaitForExit();

                    // Only exit code 2 counts as success here. Any other code, including 0,
                    // becomes an error in the returned status.
                    if (Process.ExitCode != 2)
                    {
                        throw new Exception("The result generation did not finish with exit code 2.");
                    }

                }
            }
            catch (Exception e)
            {
                // Only the message is kept; the stack trace is not logged here.
                generateResultsStatus.ErrorMessage = e.Message;
                generateResultsStatus.HadError = true;
            }

            return generateResultsStatus;
        }

        /// <summary>
        ///     Writes the failure items.
        /// </summary>
        /// <param name="dbAccess">DB Access.</param>
        /// <param name="tableName">The table name.</param>
        /// <param name="directoryName">The directory name.</param>
        /// <param name="migrationItemId">The migration item id.</param>
        public static void WriteFailureItems(IDbAccess dbAccess, string tableName, string directoryName, string migrationItemId)
        {
            // Every failure, including database errors and file errors, is logged and swallowed,
            // so callers get no signal that nothing was written.
            try
            {
                // The table name is concatenated directly into the SQL below, so it must start
                // with a letter or underscore and contain only letters, digits and underscores.
                // For example, "failed_items" passes, while "public.failed" or "x;drop" is logged
                // and skipped.
                if (string.IsNullOrEmpty(tableName) || !Regex.IsMatch(tableName, "^[A-Za-z_][A-Za-z0-9_]*$"))
                {
                    Logger.Error("Invalid table name for failed items: {0}", tableName);
                    return;
                }

                // With no item id, every distinct userid in the table gets its own file. With an
                // id, only that user's rows are written.
                if (string.IsNullOrEmpty(migrationItemId))
                {
                    // Rows come back as ItemResultImport objects, so the files are named
                    // "ItemResultImport-<user>.csv". These are the same files WriteItemResults
                    // appends import results to.
                    foreach (var item in dbAccess.GetObjectsByCustomQuery<ItemResultImport>("SELECT DISTINCT userid FROM public." + tableName + " ORDER BY userid", new Dictionary<string, object>()))
                    {
                        // The user value is passed as the @userid parameter, not concatenated, so
                        // only the table name relies on the check above.
                        WriteDataSetToFile(dbAccess.GetObjectsByCustomQuery<ItemResultImport>("SELECT * FROM public." + tableName + " WHERE userid = @userid", new Dictionary<string, object> { ["userid"] = item.UserId }), directoryName, item.UserId);
                    }
                }
                else
                {
                    // The given id is used both as the query parameter and as the file name
                    // suffix.
                    WriteDataSetToFile(dbAccess.GetObjectsByCustomQuery<ItemResultImport>("SELECT * FROM public." + tableName + " WHERE userid = @userid", new Dictionary<string, object> { ["userid"] = migrationItemId }), directoryName, migrationItemId);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Could not write failed items");
            }
        }

        /// <summary>
        ///     Writes the user statistics.
        /// </summary>
        /// <param name="configuration">Source configuration.</param>
        /// <param name="directoryName">The directory name.</param>
        /// <param name="userId">The user Id.</param>
        /// <returns>The ids of the users that have item results.</returns>
        public static List<string> WriteUserStatistics(Configuration configuration, string directoryName, string userId = null)
        {
            // A null or empty userId gives an empty list. The list overload then reads statistics
            // for every user except those whose MigrationType equals the import-only state.
            var list = !string.IsNullOrEmpty(userId) ? new List<string> {userId} : new List<string>();
            return WriteUserStatistics(configuration, directoryName, list);
        }

        /// <summary>
        /// Returns the header line used to decide whether to append. An empty file gives null, and
        /// so does an unreadable one (IOException only). Either way the header comparison fails and
        /// the file is rewritten.
        /// </summary>
        private static string GetFirstLine(string filePath)
        {
            try
            {
                using var reader = new StreamReader(filePath);
                return reader.ReadLine();
            }
            catch (IOException)
            {
                // Treat as mismatch if the file cannot be read.
                return null;
            }
        }

        /// <summary>
        ///     Writes the user statistics.
        /// </summary>
        /// <param name="configuration">Source configuration.</param>
        /// <param name="directoryName">The directory name.</param>
        /// <param name="ids">Exported results ids.</param>
        /// <returns>The ids of the users that have item results.</returns>
        public static List<string> WriteUserStatistics(Configuration configuration, string directoryName, List<string> ids)
        {
            // The database access is created for UserStatistics through the cached factory, unlike
            // the non-cached access in WriteItemResults.
            var allUserStatistics = GetUserStatistics(ids, DbAccessFactory.Create(configuration, typeof(UserStatistics)), configuration);
            // Rows are ordered by UserStatistics' own comparison, so both the CSV rows and the
            // DeviceMigration rows follow that order.
            allUserStatistics.Sort();

            // Path.Combine is used here, so this file does not need the trailing separator that
            // DeviceMigration.csv and the item files need.
            var userStatisticsFilePath = Path.Combine(directoryName, "UserStatistics.csv");
            var fileExists = File.Exists(userStatisticsFilePath);
            string existingHeaderLine = fileExists ? GetFirstLine(userStatisticsFilePath) : null;

            // Each key is a CSV column name and each value turns one statistics row into that
            // column's text. The header and every data row are built by enumerating this same
            // dictionary, so their columns stay aligned.
            var exportColumnHeaderNames = new Dictionary<string, Func<IUserStatistics, string>>
            {
                { "UserId", s => s.UserId.ToString() },
                { "UserExportName", s => s.UserExportName.ToString() },
                { "Result", s => s.ResultStatus.GetDescription() },
                { "Status", s => ProcessField(s.Status) },
                { "TotalImportSuccess", s => s.TotalImportSuccess.ToString() },
                { "TotalImportFailure", s => s.TotalImportFailure.ToString() },
                { "TotalExportSuccess", s => s.TotalExportSuccess.ToString() },
                { "TotalExportFailure", s => s.TotalExportFailure.ToString() },
                { "EmailExportSuccess", s => s.EmailExportSuccess.ToString() },
                { "EmailExportFailure", s => s.EmailExportFailure.ToString() },
                { "AppointmentExportSuccess", s => s.AppointmentExportSuccess.ToString() },
                { "AppointmentExportFailure", s => s.AppointmentExportFailure.ToString() },
                { "TaskExportSuccess", s => s.TaskExportSuccess.ToString() },
                { "TaskExportFailure", s => s.TaskExportFailure.ToString() },
                { "ContactExportSuccess", s => s.ContactExportSuccess.ToString() },
                { "ContactExportFailure", s => s.ContactExportFailure.ToString() },
                { "GroupExportSuccess", s => s.GroupExportSuccess.ToString() },
                { "GroupExportFailure", s => s.GroupExportFailure.ToString() },
                { "GroupMemberExportSuccess", s => s.GroupMemberExportSuccess.ToString() },
                { "GroupMemberExportFailure", s => s.GroupMemberExportFailure.ToString() },
                { "DocumentExportSuccess", s => s.DocumentExportSuccess.ToString() },
                { "DocumentExportFailure", s => s.DocumentExportFailure.ToString() },
                { "DocumentFolderExportSuccess", s => s.DocumentFolderExportSuccess.ToString() },
                { "DocumentFolderExportFailure", s => s.DocumentFolderExportFailure.ToString() },
                { "LinkParserExportSuccess", s => s.LinkParserExportSuccess.ToString() },
                { "LinkParserExportFailure", s => s.LinkParserExportFailure.ToString() },
                { "OtherExportSuccess", s => s.OtherExportSuccess.ToString() },
                { "OtherExportFailure", s => s.OtherExportFailure.ToString() },
                { "FolderExportFailure", s => s.FolderExportFailure.ToString() },
                { "FolderImportFailure", s => s.FolderImportFailure.ToString() },
                { "EmailImportSuccess", s => s.EmailImportSuccess.ToString() },
                { "EmailImportFailure", s => s.EmailImportFailure.ToString() },
                { "AppointmentImportSuccess", s => s.AppointmentImportSuccess.ToString() },
                { "AppointmentImportFailure", s => s.AppointmentImportFailure.ToString() },
                { "TaskImportSuccess", s => s.TaskImportSuccess.ToString() },
                { "TaskImportFailure", s => s.TaskImportFailure.ToString() },
                { "ContactImportSuccess", s => s.ContactImportSuccess.ToString() },
                { "ContactImportFailure", s => s.ContactImportFailure.ToString() },
                { "GroupImportSuccess", s => s.GroupImportSuccess.ToString() },
                { "GroupImportFailure", s => s.GroupImportFailure.ToString() },
                { "GroupMemberImportSuccess", s => s.GroupMemberImportSuccess.ToString() },
                { "GroupMemberImportFailure", s => s.GroupMemberImportFailure.ToString() },
                { "DocumentImportSuccess", s => s.DocumentImportSuccess.ToString() },
                { "DocumentImportFailure", s => s.DocumentImportFailure.ToString() },
                { "DocumentFolderImportSuccess", s => s.DocumentFolderImportSuccess.ToString() },
                { "DocumentFolderImportFailure", s => s.DocumentFolderImportFailure.ToString() },
                { "LinkParserImportSuccess", s => s.LinkParserImportSuccess.ToString() },
                { "LinkParserImportFailure", s => s.LinkParserImportFailure.ToString() },
                { "OtherImportSuccess", s => s.OtherImportSuccess.ToString() },
                { "OtherImportFailure", s => s.OtherImportFailure.ToString() },
                { "ChatMessageImportSuccess", s => s.ChatMessageImportSuccess.ToString() },
                { "ChatMessageImportFailure", s => s.ChatMessageImportFailure.ToString() },
                { "ExportStartTime", s => s.ExportStartTime.ToString() },
                { "ExportEndTime", s => s.ExportEndTime.ToString() },
                { "ExportDuration", s => s.ExportDuration.ToString() },
                { "SizeImported", s => s.SizeImported.ToString() }
            };

            // In multi-server runs an extra SourceSlaveId column is added at the end. That changes
            // the expected header, so a file written by a non-multi-server run will not match it.
            if (configuration.MultiServerMigration)
            {
                exportColumnHeaderNames["SourceSlaveId"] = s => s.SlaveId;
            }

            // When appending to a file that already has this exact header, the header is not written again.
            string expectedHeaderLine = string.Join(",", exportColumnHeaderNames.Keys);
            // The result doubles as the StreamWriter append flag. When the header matches, new
            // rows are appended. When it does not, the file is truncated, earlier rows are lost
            // and a fresh header is written. For example, an existing file without SourceSlaveId,
            // read in a multi-server run, is overwritten.
            bool canSkipRedundantHeader = fileExists && string.Equals(existingHeaderLine, expectedHeaderLine, StringComparison.Ordinal);

            // The writer is disposed before the multiple-source file and the DeviceMigration file
            // are touched.
            using (var userStatisticsWriter = new StreamWriter(userStatisticsFilePath, canSkipRedundantHeader))
            {
                if (!canSkipRedundantHeader)
                {
                    userStatisticsWriter.WriteLine(expectedHeaderLine);
                }
                foreach (var userStatistic in allUserStatistics)
                {
                    var line = new StringBuilder();
                    foreach (var column in exportColumnHeaderNames)
                    {
                        // Status goes through ProcessField so that carriage returns and line feeds
                        // cannot split a row.
                        line.AppendQuotedComma(column.Value(userStatistic));
                    }
                    userStatisticsWriter.WriteLine(line.ToString());
                }
            }

            // Best-effort: failures are logged and do not change the outcome.
            WriteMultipleSourceAccountUserStatistics(configuration, directoryName, ids);

            // This list is filled in the same loop that writes mappings, so it reflects every
            // sorted statistics row.
            var usersWithItemResults = new List<string>();
            // Like the statistics files, this file is appended to, and its header is written only
            // when the file is new. It is also joined to the directory without Path.Combine, so the
            // directory needs a trailing separator.
            var deviceMigrationFileExists = File.Exists(directoryName + "DeviceMigration.csv");
            // The writer stays open until the method returns, across the whole per-user loop
            // below.
            using var deviceMigrationWriter = new StreamWriter(directoryName + "DeviceMigration.csv", true);
            if (!deviceMigrationFileExists)
            {
                deviceMigrationWriter.WriteLine("Name");
            }

            // In multi-server runs this repository is created once on first use and reused for
            // every later user.
            IInternalDocumentMappingRepository globalMappingRepo = null;

            foreach (var userStatistic in allUserStatistics)
            {
                // Both settings must be on, or no mapping rows are written and DeviceMigration.csv
                // holds at most its header.
                if (configuration.RecordDocumentIds
                    && configuration.IncludeDocumentMappingsInReport)
                {
                    try
                    {
                        // Both sources are lazy sequences. The database is read while the foreach
                        // below enumerates, so query errors surface inside this try.
                        IEnumerable<InternalDocumentRecord> recordSource;
                        if (configuration.MultiServerMigration)
                        {
                            // It connects with the SQL connection string and import domain, not
                            // with the per-user database access used in the other branch.
                            globalMappingRepo ??= new RepositoryFactoryPostgre().BuildIInternalDocumentMappingRepository(configuration.SqlConnectionString, configuration.ImportDomain);
                            recordSource = globalMappingRepo.GetDeduplicatedRecordsForUserStreamed(userStatistic.UserId);
                        }
                        else
                        {
                            // In single-server runs the records come from the user's own database
                            // and are deduplicated here, not by the repository.
                            recordSource = DocumentMappingDeduplicator.Deduplicate(GetInternalDocumentRecordsForUser(configuration, userStatistic.UserId));
                        }

                        foreach (var record in recordSource)
                        {
                            // Rows written before a failure stay in the file, because each row
                            // goes to the writer as soon as it is read.
                            deviceMigrationWriter.WriteLine(FormatDocumentMappingRow(record));
                        }
                    }
                    catch (Exception mappingEx) when (mappingEx is not IOException and not UnauthorizedAccessException)
                    {
                        // Other errors are logged and the loop moves to the next user. IOException
                        // and UnauthorizedAccessException are not caught, so a write failure on
                        // this file ends WriteUserStatistics, and GenerateResults reports it as an
                        // error.
                        Logger.Error(mappingEx, "Failed to write global document mappings for user {0}", userStatistic.UserId);
                    }
                }

                // Only users for whom HasItemResults is true get item result files in
                // GenerateResults.
                if (userStatistic.HasItemResults())
                {
                    usersWithItemResults.Add(userStatistic.UserId);
                }
            }

            return usersWithItemResults;
        }

        /// <summary>
        /// Writes MultipleSourceAccountUserStatistics.csv with the same append-or-rewrite header
        /// rule as UserStatistics.csv. Its column set has no Result, Status, timing or
        /// SourceSlaveId columns. Every error is logged and swallowed.
        /// </summary>
        private static void WriteMultipleSourceAccountUserStatistics(Configuration configuration, string directoryName, List<string> ids)
        {
            try
            {
                var multipleSourceAccountUserStatistics = GetUserStatistics(ids, configuration);
                // This pattern covers both null and an empty list. In either case no file is
                // created or changed. This includes the case where the lookup below failed and
                // returned an empty list.
                if (multipleSourceAccountUserStatistics is not {Count: > 0})
                {
                    return;
                }

                var filePath = Path.Combine(directoryName, "MultipleSourceAccountUserStatistics.csv");
                var fileExists = File.Exists(filePath);

                // When appending to a file that already has this exact header, the header is not written again.
                var existingHeaderLine = fileExists ? GetFirstLine(filePath) : null;

                var exportColumnHeaderNames = new Dictionary<string, Func<IUserStatistics, string>>
                {
                    { "UserId", s => s.UserId.ToString() },
                    { "UserExportName", s => s.UserExportName.ToString() },
                    { "TotalImportSuccess", s => s.TotalImportSuccess.ToString() },
                    { "TotalImportFailure", s => s.TotalImportFailure.ToString() },
                    { "TotalExportSuccess", s => s.TotalExportSuccess.ToString() },
                    { "TotalExportFailure", s => s.TotalExportFailure.ToString() },
                    { "EmailExportSuccess", s => s.EmailExportSuccess.ToString() },
                    { "EmailExportFailure", s => s.EmailExportFailure.ToString() },
                    { "AppointmentExportSuccess", s => s.AppointmentExportSuccess.ToString() },
                    { "AppointmentExportFailure", s => s.AppointmentExportFailure.ToString() },
                    { "TaskExportSuccess", s => s.TaskExportSuccess.ToString() },
                    { "TaskExportFailure", s => s.TaskExportFailure.ToString() },
                    { "ContactExportSuccess", s => s.ContactExportSuccess.ToString() },
                    { "ContactExportFailure", s => s.ContactExportFailure.ToString() },
                    { "GroupExportSuccess", s => s.GroupExportSuccess.ToString() },
                    { "GroupExportFailure", s => s.GroupExportFailure.ToString() },
                    { "GroupMemberExportSuccess", s => s.GroupMemberExportSuccess.ToString() },
                    { "GroupMemberExportFailure", s => s.GroupMemberExportFailure.ToString() },
                    { "DocumentExportSuccess", s => s.DocumentExportSuccess.ToString() },
                    { "DocumentExportFailure", s => s.DocumentExportFailure.ToString() },
                    { "DocumentFolderExportSuccess", s => s.DocumentFolderExportSuccess.ToString() },
                    { "DocumentFolderExportFailure", s => s.DocumentFolderExportFailure.ToString() },
                    { "LinkParserExportSuccess", s => s.LinkParserExportSuccess.ToString() },
                    { "LinkParserExportFailure", s => s.LinkParserExportFailure.ToString() },
                    { "OtherExportSuccess", s => s.OtherExportSuccess.ToString() },
                    { "OtherExportFailure", s => s.OtherExportFailure.ToString() },
                    { "FolderExportFailure", s => s.FolderExportFailure.ToString() },
                    { "FolderImportFailure", s => s.FolderImportFailure.ToString() },
                    { "EmailImportSuccess", s => s.EmailImportSuccess.ToString() },
                    { "EmailImportFailure", s => s.EmailImportFailure.ToString() },
                    { "AppointmentImportSuccess", s => s.AppointmentImportSuccess.ToString() },
                    { "AppointmentImportFailure", s => s.AppointmentImportFailure.ToString() },
                    { "TaskImportSuccess", s => s.TaskImportSuccess.ToString() },
                    { "TaskImportFailure", s => s.TaskImportFailure.ToString() },
                    { "ContactImportSuccess", s => s.ContactImportSuccess.ToString() },
                    { "ContactImportFailure", s => s.ContactImportFailure.ToString() },
                    { "GroupImportSuccess", s => s.GroupImportSuccess.ToString() },
                    { "GroupImportFailure", s => s.GroupImportFailure.ToString() },
                    { "GroupMemberImportSuccess", s => s.GroupMemberImportSuccess.ToString() },
                    { "GroupMemberImportFailure", s => s.GroupMemberImportFailure.ToString() },
                    { "DocumentImportSuccess", s => s.DocumentImportSuccess.ToString() },
                    { "DocumentImportFailure", s => s.DocumentImportFailure.ToString() },
                    { "DocumentFolderImportSuccess", s => s.DocumentFolderImportSuccess.ToString() },
                    { "DocumentFolderImportFailure", s => s.DocumentFolderImportFailure.ToString() },
                    { "LinkParserImportSuccess", s => s.LinkParserImportSuccess.ToString() },
                    { "LinkParserImportFailure", s => s.LinkParserImportFailure.ToString() },
                    { "OtherImportSuccess", s => s.OtherImportSuccess.ToString() },
                    { "OtherImportFailure", s => s.OtherImportFailure.ToString() },
                    { "ChatMessageImportSuccess", s => s.ChatMessageImportSuccess.ToString() },
                    { "ChatMessageImportFailure", s => s.ChatMessageImportFailure.ToString() },
                    { "SizeImported", s => s.SizeImported.ToString() },
                };

                var expectedHeaderLine = string.Join(",", exportColumnHeaderNames.Keys);
                var canSkipRedundantHeader = fileExists && string.Equals(existingHeaderLine, expectedHeaderLine, StringComparison.Ordinal);

                // Because canSkipRedundantHeader is the append flag, a mismatched or unreadable
                // existing file is truncated before writing.
                using var multipleSourceAccountUserStatisticsWriter = new StreamWriter(filePath, canSkipRedundantHeader);
                if (!canSkipRedundantHeader)
                {
                    multipleSourceAccountUserStatisticsWriter.WriteLine(expectedHeaderLine);
                }

                foreach (var multipleSourceAccountUserStatistic in multipleSourceAccountUserStatistics)
                {
                    var line = new StringBuilder();
                    foreach (var column in exportColumnHeaderNames)
                    {
                        line.AppendQuotedComma(column.Value(multipleSourceAccountUserStatistic));
                    }
                    multipleSourceAccountUserStatisticsWriter.WriteLine(line.ToString());
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Fail to write multiple source account user statistics csv");
            }
        }

        /// <summary>
        ///     Gets the internal document records of the user as a deferred sequence via
        ///     <see cref="IDbAccess.GetObjectsDeferred{T}(List{DbConstraint}, Paging, bool, int)" />.
        /// </summary>
        /// <param name="configuration">The source configuration.</param>
        /// <param name="userId">The export user (per-user DB) identifier.</param>
        /// <returns>Lazy sequence of internal document record rows for the user.</returns>
        private static IEnumerable<InternalDocumentRecordPersistent> GetInternalDocumentRecordsForUser(Configuration configuration, string userId)
        {
            // A single equality filter on UserId limits the sequence to this user's records.
            var constraints = new List<DbConstraint>
            {
                new DbConstraint { Name = "UserId", Value = userId }
            };

            // The database is chosen by user id, so each user's records are read from that user's
            // own store.
            var dbAccess = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecordPersistent), userId, true, false);
            // Nothing is queried until the caller enumerates the result.
            return dbAccess.GetObjectsDeferred<InternalDocumentRecordPersistent>(constraints);
        }

        /// <summary>
        /// Same id filtering as the UserStatistics overload, but with its own database access. Any
        /// failure is logged and returns the empty list created above, so callers cannot tell an
        /// error from no data.
        /// </summary>
        private static List<MultipleSourceAccountUserStatistics> GetUserStatistics(List<string> ids, Configuration configuration)
        {
            var multipleSourceAccountUserStatistics = new List<MultipleSourceAccountUserStatistics>();

            try
            {
                var dbAccess = DbAccessFactory.Create(configuration, typeof(MultipleSourceAccountUserStatistics));
                var constraints = new List<DbConstraint>();
                // One equality constraint is added per id. With an empty list, no constraints are
                // passed at all.
                ids.ForEach(id => constraints.Add(new DbConstraint { Name = "UserId", Value = id, Operator = "=" }));
                multipleSourceAccountUserStatistics = dbAccess.GetObjects<MultipleSourceAccountUserStatistics>(constraints, null, true);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error getting multiple source user statistics");
            }

            return multipleSourceAccountUserStatistics;
        }

        /// <summary>
        ///     Gets the user statistics.
        /// </summary>
        private static List<UserStatistics> GetUserStatistics(List<string> ids, IDbAccess dbAccess, Configuration configuration)
        {
            List<UserStatistics> usersStatistics;
            // Null and empty are treated alike: every row whose MigrationType is not the import
            // state is read.
            if (ids == null || ids.Count == 0)
            {
                usersStatistics = dbAccess.GetObjects<UserStatistics>(new List<DbConstraint>
                {
                    new DbConstraint { Name = "MigrationType", Value = MigrationState.MIGRATION_STATE_IMPORT.ToString(), Operator = "<>" }
                });
            }
            else
            {
                var constraints = new List<DbConstraint>();
                // One equality constraint is added per requested id, passed with the same extra
                // arguments as in the multiple-source lookup.
                ids.ForEach(id => constraints.Add(new DbConstraint { Name = "UserId", Value = id, Operator = "=" }));
                usersStatistics = dbAccess.GetObjects<UserStatistics>(constraints, null, true);
            }

            return usersStatistics;
        }

        /// <summary>
        ///     Writes the item results.
        /// </summary>
        /// <param name="creator">Item Creator.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="directoryName">The directory name.</param>
        /// <param name="userId">The user id.</param>
        public static void WriteItemResults<T>(Func<T> creator, Configuration configuration, string directoryName, string userId) where T : ItemResult, new()
        {
            // Reads one user's item results of type T and hands them to WriteDataSetToFile, which
            // appends them to that user's CSV for T.
            IDbAccess dbAccess = null;
            if (configuration.MultiServerMigration)
            {
                // In multi-server runs all users' results are read from the "Master" store, and
                // the UserId filter below picks out this user. Otherwise each user has a separate
                // store.
                dbAccess = DbAccessFactory.CreateNonCached(configuration, typeof(T), "Master", true, true);
            }
            else
            {
                dbAccess = DbAccessFactory.CreateNonCached(configuration, typeof(T), userId, true);
            }
            
            IEnumerable<T> itemResults;
            // With RecordAllResults every row for the user is written. Otherwise rows with the
            // success, success-exists and warning codes are excluded, so only the other codes
            // appear.
            if (configuration.RecordAllResults)
            {
                itemResults = dbAccess.GetObjectsDeferred<T>(new Dictionary<string, object> { { "UserId", userId } });
            }
            else
            {
                itemResults = dbAccess.GetObjectsDeferred<T>(new List<DbConstraint> { new DbConstraint { Name = "UserId", Value = userId }, new DbConstraint { Name = "Code", Value = ItemResult.RESULT_SUCCESS, Operator = "<>" }, new DbConstraint { Name = "Code", Value = ItemResult.RESULT_SUCCESS_EXISTS, Operator = "<>" }, new DbConstraint { Name = "Code", Value = ItemResult.RESULT_WARNING, Operator = "<>" } });
            }

            // The sequence is lazy, so the query runs while WriteDataSetToFile enumerates it, with
            // the file already open.
            WriteDataSetToFile(itemResults, directoryName, userId);
        }

        /// <summary>
        ///     Writes the data set to file.
        /// </summary>
        /// <typeparam name="T">ItemResult</typeparam>
        /// <param name="items">The items.</param>
        /// <param name="directoryName">The directory name.</param>
        /// <param name="userId">The user id.</param>
        public static void WriteDataSetToFile<T>(IEnumerable<T> items, string directoryName, string userId) where T : ItemResult
        {
            // The file path is the directory, the type name, a dash and the user id with '/'
            // replaced by '-', plus ".csv". The directory therefore needs a trailing separator.
            // For example, "C:\R\" with ItemResultExport and user "a/b" gives
            // "C:\R\ItemResultExport-a-b.csv". A null user id gives "ItemResultExport-.csv".
            var fileName = directoryName + typeof(T).Name + "-" + (!string.IsNullOrEmpty(userId) ? userId.Replace('/', '-') : userId) + ".csv";
            var fileExists = File.Exists(fileName);
            // The file is always opened for append. Repeated runs add rows under the existing
            // header without checking it.
            using var itemResultWriter = new StreamWriter(fileName, true);
            // Each line is flushed as it is written, so rows written before a failure in the
            // sequence remain in the file.
            itemResultWriter.AutoFlush = true;
            
            // The header is written only when the file did not exist before this call.
            if (!fileExists)
            {
                itemResultWriter.WriteLine("DetailedType,Code,Id,Reason,UserId,Details");
            }

            var itemCount = 0;
            foreach (var item in items)
            {
                var line = new StringBuilder();
                line.AppendQuotedComma(item.DetailedType);
                line.AppendQuotedComma(item.Code.ToString());
                line.AppendQuotedComma(item.Id);
                // Reason and Details are free text, so they pass through ProcessField, which turns
                // line breaks into spaces and keeps each record on one line.
                line.AppendQuotedComma(ProcessField(item.Reason));
                line.AppendQuotedComma(item.UserId);
                line.AppendQuotedComma(ProcessField(item.Details));
                itemResultWriter.WriteLine(line.ToString());
                itemCount++;
            }

            // The count covers only this call's rows, not rows already in an appended file.
            Logger.Trace("Count of items written: {0} in file {1}", itemCount, fileName);
        }

        /// <summary>
        /// Null and empty values are returned unchanged. Otherwise each carriage return and line
        /// feed becomes a space, so for example "a\r\nb" becomes "a  b", and the field stays on one
        /// CSV line.
        /// </summary>
        private static string ProcessField(string field)
        {
            if(string.IsNullOrEmpty(field))
            {
                return field;
            }
            field = field.Replace("\"", "\"\"");
            field = field.Replace('\r', ' ');
            field = field.Replace('\n', ' ');
            field = field.Replace('"', '\'');
            return field;
        }
    }
}
