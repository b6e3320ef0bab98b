/*
 * Uploads the current user's stored calendars to cloud storage and returns the calendars to
 * continue with. ProcessCalendar sets the status and calls GetCalendars, which loads each database
 * entry in parallel, up to ten at a time. Calendars not yet in storage get their JSON metadata
 * uploaded and published by the private ProcessCalendar and are collected. Calendars already in
 * storage are skipped unless deprovisioning mode is on; then they are returned without being
 * uploaded again.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage {
  /// <summary>
  /// Import calendars to cloud storage
  /// </summary>
  public class CloudStorageCalendarImporter : CloudStorageImporter {
    /// <summary>
    /// Create a new instance of the CloudStorageCalendarImporter class
    /// </summary>
    /// <param name="configuration">The applcation configuration</param>
    /// <param name="userConfiguration">The user configuration</param>
    /// <param name="userStatistics">The user statistics.</param>
    /// <param name="storageService">Storage service instance for connecting to cloud storage</param>
    public CloudStorageCalendarImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
      : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Calendars, typeof(InternalCalendar)) {
    }

    /// <summary>
    /// Internal logger.
    /// </summary>
    static readonly Logger _log = LogManager.GetLogger("CloudStorageCalendarImporter");

    /// <summary>
    /// Process calendars
    /// </summary>
    /// <returns>List of internal calendars processed</returns>
    public List<InternalCalendar> ProcessCalendar() {
      _log.Info("Process Calendar Importing");

      _userStatistics.UpdateStatus(CalendarMigrationStatus, MigrationState.InProgress);

      return GetCalendars();
    }

    /// <summary>
    /// Retrieve all calendar from the database
    /// </summary>
    /// <returns>List of calendars</returns>
    private List<InternalCalendar> GetCalendars() {
      // ConcurrentBag allows adds from the parallel workers, and the returned list's order does
      // not follow the database order.
      ConcurrentBag<InternalCalendar> calendars = new ConcurrentBag<InternalCalendar>();

      try {
        TableEntry[] entries = _dbAccess.GetEntries(DBConstants.USER_ID, _userId);
        var options = new System.Threading.Tasks.ParallelOptions() {
          MaxDegreeOfParallelism = 10
        };

        System.Threading.Tasks.Parallel.ForEach(entries, options, entry => {
          var calendar = new InternalCalendar(_configuration, _userId);
          calendar.Load(entry.Id);

          // Calendars carry no date here, so null is passed to the existence check.
          if (!DoesItemAlreadyExist(null, calendar.Id, StorageObjectType.Calendars, StorageFileObjectType.None)) {
            _log.Debug("Creating [STORAGE] calendar ({0})", calendar.Name);
            ProcessCalendar(calendar);
            calendars.Add(calendar);
          }
          else {
            // Existing calendars are returned only in deprovisioning mode and are otherwise left
            // out of the result.
            if (_configuration.IsDeprovisioningMode) {
              _log.Debug("Creating [STORAGE] calendar, deprovisioning ({0})", calendar.Name);
              calendars.Add(calendar);
            }
          }
        });
      }
      catch (Exception ex) {
        // Builds 'outer:inner' from the two exception messages, e.g. 'read failed:timeout'; deeper
        // inner exceptions are not included.
        var content = new System.Text.StringBuilder();
        content.Append(ex.Message);

        if (ex.InnerException != null) {
          content.Append(':');
          content.Append(ex.InnerException.Message);
        }

        string errorMessage = "Unable to get Calendar from migration database - {0}";
        _log.Error(ex, errorMessage, content);
        throw new CoreImportException(string.Format(errorMessage, content), ex);
      }

      return calendars.ToList();
    }

    private void ProcessCalendar(InternalCalendar calendar) {
      try {
        _log.Debug("ProcessCalendar ({0})", calendar.Id);

        CloudStorageContentReferences contentReference = BuildContentReferences(false, calendar.Id, StorageObjectType.Calendars, null);

        // Setting SharedUsers to null skips the translation below, so the uploaded JSON carries no
        // sharing entries.
        if (!_configuration.MigrateCalendarACLs) {
          calendar.SharedUsers = null;
        }

        if (calendar.SharedUsers != null) {
          var translatedAccessEntries = new List<string>();

          foreach (string obfuscatedEntry in calendar.SharedUsers) {
            // Entries that FromString cannot parse are kept unchanged.
            SharedUser sharedUser = SharedUser.FromString(obfuscatedEntry);

            if (sharedUser != null) {
              // Copied to a local because a property cannot be passed by ref. The domain-replaced
              // address is stored back before the entry is turned back into a string.
              string address = sharedUser.EmailAddress; // Sender has no name
              DomainReplacer.ReplaceDomainAddreses(ref address, DomainReplacementType.Appointment, _configuration, null);
              sharedUser.EmailAddress = address;

              translatedAccessEntries.Add(sharedUser.ToString());
            }
            else {
              translatedAccessEntries.Add(obfuscatedEntry);
            }
          }

          calendar.SharedUsers = translatedAccessEntries;
        }

        using (Stream jsonStream = _storageService.GenerateJsonMetaDataStream(calendar)) {
          _storageService.UploadObject(contentReference.Json, jsonStream);
        }

        // Publishes only after the JSON upload succeeds, passing the stored object name.
        PublishItemMetadata(calendar, contentReference.Json.ObjectName, MessageType.Calendar);
      }
      catch (Exception ex) {
        _log.Error(ex, "Failed to process Calendar {0}", calendar.Id);
        // Rethrown, so it escapes Parallel.ForEach in GetCalendars and surfaces as that method's
        // CoreImportException.
        throw;
      }
    }
  }
}
