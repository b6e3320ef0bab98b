/*
 * Reads back the results that the file and email scanners stored and turns them into report
 * models. The constructor uses the scan source option to decide which table handles to open and
 * which SQLite query strings to build. The file set is prepared for File or FileAndMail, and the
 * email set for Email or FileAndMail. Fields for a source that was not chosen stay null. Clear
 * recreates whichever tables were opened. The file report path needs the file set and the mail
 * result path needs the email set. Both paths combine summary queries, counts read through
 * GetCountFromCustomQuery, and row-by-row reads into one result object.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using System.Data;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Dropbox;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.File;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.Mail;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.Models;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics
{
    public class EnvironmentStatisticsAggregator : IEnvironmentStatisticsAggregator
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(EnvironmentStatisticsAggregator));
        private readonly Configuration _configuration;
        private readonly EnvironmentScanReportType _reportType;
        /// <summary>
        /// These query strings are built once in InitIDbAccess. A string stays null when its scan
        /// source was not selected.
        /// </summary>
        private string _fileSummaryQuery;
        private string _uniqueFilesSummaryQuery;
        private string _emailSummaryQuery;
        private string _uniqueFoldersCountQuery;
        private string _emailFoldersCountQuery;
        private string _errorsCountQuery;
        private string _userErrorsCountQuery;
        private string _emailErrorsCountQuery;
        private string _emailUserErrorsCountQuery;
        private string _isItemLimitMetQuery;
        /// <summary>
        /// These are table handles for the file and email scan entities. A handle is null when the
        /// matching source was not selected, which is why Clear uses the null-conditional operator.
        /// </summary>
        private IDbAccess _uniqueFileAccess;
        private IDbAccess _uniqueFolderAccess;
        private IDbAccess _scanStatisticsAccess;
        private IDbAccess _scanErrorAccess;
        private IDbAccess _emailScanErrorAccess;
        private IDbAccess _emailScanFolderAccess;
        private IDbAccess _emailScanStatisticsAccess;
        private readonly ScanSourceOption _scanSourceOption;
        private readonly IDbAccessCreator _dbAccessCreator;
        private readonly EnvironmentScanQueryBuilder _environmentScanQueryBuilder;

        public EnvironmentStatisticsAggregator(Configuration configuration,
                                               EnvironmentScanReportType reportType,
                                               ScanSourceOption scanSourceOption,
                                               IDbAccessCreator dbAccessCreator)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
            _reportType = reportType;
            _scanSourceOption = scanSourceOption;
            // The builder is fixed to the SQLite dialect, and every query string is produced from
            // it during construction.
            _environmentScanQueryBuilder = new EnvironmentScanQueryBuilder(CmtDbType.Sqlite);
            // Opening the tables in the constructor means a failure to create any handle or query
            // propagates out of the constructor, because InitIDbAccess logs the error and then
            // rethrows it.
            InitIDbAccess();
        }

        private void InitIDbAccess()
        {
            try
            {
                // FileAndMail passes both this check and the email check below, so both sets of
                // handles and queries are prepared.
                if (_scanSourceOption == ScanSourceOption.FileAndMail ||
                _scanSourceOption == ScanSourceOption.File)
                {
                    // Every handle is created under the configuration's application name with the
                    // same two flags, one for each entity type that the file scanner writes.
                    _uniqueFileAccess = _dbAccessCreator.Create(_configuration, typeof(UniqueFileEntity), _configuration.ApplicationName, true, false);
                    _uniqueFolderAccess = _dbAccessCreator.Create(_configuration, typeof(UniqueFolderEntity), _configuration.ApplicationName, true, false);
                    _scanStatisticsAccess = _dbAccessCreator.Create(_configuration, typeof(FileScanStatisticsEntity), _configuration.ApplicationName, true, false);
                    _scanErrorAccess = _dbAccessCreator.Create(_configuration, typeof(ScanErrorEntity), _configuration.ApplicationName, true, false);

                    // The file summary query is the only query shaped by the report type. The
                    // others do not depend on it.
                    _fileSummaryQuery = _environmentScanQueryBuilder.FileSummaryQuery(_reportType);
                    _uniqueFilesSummaryQuery = _environmentScanQueryBuilder.UniqueFilesSummaryQuery();
                    _uniqueFoldersCountQuery = _environmentScanQueryBuilder.UniqueFoldersCountQuery();
                    _errorsCountQuery = _environmentScanQueryBuilder.FileErrorsCountQuery();
                    _userErrorsCountQuery = _environmentScanQueryBuilder.FileUserErrorsCountQuery();
                    _isItemLimitMetQuery = _environmentScanQueryBuilder.IsItemLimitMetQuery();
                }

                // For an Email-only source the file fields stay null, so GetSummaryFileReport and
                // GetFileErrorsDeffered cannot be used on that instance.
                if (_scanSourceOption == ScanSourceOption.FileAndMail ||
                _scanSourceOption == ScanSourceOption.Email)
                {
                    _emailScanErrorAccess = _dbAccessCreator.Create(_configuration, typeof(EmailScanErrorEntity), _configuration.ApplicationName, true, false);
                    _emailScanFolderAccess = _dbAccessCreator.Create(_configuration, typeof(EmailScanFolderEntity), _configuration.ApplicationName, true, false);
                    _emailScanStatisticsAccess = _dbAccessCreator.Create(_configuration, typeof(EmailScanStatisticsEntity), _configuration.ApplicationName, true, false);
                    _emailSummaryQuery = _environmentScanQueryBuilder.EmailSummaryQuery();
                    _emailFoldersCountQuery = _environmentScanQueryBuilder.EmailFoldersCountQuery();
                    _emailErrorsCountQuery = _environmentScanQueryBuilder.EmailErrorsCountQuery();
                    _emailUserErrorsCountQuery = _environmentScanQueryBuilder.EmailUserErrorsCountQuery();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so construction fails instead of leaving
                // a partly initialised aggregator.
                Logger.Error(ex, "Error InitIDbAccess", nameof(EnvironmentStatisticsAggregator));
                throw;
            }
        }

        /// <summary>
        /// Clear data from statistics db
        /// </summary>
        public void Clear()
        {
            try
            {
                // Only handles that were opened for this scan source are recreated. The
                // null-conditional operator skips the rest.
                _uniqueFileAccess?.Recreate();
                _uniqueFolderAccess?.Recreate();
                _scanStatisticsAccess?.Recreate();
                _scanErrorAccess?.Recreate();
                _emailScanErrorAccess?.Recreate();
                _emailScanFolderAccess?.Recreate();
                _emailScanStatisticsAccess?.Recreate();
            }
            catch (Exception ex)
            {
                // Unlike the other public methods here, Clear logs failures without rethrowing
                // them. A caller therefore gets no exception if a recreate step fails, and any
                // handles after the failing one are not recreated.
                Logger.Error(ex, "Error Clear");
            }
        }

        /// <summary>
        /// Get FileReportDataBase
        /// </summary>
        public FileReportDataBase GetSummaryFileReport()
        {
            try
            {
                // The results of four separate queries are gathered before the model is built.
                // GetFileSummary also fills IsOverLimit and overwrites ErrorCount from the error
                // table.
                var uniqueFilesStats = GetUniqueFilesSummary();
                var uniqueFolderCount = GetUniqueFoldersCount();
                var fileStats = GetFileSummary();
                var totalUserErrors = GetUserErrorsFileCount();
                // The limit type is taken from the summary model, so it reflects the item-limit
                // query that GetFileSummary already ran.
                MigrationLimitType limitType = GetMigrationLimitType(fileStats);
                // The date range comes from the configuration's document dates and not from the
                // scanned data. ScannedTypeBreakdown reads every statistics row while this
                // initializer runs.
                var fileReportData = new FileReportDataBase()
                {
                    To = _configuration.DocumentsToDate,
                    From = _configuration.DocumentsFromDate,
                    ErrorCount = fileStats.ErrorCount,
                    MigrationLimit = limitType,
                    LimitationCount = fileStats.LimitationCount,
                    TotalExternalPermissionCount = fileStats.TotalExternalPermissionCount,
                    TotalFileCount = fileStats.TotalFileCount,
                    TotalFileSize = fileStats.TotalFileSize,
                    TotalFolderCount = fileStats.TotalFolderCount,
                    TotalPermissionCount = fileStats.TotalPermissionCount,
                    TotalSkippedFilesCount = fileStats.TotalSkippedFileCount,
                    UniqueFileCount = uniqueFilesStats.Count,
                    UniqueFileSize = uniqueFilesStats.Size,
                    UniqueFolderCount = uniqueFolderCount,
                    TotalUserLevelErrors = totalUserErrors,
                    ScannedItemCount = fileStats.ScannedItemCount,
                    ScannedTypeBreakdown = GetScannedTypeBreakdown(),
                    NegativeAclFolderCount = fileStats.NegativeAclFolderCount,
                    NegativeAclFileCount = fileStats.NegativeAclFileCount,
                    UserRemovedCount = fileStats.UserRemovedCount,
                    UserDowngradedCount = fileStats.UserDowngradedCount,
                };

                // The base data is wrapped in a type-specific model that copies it and adds extra
                // fields from the same summary. SharePoint Online and on-premises share one model.
                // Any other report type gets the base data unchanged.
                switch (_reportType)
                {
                    case EnvironmentScanReportType.GoogleDrive:
                        return new GoogleDriveReportAnalysisData(fileReportData)
                        {
                            FileCountOwnedExternally = fileStats.FileCountOwnedExternally,
                            FileCountSharedExternally = fileStats.FileCountSharedExternally,
                            FolderCountOwnedExternally = fileStats.FolderCountOwnedExternally,
                            FolderCountSharedExternally = fileStats.FolderCountSharedExternally
                        };
                    case EnvironmentScanReportType.Dropbox:
                        return new DropboxReportAnalysisData(fileReportData)
                        {
                            TeamFoldersCount = fileStats.TeamFoldersCount,
                            TeamFilesSize = fileStats.TeamFilesSize,
                            TeamFilesCount = fileStats.TeamFilesCount
                        };
                    case EnvironmentScanReportType.SharePointOnline:
                    case EnvironmentScanReportType.SharePointOnPremises:
                        return new SharePointReportAnalysisDatabase(fileReportData)
                        {
                            TotalCheckedOutFiles = fileStats.TotalCheckOutFiles,
                            TotalLibraryCount = fileStats.TotalLibraryCount,
                            TotalLibraryCountVersioningEnabled = fileStats.TotalLibraryCountVersioningEnabled,
                            TotalLibraryCountEmpty = fileStats.TotalLibraryCountEmpty,
                            TotalLibraryCountLastModifiedOver12Months = fileStats.TotalLibraryCountLastModifiedOver12Months,
                            TotalSiteCollectionAdministrators = fileStats.TotalSiteCollectionAdministrators,
                        };
                    default:
                        return fileReportData;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so callers still see the failure.
                Logger.Error(ex, $"Error GetSummaryFileReport");
                throw;
            }
        }

        /// <summary>
        /// Determines the MigrationLimitType based on the configuration and file statistics.
        /// </summary>
        /// <param name="fileStats">The file statistics containing the overlimit status.</param>
        /// <returns>The corresponding MigrationLimitType.</returns>
        private MigrationLimitType GetMigrationLimitType(FileStatisticsModel fileStats)
        {
            // Only an explicit true selects an over-limit type. For example, true with platform
            // Office365 gives Office365OverLimit, true with any other platform gives
            // SharedDriveOverLimit, and anything else gives None.
            if (fileStats.IsOverLimit == true)
            {
                return _configuration.MigrationPlatformImport == MigrationPlatformImport.Office365
                    ? MigrationLimitType.Office365OverLimit
                    : MigrationLimitType.SharedDriveOverLimit;
            }
            return MigrationLimitType.None;
        }

        /// <summary>
        /// Get EmailStats
        /// </summary>
        public EmailStats GetSummaryEmailReport()
        {
            try
            {
                // The summary row supplies totals for emails and size. Folders, errors and
                // user-level errors come from three separate count queries against the folder and
                // error tables.
                var emailStats = GetEmailSummary();
                long foldersCount = GetEmailFoldersCount();
                long emailErrorsCount = GetEmailErrorCount();
                long totalUserErrors = GetEmailUserErrorsCount();

                var emailReportData = new EmailStats()
                {
                    To = _configuration.EmailToDate,
                    From = _configuration.EmailFromDate,
                    TotalEmails = emailStats.TotalEmails,
                    TotalSizeBytes = emailStats.TotalSizeBytes,
                    TotalErrors = emailErrorsCount,
                    TotalFolders = foldersCount,
                    TotalUserLevelErrors = totalUserErrors
                };

                return emailReportData;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error GetSummaryEmailReport");
                throw;
            }
        }

        /// <summary>
        /// Retrieves the file summary from the database.
        /// </summary>
        /// <returns>The file statistics model.</returns>
        private FileStatisticsModel GetFileSummary()
        {
            // The summary query returns one row as a column-to-value dictionary, which the model
            // turns into typed properties.
            Dictionary<string, object> fileSummaryValues = _scanStatisticsAccess.ExecuteCustomQuery(_fileSummaryQuery);
            var model = FileStatisticsModel.BuildFromDictionary(fileSummaryValues);

            var resultDictionary = _scanStatisticsAccess.ExecuteCustomQuery(_isItemLimitMetQuery);
            // The over-limit flag is set only when the query returns an IsOverLimit column. The
            // value is unboxed as a long, where 1 means true and any other number means false. If
            // the column is absent, the model's default is kept.
            if (resultDictionary != null && resultDictionary.TryGetValue("IsOverLimit", out var isOverLimitObj))
            {
                model.IsOverLimit = ((long)isOverLimitObj) == 1;
            }

            // The error count from the summary row is replaced with the count from the scan error
            // table.
            model.ErrorCount = GetErrorsCount();
            return model;
        }

        /// <summary>
        /// Retrieves the scanned type breakdown from the database.
        /// </summary>
        /// <returns>The list of scanned type breakdown.</returns>
        private List<KeyValuePair<string, long>> GetScannedTypeBreakdown()
        {
            // Keys are compared case-insensitively, so "PDF" and "pdf" are counted as one type,
            // under the spelling seen first.
            var scannedTypeBreakdown = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            var fileStatistics = _scanStatisticsAccess.GetObjectsDeferred<FileScanStatisticsEntity>();
            foreach (var fileStatistic in fileStatistics)
            {
                // A single row with an empty or null ExportType makes the whole breakdown an empty
                // list, even if earlier rows had already been counted.
                if (string.IsNullOrEmpty(fileStatistic.ExportType)) { return []; }

                if (!scannedTypeBreakdown.TryGetValue(fileStatistic.ExportType, out var count))
                {
                    count = 0;
                }
                // This increments the count for the type, starting from 0 the first time the type
                // is seen.
                scannedTypeBreakdown[fileStatistic.ExportType] = count + 1;
            }
            // The result is sorted by count with the highest first, and ties are ordered by name
            // ignoring case. For example, docx×3, PDF×1 and csv×1 become docx 3, csv 1, PDF 1.
            return scannedTypeBreakdown.OrderByDescending(c => c.Value)
                                        .ThenBy(c => c.Key, StringComparer.OrdinalIgnoreCase)
                                        .ToList();
        }

        /// <summary>
        /// Retrieves file errors from the database using a deferred query.
        /// </summary>
        public IEnumerable<ScanErrorEntity> GetFileErrorsDeffered()
        {
            // The query is deferred, so the error table is read only while the caller enumerates
            // the result, and it is read again on each enumeration.
            return _scanErrorAccess.GetObjectsDeferred<ScanErrorEntity>();
        }

        /// <summary>
        /// Retrieves the mail result statistics.
        /// </summary>
        /// <returns>The mail scan results.</returns>
        public MailScanResults GetMailResultStats()
        {
            try
            {
                var mailScanResults = new MailScanResults();

                // The overall email totals are computed first through GetSummaryEmailReport, which
                // rethrows on failure and so aborts the whole call.
                var emailReportData = GetSummaryEmailReport();
                mailScanResults.Email = emailReportData;
                mailScanResults.UserEmails = new Dictionary<string, UserEmailStatistics>();

                var emailStatistics = _emailScanStatisticsAccess.GetObjectsDeferred<EmailScanStatisticsEntity>();
                // Each statistics row becomes one per-user entry keyed by the row's Id. If an Id
                // repeats, the later row replaces the earlier entry.
                foreach (var emailStatistic in emailStatistics)
                {
                    mailScanResults.UserEmails[emailStatistic.Id] = new UserEmailStatistics(emailStatistic);
                    // Folders are matched by comparing their UserId column with the statistics
                    // row's Id.
                    var folderStatistics = _emailScanFolderAccess.GetObjects<EmailScanFolderEntity>(new Dictionary<string, object>() { { "UserId", emailStatistic.Id } });
                    mailScanResults.UserEmails[emailStatistic.Id].LabelsOrFolders = folderStatistics
                        .Select(folder => new EmailScanFolder
                        {
                            Key = folder.Id,
                            Name = folder.Name,
                            IsSubFolderOfInbox = folder.IsSubFolderOfInbox,
                            IsReserved = folder.IsReserved,
                            IsShared = folder.IsShared
                        }).ToList();

                    // Errors are matched by comparing their UserId column with the statistics
                    // row's UserId property, not its Id. The entry then receives every error
                    // message plus a count of those flagged as user-level.
                    var errorStatistics = _emailScanErrorAccess.GetObjects<EmailScanErrorEntity>(new Dictionary<string, object>() { { "UserId", emailStatistic.UserId } });
                    mailScanResults.UserEmails[emailStatistic.Id].Errors = errorStatistics.Select(c => c.Message).ToList();
                    mailScanResults.UserEmails[emailStatistic.Id].UserLevelErrors = errorStatistics.Count(c => c.UserLevelError);
                }
                return mailScanResults;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error GetMailResultStats");
                throw;
            }
        }

        /// <summary>
        /// Retrieves a summary of unique files.
        /// </summary>
        private UniqueFilesStatisticsModel GetUniqueFilesSummary()
        {
            // The unique file table's summary query provides the Count and Size values that become
            // UniqueFileCount and UniqueFileSize.
            var resultDictionary = _uniqueFileAccess.ExecuteCustomQuery(_uniqueFilesSummaryQuery);
            return UniqueFilesStatisticsModel.BuildFromDictionary(resultDictionary);
        }

        /// <summary>
        /// Retrieves the count of unique folders.
        /// </summary>
        private long GetUniqueFoldersCount()
        {
            return GetCountFromCustomQuery(_uniqueFolderAccess, _uniqueFoldersCountQuery);
        }

        /// <summary>
        /// Retrieves the count of errors from the database.
        /// </summary>
        private long GetErrorsCount()
        {
            return GetCountFromCustomQuery(_scanErrorAccess, _errorsCountQuery);
        }

        /// <summary>
        /// Retrieves the count of user errors from the database.
        /// </summary>
        private long GetUserErrorsFileCount()
        {
            return GetCountFromCustomQuery(_scanErrorAccess, _userErrorsCountQuery);
        }

        /// <summary>
        /// Executes a custom query to retrieve the count from a specific database access and query string.
        /// </summary>
        /// <param name="dbAccess">The database access object.</param>
        /// <param name="query">The custom query string.</param>
        /// <returns>The count retrieved from the database.</returns>
        private long GetCountFromCustomQuery(IDbAccess dbAccess, string query)
        {
            // Every count query must return its count in a column named CountOfId. The result is 0
            // when the dictionary is null, the column is missing, or the value is not a boxed
            // long. For example, {CountOfId: 42L} gives 42, while an int 42 or DBNull gives 0.
            var resultDictionary = dbAccess.ExecuteCustomQuery(query);
            if (resultDictionary != null && resultDictionary.TryGetValue("CountOfId", out var id))
            {
                if (id is not long count) { return 0; }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Retrieves the email summary from the database.
        /// </summary>
        /// <returns>The email statistics model.</returns>
        private EmailStatisticsModel GetEmailSummary()
        {
            // The variable name says file, but this runs the email summary query against the email
            // statistics table.
            Dictionary<string, object> fileSummaryValues = _emailScanStatisticsAccess.ExecuteCustomQuery(_emailSummaryQuery);
            return EmailStatisticsModel.BuildFromDictionary(fileSummaryValues);
        }

        /// <summary>
        /// Retrieves the count of email folders from the database.
        /// </summary>
        private long GetEmailFoldersCount()
        {
            return GetCountFromCustomQuery(_emailScanFolderAccess, _emailFoldersCountQuery);
        }

        /// <summary>
        /// Retrieves the count of email errors from the database.
        /// </summary>
        private long GetEmailErrorCount()
        {
            return GetCountFromCustomQuery(_emailScanErrorAccess, _emailErrorsCountQuery);
        }

        /// <summary>
        /// Retrieves the count of user errors from the email scan error database.
        /// </summary>
        private long GetEmailUserErrorsCount()
        {
            return GetCountFromCustomQuery(_emailScanErrorAccess, _emailUserErrorsCountQuery);
        }
    }
}
