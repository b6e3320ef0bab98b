using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage {
  /// <summary>
  /// Export Appointments to CloudStorage
  /// </summary>
  public class CloudStorageAppointmentExporter : CloudStorageExporter {
    string _authorisedUserMailbox;

    /// <summary>
    /// Create a ne instance of the CloudStorageAppointmentExporter class
    /// </summary>
    /// <param name="configuration">The application configuration.</param>
    /// <param name="userConfiguration">The user configuration.</param>
    /// <param name="userStatistics">The user statistics.</param>
    /// <param name="storageService">Storage service instance for connecting to cloud storage.</param>
    public CloudStorageAppointmentExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
      : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Appointments) {
    }

    /// <summary>
    /// The internal logger.
    /// </summary>
    static readonly Logger _log = LogManager.GetLogger("CloudStorageAppointmentExporter");

    /// <summary>
    /// Populate list of available Appointments from cloud storage
    /// </summary>
    public void ProcessAppointments() {
      _userStatistics.UpdateStatus(AppointmentMigrationStatus, MigrationState.InProgress);

      // A fresh set is created for each run, so duplicates are detected within this run only.
      _exportedIds = new HybridSet<string>(true);

      try {
        // Lowercased so the mailbox compares the same whatever the case of the stored user and
        // domain.
        _authorisedUserMailbox = $"{_exportUserId}@{_exportDomainName}".ToLowerInvariant();

        foreach (string prefix in _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType, _configuration.AppointmentsFromDate, _configuration.AppointmentsToDate, StorageFileObjectType.None)) {

          _storageService.ListObjects(prefix, (list) => {

            var options = new System.Threading.Tasks.ParallelOptions() {
              MaxDegreeOfParallelism = _configuration.BackupExportThreadCount
            };

            // Appointments in a listing run in parallel, up to the configured export thread count.
            System.Threading.Tasks.Parallel.ForEach(list, options, (obj) => {
              ProcessAppointment(obj);
            });
          }, true);
        }
      }
      catch (Exception ex) {
        if (!Controller.Stop) {
          _log.Error(ex, "An error occured while processing contacts");
        }

        throw;
      }
      finally {
        // The set is cleared whether the run succeeds, fails or is stopped.
        _exportedIds.Clear();
      }
    }

    /// <summary>
    /// Process a single Appointment entry
    /// </summary>
    /// <param name="obj">Cloud storage object to process</param>
    private void ProcessAppointment(InternalCloudStorageObject obj) {
      if (Controller.Stop) {
        throw new CoreExportException(StopMessage);
      }

      InternalAppointment appointment = GetObjectFromMetadata<InternalAppointment>(obj.Id);
      if (appointment == null) {
        _log.Warn("Unable to load Appointment from metadata file {0}, ignoring", obj.Url);
        return;
      }

      // The id is recorded before the date filter, so a repeat of an out-of-range item is also
      // skipped early. Add returns false for an id already seen.
      lock (_exportedIdsLock) {
        if (!_exportedIds.Add(appointment.Id)) {
          return;
        }
      }

      if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, appointment)) {
        return;
      }

      using (var itemExporter = new CloudStorageItemExporter(_configuration, _userConfiguration, _userStatistics, appointment.Id, MessageType.Appointment)) {
        itemExporter.SaveAppointment(obj, appointment, GetRepeatingItemContent, _authorisedUserMailbox);
      }
    }
  }
}
