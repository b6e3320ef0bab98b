/*
 * Reads a user's calendars and events from Microsoft Graph and writes them out as internal
 * calendar containers and appointment records, saving a per-item result alongside. SetUser must
 * run first, because every later Graph call uses the user id it resolves. Export then saves one
 * container per cached calendar, fetches each calendar's events in a window from 18 months back to
 * 18 months ahead, and converts and saves every event. Finally it hands over to the import monitor
 * and, when present, the orchestrator for delta tokens. Processed ids, permissions collected while
 * building containers, and per-calendar cancelled occurrences live in instance fields, and none of
 * them is cleared between Export calls.
 */
using System.Net;
using System.Text;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;

using Microsoft.Graph.Models;
using Sensitivity = Microsoft.Graph.Models.Sensitivity;

using NLog;

namespace MelveVia.Migrate.Migration.Microsoft;

/// <summary>
/// Exports calendar data from Microsoft 365/Exchange Online mailboxes to standardized InternalAppointment format.
/// Handles calendar events, recurring meetings, attendee information, and time zone conversions.
/// </summary>
internal sealed partial class CalendarExporter : ItemExporterBase
{
    /// <summary>
    /// One named logger shared by every instance of the exporter.
    /// </summary>
    static readonly Logger _logger = LogManager.GetLogger(nameof(CalendarExporter));

    /// <summary>
    /// Supplies the cached calendar map that both the container pass and the event pass iterate.
    /// Both loops read Calendars without a null check, so it must be loaded before Export runs.
    /// </summary>
    private readonly MsGraphCalendarHelper _calendars;
    /// <summary>
    /// Optional. When it is null, ResolveCategory passes no category list and a "not loaded" flag
    /// to the resolver.
    /// </summary>
    private readonly MsGraphCategoryHelper? _categoryHelper;
    private readonly IFailedItemManager _failedItemManager;
    private readonly IGraphService _graphService;
    private readonly IImportMonitor _importMonitor;
    /// <summary>
    /// Optional. When it is null, the delta-token capture step after the event export is skipped.
    /// </summary>
    private readonly IInitialMigrationOrchestrator? _orchestrator;

    /// <summary>
    /// Graph user id resolved by SetUser. It stays null until SetUser succeeds, and it is passed as
    /// the user to every Graph call below.
    /// </summary>
    private string? v2BridgeUserId;

    /// <summary>
    /// Translates a display category name to a <see cref="ColoredCategory"/> using the effective category definitions.
    /// Logs at <c>Debug</c> level when the name is not found so unresolved names are traceable in the debug log.
    /// </summary>
    private ColoredCategory ResolveCategory(string categoryName)
    {
        // When the category helper is absent, the resolver receives a null category list and false
        // for the loaded flag. It must then resolve the name without any master category data.
        ColoredCategory result = CalendarCategoryColorResolver.Resolve(
            categoryName,
            _categoryHelper?.Categories,
            _categoryHelper?.CategoriesLoaded ?? false);
        // The resolver's ColorIndex is only logged, not acted on: -2 is logged as a name missing
        // from the master categories, any other negative value as a name with no colored variant,
        // and non-negative indices pass through silently.
        if (result.ColorIndex == -2)
        {
            _logger.Debug("Master category not found for '{CategoryName}' — resolved as CATEGORY_NEW_NO_COLOR", categoryName);
        }
        else if (result.ColorIndex < 0)
        {
            _logger.Debug("Name-only category '{CategoryName}' — no colored variant found, treating as CATEGORY_NO_COLOR", categoryName);
        }
        return result;
    }

    // Tracks event result IDs already processed in this run so the same event is not exported twice.
    private readonly HashSet<string> _processedCalendarEventIds = new();

    /// <summary>
    /// Serialized permission pairs per Graph calendar ID, collected while creating the calendar containers
    /// and handed to the orchestrator when capturing calendar delta tokens.
    /// </summary>
    private readonly Dictionary<string, string> _calendarPermissionsByCalendarId = new();

    /// <summary>
    /// Cancelled occurrences per series master ID, loaded per calendar before its events are processed.
    /// </summary>
    private IDictionary<string, IList<string>> _cancelledOccurrencesBySeriesMasterId = new Dictionary<string, IList<string>>();

