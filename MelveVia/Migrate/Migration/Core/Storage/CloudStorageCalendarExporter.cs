using System.Collections.Concurrent;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage {
  /// <summary>
  /// Export Calendar to CloudStorage
  /// </summary>
  public class CloudStorageCalendarExporter : CloudStorageExporter {
    /// <summary>
    /// A concurrent bag because calendars are processed in parallel. A repeated name is added
    /// again.
    /// </summary>
    readonly ConcurrentBag<string> _exportedCalendars = new ConcurrentBag<string>();

    /// <summary>
    /// Create a ne instance of the CloudStorageCalendarExporter class
    /// </summary>
    /// <param name="configuration">The application configuration.</param>
    /// <param name="userConfiguration">The user configuration.</param>
    /// <param name="userStatistics">The user statistics.</param>
    /// <param name="storageService">Storage service instance for connecting to cloud storage.</param>
    public CloudStorageCalendarExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
      : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Calendars) {
    }

    /// <summary>
    /// The internal logger.
    /// </summary>
    static readonly Logger _log = LogManager.GetLogger("CloudStorageCalendarExporter");

    /// <summary>
    /// Process the calendars
    /// </summary>
    /// <returns>List of processed calendars</returns>
    public List<string> ProcessCalendars() {
      _userStatistics.UpdateStatus(CalendarMigrationStatus, MigrationState.InProgress);

      try {
        foreach (string prefix in _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType, null, null, StorageFileObjectType.None)) {
          _storageService.ListObjects(prefix, ProcessCalendarList, true);
        }
      }
      catch (Exception ex) {
        if (!Controller.Stop) {
          _log.Error(ex, "An error occured while processing calendar");
        }

        throw;
      }

      // The order of names follows parallel completion, so it isn't deterministic.
      return _exportedCalendars.ToList();
    }

    /// <summary>
    /// Process a list of calendar that have been retrieved from the Cloud Storage source
    /// there may be multiple calendars.
    /// </summary>
    private void ProcessCalendarList(List<InternalCloudStorageObject> list) {
      System.Threading.Tasks.ParallelOptions options = new System.Threading.Tasks.ParallelOptions() {
        MaxDegreeOfParallelism = _configuration.BackupExportThreadCount
      };

      System.Threading.Tasks.Parallel.ForEach(list, options, calendar => {
        ProcessCalendar(calendar);
      });
    }

    /// <summary>
    /// Process an individual calendar entry
    /// </summary>
    /// <param name="obj">Object entry to process</param>
    private void ProcessCalendar(InternalCloudStorageObject obj) {
      if (Controller.Stop) {
        throw new Exception(StopMessage);
      }

      InternalCalendar calendar = GetObjectFromMetadata<InternalCalendar>(obj.Id);
      if (calendar == null) {
        _log.Warn("Unable to load Calendar from metadata file {0}, ignoring", obj.Url);
        return;
      }

      // Status updates are serialised across the parallel calendar workers.
      lock (_statisticsLock) {
        _userStatistics.UpdateStatus(string.Format(CalendarMigrationStatus + " ({0})", calendar.Name), MigrationState.InProgress);
      }

      // Only the main calendar is created unless all calendars are to be migrated.
      if (calendar.Name.Equals(InternalCalendar.MAIN_CALENDAR) || _configuration.MigrateAllCalendars) {
        _log.Debug("Creating calendar, ({0})", calendar.Name);

        if (!_configuration.MigrateCalendarACLs) {
          // An empty list drops the sharing entries when ACL migration is off.
          calendar.SharedUsers = new List<string>();
        }

        // Migrate and create
        calendar.Save();
        _exportedCalendars.Add(calendar.Name);

        _log.Debug("Calendars have been created, completed - {0}", calendar.Name);
      }
    }
  }
}
