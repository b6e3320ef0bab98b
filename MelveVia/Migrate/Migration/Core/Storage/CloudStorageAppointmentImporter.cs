/*
 * Exports the stored appointments of one calendar for the current user to cloud storage.
 * ProcessAppointments updates the status and hands the calendar to ImportCalendar, which reads the
 * matching database entries and runs ImportAppointment on up to ten of them in parallel. Each
 * worker loads its appointment and skips it if it is outside the configured date range. If storage
 * already has the appointment, the worker records an 'already exists' success. Otherwise it calls
 * ProcessAppointment to upload an iCal file and JSON metadata, or the JSON alone in deprovisioning
 * mode. Result writes from the parallel workers are serialized through _saveResultsLock.
 */
using System.Collections.Concurrent;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage {
  /// <summary>
  /// Import Appointment to user mailbox from xml file
  /// </summary>
  public class CloudStorageAppointmentImporter : CloudStorageImporter {
    /// <summary>
    /// Create a new instance of the CloudStorageAppointmentImporter class
    /// </summary>
    /// <param name="configuration">The application configuration</param>
    /// <param name="userConfiguration">The user configuration</param>
    /// <param name="userStatistics">The user statistics.</param>
    /// <param name="storageService">Storage service instance for connecting to cloud storage</param>
    public CloudStorageAppointmentImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
      : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Appointments, typeof(InternalAppointment)) {
    }

    /// <summary>
    /// Internal logger for logging diagnostic information and messages.
    /// </summary>
    static readonly Logger _log = LogManager.GetLogger("CloudStorageAppointmentImporter");

    /// <summary>
    /// Import all possible appointments
    /// </summary>
    /// <param name="calendar">calendar we are processing</param>
    public void ProcessAppointments(InternalCalendar calendar) {
      _log.Debug("ProcessAppointments ({0})", calendar.Name);

      _userStatistics.UpdateStatus("Process Apppointment Importing: " + calendar.Name, MigrationState.InProgress);
      ImportCalendar(calendar);
    }

    /// <summary>
    /// Import the calendar into cloud storage
    /// </summary>
    /// <param name="calendar">Internal calendar instance</param>
    private void ImportCalendar(InternalCalendar calendar) {
      try {
        // Selects only this user's entries whose calendar name matches the calendar being
        // processed.
        var filter = new Dictionary<string, object>() {
          { DBConstants.USER_ID, _userId },
          { DBConstants.APPOINTMENT_CALENDARNAME, calendar.Name }
        };

        TableEntry[] entries = _dbAccess.GetEntries(filter, false);
        _log.Debug("ImportCalendar count ({0})", entries.Length);

        var options = new System.Threading.Tasks.ParallelOptions() {
          MaxDegreeOfParallelism = 10
        };

        // ImportAppointment catches its own exceptions and records them as failures, so one bad
        // appointment does not stop the others.
        System.Threading.Tasks.Parallel.ForEach(entries, options, entry => {
          ImportAppointment(entry);
        });
      }
      catch (Exception ex) {
        // Errors reaching here, such as a failure reading the entries, are wrapped with the
        // original kept as the inner exception.
        throw new CoreImportException(string.Format("Unable to import user calendar, this occurs when the address books have not yet been imported - {0}", ex.Message), ex);
      }
    }

    /// <summary>
    /// Process an individual appointment item
    /// </summary>
    /// <param name="appointment">Appointment instance that needs to be processed.</param>
    private void ProcessAppointment(InternalAppointment appointment) {
      try {
        _log.Debug("ProcessAppointment ({0})", appointment.Id);

        var calendarRef = new Dictionary<string, string> {
          { StorageObjectMetaSubKey.CalendarName, appointment.CalendarName }
        };

        // The reference builder gets the appointment's start date and, as extra metadata, its
        // calendar name alongside the Id.
        CloudStorageContentReferences contentReference = BuildContentReferences(true, appointment.Id, StorageObjectType.Appointments, "appointments", appointment.StartDate, string.Empty, StorageFileObjectType.None, calendarRef);

        // Mutates the appointment before upload. With tag '[M]', the title 'Standup' becomes
        // 'Standup [M]'; with no tag the title is unchanged.
        appointment.Title = appointment.Title + (!string.IsNullOrEmpty(_configuration.AppointmentSubjectTag) ? $" {_configuration.AppointmentSubjectTag}" : string.Empty);

        // Copied to a local because a property cannot be passed by ref; the replaced address is
        // written back on the next lines.
        string address = appointment.FromAddress; // Sender has no name
        DomainReplacer.ReplaceDomainAddreses(ref address, DomainReplacementType.Appointment, _configuration, null);
        appointment.FromAddress = address;

        // Deprovisioning mode uploads only the JSON metadata, with content excluded by the
        // resolver, and does not set CloudStorageLocation.
        if (_configuration.IsDeprovisioningMode) {
          using (Stream jsonStream = _storageService.GenerateJsonMetaDataStream(appointment, Newtonsoft.Json.Formatting.Indented, new ExcludeContentContractResolver())) {
            _storageService.UploadObject(contentReference.Json, jsonStream);
          }

          PublishItemMetadata(appointment, contentReference.Json.ObjectName, MessageType.Appointment);
        }
        else {
          ICalProcessor calProcessor = new ICalProcessor();

          byte[] buffer = calProcessor.CreateICalObject(appointment);
          // When no iCal object is produced the item fails, and the caller records it as a
          // failure.
          if (buffer == null) {
            throw new InvalidOperationException(string.Format("Unable to create iCal object for appointment {0}", appointment.Id));
          }

          // The iCal file is uploaded before its JSON metadata.
          _storageService.UploadObject(contentReference.File, buffer, true);

          using (Stream jsonStream = _storageService.GenerateJsonMetaDataStream(appointment, Newtonsoft.Json.Formatting.Indented, new ExcludeContentContractResolver())) {
            _storageService.UploadObject(contentReference.Json, jsonStream);
          }

          // Set after both uploads, so PublishItemMetadata receives the stored iCal object name.
          appointment.CloudStorageLocation = contentReference.File.ObjectName;
          PublishItemMetadata(appointment, contentReference.Json.ObjectName, MessageType.Appointment);
        }
      }
      catch (Exception ex) {
        _log.Error(ex, "Failed to process Appointment {0}", appointment.Id);
        // Rethrown so ImportAppointment records this appointment as a failure.
        throw;
      }
    }

    /// <summary>
    /// Guards the ItemResultsHelper and ItemResult writes, which are reached from the parallel
    /// workers started by ImportCalendar.
    /// </summary>
    readonly object _saveResultsLock = new object();

    private void ImportAppointment(TableEntry entry) {
      var appointment = new InternalAppointment(_configuration, _userId);

      try {
        // A false Load becomes a DatabaseException, which is caught below and recorded as a
        // failure like any other error.
        if (appointment.Load(entry.Id)) {
          // Appointments outside the configured date range return without any result being
          // recorded.
          if (AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, appointment)) {
            // An item already in storage counts as a success with 'Already Exists' and nothing is
            // uploaded. Its detail text shows the start date and the title.
            if (DoesItemAlreadyExist(appointment.StartDate, appointment.Id, StorageObjectType.Appointments, StorageFileObjectType.None)) {
              lock (_saveResultsLock) {
                ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new BatchResult[] { new BatchResult(appointment.Id, ItemResult.RESULT_SUCCESS_EXISTS, "Already Exists", $"{appointment.StartDate} - {appointment.Title}", null, null) }, MessageType.Appointment, new IImportMessage[] { new ImportMessageBase(appointment.Id, 0L) }, _userId, false, false, true);
              }
              return;
            }

            _log.Debug("[STORAGE] Processing Appointment {0}", entry.Id);
            ProcessAppointment(appointment);

            // The recurrence rule is only logged here.
            if (!string.IsNullOrWhiteSpace(appointment.RecurranceRule)) {
              _log.Debug("ImportAppointment {0}", appointment.RecurranceRule);
            }

            lock (_saveResultsLock) {
              ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new BatchResult[] { new BatchResult(appointment.Id, ItemResult.RESULT_SUCCESS, "OK", null, null, null) }, MessageType.Appointment, new IImportMessage[] { new ImportMessageBase(appointment.Id, 0L) }, _userId, false, false, true);
            }
          }
        }
        else {
          throw new DatabaseException("Unable to load appointment using Id, Unable to process (" + entry.Id + ") returned false.");
        }
      }
      catch (Exception ex) {
        // On out-of-memory, memory is flushed before the failure is recorded; the appointment is
        // not retried.
        if (ex is OutOfMemoryException) {
          MemoryUtils.FlushMemory(true);
        }

        _log.Warn("Unable to complete export: {0}, {1}", entry.Id, ex.Message);

        lock (_saveResultsLock) {
          // Passes the entry Id for both id arguments of the failure record.
          ItemResult.SaveCalendarExportResult(_configuration, _userStatistics, entry.Id, _userId, entry.Id, ex, ItemResult.RESULT_FAILURE);
        }
      }
    }
  }
}
