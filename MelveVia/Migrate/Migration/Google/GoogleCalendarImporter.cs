/*
 * Imports one user's locally stored calendars and appointments into Google Calendar, acting as a
 * single impersonated account. CreateCalendars reads the destination calendar list and creates any
 * missing calendars. It also fills a map from source calendar id to destination calendar id, which
 * event building and the saved mapping cache both use. ProcessCalendars and
 * ProcessResourceCalendar then load the events already in each target calendar into shared caches,
 * skip appointments those caches show as migrated, and build Google events with attachments. They
 * send those events either in HTTP batches or one by one. ProcessCalendars only imports calendars
 * found in the cached destination list, so CreateCalendars or RefreshCalendars has to fill that
 * list first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.MaaS.Interfaces;
using MelveVia.Migrate.Migration.Google.Coop;
using Google;
using Google.Apis;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Requests;
using GoogleData = Google.Apis.Calendar.v3.Data;
using Newtonsoft.Json;
using NLog;
using Event = Google.Apis.Calendar.v3.Data.Event;

namespace MelveVia.Migrate.Migration.Google
{
    internal sealed partial class GoogleCalendarImporter : IGoogleCalendarImporter
    {
        /// <summary>
        /// Account impersonated for the Calendar service calls made here. The constructor sets it
        /// to the user's source-direction email for plain users and to the configured admin name
        /// for any other object type.
        /// </summary>
        private readonly string _googleAdmin;
        /// <summary>
        /// The user's import name. It keys every local table query, cached object and result record
        /// for this importer.
        /// </summary>
        private readonly string _userId;
        private readonly GoogleServiceFactory _googleCalendarServiceFactory;
        private readonly UserConfiguration _userConfiguration;
        /// <summary>
        /// Created lazily by the first appointment whose attachments are uploaded, then reused for
        /// the rest of the run.
        /// </summary>
        private GoogleDriveFileImporter _googleDocsImporter;
        private readonly GoogleAdminService _googleAdminService;
        /// <summary>
        /// Non-cancelled destination events, keyed by the origin id read from their extended
        /// properties. GetAllEventIds fills it and nothing here clears it, so entries build up
        /// across every calendar processed by this instance.
        /// </summary>
        private readonly Dictionary<string, Event> _existingAppointments = new Dictionary<string, Event>();
        /// <summary>
        /// Same events as the previous dictionary, indexed by a "calendarId|iCalUID" key from
        /// BuildIcalKey.
        /// </summary>
        private readonly Dictionary<string, Event> _existingIcalAppointments = new Dictionary<string, Event>();
        /// <summary>
        /// Cancelled destination events under the same origin key. The send paths revive these by
        /// updating or patching the existing event instead of importing a duplicate.
        /// </summary>
        private readonly Dictionary<string, Event> _cancelledExistingAppointments = new Dictionary<string, Event>();
        /// <summary>
        /// Destination calendars keyed by summary, except the primary calendar, which is stored
        /// under InternalCalendar.MAIN_CALENDAR so a local main calendar matches it by name.
        /// </summary>
        private readonly Dictionary<string, CalendarListEntry> _existingCalendars = new Dictionary<string, CalendarListEntry>();
        /// <summary>
        /// Filled in CreateCalendars for calendars that have a SourceId. It is handed to event
        /// creation and persisted by SaveCalendarIdMappings.
        /// </summary>
        private readonly Dictionary<string, string> _calendarIdDictionary = new Dictionary<string, string>(); // key: source calendarid, value: new calendarid, NOT LOCAL CACHE ID
        private static readonly Logger _logger = LogManager.GetLogger("GoogleCalendarV3Importer");
        private readonly Configuration _configuration;
        /// <summary>
        /// Wraps execution of the batched import request in SendEvents.
        /// </summary>
        private readonly IRetryExecuter _retryExecuter;
        /// <summary>
        /// Serialises attachment-folder creation in ProcessAppointmentAttachmentFolderId.
        /// </summary>
        private readonly object _docsLock = new object();

        /// <summary>
        /// Only stores dependencies and derives the impersonated account. No network call happens
        /// until a public method runs.
        /// </summary>
        public GoogleCalendarImporter(Configuration configuration, UserConfiguration userConfiguration, GoogleAdminService googleAdminService)
        {
            _configuration = configuration;
            _userConfiguration = userConfiguration;
            _googleAdminService = googleAdminService;

            // The object type decides whose mailbox is impersonated: a user's own address, or the
            // admin account for non-user objects such as resources.
            if (userConfiguration.ObjectType.Equals(UserType.User))
            {
                _googleAdmin = GoogleAddressUtil.GetEmail(_userConfiguration, _configuration, Direction.Source);
            }
            else
            {
                _googleAdmin = _configuration.GMailAdminName;
            }

            _userId = userConfiguration.ImportName;

            _googleCalendarServiceFactory = new GoogleServiceFactory(_configuration);
            // Only the retry count comes from configuration. The other two arguments are fixed
            // values.
            _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(_configuration.GMailRetryCount, 120000, 10000));
        }

        /// <summary>
        /// Re-reads the destination calendar list into the cache. Entries are added or overwritten
        /// but never removed, so calendars deleted at the destination stay cached.
        /// </summary>
        public void RefreshCalendars(bool forResourceCalendar)
        {
            GetExistingCalendars(forResourceCalendar);
        }

        /// <summary>
        /// Wraps any failure in a GoogleImporterException, so one calendar that cannot be created
        /// stops the rest of the loop.
        /// </summary>
        public void CreateCalendars(IUserStatistics statistics)
        {
            try
            {
                statistics.UpdateStatus("Importing Calendars");

                _logger.Debug("Creating any secondary calendars");
                // Refreshes the cache so the name check below sees calendars that were created
                // earlier or by hand.
                GetExistingCalendars(false);

                // Every local calendar row stored for this user, including the main calendar,
                // which resolves to the destination primary through the MAIN_CALENDAR key.
                var calendarTable = DbAccessFactory.Create(_configuration, typeof(InternalCalendar), _userId).GetEntries("UserId", _userId);

                foreach (var row in calendarTable)
                {
                    var calendar = new InternalCalendar(this._configuration, _userId);
                    calendar.Load(row.Id);

                    // Matching is by exact name. A local calendar named "Work" is created only
                    // when no destination calendar has the summary "Work".
                    if (_existingCalendars.ContainsKey(calendar.Name) == false)
                    {
                        _logger.Debug("Calendar {CalendarName} needs creating", calendar.Name);

                        // Status codes passed to the retry helper as acceptable. Forbidden is
                        // added when users are being created, since the account may not be ready
                        // yet.
                        var acceptableErrors = new List<HttpStatusCode>
                                { HttpStatusCode.BadRequest };

                        if (_configuration.CreateUsers)
                        {
                            acceptableErrors.Add(HttpStatusCode.Forbidden);
                        }

                        try
                        {
                            // The request carries only the name plus an optional description and
                            // time zone taken from the local calendar.
                            var request = GetCalendarObject(calendar);
                            var result = _googleCalendarServiceFactory.Calendar(_googleAdmin, false).Calendars.Insert(request).ExecuteWithRetry(
                                _configuration, statusCodes: acceptableErrors);

                            // Re-reads the new calendar through CalendarList so the cache holds a
                            // CalendarListEntry, which carries the TimeZone and Primary values
                            // used later, just as the listed calendars do.
                            _existingCalendars[calendar.Name] = _googleCalendarServiceFactory.Calendar(_googleAdmin, false).CalendarList.Get(result.Id).ExecuteWithRetry(
                                _configuration, statusCodes: new List<HttpStatusCode> { HttpStatusCode.NotFound });

                            _logger.Debug("Created Calendar {CalendarName}, Id :{CalendarEntryId}", calendar?.Name, result?.Id);
                            
                            // In coop mode each calendar outcome is written as a container result:
                            // "Created" with 200, "Failed" with 500, or "Exists" with 201.
                            if (_configuration.IsCoop)
                            {
                                ItemResult.SaveCalendarContainerImportResult(
                                    _configuration,
                                    statistics,
                                    BuildCalendarResultId(calendar),
                                    _userId,
                                    calendar.Name,
                                    "Created",
                                    "Id: " + result?.Id,
                                    null,
                                    (int)HttpStatusCode.OK);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The failure is recorded before rethrowing. An error while recording
                            // is only logged, so the original exception is the one that
                            // propagates.
                            if (_configuration.IsCoop)
                            {
                                try
                                {
                                    ItemResult.SaveCalendarContainerImportResult(
                                        _configuration,
                                        statistics,
                                        BuildCalendarResultId(calendar),
                                        _userId,
                                        calendar.Name,
                                        "Failed",
                                        ex.Message,
                                        ex,
                                        (int)HttpStatusCode.InternalServerError);
                                }
                                catch (Exception resultEx)
                                {
                                    _logger.Warn(resultEx, "Failed to record calendar import-failure statistic for {CalendarName}", calendar.Name);
                                }
                            }

                            // Rethrowing reaches the outer catch, which aborts the remaining
                            // calendars and also skips saving the id mappings.
                            throw;
                        }
                    }
                    else if (_configuration.IsCoop)
                    {
                        ItemResult.SaveCalendarContainerImportResult(
                            _configuration,
                            statistics,
                            BuildCalendarResultId(calendar),
                            _userId,
                            calendar.Name,
                            "Exists",
                            "Id: " + this._existingCalendars[calendar.Name].Id,
                            null,
                            (int)HttpStatusCode.Created);
                    }

                    // Calendars without a SourceId get no mapping entry. Dictionary.Add throws on
                    // a repeated SourceId, and the outer catch turns that into a failure for the
                    // whole operation.
                    if (string.IsNullOrEmpty(calendar.SourceId) == false)
                    {
                        _calendarIdDictionary.Add(calendar.SourceId, _existingCalendars[calendar.Name].Id);
                    }

                    // ACLs are applied to both new and existing calendars, using the destination
                    // entry for the calendar id.
                    if (_configuration.MigrateCalendarACLs)
                    {
                        this.CreateCalendarACLs(calendar, _existingCalendars[calendar.Name]);
                    }
                }

                // The mapping is persisted only in coop mode and only when at least one calendar
                // supplied a SourceId.
                if (_configuration.IsCoop && _calendarIdDictionary.Count > 0)
                {
                    SaveCalendarIdMappings();
                }
            }
            catch (Exception ex)
            {
                // Builds "Outer:Inner" when an inner exception exists. For example, "Request
                // failed" wrapping "Timeout" becomes "Request failed:Timeout".
                var errorMessage = new StringBuilder();
                errorMessage.Append(ex.Message);
                if (ex.InnerException != null)
                {
                    errorMessage.Append(':');
                    errorMessage.Append(ex.InnerException.Message);
                }

                _logger.Error(ex, "Unable to create calendars, Message is: {Msg}", errorMessage);
                throw new GoogleImporterException($"Unable to create calendars, Message is: {errorMessage}", ex);
            }
        }

        /// <summary>
        /// Result ids need a calendar key. When the source id is empty the calendar name is used,
        /// so two such calendars with the same name would share an id.
        /// </summary>
        private string BuildCalendarResultId(InternalCalendar calendar)
        {
            var calendarId = calendar.SourceId;
            if (string.IsNullOrEmpty(calendarId))
            {
                _logger.Warn("Calendar {CalendarName} for user {UserId} has no SourceId; using calendar name for its result ID", calendar.Name, _userId);
                calendarId = calendar.Name;
            }

            return ItemResult.BuildCalendarContainerResultId(calendarId, _userId);
        }

        /// <summary>
        /// Returns a copy of the source-to-destination id map. The out values give each local
        /// calendar's source id mapped to its name, and the source id of the default calendar. That
        /// default is the local calendar named MAIN_CALENDAR, or one whose cached destination entry
        /// is marked Primary. If several rows qualify, the last one read wins.
        /// </summary>
        public Dictionary<string, string> BuildCalendarMappings(out Dictionary<string, string> calendarIdsToName, out string primaryCalendarId)
        {
            calendarIdsToName = new Dictionary<string, string>();
            primaryCalendarId = null;

            var localCalendarTable = DbAccessFactory.Create(_configuration, typeof(InternalCalendar), _userId).GetEntries("UserId", _userId);
            foreach (var row in localCalendarTable)
            {
                var calendar = new InternalCalendar(_configuration, _userId);
                calendar.Load(row.Id);

                if (!string.IsNullOrEmpty(calendar.SourceId))
                {
                    calendarIdsToName[calendar.SourceId] = calendar.Name;

                    if (calendar.Name == InternalCalendar.MAIN_CALENDAR
                        || (_existingCalendars.ContainsKey(calendar.Name)
                            && _existingCalendars[calendar.Name].Primary.GetValueOrDefault()))
                    {
                        primaryCalendarId = calendar.SourceId;
                    }
                }
            }

            // A copy is returned so callers cannot change the map used by event creation.
            return new Dictionary<string, string>(_calendarIdDictionary);
        }

        /// <summary>
        /// Errors are logged and swallowed, so calendar creation still succeeds when the cache
        /// write fails. Delta runs then lack the mapping.
        /// </summary>
        private void SaveCalendarIdMappings()
        {
            try
            {
                Dictionary<string, string> calendarIdsToName = null;
                string primaryCalendarId = null;
                var processedCalendarIds = BuildCalendarMappings(out calendarIdsToName, out primaryCalendarId);

                var mappings = new
                {
                    processedCalendarIds = processedCalendarIds,
                    sourceCalendarIds = calendarIdsToName,
                    defaultCalendarId = primaryCalendarId
                };

                // Produces, for example,
                // {"processedCalendarIds":{"src1":"dest1"},"sourceCalendarIds":{"src1":"Work"},"defaultCalendarId":"src1"}.
                var mappingsJson = System.Text.Json.JsonSerializer.Serialize(mappings);

                // The JSON is stored as one cached object per user under the fixed Id
                // "CalendarIdMapping", so a later save replaces the earlier value for that user.
                var cacheConfig = new InternalObjectCache(_configuration, _userId)
                {
                    Value = mappingsJson
                };
                cacheConfig.UserId = _userId;
                cacheConfig.Id = "CalendarIdMapping";
                cacheConfig.Save();
                
                _logger.Info("Saved {Count} calendar mappings to cache for user {UserId}", 
                    processedCalendarIds.Count, _userId);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error saving calendar mappings to cache for user {UserId} - delta sync may not have calendar mappings", _userId);
            }
        }

        /// <summary>
        /// Imports appointments for each local calendar that has a cached destination entry.
        /// Calendars without one are skipped without any result being recorded.
        /// </summary>
        public void ProcessCalendars(IUserStatistics statistics)
        {
            var calendarteble = DbAccessFactory.Create(_configuration, typeof(InternalCalendar), _userId);
            var calendarTable = calendarteble.GetEntries("UserId", _userId);

            foreach (var row in calendarTable)
            {
                var calendar = new InternalCalendar(this._configuration, _userId);
                calendar.Load(row.Id);

                if (_existingCalendars.ContainsKey(calendar.Name))
                {
                    var mainCalendar = calendar.Name.Equals(InternalCalendar.MAIN_CALENDAR);
                    // The destination calendar's own time zone is the default given to events that
                    // carry none.
                    var timeZone = _existingCalendars[calendar.Name].TimeZone;

                    _logger.Info("Processing appointments for {CalendarName}/{CalendarId}", calendar.Name, calendar.Id);
                    _logger.Trace("Calendar timezone lookup ({TimeZone})", timeZone ?? "NULL");

                    // A missing zone, or exactly "UTC", is replaced by the configured default. A
                    // calendar reported as "UTC" therefore gets GoogleImportDefaultTimezone.
                    if (timeZone == null || "UTC".Equals(timeZone))
                    {
                        _logger.Trace("Using default timezone {ConfigurationGoogleImportDefaultTimezone}", _configuration.GoogleImportDefaultTimezone);
                        timeZone = _configuration.GoogleImportDefaultTimezone;
                    }

                    // Passes the destination calendar id for the API calls. The local name and
                    // source id select which appointment rows belong to this calendar.
                    ImportAppointments(statistics, _existingCalendars[calendar.Name].Id, calendar.Name, calendar.CalendarSourceId, timeZone, mainCalendar);
                }

                // The local calendar row is deleted after its turn, whether or not its
                // appointments were imported, unless local data is retained.
                if (!_configuration.RetainLocalData)
                {
                    calendarteble.Delete(row.Id);
                }
            }
        }

        /// <summary>
        /// Imports every local appointment of this user into a resource calendar, addressed by the
        /// resource's email.
        /// </summary>
        public void ProcessResourceCalendar(IUserStatistics statistics)
        {
            _logger.Debug("Getting resource calendar appointments");

            // The resource lookup always runs as the configured admin, whatever account this
            // importer impersonates.
            var resourceCalendarImporter = new GoogleCalendarResourceService(_configuration, _configuration.GMailAdminName, false);
            
            var resourceEmail = resourceCalendarImporter.ResolveResourceEmail(this._userId);
            _logger.Debug("Resource calendar Email resolved to: {ResourceEmail}", resourceEmail);

            // No resolvable resource means there is no calendar to import into, so the whole
            // import for this object fails.
            if (resourceEmail == null)
            {
                _logger.Warn("Resource email address is null");
                throw new GoogleImporterException($"Resource email address not found (does the resource exist?), unable to process");
            }

            _logger.Debug("Getting calendar metadata for resource email: {ResourceEmail}", resourceEmail);
            // Metadata is fetched only for the calendar's time zone, which becomes the default
            // event time zone.
            var calendar = _googleCalendarServiceFactory.Calendar(_googleAdmin, false).Calendars.Get(resourceEmail).ExecuteWithRetry(_configuration);
            
            _logger.Debug("Obtained calendar metadata for resource email: {ResourceEmail}. {Calendar}",resourceEmail, JsonConvert.SerializeObject(calendar));
            // A null calendar name makes ImportAppointments load all of the user's appointment
            // rows. The resource calendar is treated as a main calendar.
            ImportAppointments(statistics, resourceEmail, null, null, calendar.TimeZone, true);
        }

        /// <summary>
        /// Empty description or time zone values are left unset instead of being sent as empty
        /// strings.
        /// </summary>
        private static GoogleData.Calendar GetCalendarObject(InternalCalendar calendar)
        {
            var googleCalendar = new GoogleData.Calendar { Summary = calendar.Name };

            if (!string.IsNullOrEmpty(calendar.Description))
            {
                googleCalendar.Description = calendar.Description;
            }

            if (!string.IsNullOrEmpty(calendar.TzId))
            {
                googleCalendar.TimeZone = calendar.TzId;
            }

            return googleCalendar;
        }

        /// <summary>
        /// Each non-empty shared-user entry becomes one ACL. A failure for one entry is logged so
        /// the remaining users are still processed.
        /// </summary>
        private void CreateCalendarACLs(InternalCalendar calendar, CalendarListEntry googleEntry)
        {
            _logger.Debug("Processing: {CalendarSharedUsersCount} shared users for calendar: {EntryId}", calendar.SharedUsers.Count, googleEntry.Id);

            foreach (var shared in calendar.SharedUsers)
            {
                if (string.IsNullOrEmpty(shared))
                {
                    continue;
                }

                try
                {
                    CreateCalendarAclForSharedUser(SharedUser.FromString(shared), googleEntry, false);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to add shared user ACL for calendar {EntryId}; continuing with remaining shared users.", googleEntry.Id);
                }
            }
        }

        /// <summary>
        /// Empty input gives NoMapping. A missing DI registration gives Unavailable. Otherwise the
        /// coop resolver is called with the tenant id, which falls back to 0 when there is no
        /// metadata, and the configured backend URL.
        /// </summary>
        private CoopDestinationUserResolution ResolveDestinationUser(string sourceEmail)
        {
            if (string.IsNullOrEmpty(sourceEmail))
            {
                return CoopDestinationUserResolution.NoMapping();
            }

            var metadataHelper = DIProvider.Resolve<IMetadataHelper>();
            var resolver = DIProvider.Resolve<ICoopDestinationUserResolver>();
            if (metadataHelper == null || resolver == null)
            {
                _logger.Error("Coop destination resolver or metadata helper unavailable resolving ACL holder {SourceEmail}.", sourceEmail);
                return CoopDestinationUserResolution.Unavailable();
            }

            var tenantId = metadataHelper.GetMetadataAttributes()?.TenantId ?? 0;
            var backendEndpoint = _configuration.MaasSettings?.CoopBackendServiceUrl;
            return resolver.ResolveDestinationUser(backendEndpoint, tenantId, sourceEmail);
        }
        
        /// <summary>
        /// Get and convert the security mask to the equivalent user role in Google Calendar
        /// </summary>
        private string Role(SharedUser sharedUser)
        {
            // Checks run from the strongest right down and the first match wins. A mask holding
            // both the edit and read bits maps to "writer". Each mask test needs all bits of the
            // constant present, not just some.
            if ((sharedUser.SecurityMask & InternalCalendar.RIGHTS_ALL) == InternalCalendar.RIGHTS_ALL ||
                sharedUser.PermissionLevel == CalendarPermissionLevel.All)
            {
                return "owner";
            }
            
            // The NoneditingAuthor and Editor permission levels map to "writer" even when the mask
            // has no edit bits.
            if ((sharedUser.SecurityMask & InternalCalendar.RIGHTS_EDIT) == InternalCalendar.RIGHTS_EDIT ||
                sharedUser.PermissionLevel == CalendarPermissionLevel.NoneditingAuthor ||
                sharedUser.PermissionLevel == CalendarPermissionLevel.Editor)
            {
                return "writer";
            }

            if ((sharedUser.SecurityMask & InternalCalendar.RIGHTS_READ) == InternalCalendar.RIGHTS_READ)
            {
                return "reader";
            }

            if ((sharedUser.SecurityMask & InternalCalendar.RIGHTS_FREE_BUSY) == InternalCalendar.RIGHTS_FREE_BUSY)
            {
                return "freeBusyReader";
            }
            
            // A user with no recognised bit or level falls back to "reader", not "freeBusyReader".
            return "reader";
        }

        /// <summary>
        /// Pages through the destination calendar list, following NextPageToken until it is empty.
        /// Entries are added or overwritten in _existingCalendars. When two calendars share a
        /// summary, the one seen last wins.
        /// </summary>
        private void GetExistingCalendars(bool asResource)
        {
            CalendarList calendarList;
            var listRequest = _googleCalendarServiceFactory.Calendar(_googleAdmin, asResource).CalendarList.List();

            do
            {
                // The acceptable-code list is rebuilt for each page. Forbidden is tolerated only
                // when listing as a non-resource while users are being created.
                List<HttpStatusCode> acceptableCodes = new List<HttpStatusCode>(1);

                if (asResource == false)
                {
                    if (_configuration.CreateUsers)
                    {
                        acceptableCodes.Add(HttpStatusCode.Forbidden);
                    }
                }

                calendarList = listRequest.ExecuteWithRetry(_configuration, statusCodes: acceptableCodes);

                // A null page, such as one returned for a tolerated status, clears the token so
                // the loop ends instead of repeating the request.
                if (calendarList != null)
                {
                    listRequest.PageToken = calendarList.NextPageToken;
                    if (calendarList.Items != null && calendarList.Items.Any())
                    {
                        foreach (var calendar in calendarList.Items)
                        {
                            // A calendar whose summary literally equals MAIN_CALENDAR is skipped,
                            // so it cannot overwrite the key reserved for the primary calendar.
                            var summary = calendar.Summary;
                            if (summary != null &&
                                summary.Equals(InternalCalendar.MAIN_CALENDAR))
                            {
                                _logger.Debug("Skipping %%MAIN_CALENDAR%%");
                            }
                            else
                            {
                                // For example, a primary calendar with summary "jane" is cached
                                // under MAIN_CALENDAR, and a secondary "Work" is cached under
                                // "Work".
                                var key = calendar.Primary.HasValue && calendar.Primary.Value ? InternalCalendar.MAIN_CALENDAR : calendar.Summary;
                                _existingCalendars[key] = calendar;
                            }
                        }
                    }
                }
                else
                {
                    listRequest.PageToken = null;
                }
            }
            while (string.IsNullOrEmpty(listRequest.PageToken) == false);
        }
        
        /// <summary>
        /// Reads every event in the calendar, including deleted ones, and caches those that carry
        /// an origin id. Events without one are ignored, so events not created by a migration never
        /// count as existing.
        /// </summary>
        private void GetAllEventIds(string calendarId)
        {
            var request = _googleCalendarServiceFactory.Calendar(_googleAdmin, false).Events.List(calendarId);
            request.AlwaysIncludeEmail = true;
            request.ShowDeleted = true;

            Events events;

            var acceptableStatusCodes = new List<HttpStatusCode>{HttpStatusCode.NotFound};
           
            if (this._configuration.CreateUsers)
            {
                acceptableStatusCodes.Add(HttpStatusCode.Forbidden);
            }

            do
            {
                events = request.ExecuteWithRetry(_configuration, statusCodes: acceptableStatusCodes);

                if (events != null)
                {
                    request.PageToken = events.NextPageToken;
                    if (events.Items != null && events.Items.Any())
                    {
                        foreach (var apt in events.Items)
                        {
                            if (apt.ExtendedProperties != null)
                            {
                                // The default pair, with a null key, marks that no origin property
                                // was found.
                                KeyValuePair<string, string> extProp = new KeyValuePair<string, string>();

                                // The private "CloudMigrator-OriginId" property takes precedence.
                                // The shared calendar-id property is used only when the private
                                // one is absent.
                                if (apt.ExtendedProperties.Private__ != null && apt.ExtendedProperties.Private__.ContainsKey("CloudMigrator-OriginId"))
                                {
                                    extProp = apt.ExtendedProperties.Private__
                                        .FirstOrDefault(a => string.Equals(a.Key, "CloudMigrator-OriginId",
                                            StringComparison.InvariantCultureIgnoreCase));
                                }
                                else if (apt.ExtendedProperties.Shared != null &&
                                         apt.ExtendedProperties.Shared.ContainsKey(GoogleAppointment.CalendarIdKey))
                                {
                                    extProp = apt.ExtendedProperties.Shared
                                        .FirstOrDefault(a => string.Equals(a.Key, GoogleAppointment.CalendarIdKey,
                                            StringComparison.InvariantCultureIgnoreCase));
                                }

                                // Only events with an origin id are cached. Later pages overwrite
                                // earlier entries that have the same origin id.
                                if (!extProp.Equals(default(KeyValuePair<string, string>)))
                                {
                                    // Cancelled events go to the cancelled cache so sends can
                                    // revive them. Live ones are also indexed by iCalUID when they
                                    // have one.
                                    if (string.Equals("cancelled", apt.Status))
                                    {
                                        _cancelledExistingAppointments[extProp.Value] = apt;
                                    }
                                    else
                                    {
                                        _existingAppointments[extProp.Value] = apt;
                                        if (!string.IsNullOrEmpty(apt.ICalUID))
                                        {
                                            _existingIcalAppointments[BuildIcalKey(calendarId, apt.ICalUID)] = apt;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Same paging end condition as GetExistingCalendars: a null page stops the
                    // loop.
                    request.PageToken = null;
                }
            }
            while (string.IsNullOrEmpty(request.PageToken) == false);
        }

        /// <summary>
        /// Matches by the appointment's LegacyId. An empty LegacyId never matches.
        /// </summary>
        private bool CheckIfAppointmentAlreadyMigrated(InternalAppointment migrationAppointment)
        {
            return string.IsNullOrEmpty(migrationAppointment.LegacyId) == false && _existingAppointments.ContainsKey(migrationAppointment.LegacyId);
        }

        /// <summary>
        /// Refreshes the existing-event caches for this calendar and selects the appointment rows.
        /// Rows that fail to load, fall outside the date range or already exist are dropped. The
        /// rest become Google events, which are flushed in batches of GMailMaxBatchCount.
        /// </summary>
        private void ImportAppointments(IUserStatistics statistics, string calendarId, string calendarName, string calendarSourceId, string calendarDefaultTimeZone, bool isMainCalendar)
        {
            _logger.Debug("Processing Appointments");

            // Must run before the loop, because the existence checks read the caches it fills.
            GetAllEventIds(calendarId);
            
            var localAppointmentsTable = DbAccessFactory.Create(_configuration, typeof(InternalAppointment), _userId);

            TableEntry[] tableRows;

            // The resource path passes no name, so every appointment row for the user is taken.
            if (string.IsNullOrEmpty(calendarName))
            {
                tableRows = localAppointmentsTable.GetEntries("UserId", _userId);
            }
            else
            {
                tableRows = GetTableRows(calendarName, calendarSourceId, localAppointmentsTable);
            }

            var calendarAppointments = new List<GoogleAppointment>();
            long totalUploadSize = 0;

            for (var i = 0; i < tableRows.Length; i++)
            {
                // The stop flag is checked before each row, so a stop request aborts the calendar
                // mid-way and leaves the unsent events unsubmitted.
                if (Controller.Stop)
                {
                    throw new GoogleImporterException("Import stopped");
                }

                var appointment = new InternalAppointment(_configuration, _userId);

                // Rows that fail to load or fall outside the configured date range are skipped
                // without any result being recorded.
                if (appointment.Load(tableRows[i].Id) == false 
                    || AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, appointment) == false)
                {
                    continue;
                }

                // Already-migrated appointments are recorded as 201 "Appointment already exists"
                // and are not sent again.
                if (IsAppointmentExisting(appointment))
                {
                    ItemResultsHelper.ProcessResults(_configuration, localAppointmentsTable, statistics,
                        new[]
                        {
                            new BatchResult(appointment.Id, (int)HttpStatusCode.Created,
                                "Appointment already exists",
                                $"Date: {appointment.StartDate}, Subject: {appointment.Title}")
                        }, MessageType.Item, new IImportMessage[]
                        {
                            new ImportMessageBase(appointment.Id)
                        }, _userId, false, false);
                    continue;
                }

                var newEvent = GoogleAppointment.CreateGoogleEvent(_configuration, _userConfiguration, appointment, calendarId, calendarDefaultTimeZone, isMainCalendar, _calendarIdDictionary);

                if (HasAttachments(appointment))
                {
                    // In deprovisioning mode the attachments are referenced by their existing id
                    // and URL with no upload. Otherwise each file is uploaded to Drive and its
                    // size is added to totalUploadSize.
                    if (_configuration.IsDeprovisioningMode)
                    {
                        if (appointment.Attachments != null && appointment.Attachments.Any())
                        {
                            foreach (var attachment in appointment.Attachments)
                            {
                                newEvent.GetGoogleEvent().Attachments ??= new List<EventAttachment>();
                                newEvent.GetGoogleEvent().Attachments.Add(new EventAttachment
                                {
                                    FileId = attachment.Id,
                                    Title = attachment.FileName,
                                    FileUrl = attachment.FileUrl
                                });
                            }
                        }
                    }
                    else
                    {
                        AddAttachmentsToCalendarItem(statistics, appointment, ref totalUploadSize, newEvent);
                    }
                }

                // Exception occurrences are attached only in deprovisioning mode. An event that
                // carries them is routed to the one-by-one send path by MigratedWithAltImport.
                if (_configuration.IsDeprovisioningMode && appointment.EventExceptions is { Count: > 0 })
                {
                    newEvent.SetExceptionEvents(new List<GoogleAppointment>());

                    foreach (var eventException in appointment.EventExceptions)
                    {
                        var exEvent = GoogleAppointment.CreateGoogleEvent(_configuration, _userConfiguration, eventException, calendarId, calendarDefaultTimeZone, isMainCalendar, _calendarIdDictionary);
                        newEvent.GetExceptionEvents().Add(exEvent);
                    }
                }

                calendarAppointments.Add(newEvent);

                // With a batch size of 50, rows 1 to 50 are sent together and the list and size
                // counter reset. If the size is 0 or less the count never equals it, so everything
                // goes in the final flush.
                if (calendarAppointments.Count == _configuration.GMailMaxBatchCount)
                {
                    SendBatchAppointments(calendarAppointments, localAppointmentsTable, statistics, calendarId, totalUploadSize);
                    calendarAppointments = new List<GoogleAppointment>();
                    totalUploadSize = 0;
                }
            }

            // Sends whatever is left after the loop when the last batch was not full.
            if (calendarAppointments.Count > 0)
            {
                SendBatchAppointments(calendarAppointments, localAppointmentsTable, statistics, calendarId, totalUploadSize);
            }
        }

        /// <summary>
        /// True only when attachment migration is enabled and the appointment has at least one
        /// attachment.
        /// </summary>
        private bool HasAttachments(InternalAppointment appointment)
        {
            return _configuration.MigrateGoogleApointmentAttachments && appointment.Attachments.Count > 0;
        }

        /// <summary>
        /// An appointment counts as existing when the origin cache holds either its local Id or its
        /// LegacyId.
        /// </summary>
        private bool IsAppointmentExisting(InternalAppointment appointment)
        {
            return _existingAppointments.ContainsKey(appointment.Id) || this.CheckIfAppointmentAlreadyMigrated(appointment);
        }

        /// <summary>
        /// Uploads each attachment as a Drive file owned by the organiser where possible, shares it
        /// with the attendees, and links it to the event. Failures are only logged, so the event is
        /// still sent with whichever attachments succeeded.
        /// </summary>
        private void AddAttachmentsToCalendarItem(IUserStatistics statistics, InternalAppointment appointment, ref long totalUploadSize, GoogleAppointment ev)
        {
            try
            {
                _logger.Debug(
                    "Appointment has attachments - adding attachments as shared google drive files. Appointment:{0}, Files: {1}",
                    appointment.Id, string.Join(",", appointment.Attachments.Select(a => a.FileName)));

                if (this._googleDocsImporter == null)
                {
                    this._googleDocsImporter = new GoogleDriveFileImporter(_configuration, _userConfiguration, _googleAdminService, null, false, null, null, null);
                }

                // Attendee strings, with their status markers stripped, become the ACL for every
                // uploaded file.
                var recipients = appointment.ToList.Select(a => new AclItem() { User = StringUtil.StripAttendeeStatusFromRecipient(a) }).ToList();

                _logger.Debug("Recipients: {Collection}", string.Join(",", recipients.Select(a => a)));

                List<UploadedDocument> uploadedFiles = new List<UploadedDocument>();

                // When the user owns the appointment the files go to the current account.
                // Otherwise they go to the organiser's address after domain replacement.
                string appointmentUserOwner = appointment.IsOwner ? _googleAdmin : appointment.FromAddress;

                _logger.Debug(
                    "Owner of appointment is: '{AppointmentUserOwner}' current user is: '{UserEmail}'",
                    appointmentUserOwner, _googleAdmin);

                if (appointment.IsOwner == false)
                {
                    DomainReplacer.ReplaceDomainAddreses(ref appointmentUserOwner,
                        DomainReplacementType.FolderOwner, this._configuration, null);

                    // Saves the displayed status so it can be restored after the user lookup,
                    // which takes a status handler.
                    var initialStatus = statistics.Status;

                    _logger.Debug("Check is owner user: '{AppointmentUserOwner}' exists in destination",
                        appointmentUserOwner);

                    this._googleAdminService.LoadCachedUsers(_userId, out var users, out _,
                        this._googleDocsImporter.UsersObtainedHandler, isSecondaryCalendars: false);

                    statistics.UpdateStatus(initialStatus);

                    // If the organiser is not a known destination user, the files are uploaded to
                    // the current account instead.
                    if (users == null || !users.ContainsKey(appointmentUserOwner))
                    {
                        _logger.Debug(
                            "Owner user: '{0}' not found in destination. Attachments will be uploaded to current user: '{1}'",
                            appointmentUserOwner, _googleAdmin);

                        appointmentUserOwner = _googleAdmin;
                    }
                }

                foreach (ItemAttachment messageAttachment in appointment.Attachments)
                {
                    try
                    {
                        // Attachments whose extension is filtered by configuration are skipped
                        // silently.
                        if (AppointmentFilter.CheckAttachmentExtensionFiltered(this._configuration,
                                messageAttachment))
                        {
                            continue;
                        }

                        string appointmentsAttachmentFolderId = null;

                        // Resolves the folder id only when a folder name is configured. The lookup
                        // runs again for each attachment.
                        if (!string.IsNullOrEmpty(this._configuration
                                .MigrateGoogleAppointmentAttachmentsFolder))
                        {
                            appointmentsAttachmentFolderId =
                                ProcessAppointmentAttachmentFolderId(statistics, this._googleDocsImporter,
                                    appointmentUserOwner);
                        }

                        // The title combines subject, sender, start date in "G" format, file name
                        // and size. It serves as the document Id and location, so the same file on
                        // two appointments gives two distinct documents.
                        string docTitle = BuildAppointmentAttachmentTitle(appointment.Title,
                            appointment.FromAddress, appointment.StartDate.ToString("G"),
                            messageAttachment.FileName, messageAttachment.Content.Length);

                        var doc = BuildAttachmentDocument(messageAttachment, recipients, docTitle);

                        if (!string.IsNullOrEmpty(appointmentsAttachmentFolderId))
                        {
                            doc.AppointmentAttachmentFolderId = appointmentsAttachmentFolderId;
                        }

                        _logger.Debug("Uploading file to Google Drive: {DocumentFileName}", doc.FileName);

                        // The upload appends the resulting document to uploadedFiles, which the
                        // link below reads.
                        this._googleDocsImporter.ImportDocument(doc, null, statistics, uploadedFiles, null,
                            appointmentUserOwner, true, true, false, true, false, true);

                        // Upload bytes are not counted for Cloud Storage exports.
                        if (_configuration.MigrationPlatform !=
                            MigrationPlatformExport.GoogleCloudStorageExport)
                        {
                            totalUploadSize += messageAttachment.Content.Length;
                        }

                        ev.GetGoogleEvent().Attachments ??= new List<EventAttachment>();
                        // Takes the document just uploaded. If nothing was appended, Last throws
                        // and the catch below skips this attachment.
                        var uploadedFile = uploadedFiles.Last();

                        ev.GetGoogleEvent().Attachments.Add(new EventAttachment()
                        {
                            Title = uploadedFile.FileName,
                            FileUrl = uploadedFile.DocumentUri,
                            FileId = uploadedFile.Id
                        });
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Unable to add attachment: {AttachmentFileName}. {InnerMessage}",
                            messageAttachment.FileName, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to add attachments to appointment: {AppointmentId}. {ExMessage}",
                    appointment.Id, ex.Message);
            }
        }

        /// <summary>
        /// The lock ensures only one thread at a time runs the folder import, so concurrent callers
        /// do not race to create the same attachments folder.
        /// </summary>
        private string ProcessAppointmentAttachmentFolderId(IUserStatistics statistics, GoogleDriveFileImporter docImporter, string owner)
        {
            lock (_docsLock)
            {
                var folder =
                    GoogleAppointmentHelper.BuildAppointmentAttachmentFolder(
                        _configuration, owner);

                _logger.Debug(
                    "Appointment Attachments Folder : {ConfigurationMigrateGoogleAppointmentAttachmentsFolder} being processed as :{AppointmentOwner}",
                    this._configuration.MigrateGoogleAppointmentAttachmentsFolder, owner);
                
                // Importing the folder descriptor returns the destination folder id that the
                // attachments are placed into.
                return docImporter.ImportDocument(folder, null, statistics, null, null, owner, false, true, false, true, false, true);
            }
        }

        /// <summary>
        /// The attachment bytes are held in memory on the document. Its folder path is the
        /// configured attachments folder, or none.
        /// </summary>
        private InternalDocument BuildAttachmentDocument(ItemAttachment messageAttachment, List<AclItem> recipients, string docTitle)
        {
            return new InternalDocument(_configuration, _userId)
            {
                Id = docTitle,
                Title = messageAttachment.FileName,
                FileName = messageAttachment.FileName,
                FileSize = messageAttachment.Content.LongLength,
                FileBytes = messageAttachment.Content,
                AclList = recipients,
                OriginalLocation = docTitle,
                StreamType = DocumentLocationType.GCalendar,
                FolderNames = string.IsNullOrEmpty(this._configuration.MigrateGoogleAppointmentAttachmentsFolder)
                    ? null
                    : new List<string> { this._configuration.MigrateGoogleAppointmentAttachmentsFolder }
            };
        }

        /// <summary>
        /// Splits the batch by event shape. Simple events go through the batched SendEvents, or
        /// through one-by-one sends when UseAlternateCalendarImport is on. Events with exception
        /// occurrences or explicit dates always go one by one. All results are then processed
        /// together.
        /// </summary>
        private void SendBatchAppointments(List<GoogleAppointment> batchAppointments, IDbAccess localAppointmentsTable, 
            IUserStatistics statistics, string calendarId, long serializedJsonLength)
        {
            _logger.Debug("Sending batch of size {AppointmentsCount}, to Calendar: {CalendarId}", batchAppointments.Count, calendarId);

            List<BatchResult> resultItems = new List<BatchResult>();

            if (_configuration.UseAlternateCalendarImport)
            {
                resultItems.AddRange(this.SendTranslatedEvents(batchAppointments.Where(a => MigratedWithAltImport(a)).ToList(), calendarId, true));
            }
            else
            {
                resultItems.AddRange(this.SendEvents(batchAppointments.Where(a => MigratedWithAltImport(a)).ToList(), calendarId));
            }
            
            resultItems.AddRange(this.SendTranslatedEvents(batchAppointments.Where(a => !MigratedWithAltImport(a)).ToList(), calendarId, false));

            ItemResultsHelper.ProcessResults(
                _configuration, 
                localAppointmentsTable, 
                statistics,
                resultItems.ToArray(), 
                MessageType.Item,
                new IImportMessage[]
                {
                    new ImportMessageBase(resultItems.First().Id, serializedJsonLength)
                }, 
                _userId, true, false);
        }

        /// <summary>
        /// Decides whether an event can take the simple path. ["RRULE:FREQ=WEEKLY"] gives true,
        /// ["RRULE:FREQ=WEEKLY","EXDATE:..."] gives false, and any event with exception events
        /// gives false.
        /// </summary>
        private bool MigratedWithAltImport(GoogleAppointment appointment)
        {
            if (appointment.GetExceptionEvents() != null && appointment.GetExceptionEvents().Count > 0)
            {
                return false;
            }
            
            var recurrences = appointment.GetGoogleEvent().Recurrence;

            if (recurrences == null || recurrences.Count == 0)
            {
                return true;
            }

            if (recurrences.Count(d => d.StartsWith("RDATE") || d.StartsWith("EXDATE") || d.StartsWith("EXCEPTIONPAIR")) > 0)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Builds one HTTP batch holding an import or update per event. Per-event outcomes are
        /// collected by callbacks into processedResults, together with results for events found to
        /// exist already.
        /// </summary>
        private BatchResult[] SendEvents(List<GoogleAppointment> appointments, string calendarId)
        {
            if (appointments.Count == 0)
            {
                return Array.Empty<BatchResult>();
            }

            var processedResults = new List<BatchResult>();
            var eventsToSend = new List<GoogleAppointment>();
            
            foreach (var appointment in appointments)
            {
                // Events for which an existing-event result is returned are reported with that
                // result and left out of the batch.
                var batchResult = GetBatchResultIfAlreadyExists(calendarId, appointment);
                if (batchResult != null) 
                {
                    processedResults.Add(batchResult);
                }
                else
                {
                    eventsToSend.Add(appointment);
                }
            }

            // When every event already exists there is no batch to send.
            if (eventsToSend.Count == 0)
            {
                return processedResults.ToArray();
            }

            var request = new BatchRequest(_googleCalendarServiceFactory.Calendar(_googleAdmin, false), "https://www.googleapis.com/batch/calendar/v3");

            foreach (var appointment in eventsToSend)
            {
                SanitizeEventForMigration(calendarId, appointment);
                
                ClientServiceRequest<Event> apptRequest = null;
                var evt = appointment.GetGoogleEvent();

                // A cancelled event is revived only when the cached copy has the same iCalUID. A
                // different iCalUID leads to a fresh import.
                var isExistingCancelledIcalEvent = _cancelledExistingAppointments.ContainsKey(appointment.GetEntryId()) &&
                                                    _cancelledExistingAppointments[appointment.GetEntryId()].ICalUID == evt.ICalUID;
                
                if (isExistingCancelledIcalEvent)
                {
                    evt.Status = "confirmed";
                    evt.Id = _cancelledExistingAppointments[appointment.GetEntryId()].Id;
                    // The update reuses the cancelled event's id and sets a sequence value: the
                    // cached one when present, otherwise 1.
                    if (_cancelledExistingAppointments[appointment.GetEntryId()].Sequence.HasValue)
                    {
                        evt.Sequence = _cancelledExistingAppointments[appointment.GetEntryId()].Sequence++;
                    }
                    else
                    {
                        evt.Sequence = 1;
                    }

                    var update = _googleCalendarServiceFactory.Calendar(_googleAdmin, false).Events.Update(evt,
                        calendarId, _cancelledExistingAppointments[appointment.GetEntryId()].Id);
                    // The ETag is ignored and notifications are suppressed, so attendees receive
                    // no mail for migrated changes.
                    update.ETagAction = ETagAction.Ignore;
                    update.SendNotifications = false;
                    update.SendUpdates = EventsResource.UpdateRequest.SendUpdatesEnum.None;
                    update.SupportsAttachments = true;
                    apptRequest = update;
                }
                else
                {
                    // Events.Import is used for new events. Conference data version 1 is requested
                    // only when the event carries conference data, so that data is sent with the
                    // request.
                    var import = _googleCalendarServiceFactory.Calendar(_googleAdmin, false).Events.Import(evt, calendarId);
                    import.ETagAction = ETagAction.Ignore;
                    import.SupportsAttachments = true;
                    if (evt.ConferenceData != null)
                    {
                        import.ConferenceDataVersion = 1;
                    }

                    apptRequest = import;
                }

                // The callback index is the sub-request's position, which matches the order of
                // eventsToSend, so it selects the appointment for each response.
                request.Queue<Event>(apptRequest, (gc, er, i, hrm) => this.OnSendBatchAppointmentsResponse(gc, er, i, hrm, calendarId, eventsToSend, processedResults));
            }

            // The retry executer repeats SendBatchRequest. On success the accumulated result list
            // is returned.
            return this._retryExecuter.Execute(() => this.SendBatchRequest(request, processedResults), "SendBatchAppointments");
        }

        /// <summary>
        /// Waits for the batch to finish. Wait wraps faults in an AggregateException, hence the
        /// inner-exception check.
        /// </summary>
        private BatchResult[] SendBatchRequest(BatchRequest request, List<BatchResult> batchResults)
        {
            try
            {
                request.ExecuteAsync().Wait();
                return batchResults.ToArray();
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null && ex.InnerException is GoogleApiException)
                {
                    // Google API errors go through the shared handler and are rethrown for the
                    // retry executer. Every other failure becomes non-retryable.
                    GoogleErrorHandler.HandleGoogleApiException(this._configuration, ex.InnerException, null, ReturnBehaviour.Default, null, null);
                    throw; 
                }
                else
                {
                    throw new NonRetryableException("Unable to execute Send Batch Appointments", ex);
                }
            }
        }

        /// <summary>
        /// Turns one batch sub-response into a result for that appointment. A 200 is counted as
        /// created. A 400, 403, 500 or 503 re-tries the event through GetAppointmentResultItem. Any
        /// other status is recorded as 500 with the error message.
        /// </summary>
        private void OnSendBatchAppointmentsResponse(Event content, RequestError error, int index, HttpResponseMessage message, string calendarId, List<GoogleAppointment> appointments, List<BatchResult> resultList)
        {
            var resultItem = new BatchResult
            {
                Id = appointments[index].GetEntryId()
            };
            switch (message.StatusCode)
            {
                case HttpStatusCode.OK:
                    _logger.Debug("Appointment: {ResultId} (batch) imported successfully", resultItem.Id);
                    resultItem.Code = (int) HttpStatusCode.OK;
                    resultItem.Reason = "Created";
                    break;
                case HttpStatusCode.BadRequest:
                case HttpStatusCode.Forbidden:
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.ServiceUnavailable:
                    resultItem = this.GetAppointmentResultItem(calendarId, appointments[index], resultItem, true, false);
                    break;
                default:
                    _logger.Warn("Appointment: {ResultId} (batch) failed: {ErrorMessage}", resultItem.Id, error.Message);
                    resultItem.Code = (int) HttpStatusCode.InternalServerError;
                    resultItem.Reason = error.Message;
                    break;
            }

            resultList.Add(resultItem);
        }

        /// <summary>
        /// Sends each event on its own through GetAppointmentResultItem. The flag tells that method
        /// which import path the event is on.
        /// </summary>
        private BatchResult[] SendTranslatedEvents(List<GoogleAppointment> appointments, string calendarId, bool isAlternateImport)
        {
            if (appointments.Count == 0)
            {
                return new BatchResult[0];
            }

            var processedResults = new List<BatchResult>();

            foreach (var appointment in appointments)
            {
                var result = new BatchResult();
                result.Id = appointment.GetEntryId();
                result = this.GetAppointmentResultItem(calendarId, appointment, result, isAlternateImport, true);
                processedResults.Add(result);
            }

            return processedResults.ToArray();
        }

        /// <summary>
        /// For example, calendar "cal1" and iCalUID "uid-42" give "cal1|uid-42".
        /// </summary>
        private static string BuildIcalKey(string calendarId, string iCalUid)
        {
            return $"{calendarId}|{iCalUid}";
        }

        /// <summary>
        /// Looks up live events with the given iCalUID, reading a single page of up to 25. It
        /// prefers an event without RecurringEventId, meaning a single event or series master, and
        /// otherwise takes the first instance.
        /// </summary>
        private Event FindEventByICalUid(CalendarService service, string calendarId, string iCalUid)
        {
            var request = service.Events.List(calendarId);
            request.ICalUID = iCalUid;
            request.ShowDeleted = false;
            request.MaxResults = 25;

            var events = request.ExecuteWithRetry(_configuration);

            if (events?.Items == null || events.Items.Count == 0)
            {
                return null;
            }

            return events.Items.FirstOrDefault(e => string.IsNullOrEmpty(e.RecurringEventId)) ?? events.Items[0];
        }

        /// <summary>
        /// Single-event counterpart of the batch path. A cached cancelled event with the same
        /// origin id is patched back to confirmed without comparing iCalUIDs. Otherwise the event
        /// is imported.
        /// </summary>
        private Event SendEvent(string calendarId, GoogleAppointment appointment)
        {
            SanitizeEventForMigration(calendarId, appointment);

            if (_cancelledExistingAppointments.TryGetValue(appointment.GetEntryId(), out var existingEvt))
            {
                appointment.GetGoogleEvent().Status = "confirmed";
                var update = _googleCalendarServiceFactory.Calendar(_googleAdmin, false).Events.Patch(appointment.GetGoogleEvent(), calendarId, existingEvt.Id);
                update.SendNotifications = false;
                update.SendUpdates = EventsResource.PatchRequest.SendUpdatesEnum.None;
                return update.ExecuteWithRetry(_configuration);
            }

            var import = _googleCalendarServiceFactory.Calendar(_googleAdmin, false).Events.Import(appointment.GetGoogleEvent(), calendarId);
            import.SupportsAttachments = true;
            if (appointment.GetGoogleEvent().ConferenceData != null)
            {
                import.ConferenceDataVersion = 1;
            }

            return import.ExecuteWithRetry(_configuration);
        }

        /// <summary>
        /// Prefers the source calendar id for selecting rows and falls back to the calendar name
        /// only when there is no source id.
        /// </summary>
        private TableEntry[] GetTableRows(string calendarName, string calendarSourceId, IDbAccess localAppointmentsTable)
        {
            if (!string.IsNullOrEmpty(calendarSourceId))
            {
                _logger.Trace("Using calendarSourceId to retrieve appointments {calendarSourceId}", calendarSourceId);
                return localAppointmentsTable.GetEntries("UserId", _userId, "CalendarSourceId", calendarSourceId);
            }

            _logger.Trace("Using CalendarName to retrieve appointments {CalendarName}", calendarName);
            return localAppointmentsTable.GetEntries("UserId", _userId, "CalendarName", calendarName);
        }
    }
}