    /// <summary>
    /// Only graphService, configuration, user, importMonitor and failedItemManager are checked for
    /// null. The calendars argument is stored as given. The two optional arguments switch off
    /// delta-token capture and category lookup when they are null.
    /// </summary>
    public CalendarExporter(
        Configuration configuration,
        IGraphService graphService,
        UserConfiguration user,
        IImportMonitor importMonitor,
        IFailedItemManager failedItemManager,
        MsGraphCalendarHelper calendars,
        IInitialMigrationOrchestrator? orchestrator = null,
        MsGraphCategoryHelper? categoryHelper = null)
        : base(configuration, user.ImportName)
    {
        ThrowIf.Argument.IsNull(graphService, nameof(graphService));
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(user, nameof(user));
        ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));
        ThrowIf.Argument.IsNull(failedItemManager, nameof(failedItemManager));

        this._configuration = configuration;
        this._graphService = graphService;
        this._user = user;
        this._importMonitor = importMonitor;
        this._failedItemManager = failedItemManager;
        this._calendars = calendars;
        this._orchestrator = orchestrator;
        this._categoryHelper = categoryHelper;
    }

    /// <summary>
    /// Must be called before Export. A value that fails email validation is first turned into an
    /// address by the helper, using the configured export domain. For example, a bare name such as
    /// "user1" becomes an address built by the helper rather than being looked up as is.
    /// </summary>
    public void SetUser(string emailAddress)
    {
        if (!StringUtil.IsValidEmail(emailAddress))
        {
            emailAddress = AsUserEmailHelper.ImportExportAsEmailAddress(emailAddress, _configuration.ExportDomain, false);
        }

        // A missing user and a user with an empty Id both lead to the exception below. An
        // exception thrown by GetUser itself propagates unchanged.
        v2BridgeUserId = _graphService.Users.GetUser(emailAddress, -1)?.Id;
        if (string.IsNullOrEmpty(v2BridgeUserId))
        {
            throw new InvalidOperationException($"Unable to get Graph UserId for '{emailAddress}'.");
        }

        // Logging only. The null-conditional access lets SetUser run even when no calendar helper
        // or no calendar map is present.
        if (_calendars?.Calendars != null)
        {
            _logger.Debug("Calendars available: {Count} count (cached for performance): UserId={UserId}", _calendars.Calendars.Count, v2BridgeUserId);
        }
        else
        {
            _logger.Debug("Calendars will be migrated from: UserId={UserId}", v2BridgeUserId);
        }
    }

    /// <summary>
    /// Blocks the caller until the whole asynchronous migration finishes. No cancellation can be
    /// requested, because the token passed is always None.
    /// </summary>
    public void Export(IUserStatistics userStatistics) =>
        TaskHelper.ExecuteSyncTask(() => MigrateCalendarItemsAsync(userStatistics, CancellationToken.None));

    /// <summary>
    /// Two-pass approach: (1) create empty container items for every user calendar (including the
    /// default "Calendar"), then (2) export events into each calendar's container.
    /// </summary>
    private async Task MigrateCalendarItemsAsync(IUserStatistics userStatistics, CancellationToken cancellationToken)
    {
        _logger.Info("Starting calendar migration for user {User}", v2BridgeUserId);

        // The window is computed once here, in UTC, and shared by the event fetch and the
        // delta-token capture, so both cover the same 36 months centred on the start of the run.
        DateTime dateFrom = DateTime.UtcNow.AddMonths(-18);
        DateTime dateTo   = DateTime.UtcNow.AddMonths(18);

        try
        {
            // The order matters. Containers are created first, so every calendar exists before its
            // events are saved and the permissions map is filled before delta capture reads it. A
            // container failure is rethrown, which means no events are exported at all.
            await CreateCalendarContainersAsync(userStatistics, cancellationToken);
            await MigrateCalendarItemsForDateRangeAsync(userStatistics, dateFrom, dateTo, cancellationToken);

            if (_importMonitor != null)
            {
                _logger.Debug("Processing calendar delta tokens for post-switch sync");
                // Runs only after every calendar's events have been attempted, including calendars
                // whose export failed and was logged.
                _importMonitor.ProcessCalendar(userStatistics);
            }

            // Capture per-calendar Graph deltaLinks for the incremental sync phase.
            // Only runs when the orchestrator is active and the calendar helper has loaded calendar metadata.
            if (_orchestrator != null && _calendars?.Calendars != null)
            {
                _logger.Info("Capturing calendar delta tokens for incremental sync: UserId={UserId}", v2BridgeUserId);
                // Hands over the permissions collected during container creation. That map is
                // filled only when ACL migration and co-existence mode are both on; otherwise an
                // empty dictionary is passed.
                await _orchestrator.CaptureCalendarDeltaTokensAsync(
                    v2BridgeUserId, _calendars.Calendars, dateFrom, dateTo,
                    _calendarPermissionsByCalendarId, cancellationToken);
            }

            _logger.Info("Calendar migration completed for user {User}", v2BridgeUserId);
        }
        catch (Exception ex)
        {
            // Logs the failure with the user id, then rethrows it unchanged, so Export's caller
            // sees the original exception.
            _logger.Error(ex, "Calendar migration failed for user {User}", v2BridgeUserId);
            throw;
        }
    }

    /// <summary>
    /// Enumerates all user calendars (including the default "Calendar"), saves an empty
    /// InternalCalendar container for each, and optionally exports its permissions.
    /// </summary>
    private async Task CreateCalendarContainersAsync(IUserStatistics userStatistics, CancellationToken cancellationToken)
    {
        _logger.Debug("Creating calendar containers: UserId={UserId}", v2BridgeUserId);

        // Unlike the event pass, a failure for one calendar here is rethrown from the catch below.
        // That stops the remaining calendars and the whole migration.
        foreach (KeyValuePair<string, Calendar> entry in _calendars.Calendars)
        {
            Calendar graphCal = entry.Value;

            try
            {
                // A fresh container is built for each Graph calendar. SourceId keeps the Graph
                // calendar id, and Id and Name are chosen below.
                InternalCalendar internalCalendar = new(_configuration, _user.ImportName);
                internalCalendar.UserId = _user.ImportName;
                internalCalendar.SourceId = graphCal.Id;

                // Populate tzid from the Graph calendar's AdditionalData when present.
                if (graphCal.AdditionalData?.TryGetValue("tzid", out object? tzIdObj) == true
                    && tzIdObj is string grapheCalTzId)
                {
                    // The tzid is set only when AdditionalData holds a string under "tzid". A
                    // missing key or a non-string value leaves TzId at its default.
                    internalCalendar.TzId = grapheCalTzId;
                }

                if (graphCal.IsDefaultCalendar == true)
                {
                    internalCalendar.Id = $"{_user.ImportName}@{_configuration.ImportDomain}";
                    // This naming must stay in step with ExportCalendarName, which supplies each
                    // event's CalendarName. Events find their container only if both pick the same
                    // name.
                    if (_configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(_configuration.Deprovisioning.OfficeCalendarFolderName))
                    {
                        internalCalendar.Name = _configuration.Deprovisioning.OfficeCalendarFolderName;
                        _logger.Debug("Using OfficeCalendarFolderName for default calendar: {FolderName}", _configuration.Deprovisioning.OfficeCalendarFolderName);
                    }
                    else
                    {
                        internalCalendar.Name = InternalCalendar.MAIN_CALENDAR;
                    }
                }
                else
                {
                    internalCalendar.Id = graphCal.Name!;
                    internalCalendar.Name = graphCal.Name!;
                }

                if (_configuration.MigrateCalendarACLs)
                {
                    try
                    {
                        // A failed permission fetch is caught below and logged as a warning. The
                        // container is still saved, just without SharedUsers.
                        List<CalendarPermission>? permissions = await _graphService.Calendar.GetCalendarPermissionsAsync(v2BridgeUserId, graphCal.Id!, cancellationToken);

                        // A null or empty permission list leaves SharedUsers unset and adds
                        // nothing to the co-existence map.
                        if (permissions != null && permissions.Count > 0)
                        {
                            internalCalendar.SharedUsers = ExportCalendarPermissions(permissions);
                            _logger.Debug("Found {Count} permissions for calendar: CalendarName={CalendarName}", permissions.Count, graphCal.Name);

                            if (_configuration.IsCoop)
                            {
                                // This list is built independently of ExportCalendarPermissions.
                                // It keeps every entry with a non-blank address, with no email
                                // validation and no role filter. Each role is written as its enum
                                // name, or "unknown" when the role is missing.
                                List<EmailRolePair<string, string>> coopPermissions = permissions
                                    .Where(p => p.EmailAddress?.Address != null && !string.IsNullOrWhiteSpace(p.EmailAddress.Address))
                                    .Select(p => new EmailRolePair<string, string>(
                                        p.EmailAddress!.Address!,
                                        p.Role?.ToString() ?? "unknown"))
                                    .ToList();

                                if (coopPermissions.Count > 0)
                                {
                                    // The list is stored as a JSON array of email/role pairs,
                                    // keyed by Graph calendar id. It is written only when at least
                                    // one pair survived the filter.
                                    _calendarPermissionsByCalendarId[graphCal.Id!] =
                                        System.Text.Json.JsonSerializer.Serialize(coopPermissions);
                                }
                            }
                        }
                    }
                    catch (Exception permEx)
                    {
                        _logger.Warn(permEx, "Could not export permissions for calendar '{CalendarName}'; passive non-fatal.", graphCal.Id);
                    }
                }

                // Saved after the permission step, so any SharedUsers set above are persisted with
                // the container.
                internalCalendar.Save();
                _logger.Debug("Saved empty calendar container: CalendarName={CalendarName}", graphCal.Name);

                if (_configuration.IsCoop)
                {
                    // In co-existence mode, a success result is recorded under the id returned by
                    // BuildCalendarContainerResultId for this calendar and user.
                    ItemResult.SaveCalendarContainerSuccess(
                        _configuration,
                        userStatistics,
                        ItemResult.BuildCalendarContainerResultId(graphCal.Id!, _user.ImportName),
                        _user.ImportName,
                        internalCalendar.Name,
                        "Calendar container",
                        $"Graph ID: {graphCal.Id}");
                }
            }
            catch (Exception ex)
            {
                // Logs the failure and, in co-existence mode, records an error result under the
                // same container result id. A failure while recording that result is only warned
                // about, so it cannot replace the original exception, which is then rethrown.
                _logger.Error(ex, "Failed to create calendar container: CalendarName={CalendarName}", graphCal.Name);

                if (_configuration.IsCoop)
                {
                    try
                    {
                        ItemResult.SaveCalendarError(_configuration, userStatistics, _user.ImportName,
                            $"Calendar container creation failed for calendar {graphCal.Name}", ex, null,
                            ItemResult.BuildCalendarContainerResultId(graphCal.Id!, _user.ImportName));
                    }
                    catch (Exception saveEx)
                    {
                        _logger.Warn(saveEx, "Failed to record calendar container error result: CalendarName={CalendarName}", graphCal.Name);
                    }
                }

                throw;
            }
        }

        _logger.Info("Calendar container creation completed: Calendars={Count}", _calendars.Calendars.Count);
    }

    /// <summary>Fetches Graph events for a date range across all cached calendars and exports each one.</summary>
    private async Task MigrateCalendarItemsForDateRangeAsync(IUserStatistics userStatistics, DateTime dateFrom, DateTime dateTo, CancellationToken cancellationToken)
    {
        _logger.Debug("Fetching calendar events: UserId={UserId}", v2BridgeUserId);

        // Each calendar is handled on its own here. A failure is logged by the outer catch and the
        // loop moves on to the next calendar.
        foreach (KeyValuePair<string, Calendar> entry in _calendars.Calendars)
        {
            Calendar cal = entry.Value;

            try
            {
                _logger.Debug("Querying calendar '{CalendarName}' ({CalendarId})", cal.Name, cal.Id);

                // Graph returns only these properties. Any Event property that the conversion or
                // recurrence code reads must be listed here, or it will arrive unset.
                List<string> eventSelect = new()
                {
                    "id", "subject", "body",
                    "start", "end", "isAllDay",
                    "location", "organizer", "attendees",
                    "recurrence", "originalStartTimeZone",
                    "categories", "isReminderOn", "reminderMinutesBeforeStart",
                    "sensitivity", "showAs", "iCalUId", "responseStatus"
                };

                var result = await _graphService.Events.GetCalendarEventsAsync(
                    v2BridgeUserId, cal.Id!, dateFrom, dateTo, eventSelect, cancellationToken);

                _logger.Debug("Retrieved {Count} events from '{CalendarName}'", result.Count, cal.Name);

                // Reset for every calendar before the lookup. If the lookup fails, events then see
                // an empty map rather than the previous calendar's cancelled occurrences.
                // BuildExceptionPairs reads this field while the events below are processed.
                _cancelledOccurrencesBySeriesMasterId = new Dictionary<string, IList<string>>();
                try
                {
                    // Series masters are the events whose Recurrence is set and that have an id.
                    // Only these ids are sent to the batch lookup.
                    List<string> seriesMasterIds = result
                        .Where(e => e.Recurrence != null && !string.IsNullOrEmpty(e.Id))
                        .Select(e => e.Id!)
                        .ToList();

                    if (seriesMasterIds.Count > 0)
                    {
                        // A failure for a single master is reported through the callback and
                        // logged as a warning. A failure of the whole batch is caught below,
                        // leaving the empty map, and the events are still processed.
                        _cancelledOccurrencesBySeriesMasterId = TaskHelper.ExecuteSyncTask(() =>
                            _graphService.Events.GetCancelledOccurrencesBatchAsync(
                                v2BridgeUserId,
                                seriesMasterIds,
                                (eventId, fetchEx) => _logger.Warn(fetchEx, "Could not fetch cancelled occurrences for series master '{EventId}'", eventId),
                                default));
                    }
                }
                catch (Exception cancelledEx)
                {
                    _logger.Error(cancelledEx, "Could not fetch cancelled occurrences for calendar '{CalendarName}'; may be missing cancelled items.", cal.Name);
                }

                foreach (Event evt in result)
                {
                    // Events are processed one at a time, in the order Graph returned them. An
                    // exception escaping here skips the calendar's remaining events.
                    ProcessCalendarItem(evt, userStatistics, cal, dateFrom, dateTo);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to migrate events for calendar '{CalendarName}'", cal.Name);
            }
        }

        _logger.Info("Calendar events migration completed: UserId={UserId}", v2BridgeUserId);
    }

    private void ProcessCalendarItem(Event evt, IUserStatistics userStatistics, Calendar calendar, DateTime dateFrom, DateTime dateTo)
    {
        // The key is "graphEventId@importName", so an event "evt-1" for user "target_user1" gets
        // "evt-1@target_user1". The same key is used for the history check, the in-run duplicate
        // set, the tracking result and the appointment Id.
        string humanReadableId = GenerateCalendarEventId(evt.Id!, _user.ImportName);

        _logger.Debug("Evaluating event for migration: {ItemId}", humanReadableId);

        if (humanReadableId == null)
        {
            _logger.Warn("Generated resultId is null, cannot save result");
            return;
        }

        // v3 centralized duplicate check
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _user.ImportName, humanReadableId))
        {
            // A history entry from an earlier run takes priority. An already-migrated result is
            // saved and the method returns without counting a success or a failure in the
            // statistics.
            _logger.Debug("V3 duplicate detected - skipping: {ItemId}", humanReadableId);
            ItemResult.SaveAlreadyMigratedResult(_configuration, userStatistics, humanReadableId,
                _user.ImportName, MessageType.Calendar, true, true,
                "Graph API - V3 history check");
            return;
        }

        // The tracking result is prepared here but saved only on the paths below. The in-run
        // duplicate path saves nothing.
        ItemResultExport trackingResult = new ItemResultExport(_configuration, _user.ImportName);
        trackingResult.Id = humanReadableId;
        trackingResult.UserId = _user.ImportName;
        trackingResult.DetailedType = MessageType.Calendar.ToString();

        // Prevent duplicate calendar items when Graph returns the same event more than once.
        if (!_processedCalendarEventIds.Add(humanReadableId))
        {
            // A repeat of the same key within this run returns without saving a result or changing
            // statistics. The key is added before conversion, so an event whose conversion fails
            // is also treated as processed if it comes again.
            _logger.Trace("Event already processed in this migration run — skipping duplicate: {ItemId}", humanReadableId);
            return;
        }

        // Isolate internalAppointment creation and saving so the catch block has a stable reference
        InternalAppointment? internalEvent;
        // This starts as true so that the existing-record path, which saves no appointment, still
        // saves the tracking result and counts a success.
        bool saveResult = true;

        try
        {
            if (HandleExportedItemReference(humanReadableId, _user.ImportName))
            {
                // An appointment with this Id already exists in the store. It is reported as
                // Created (201) without converting the event again.
                trackingResult.Code = (int)HttpStatusCode.Created;
                trackingResult.Reason = "Event resolved from existing database";
            }
            else
            {
                // A null result means the conversion threw and was logged inside. The failure is
                // counted and a 500 result is saved.
                internalEvent = ConvertEventToInternalAppointmentAsync(evt, calendar, dateFrom, dateTo);
                if (internalEvent == null)
                {
                    _logger.Warn("Event conversion returned null for: {EventId}", evt.Id);
                    userStatistics.AppointmentExportFailure++;

                    trackingResult.Code = (int)HttpStatusCode.InternalServerError;
                    trackingResult.Reason = "Event conversion failed";
                    trackingResult.Save(true);
                    return;
                }

                // Skip saving if event doesn't fall within configured date range
                if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, internalEvent))
                {
                    // An event outside the configured date range returns without any saved result
                    // or statistics change. Its key stays in the processed set.
                    _logger.Debug("Event is not in date range - not exporting: {EventId}", evt.Id);
                    return;
                }

                // Track InternalAppointment while we're still safely inside the try-block
                _appointmentMessage = internalEvent;
                // The appointment, message type, user and Graph id are stored in the inherited
                // fields before the save is attempted.
                _messageType = MessageType.Calendar;
                _userId = _user.ImportName;
                _messageId = evt.Id;

                trackingResult.Details = $"Calendar event: {internalEvent.Title}";

                // If Save returns false, neither the tracking result nor the statistics are
                // updated.
                saveResult = internalEvent.Save();
            }

            if (saveResult)
            {
                trackingResult.Save(true);
                userStatistics.AppointmentExportSuccess++;
            }
        }
        catch (Exception ex)
        {
            // Any exception from the existence check, the save or the tracking setup counts as a
            // failure and is saved as a 500 result with the exception message. If that save also
            // throws, the error reaches the calendar loop, which logs it and skips the calendar's
            // remaining events.
            userStatistics.AppointmentExportFailure++;
            trackingResult.Code = (int)HttpStatusCode.InternalServerError;
            trackingResult.Reason = ex.Message;
            trackingResult.Save(true);

            _logger.Warn("Failed to convert or save event to InternalAppointment: {ItemId}, Error: {Error}", humanReadableId, ex.Message);
        }
    }

    private bool HandleExportedItemReference(string humanReadableId, string importName)
    {
        // A probe appointment carrying only the Id is asked whether a stored record with that Id
        // exists. True means an earlier save already wrote it.
        InternalAppointment internalAppointment = new InternalAppointment(_configuration, importName);
        internalAppointment.Id = humanReadableId;
        return internalAppointment.Exists();
    }

    /// <summary>
    /// Converts a Graph Event to an InternalAppointment for the internal format.
    /// Handles conversion of all event data including timezones, recurring pattern calculations,
    /// attendee information, categories, and location.
    /// </summary>
    private InternalAppointment? ConvertEventToInternalAppointmentAsync(Event evt, Calendar graphCalendar, DateTime dateFrom, DateTime dateTo)
    {
        try
        {
            InternalAppointment internalEvent = new InternalAppointment(_configuration, _user.ImportName);

            // The Id uses the same formula as the result key, so the stored appointment and its
            // result share one id.
            internalEvent.Id = GenerateCalendarEventId(evt.Id!, _user.ImportName);
            internalEvent.CommonId = InternalAppointment.GetCommonId(_configuration, evt.ICalUId);
            internalEvent.CalendarName = ExportCalendarName(graphCalendar);
            // An empty or missing subject falls back to the Graph event id, so the title is not
            // blank when the event has an id.
            internalEvent.Title = !string.IsNullOrEmpty(evt.Subject) ? evt.Subject : evt.Id!;
            internalEvent.Location = evt.Location?.DisplayName;
            // A missing start or end becomes DateTime.MinValue in UTC. An unparseable value throws
            // FormatException, which the catch below turns into a null result.
            internalEvent.StartDate = ConvertGraphDateTime(evt.Start?.DateTime);
            internalEvent.EndDate = ConvertGraphDateTime(evt.End?.DateTime);

            // Organizer — name falls back to address when Graph omits name
            internalEvent.FromAddress = evt.Organizer?.EmailAddress?.Address;
            internalEvent.FromName = !string.IsNullOrEmpty(evt.Organizer?.EmailAddress?.Name)
                ? evt.Organizer.EmailAddress.Name
                : evt.Organizer?.EmailAddress?.Address;

            // A missing all-day flag is treated as false.
            internalEvent.AllDay = evt.IsAllDay ?? false;
            internalEvent.Private = ConvertSensitivityToPrivate(evt.Sensitivity);
            // Both values come from ShowAs. Tentative gives FreeBusyType.Tentative with ShowBusy
            // false. A missing ShowAs gives Busy with ShowBusy true, and WorkingElsewhere gives
            // OutOfOffice with ShowBusy true.
            internalEvent.FreeBusyType = ConvertShowAsToFreeBusyType(evt.ShowAs);
            internalEvent.ShowBusy = ConvertShowAsToShowBusy(evt.ShowAs);

            if (evt.Body != null && !string.IsNullOrEmpty(evt.Body.Content))
            {
                // HTML content goes to HtmlContent and any other content type to TextContent. An
                // empty body leaves both unset.
                if (evt.Body.ContentType == BodyType.Html)
                {
                    internalEvent.HtmlContent = evt.Body.Content;
                }
                else
                {
                    internalEvent.TextContent = evt.Body.Content;
                }
            }

            if (evt.Start?.TimeZone != null && !string.IsNullOrEmpty(evt.Start.TimeZone))
            {
                // The Graph start zone is kept unchanged as WindowsTzId. TzId is set only when
                // WindowsMap knows that zone, and the series resolver below may still replace it.
                internalEvent.WindowsTzId = evt.Start.TimeZone;
                if (TimeZoneUtil.WindowsMap.ContainsKey(internalEvent.WindowsTzId))
                {
                    internalEvent.TzId = TimeZoneUtil.WindowsMap[internalEvent.WindowsTzId];
                }

                // Format AllDay start/end date strings when timezone is present
                if (internalEvent.AllDay && evt.Start?.DateTime != null && evt.End?.DateTime != null)
                {
                    // These strings are set only when a start zone is present. The Graph values
                    // are parsed with DateTime.Parse and only the date part is kept, so a start at
                    // midnight on the 5th gives the 5th in yyyy-MM-dd form.
                    DateTime allDayStart = DateTime.Parse(evt.Start.DateTime);
                    DateTime allDayEnd = DateTime.Parse(evt.End.DateTime);
                    internalEvent.AllDayStartDateString = allDayStart.ToString("yyyy-MM-dd");
                    internalEvent.AllDayEndDateString = allDayEnd.ToString("yyyy-MM-dd");
                }
            }

            // Series timezone resolution (Graph triplet) and IANA→Windows fallback are in CalendarSeriesTimeZoneResolver.
            string? resolvedSeriesIana = CalendarSeriesTimeZoneResolver.Resolve(evt);
            // A zone from the series resolver overrides the one mapped above. When the resolver
            // finds none, a recurring event only logs a warning and keeps any earlier TzId.
            if (!string.IsNullOrEmpty(resolvedSeriesIana))
            {
                internalEvent.TzId = resolvedSeriesIana;
            }
            else if (evt.Recurrence?.Pattern != null)
            {
                _logger.Warn(
                    "Recurring event '{EventId}' has no resolvable timezone from Graph triplet (originalStartTzId={OriginalStartTz}, recurrenceRange.tzId={RecurrenceTz})",
                    evt.Id,
                    evt.OriginalStartTimeZone,
                    evt.Recurrence?.Range?.RecurrenceTimeZone);
            }

            // The user's own response decides Accepted. Accepted, Organizer and
            // TentativelyAccepted count as accepted, while Declined, None and NotResponded do not.
            if (evt.ResponseStatus?.Response is { } rsp)
            {
                switch (rsp)
                {
                    case ResponseType.Accepted:
                    case ResponseType.Organizer:
                    case ResponseType.TentativelyAccepted:
                        internalEvent.Accepted = true;
                        break;
                    default:
                        internalEvent.Accepted = false;
                        break;
                }
            }
            else
            {
                internalEvent.Accepted = true; // default: assume accepted
            }
            if (evt.Categories != null && evt.Categories.Any())
            {
                // Each category name is resolved through ResolveCategory, keeping Graph's order. A
                // missing or empty category list leaves Categories unset.
                internalEvent.Categories = evt.Categories.Select(ResolveCategory).ToList();
            }

            // A reminder is set only when it is switched on and a minute count is present.
            // Otherwise Reminder keeps its default.
            if (evt.IsReminderOn == true && evt.ReminderMinutesBeforeStart != null)
            {
                internalEvent.Reminder = true;
                internalEvent.ReminderTime = evt.ReminderMinutesBeforeStart.Value;
            }

            // Add attendees by their Graph attendee type
            if (evt.Attendees != null && evt.Attendees.Any())
            {
                // Attendees without an address are skipped. Types other than Resource, Required
                // and Optional, including a missing type, fall through the switch and are dropped.
                foreach (Attendee? attendee in evt.Attendees)
                {
                    if (attendee.EmailAddress?.Address == null)
                        continue;

                    // The address carries a ";n" suffix for the attendee's response, built by
                    // NormalizeAttendeeAddress.
                    string? addr = NormalizeAttendeeAddress(attendee);
                    switch (attendee.Type)
                    {
                        case AttendeeType.Resource:
                            internalEvent.AddResource(addr);
                            break;
                        case AttendeeType.Required:
                            internalEvent.AddTo(addr);
                            break;
                        case AttendeeType.Optional:
                            internalEvent.AddCc(addr);
                            break;
                    }
                }
            }

            // Build the recurrence rule for recurring events
            if (evt.Recurrence != null)
            {
                // This runs last, so StartDate, EndDate, AllDay and TzId are already set on the
                // appointment it receives. The call blocks until the rule text is built.
                internalEvent.RecurranceRule = TaskHelper.ExecuteSyncTask(() => BuildRecurrenceRuleAsync(evt, internalEvent, graphCalendar, dateFrom, dateTo));
            }

            return internalEvent;
        }
        catch (Exception ex)
        {
            // Any exception during conversion is logged and turned into null. ProcessCalendarItem
            // counts that as a failure and saves a 500 result.
            _logger.Error(ex, "Failed to convert event '{EventId}' to InternalEvent", evt.Id);
            return null;
        }
    }

    /// <summary>
    /// Parses a Graph date/time string as UTC. Empty values yield <see cref="DateTime.MinValue"/> in UTC.
    /// </summary>
    private static DateTime ConvertGraphDateTime(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);
        }

        // The same UTC parsing as the exception-pair builder is used. A value it rejects throws
        // FormatException, carrying the raw text.
        if (!CalendarExceptionPairBuilder.TryParseUtc(value, out DateTime parsed))
        {
            throw new FormatException($"Unable to parse Graph date/time '{value}'.");
        }

        return parsed;
    }

    /// <summary>
    /// Builds the exception pairs of a recurring event from its exception instances and the cancelled
    /// occurrences loaded for its series. Timezone resolution is delegated to
    /// <see cref="CalendarExceptionPairBuilder"/>.
    /// </summary>
    private string BuildExceptionPairs(Event seriesMaster, List<Event> exceptions, InternalAppointment internalEvent)
    {
        string? recurrenceTimeZone = seriesMaster.Recurrence?.Range?.RecurrenceTimeZone;
        string? startTimeZone = seriesMaster.Start?.TimeZone;

        // The cancelled occurrences are looked up by series master id, with a missing id mapped to
        // an empty key. When nothing is found, null is passed on to the builder.
        _cancelledOccurrencesBySeriesMasterId.TryGetValue(seriesMaster.Id ?? string.Empty, out IList<string>? cancelledOccurrences);

        // Both zones are passed to the builder, which resolves them. The warning callback logs
        // each failed pair with the series id.
        return CalendarExceptionPairBuilder.Build(
            exceptions,
            cancelledOccurrences,
            internalEvent.StartDate,
            recurrenceTimeZone,
            startTimeZone,
            internalEvent.AllDay,
            ex => _logger.Warn(ex, "Failed to build exception pair for recurring event '{EventId}'", seriesMaster.Id));
    }

    /// <summary>
    /// Builds the DTSTART/DTEND lines and the RRULE of a recurring event.
    /// Returns <c>null</c> when the event has no recurrence pattern.
    /// </summary>
    private string? CalculateRecurringPatternSupport(Event evt, InternalAppointment internalEvent)
    {
        try
        {
            if (evt.Recurrence?.Pattern == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();

            // Basic pattern info
            DateTime itemStart = internalEvent.StartDate;
            DateTime itemEnd   = internalEvent.EndDate;

            // All-day events write date-only DTSTART and DTEND with no conversion. Timed events
            // are converted with ToUniversalTime and written without a trailing Z. For a UTC start
            // at 09:30, the line reads DTSTART:yyyyMMddT093000 for that day.
            if (internalEvent.AllDay)
            {
                sb.AppendLine($"DTSTART:{itemStart:yyyyMMdd}");
                sb.AppendLine($"DTEND:{itemEnd:yyyyMMdd}");
            }
            else
            {
                sb.AppendLine($"DTSTART:{itemStart.ToUniversalTime():yyyyMMddTHHmmss}");
                sb.AppendLine($"DTEND:{itemEnd.ToUniversalTime():yyyyMMddTHHmmss}");
            }

            // The RRULE line is written only when the pattern converts, and the range is appended
            // to the same line. A bi-weekly Monday/Wednesday series of ten gives
            // "RRULE:FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,WE;COUNT=10". Without a rule, only the
            // DTSTART and DTEND lines are returned.
            string? recurrenceRule = ConvertRecurrencePattern(evt.Recurrence.Pattern);
            if (!string.IsNullOrEmpty(recurrenceRule))
            {
                sb.Append($"RRULE:{recurrenceRule}");

                string? rangeInfo = ConvertRecurrenceRange(evt.Recurrence.Range, internalEvent.AllDay);
                if (!string.IsNullOrEmpty(rangeInfo))
                {
                    sb.Append(rangeInfo);
                }

                sb.AppendLine();
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            // Any exception is logged and null is returned, so the event carries no pattern text.
            _logger.Error(ex, "Failed to calculate pattern support for recurring event '{EventId}'", evt.Id);
            return null;
        }
    }

    /// <summary>
    /// Converts Graph recurrence pattern to iCal RRULE components.
    /// </summary>
    private string? ConvertRecurrencePattern(RecurrencePattern? pattern)
    {
        if (pattern == null) return null;

        var patternParts = new List<string>();

        // Frequency
        string? freq = ConvertRecurrencePatternType(pattern.Type);
        // A pattern type with no FREQ mapping discards the whole rule, not just that one part.
        if (string.IsNullOrEmpty(freq)) return null;

        patternParts.Add($"FREQ={freq}");

        // Interval
        if (pattern.Interval.HasValue && pattern.Interval.Value > 1)
        {
            // An interval of 1, or no interval, is left out because 1 is the iCalendar default.
            patternParts.Add($"INTERVAL={pattern.Interval.Value}");
        }

        // Days of week (for weekly patterns)
        if (pattern.DaysOfWeek != null && pattern.DaysOfWeek.Any())
        {
            // The Graph day order is kept, so Monday and Wednesday give "MO,WE".
            string? days = string.Join(",", pattern.DaysOfWeek.Select(ConvertDayOfWeek));
            if (!string.IsNullOrEmpty(days))
            {
                patternParts.Add($"BYDAY={days}");
            }
        }

        // Day of month (for monthly patterns)
        if (pattern.DayOfMonth.HasValue && pattern.DayOfMonth.Value > 0)
        {
            // A day of month of zero or less, or a missing one, is left out, and the same applies
            // to the month below.
            patternParts.Add($"BYMONTHDAY={pattern.DayOfMonth.Value}");
        }

        // Month (for yearly patterns)
        if (pattern.Month.HasValue && pattern.Month.Value > 0)
        {
            patternParts.Add($"BYMONTH={pattern.Month.Value}");
        }

        // Week index (first, second, third, fourth, last)
        if (pattern.Index.HasValue
            && (pattern.Type == RecurrencePatternType.RelativeMonthly
                || pattern.Type == RecurrencePatternType.RelativeYearly
                || pattern.Index.Value != WeekIndex.First))
        {
            // Graph WeekIndex is 0-based (First=0). iCal BYSETPOS is 1-based; First=0 omits BYSETPOS only for non-relative patterns.
            int? weekNum = ConvertWeekIndexToIntegers(pattern.Index.Value);
            // For example, RelativeMonthly with Index Last gives BYSETPOS=-1, and RelativeMonthly
            // with First gives BYSETPOS=1. Weekly with First adds nothing, while Weekly with
            // Second adds BYSETPOS=2.
            if (weekNum.HasValue)
            {
                patternParts.Add($"BYSETPOS={weekNum.Value}");
            }
        }

        // The parts are joined in the order added. The second Tuesday of every month gives
        // "FREQ=MONTHLY;BYDAY=TU;BYSETPOS=2".
        return string.Join(";", patternParts);
    }

    /// <summary>
    /// Converts Graph recurrence range to iCal appointment COUNT or date range.
    /// For AllDay events, UNTIL dates are in local time (not UTC) to avoid ±1 day off-by-one errors.
    /// </summary>
    private string? ConvertRecurrenceRange(RecurrenceRange? range, bool isAllDay)
    {
        // Every non-null result starts with ";" so that the caller can append it directly to the
        // RRULE text.
        if (range == null) return null;

        switch (range.Type)
        {
            case RecurrenceRangeType.EndDate:
                // End by date
                if (range.EndDate != null)
                {
                    global::Microsoft.Kiota.Abstractions.Date graphEndDate = range.EndDate.Value;
                    // The Graph date becomes a DateTime with Unspecified kind and a time of
                    // midnight.
                    DateTime endDate = new DateTime(graphEndDate.Year, graphEndDate.Month, graphEndDate.Day);

                    if (isAllDay)
                    {
                        // AllDay events: keep as local-time date (no UTC conversion)
                        return $";UNTIL={endDate:yyyyMMdd}";
                    }
                    else
                    {
                        // Timed events: end of day in universal time
                        DateTime localEndOfDay = endDate.Date.AddDays(1).AddSeconds(-1);
                        // The end is 23:59:59 on the end date. Because the kind is Unspecified,
                        // ToUniversalTime treats it as host local time. On a host at UTC+2, end
                        // date D gives UNTIL=DT215959 on the same day D.
                        return $";UNTIL={localEndOfDay.ToUniversalTime():yyyyMMddTHHmmss}";
                    }
                }
                // An EndDate range without a date, like a Numbered range without a count below,
                // falls through to null. The rule is then written with no end.
                break;

            case RecurrenceRangeType.Numbered:
                // End after N occurrences
                if (range.NumberOfOccurrences.HasValue)
                {
                    // Ten occurrences give ";COUNT=10".
                    return $";COUNT={range.NumberOfOccurrences.Value}";
                }
                break;

            case RecurrenceRangeType.NoEnd:
                // No end date - infinite recurrence (no additional parameters)
                return null;
        }

        return null;
    }

    /// <summary>
    /// Converts Graph recurrence pattern type to iCal FREQ value.
    /// </summary>
    private string? ConvertRecurrencePatternType(RecurrencePatternType? type) => type switch
    {
        RecurrencePatternType.Daily            => "DAILY",
        RecurrencePatternType.Weekly           => "WEEKLY",
        RecurrencePatternType.AbsoluteMonthly  => "MONTHLY",
        RecurrencePatternType.RelativeMonthly  => "MONTHLY",
        RecurrencePatternType.AbsoluteYearly   => "YEARLY",
        RecurrencePatternType.RelativeYearly   => "YEARLY",
        _                                      => null,
    };

    /// <summary>
    /// Converts Graph day of week to iCal BYDAY value.
    /// </summary>
    private string? ConvertDayOfWeek(DayOfWeekObject? dayOfWeek) => dayOfWeek switch
    {
        DayOfWeekObject.Sunday    => "SU",
        DayOfWeekObject.Monday    => "MO",
        DayOfWeekObject.Tuesday   => "TU",
        DayOfWeekObject.Wednesday => "WE",
        DayOfWeekObject.Thursday  => "TH",
        DayOfWeekObject.Friday    => "FR",
        DayOfWeekObject.Saturday  => "SA",
        _                         => null,
    };

    /// <summary>
    /// Converts Graph week index to iCal BYSETPOS integer value.
    /// </summary>
    private int? ConvertWeekIndexToIntegers(WeekIndex weekIndex) => weekIndex switch
    {
        WeekIndex.First  =>  1,
        WeekIndex.Second =>  2,
        WeekIndex.Third  =>  3,
        WeekIndex.Fourth =>  4,
        WeekIndex.Last   => -1,
        _                => null,
    };

    /// <summary>
    /// Builds the result key for a calendar event from the Graph event ID and the user's import name.
    /// </summary>
    private string GenerateCalendarEventId(string graphEventId, string username) => $"{graphEventId}@{username}";

    /// <summary>
    /// Free/busy mapping: Free→Free, Tentative→Tentative, Busy/unknown→Busy, OOF/WorkingElsewhere→OutOfOffice.
    /// </summary>
    private FreeBusyType ConvertShowAsToFreeBusyType(FreeBusyStatus? showAs) => showAs switch
    {
        FreeBusyStatus.Free                                       => FreeBusyType.Free,
        FreeBusyStatus.Tentative                                  => FreeBusyType.Tentative,
        FreeBusyStatus.Busy                                       => FreeBusyType.Busy,
        FreeBusyStatus.Oof or FreeBusyStatus.WorkingElsewhere     => FreeBusyType.OutOfOffice,
        _                                                         => FreeBusyType.Busy,
    };

    /// <summary>
    /// Converts Outlook's <c>Sensitivity</c> enum to BLOB's <c>isPrivate</c> boolean.
    /// Returns <c>true</c> for Private or Confidential; <c>false</c> for Normal/unset.
    /// </summary>
    private bool ConvertSensitivityToPrivate(Sensitivity? sensitivity)
        => sensitivity is Sensitivity.Private or Sensitivity.Confidential;

    /// <summary>
    /// Converts free/busy status to ShowBusy boolean.
    /// </summary>
    private bool ConvertShowAsToShowBusy(FreeBusyStatus? showAs) => showAs switch
    {
        FreeBusyStatus.Free or FreeBusyStatus.Tentative => false,
        _                                               => true,
    };

    /// <summary>
    /// Normalizes an attendee address (lower-cased unless in co-existence mode) and appends the
    /// attendee's response as a ";"-separated suffix: 0 = accepted, 1 = declined, 3 = tentative.
    /// Returns <c>null</c> when the attendee has no address.
    /// </summary>
    private string? NormalizeAttendeeAddress(Attendee attendee)
    {
        string? address = attendee.EmailAddress?.Address;
        // An empty address yields null, and the caller passes that null on to the Add method.
        if (string.IsNullOrEmpty(address)) return null;

        if (!_configuration.IsCoop)
        {
            address = address.ToLowerInvariant();
        }

        // Other responses, such as None, Organizer or NotResponded, get no suffix, and the code 2
        // is never produced.
        if (attendee.Status?.Response is { } response)
        {
            switch (response)
            {
                case ResponseType.Accepted:
                    address = $"{address};0";
                    break;
                case ResponseType.Declined:
                    address = $"{address};1";
                    break;
                case ResponseType.TentativelyAccepted:
                    address = $"{address};3";
                    break;
            }
        }

        return address;
    }

    /// <summary>
    /// Gets display name for calendar folder mapping.
    /// </summary>
    private string ExportCalendarName(Calendar calendar)
    {
        // Graph API returns "Calendar" for default calendar
        if (calendar.IsDefaultCalendar == true)
        {
            // This must pick the same name that CreateCalendarContainersAsync gives the default
            // calendar's container, or events and container names will not match.
            if (_configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(_configuration.Deprovisioning.OfficeCalendarFolderName))
            {
                _logger.Debug("EXPORT: Using OfficeCalendarFolderName for default calendar: {FolderName}", _configuration.Deprovisioning.OfficeCalendarFolderName);
                return _configuration.Deprovisioning.OfficeCalendarFolderName;
            }
            return InternalCalendar.MAIN_CALENDAR;
        }

        // Secondary calendars use their Graph display name, the same value used as the container's
        // Id and Name.
        return calendar.Name!;
    }

    /// <summary>
    /// Converts Graph calendar permissions to SharedUser format with proper security masks and permission levels.
    /// Maps Graph calendar roles to Outlook rights.
    /// </summary>
    private List<string> ExportCalendarPermissions(List<CalendarPermission> permissions)
    {
        List<string> sharedUsers = new List<string>();

        foreach (CalendarPermission permission in permissions)
        {
            // Entries with a missing address, or one failing email validation, are dropped. The
            // co-existence JSON built in CreateCalendarContainersAsync still keeps such entries.
            if (permission.EmailAddress?.Address == null || !StringUtil.IsValidEmail(permission.EmailAddress.Address))
            {
                continue;
            }

            int securityMask = ConvertCalendarRoleToRights(permission.Role);

            // Entries whose mask is numerically below RIGHTS_READ are dropped. This includes a
            // missing role and None, which map to RIGHTS_NONE.
            if (securityMask >= InternalCalendar.RIGHTS_READ)
            {
                SharedUser sharedUser = new()
                {
                    EmailAddress = permission.EmailAddress.Address,
                    SecurityMask = securityMask
                };

                CalendarPermissionLevel? permissionLevel = ConvertCalendarRoleToPermissionLevel(permission.Role);
                if (permissionLevel != null)
                    sharedUser.PermissionLevel = (CalendarPermissionLevel)permissionLevel;

                _logger.Debug("Calendar permission: User='{User}', SecurityMask={Mask}, PermissionLevel={Level}",
                    sharedUser.EmailAddress, sharedUser.SecurityMask, sharedUser.PermissionLevel);

                // Each shared user is stored in the string form produced by SharedUser.ToString.
                sharedUsers.Add(sharedUser.ToString());
            }
        }

        return sharedUsers;
    }

    /// <summary>
    /// Converts Graph CalendarRoleType to Outlook security mask integer value.
    /// </summary>
    private int ConvertCalendarRoleToRights(CalendarRoleType? role) => role switch
    {
        null                           => InternalCalendar.RIGHTS_NONE,
        CalendarRoleType.None          => InternalCalendar.RIGHTS_NONE,
        CalendarRoleType.FreeBusyRead  => InternalCalendar.RIGHTS_FREE_BUSY,
        CalendarRoleType.LimitedRead   => InternalCalendar.RIGHTS_FREE_BUSY_DETAIL,
        CalendarRoleType.Read          => InternalCalendar.RIGHTS_READ,
        CalendarRoleType.Write         =>
            InternalCalendar.RIGHTS_READ | InternalCalendar.RIGHTS_ADD |
            InternalCalendar.RIGHTS_EDIT | InternalCalendar.RIGHTS_DELETE,
        _                              => InternalCalendar.RIGHTS_NONE,
    };

    /// <summary>
    /// Converts Graph CalendarRoleType to CalendarPermissionLevel enum.
    /// </summary>
    private CalendarPermissionLevel? ConvertCalendarRoleToPermissionLevel(CalendarRoleType? role) => role switch
    {
        null                           => CalendarPermissionLevel.None,
        CalendarRoleType.None          => CalendarPermissionLevel.None,
        CalendarRoleType.FreeBusyRead  => CalendarPermissionLevel.FreeBusyTime,
        CalendarRoleType.LimitedRead   => CalendarPermissionLevel.FreeBusyTimeSubject,
        CalendarRoleType.Read          => CalendarPermissionLevel.Reviewer,
        CalendarRoleType.Write         => CalendarPermissionLevel.Editor,
        _                              => CalendarPermissionLevel.Editor,
    };
}
