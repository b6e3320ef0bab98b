/*
 * Base for scanners that walk a migration's items to scan, check each against validators and
 * migration limits, and gather counts, errors and per-unit report rows before a migration runs. A
 * derived scanner first calls InitStatisticsDb, then ProcessItems with its own per-item action,
 * which runs in parallel and raises ItemScanCompletedEvent after each item. The item actions feed
 * the shared counters, the statistics entity and the report units manager through the protected
 * helpers here. GetScanEnvironmentFileReport then reads those counters back as one summary, and
 * CleanUp releases what the report units manager holds.
 */
namespace MelveVia.Migrate.Migration.Report.EnvironmentScan
{
    using NLog;

    using ObbeNo.Common;
    using ObbeNo.Common.Extensions;

    using System;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading.Tasks;

    using Common;
    using Common.Extensions;
    using Core;
    using Core.EnvironmentScan;
    using Core.EnvironmentScan.CsvMapping;
    using Core.EnvironmentScan.Report;
    using Core.EnvironmentScan.Statistics;
    using Core.EnvironmentScan.Statistics.File;
    using Core.EnvironmentScan.Validation;
    using Core.Interfaces;

    using CsvHelper;

    using MelveVia.Grpc.Common.Models;

    public abstract class EnvironmentScanner<T, R>
        where T : BaseEnvironmentScanUnit, new()
        where R : BaseEnvironmentScanUnitCsvMapping<T>, new()
    {
        private readonly Logger _logger;
        private EventHandler<ItemScanCompletedEventArgs> _itemScanCompletedEvent;

        protected Configuration _configuration;
        protected ConcurrentBag<IScanItemValidator> _exchangeScanItemValidators;
        protected ConcurrentBag<IScanItemValidator> _globalScanItemValidators;

        private bool _showHtmlPage;

        /// <summary>
        /// At most 50 items are processed at once by ProcessItems.
        /// </summary>
        protected ParallelOptions _scanParallelOptions = new ParallelOptions { MaxDegreeOfParallelism = 50 };

        protected List<ScanError> _errors;

        protected string _outputFolder;

        /// <summary>
        /// Monitors shared with derived scanners: item actions run concurrently under ProcessItems,
        /// so updates of the matching counters need a common lock.
        /// </summary>
        protected readonly object _totalFileSizeLock = new object();
        protected readonly object _uniqueFileSizeLock = new object();

        protected readonly object _permissionCountLock = new object();
        protected readonly object _permissionCountLockDetail = new object();
        private readonly object _permissionCountIdle = new object();
        protected readonly object _permissionExternalCountLock = new object();

        protected long _uniqueFileCount;
        protected long _uniqueFolderCount;
        protected long _totalFileCount;
        protected long _totalFolderCount;
        protected long _totalPermissionCount;
        protected long _totalUniqueFileSize;
        protected long _totalFileSize;
        protected long _totalSkippedFilesCount;
        protected long _limitationCount;
        protected long _totalExternalPermissionCount;

        protected MigrationLimitType _migrationLimit;

        private readonly IScanReportUnitsManager _reportUnitsManager;

        protected FileScanStatistics _statistics;

        protected EnvironmentScanProcessOptions Options;

        protected readonly IHtmlFileReportWriter _htmlReportWriter;

        private readonly IDbAccessCreator _dbAccessCreator;
       
        /// <summary>
        /// Sets of paths seen so far; being concurrent, parallel item actions can add to them, and
        /// their Count gives unique totals without double counting.
        /// </summary>
        protected readonly ConcurrentHashSet<string> _totalUniqueDirectories = new ConcurrentHashSet<string>();
        protected readonly ConcurrentHashSet<string> _totalUniqueFiles = new ConcurrentHashSet<string>();

        protected EnvironmentScanner(Configuration configuration, IHtmlFileReportWriter htmlReportWriter, IDbAccessCreator dbAccessCreator)
        {
            _logger = LogManager.GetLogger(nameof(EnvironmentScanner<T, R>));
            _configuration = configuration ?? throw new ArgumentNullException("The migration configuration cannot be null");
            _htmlReportWriter = htmlReportWriter ?? throw new ArgumentNullException("htmlReportWriter");
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException("dbAccessCreator");

            _exchangeScanItemValidators = new ConcurrentBag<IScanItemValidator>();
            _globalScanItemValidators = new ConcurrentBag<IScanItemValidator>();

            _errors = new List<ScanError>();
            _reportUnitsManager = new ScanReportUnitsManager<T>(_configuration, _dbAccessCreator);

            // As a virtual call made from the base constructor, a derived override runs before the
            // derived constructor body, so it sees derived fields at their defaults.
            InitValidators();
        }

        public event EventHandler<ItemScanCompletedEventArgs> ItemScanCompletedEvent
        {
            // Explicit accessors keep the delegate in a field so ItemScanCompletedFire can pass it
            // by ref to EventsExtensions.Raise.
            add { _itemScanCompletedEvent += value; }
            remove { _itemScanCompletedEvent -= value; }
        }

        public bool ShowHtmlPage
        {
            get { return _showHtmlPage; } set { _showHtmlPage = value; }
        }

        public void CleanUp()
        {
            _reportUnitsManager.CleanUp();
        }

        protected void InitStatisticsDb(string id, string exportType = null)
        {
            _statistics = new FileScanStatistics(_configuration, id, _dbAccessCreator, exportType);
        }

        protected void AddError(string userId, string message, bool isUserLevel = false)
        {
            // Before InitStatisticsDb has run there is nowhere to store the error, so it goes to
            // the log instead of being lost.
            if (_statistics == null)
            {
                _logger.Error(nameof(AddError), userId, message);
                return;
            }

            _statistics.AddError(userId, message, isUserLevel);
        }

        protected void SaveStatistics()
        {
            _statistics?.Save();
        }

        protected void WriteFailedUserRow(ItemToScan item)
        {
            // A null item is ignored, as no report row can be built without its user names.
            if (item == null)
            {
                return;
            }

            try
            {
                ScanProcessUserContextBase user = new ScanProcessUserContextBase(item.ExportUserName, item.ImportUserName, item.Folder, item.ImportType)
                {
                    ScanStatus = ScanProcessUserContextBase.ScanProcessStatus.Failed
                };

                _htmlReportWriter.WriteSingleUserFileReportRow(user);
            }
            catch (Exception e)
            {
                // The failure is logged and swallowed, so a failing report row does not abort the
                // scan of the remaining items.
                _logger.Error(e, "WriteFailedUserRow", item.ExportUserName);
            }
        }

        protected virtual bool IsExchangeDestination()
        {
            return _configuration.IsExchangeWsImport();
        }

        protected virtual void InitValidators()
        {
            // Exchange validators are added only for an Exchange destination, matching the check
            // in ValidateReportItem.
            if (IsExchangeDestination())
            {
                _exchangeScanItemValidators.Add(new CommonExchangeScanItemValidator());
                _exchangeScanItemValidators.Add(new PathScanItemValidator(_configuration));
            }
        }

        protected virtual ScanItemValidationResult ValidateReportItem(ReportItemBase item)
        {
            // Limitations from every applicable validator are appended into one result; with no
            // validators the result has no limitations.
            var result = new ScanItemValidationResult();

            if (IsExchangeDestination())
            {
                foreach (var validator in _exchangeScanItemValidators)
                {
                    result.Limitations.AddRange(validator.Validate(item));
                }
            }

            foreach (var validator in _globalScanItemValidators)
            {
                result.Limitations.AddRange(validator.Validate(item));
            }

            return result;
        }

        protected void ItemScanCompletedFire(ItemToScan item)
        {
            EventsExtensions.Raise(new ItemScanCompletedEventArgs
            {
                ItemKey = item.ItemKey,
                Name = item.ExportUserName
            }, this, ref _itemScanCompletedEvent);
        }

        protected void CheckMigrationLimits(ScanProcessUserContextBase itemContext)
        {
            // Each limit type is checked until it is first reached; the flag then stays set, so
            // later items skip that check and the warning is logged once per limit. Requires
            // InitStatisticsDb to have run, as it writes to the statistics entity.
            if (!_migrationLimit.HasFlag(MigrationLimitType.Corp) && OverLimitChecker.CheckOffice365Limit(_configuration.MigrationPlatformImport, itemContext))
            {
                _migrationLimit |= MigrationLimitType.Corp;
                _statistics.Entity.IsOverLimit = true;
                _logger.Warn($"Migration limit reached: {MigrationLimitType.Corp}");
            }

            if (!_migrationLimit.HasFlag(MigrationLimitType.Enterprise) && OverLimitChecker.CheckSharedDriveLimit(_configuration.MigrationPlatformImport, itemContext))
            {
                _migrationLimit |= MigrationLimitType.Enterprise;
                _statistics.Entity.IsOverLimit = true;
                _logger.Warn($"Migration limit reached: {MigrationLimitType.Enterprise}");
            }
        }

        protected void SaveUnitReport(T unit)
        {
            // The limitation count is raised before the unit is handed to the report units
            // manager, so the statistics and saved units agree.
            if (unit.IsLimited)
            {
                _statistics.Entity.LimitationCount++;
            }

            _reportUnitsManager.Save(unit);
        }

        protected void UpdateNegativeAclStatistics(bool isFolder, bool requiresTransformation, int removedMembersCount, int downgradedRolesCount)
        {
            // Only items whose permissions need transforming are counted; for example a folder
            // with 2 removed members and 1 downgraded role adds 1 to NegativeAclFolderCount, 2 to
            // UserRemovedCount and 1 to UserDowngradedCount.
            if (!requiresTransformation)
            {
                return;
            }

            if (isFolder)
            {
                _statistics.Entity.NegativeAclFolderCount++;
            }
            else
            {
                _statistics.Entity.NegativeAclFileCount++;
            }

            _statistics.Entity.UserRemovedCount += removedMembersCount;
            _statistics.Entity.UserDowngradedCount += downgradedRolesCount;
        }

        protected string ExtractMimeTypeFromPath(string path)
        {
            // Returns an empty string when the path is empty or has no extension, rather than
            // null.
            string mimeType = string.Empty;

            if (!string.IsNullOrEmpty(path))
            {
                string extension = StringUtil.GetExtensionSafe(path);
                if (!string.IsNullOrEmpty(extension))
                {
                    mimeType = StringUtil.GetMimeTypeFromExtension(extension);
                }
            }

            return mimeType;
        }

        protected virtual int ExtractPathDeep(string path, int userFolderPathDeep = 0, StringSplitOptions splitOptions = StringSplitOptions.None)
        {
            int pathDeep = 0;
            if (!string.IsNullOrEmpty(path))
            {
                // Leading slashes are trimmed so a rooted path does not count an empty first part;
                // "/a/b/c.txt" splits into 3 parts, and with userFolderPathDeep 1 the depth is 2.
                // With the default None option, "a//b" counts 3 parts.
                pathDeep = path.TrimStart('/').Split(new[] { '/' }, splitOptions).Length - userFolderPathDeep;
                // A path shallower than the user folder would give a negative depth, so it is
                // clamped to 0.
                if (pathDeep < 0)
                {
                    pathDeep = 0;
                }
            }

            return pathDeep;
        }

        protected int ExtractUserFolderPathDeep(string folderToScan)
        {
            // Empty parts are removed, so "/home/docs/" gives 2, the value ExtractPathDeep then
            // subtracts; a null folder gives 0.
            return folderToScan?.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length ?? 0;
        }

        protected static string GetMessageId(string id, string userId)
        {
            // For example id "42" and userId "7" give "42-7".
            return $"{id}-{userId}";
        }

        protected bool CheckDocumentRules(DocumentFilterModel documentToFilter)
        {
            return DocumentFilter.CheckDocumentRules(_configuration, documentToFilter);
        }

        #region REPOST METHODS

        public virtual FileReportDataBase GetScanEnvironmentFileReport()
        {
            // A snapshot of the counters at the time of the call, so it is meant to be read after
            // the scan; the unique folder count comes from the size of the directory set.
            return new FileReportDataBase
            {
                From = _configuration.DocumentsFromDate,
                To = _configuration.DocumentsToDate,
                UniqueFileCount = _uniqueFileCount,
                UniqueFolderCount = _totalUniqueDirectories.Count,
                TotalFileCount = _totalFileCount,
                TotalFolderCount = _totalFolderCount,
                TotalPermissionCount = _totalPermissionCount,
                UniqueFileSize = _totalUniqueFileSize,
                TotalFileSize = _totalFileSize,
                MigrationLimit = _migrationLimit,
                TotalSkippedFilesCount = _totalSkippedFilesCount,
                ErrorCount = _errors.Count,
                LimitationCount = _limitationCount,
                TotalExternalPermissionCount = _totalExternalPermissionCount
            };
        }

        #endregion

        /// <summary>
        /// Runs the action for the process's own item to scan or, when the options name none, for
        /// every item to scan of the configuration, as many at once as _scanParallelOptions allows;
        /// each finished item is reported through ItemScanCompletedEvent.
        /// </summary>
        protected void ProcessItems(Action<ItemToScan> processItem)
        {
            // A single item named in the options restricts the run to that item; otherwise the
            // full list is loaded from the database.
            var items = Options?.ItemToScan != null ? new List<ItemToScan> { Options.ItemToScan } : GetItemsToScan();
            Parallel.ForEach(items, _scanParallelOptions, item =>
            {
                // The event fires only after the action returns; if the action throws, no event is
                // raised for that item and Parallel.ForEach stops starting new items and rethrows
                // the failures as an AggregateException.
                processItem(item);
                ItemScanCompletedFire(item);
            });
        }

        protected List<ItemToScan> GetItemsToScan()
        {
            // The client is disposed as soon as the list is returned, so the list must not rely on
            // an open connection.
            using (IExportUserDbClient exportDbAccess = _dbAccessCreator.CreateUserService())
            {
                return exportDbAccess.GetItemsToScan(
                    _configuration.Id,
                    _configuration.MigrationPlatformImport
                    );
            }
        }

        protected static string ConvertDateTimeToString(DateTime datetime)
        {
            // A 24-hour clock is used, so 2:05:09 PM gives 14:05:09 after the date part; the ":"
            // in a custom format is the current culture's time separator.
            return datetime.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
