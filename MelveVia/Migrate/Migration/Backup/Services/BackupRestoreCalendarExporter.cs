/*
 * Restores calendars from a backup and returns the ids of the calendars it exported. Process
 * resets the shared _exportedIds set and, on a delta migration, first loads ids of earlier failed
 * items. It then pages through calendar items from the backup items provider. For each item,
 * StoreCalendarObjectFromMetadata reads the stored metadata, renames the calendar, gives it a
 * derived id and saves it. Per-item failures are recorded as failed items without stopping the
 * run, while a stop request ends it by throwing.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Backup.Models;
using MelveVia.Migrate.Migration.Backup.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

namespace MelveVia.Migrate.Migration.Backup.Services;

public class BackupRestoreCalendarExporter : CloudStorageExporter, IBackupRestoreCalendarExporter
{
    private static readonly Logger _logger = LogManager.GetLogger(nameof(BackupRestoreCalendarExporter));

    private readonly bool _isDeltaMigration;
    private readonly IFailedItemManager _failedItemManager;
    private readonly string _exportEmailAddress;
    /// <summary>
    /// Calendar ids from earlier failed items, filled only on a delta migration and used to limit
    /// the export to those items.
    /// </summary>
    private List<string> _idsFromFailedRetryItems = [];
    private readonly IBackupItemsProvider _backupItemsProvider;
    /// <summary>
    /// Source id of the primary calendar; such items are reported under this id, and it is the
    /// fallback name for a main calendar with no primary name.
    /// </summary>
    private readonly string PrimaryCalendarId = "primary";

    public BackupRestoreCalendarExporter(Configuration configuration, UserConfiguration userConfiguration,
        IUserStatistics userStatistics, ICloudStorageService storageService, IBackupItemsProvider backupItemsProvider,
        IFailedItemManager failedItemManager)
        : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Event)
    {
        _isDeltaMigration = _configuration.MigrationType == Core.Enums.MigrationType.DeltaMigration;
        _failedItemManager = failedItemManager ?? throw new ArgumentNullException(nameof(failedItemManager));

        _exportEmailAddress = EmailAddressUtil.GetEmail(_userConfiguration.ExportName, _configuration.ExportDomain);
        _backupItemsProvider =
            backupItemsProvider ?? throw new ArgumentNullException(nameof(backupItemsProvider));
    }

    /// <summary>
    /// The finally block empties _exportedIds on both success and failure, so duplicate tracking
    /// never carries over between runs.
    /// </summary>
    public List<string> Process()
    {
        _userStatistics.UpdateStatus(Common.WorkItemProgress.CurrentItem.Calendars,
            MigrationState.DataExportInProgress);

        _exportedIds = new HybridSet<string>(true);

        try
        {
            if (_isDeltaMigration)
            {
                _logger.Trace("Getting Failed Items to retry for UserId - {0} and UserExportName - {1}",
                    _userStatistics.UserId, _userStatistics.UserExportName);
                // Each failed Calendar item's SourceIds are read back into a calendar id and empty
                // results are dropped, so an empty list lets no item through the delta filter.
                _idsFromFailedRetryItems = _failedItemManager
                    .GetFailedItems(_configuration, _userStatistics.UserId,
                        MessageType.Calendar, _userStatistics.UserExportName).Select(failedItem =>
                    {
                        BackupFailedItemHelper.GetCalendarId(failedItem.SourceIds, out string calendarId);
                        return calendarId;
                    })
                    .Where(s => !string.IsNullOrEmpty(s)).ToList();
                _logger.Trace("Retrieved {0} FailItemsToRetry", _idsFromFailedRetryItems.Count);
            }

            return ExportCalendarObjectsWithCalendars();
        }
        catch (Exception ex)
        {
            // While the job is stopping, the CoreExportException thrown per item is expected, so
            // it is rethrown without an error log.
            if (!Controller.Stop)
            {
                _logger.Error(ex, "An error occurred while processing exported calendars.");
            }

            throw;
        }
        finally
        {
            _exportedIds.Clear();
        }
    }

    private List<string> ExportCalendarObjectsWithCalendars()
    {
        BackupItemsResponse<BackupCalendarItem> backupResponse;
        var request = new BackupItemsRequest()
        {
            Domain = _configuration.ImportDomain,
            BucketName = _configuration.GetBackupCloudStorageExportBucketName(),
            UserId = _exportEmailAddress,
            RestoreId = _configuration.BackupRestoreSettings.CalendarsAndAppointmentsRestoreId
        };

        var calendarIds = new List<string>();

        do
        {
            backupResponse = TaskHelper.ExecuteSyncTask(() => _backupItemsProvider.GetAsync<BackupCalendarItem>(
                request,
                _configuration.BackupRestoreSettings.CalendarsEndpoint));

            if (backupResponse?.Result?.Items?.Any() == true)
            {
                if (_isDeltaMigration)
                {
                    // Retry ids are matched against the backup item's Id, not its SourceId, which
                    // is the key used for duplicate checks later.
                    foreach (var item in backupResponse.Result.Items.Where(r =>
                                 _idsFromFailedRetryItems.Contains(r.Id)))
                    {
                        StoreCalendarObjectFromMetadata(item, calendarIds);
                    }
                }
                else
                {
                    foreach (var item in backupResponse.Result.Items)
                    {
                        StoreCalendarObjectFromMetadata(item, calendarIds);
                    }
                }

            }

            // The token is advanced for every page, including one with no items, so the next
            // request moves on to the following page.
            if (!string.IsNullOrEmpty(backupResponse?.Result?.NextPageToken))
            {
                request.NextPageToken = backupResponse.Result.NextPageToken;
            }
        } while (!string.IsNullOrEmpty(backupResponse?.Result?.NextPageToken));

        return calendarIds;
    }

    private void StoreCalendarObjectFromMetadata(BackupCalendarItem item, List<string> calendarIds)
    {
        // Checked before the try block so the stop exception is not recorded as a failed item and
        // instead leaves the paging loop and reaches Process.
        if (Controller.Stop)
        {
            throw new CoreExportException(Common.WorkItemProgress.MigrationJobStopped);
        }

        // Built before any work so the catch block can register this item for a later delta run if
        // any step fails.
        var failedItemWrapper =
            _failedItemManager.CreateFailedItemRetry(_configuration, _importUserId, item.Id, MessageType.Calendar,
                BackupFailedItemHelper.CreateCalendarDictionary(item.Id), _exportUserId);

        try
        {
            // Add returns false for a SourceId already seen in this run, so a calendar repeated
            // across pages is saved once.
            if (!_exportedIds.Add(item.SourceId))
            {
                _logger.Trace("Duplicate source item, skipping item with id {0}", item.SourceId);
                return;
            }

            _logger.Trace("Getting Calendar with Source Id {0}.", item.SourceId);
            InternalCalendar internalCalendar = GetObjectFromMetadata<InternalCalendar>(item.MetadataReference);
            if (internalCalendar == null)
            {
                // Missing metadata is only logged and no failed item is saved, so a delta run will
                // not retry it.
                _logger.Warn("Calendar metadata not found for metadata reference {0}.", item.MetadataReference);
                return;
            }

            internalCalendar.Name = GenerateCalendarName(item.Name, internalCalendar.PrimaryCalendarName,
                _configuration.BackupRestoreSettings.CalendarsPrefix,
                _configuration.BackupRestoreSettings.RestoreJobStartTime);
            // Repeated restores of the same calendar for the same restore and user get the same
            // id.
            internalCalendar.Id = GetId(internalCalendar.SourceId);
            internalCalendar.SetConfiguration(_configuration);

            MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, internalCalendar.Id);

            internalCalendar.Save();

            _logger.Trace("Exported calendar with Source Id {0}.", internalCalendar.CalendarSourceId);
            // The primary calendar is reported by its literal source id, and every other calendar
            // by the CalendarSourceId read from its metadata.
            if (item.SourceId.Equals(PrimaryCalendarId))
            {
                calendarIds.Add(item.SourceId);
            }
            else
            {
                calendarIds.Add(internalCalendar.CalendarSourceId);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error occurred while Exporting calendar.");

            // Errors are recorded against the retry record and swallowed, so one bad calendar does
            // not end the page.
            ItemResult.SaveCalendarError(_configuration, _userStatistics, _importUserId, null, ex, failedItemWrapper);
        }
    }

    private string GetId(string sourceId)
    {
        // Example: source id abc, restore id r1 and user id u1 give abc-r1-u1, which is then
        // passed through SHA1().
        return $"{sourceId}-{_configuration.BackupRestoreSettings.CalendarsAndAppointmentsRestoreId}-{_userStatistics.UserId}"
            .SHA1();
    }

    private string GenerateCalendarName(string calendarName, string primaryCalendarName,
        string calendarPrefix, DateTime startTime)
    {
        // The main calendar takes the primary calendar name from its metadata, or primary when
        // that name is empty.
        string cleanCalendarName = calendarName.Equals(InternalCalendar.MAIN_CALENDAR)
            ? (string.IsNullOrEmpty(primaryCalendarName) ? PrimaryCalendarId : primaryCalendarName)
            : calendarName;
        if (!string.IsNullOrEmpty(calendarPrefix))
        {
            calendarPrefix += "-";
        }

        // Example: name Team, prefix Restored and a start time give Restored-Team- followed by the
        // time in the current culture's default format; with no prefix the name starts with Team.
        return $"{calendarPrefix}{cleanCalendarName}-{startTime}";
    }
}
