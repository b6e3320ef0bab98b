/*
 * Converts calendar events in both directions between the Google Calendar v3 Event model and the
 * migration's InternalAppointment model. ImportEvent reads a Google event into a new
 * InternalAppointment: its own fields first, then SetVisibilityViaExport, SetLocation,
 * SetReminders, SetDates and SetAttendees, then organizer, meeting-flag and color fallbacks.
 * CreateGoogleEvent goes the other way, filling a fresh Event with iCalUID, organizer, text,
 * dates, reminders, attendees, visibility, conference data, color and an origin-id private
 * property, and may re-key exception rows on resource calendars. The instance methods share the
 * appointment, internalAppointment and coop fields, so they only work after one of these two
 * static factories has set that state. Attendees travel between the two sides as "email:code"
 * strings, where codes 0 to 3 stand for accepted, declined, needsAction and tentative.
 */
using System.Text;
using Google.Apis.Calendar.v3.Data;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.Coop;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.MaaS.Interfaces;
using Google.GData.Client;
using Newtonsoft.Json;
using HttpUtility = Google.GData.Client.HttpUtility;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Common.DI;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;

/// <summary>
/// Instances come only from ImportEvent and CreateGoogleEvent through the private constructor,
/// which stores the configuration read by every instance method.
/// </summary>
internal sealed class GoogleAppointment : IGDataEntryHolder
{
    #region HelperMethods
    /// <summary>
    /// Resolves the mapper from the DI container on every call; used to map conference data in both
    /// directions.
    /// </summary>
    private static IMappingService GetMappingService()
    {
        return DIProvider.Resolve<IMappingService>();
    }
    #endregion

    private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("GoogleAppointment");

    /// <summary>
    /// Characters removed from the organizer display name by RemoveInvalidNameChars before it is
    /// written to Organizer.DisplayName.
    /// </summary>
    private static readonly char[] NameInvalidChars = { '.', ',', '[', ']', '<', '>', '\\', '@', ':', ';' };

    public static string CalendarIdKey = "CalendarId";

    /// <summary>
    /// The Google event being built on the CreateGoogleEvent path; SetFromAddress, CreateAttendee,
    /// SetAllDaySettings, SetReminders and SetVisibilityViaImport write into it and assume it is
    /// non-null. ImportEvent reads its event from a parameter instead.
    /// </summary>
    private Google.Apis.Calendar.v3.Data.Event appointment;
    private string entryId;
    /// <summary>
    /// Target of the import path; SetDates, SetAttendees, SetReminders, SetLocation and
    /// SetVisibilityViaExport write into it, so it must be set before they run.
    /// </summary>
    private InternalAppointment internalAppointment;
    private readonly Configuration configuration;
    /// <summary>
    /// The coop fields below are filled only when configuration.IsCoop in CreateGoogleEvent and are
    /// read only by ResolveCoopDestinationEmail.
    /// </summary>
    private string coopSourceEmail;
    private string coopDestEmail;
    private ICoopDestinationUserResolver coopDestinationResolver;
    private long coopTenantId;
    private string coopBackendServiceUrl;
    private List<GoogleAppointment> exceptionEvents;

    private GoogleAppointment(Configuration configuration)
    {
        this.configuration = configuration;
    }

    public InternalAppointment GetAppointment()
    {
        return internalAppointment;
    }
    public void SetAppointment(InternalAppointment value)
    {
        internalAppointment = value;
    }

    public Google.Apis.Calendar.v3.Data.Event GetGoogleEvent()
    {
        return appointment;
    }

    public void SetGoogleEvent(Google.Apis.Calendar.v3.Data.Event value)
    {
        appointment = value;
    }

    public AbstractEntry GetEntry()
    {
        return null;
    }

    public void SetEntry(AbstractEntry entry)
    {
    }

    public string GetEntryId()
    {
        return entryId;
    }

    public void SetEntryId(string value)
    {
        entryId = value;
    }

    #region BaseMethods
    public List<GoogleAppointment> GetExceptionEvents()
    {
        return exceptionEvents;
    }

    public void SetExceptionEvents(List<GoogleAppointment> value)
    {
        exceptionEvents = value;
    }
    #endregion BaseMethods

    /// <summary>
    /// Decides the Resource flag on attendees and scopes the re-keying of recurrence exceptions.
    /// The suffix test ignores case, and null or empty input returns false after a debug log.
    /// </summary>
    internal static bool IsResourceEmail(string emailAddress)
    {
        if (string.IsNullOrEmpty(emailAddress))
        {
            logger.Debug("{MethodName} : {MethodName} is null or empty.", "IsResource", nameof(emailAddress));
            return false;
        }

        return emailAddress.EndsWith("@resource.calendar.google.com", StringComparison.OrdinalIgnoreCase);
    }

    // Matches the synthesized master iCalUID shape: _R followed by an ICS UTC basic-format
    // timestamp (e.g. ..._R20260521T050000Z@).
    private static readonly Regex recurrenceMasterSynthesizedIcalUidPattern =
        new Regex(@"_R\d{8}T\d{6}Z?@", RegexOptions.Compiled);

    // Re-keys an exception row that would otherwise share its series master's iCalUID.
    // The row becomes a standalone event with a fresh iCalUID derived deterministically
    // from its own origin id and no recurring event reference. Scoped to resource-calendar
    // events without recurrence rules whose iCalUID has the synthesized master shape.
    private static void RekeyOrphanedRecurrenceException(Configuration configuration,
        Google.Apis.Calendar.v3.Data.Event _appointment,
        InternalAppointment cloudMigratorAppointment,
        string sMailAddress)
    {
        // In restore mode the event keeps the iCalUID and OriginalStartTime that CreateGoogleEvent
        // copied from the backup, so no re-keying happens there.
        if (configuration.IsDeprovisioningRestoreBackup) return;
        if (!IsResourceEmail(sMailAddress)) return;
        if (string.IsNullOrEmpty(_appointment.ICalUID)) return;

        // A master record owns its (synthesized) iCalUID legitimately.
        if (_appointment.Recurrence != null && _appointment.Recurrence.Count > 0) return;

        // Only an iCalUID with the synthesized master shape qualifies; for example
        // "abc_R20260521T050000Z@host" matches, while "abc@host" or a timestamp without the T
        // separator does not.
        if (!recurrenceMasterSynthesizedIcalUidPattern.IsMatch(_appointment.ICalUID)) return;

        logger.Info("Re-keying orphaned recurrence exception {OriginId} (iCalUID {ICalUID}) as a standalone event for resource calendar {Calendar}", cloudMigratorAppointment.Id, _appointment.ICalUID, sMailAddress);

        // The new iCalUID is the GUID form of the MD5 of the origin id, so the same origin id
        // yields the same iCalUID on every run. Clearing RecurringEventId and OriginalStartTime
        // removes the event's link back to the series.
        _appointment.ICalUID = DeriveStandaloneExceptionIcalUid(cloudMigratorAppointment.Id).ToString();
        _appointment.RecurringEventId = null;
        _appointment.OriginalStartTime = null;
    }

    // MD5 of the origin id gives a stable 16-byte value for the Guid. MD5 here is a key
    // derivation, not a security measure.
    private static Guid DeriveStandaloneExceptionIcalUid(string originId)
    {
        using (MD5 md5 = MD5.Create())
        {
            // A null origin id is hashed as the empty string. MD5 always yields 16 bytes, which is
            // exactly the length the Guid(byte[]) constructor accepts.
            var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(originId ?? string.Empty));
            return new Guid(hash);
        }
    }

    /// <summary>
    /// Writes each recurrence line followed by a line break, e.g. ["RRULE:FREQ=WEEKLY",
    /// "EXDATE:..."] becomes two newline-terminated lines. SetAllDaySettings and GetTimeZone later
    /// split on '\r' and '\n' to get the lines back. A null or empty list gives an empty string.
    /// </summary>
    public static string BuildRecurrenceRule(Google.Apis.Calendar.v3.Data.Event _appointment)
    {
        if (_appointment.Recurrence != null && _appointment.Recurrence.Count > 0)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var rule in _appointment.Recurrence)
            {
                sb.AppendLine(rule);
            }
            return sb.ToString();
        }

        return string.Empty;
    }
    /// <summary>
    /// The origin id becomes Id and the Google event id becomes MessageId. SetAttendees runs before
    /// the organizer fallback, so an attendee flagged as organizer fills FromAddress first, and the
    /// Organizer field is used only when none did.
    /// </summary>
    public static InternalAppointment ImportEvent(Configuration configuration,
                                                  Google.Apis.Calendar.v3.Data.Event _appointment,
                                                  string origId,
                                                  string sMailAddress,
                                                  string sCalendarName,
                                                  string destEmail,
                                                  string legacyId,
                                                  string sourceCalendarId)
    {
        GoogleAppointment apt = new GoogleAppointment(configuration);
        GoogleAppointment googleAppointment = apt;
        googleAppointment.SetAppointment(new InternalAppointment(configuration, sMailAddress));
        googleAppointment.internalAppointment.CalendarName = sCalendarName;
        googleAppointment.internalAppointment.UserId = sMailAddress;
        googleAppointment.internalAppointment.Id = origId;
        googleAppointment.internalAppointment.MessageId = _appointment.Id;
        googleAppointment.internalAppointment.LegacyId = legacyId;
        // Accepted is true only for the exact status "confirmed"; "tentative", "cancelled" or null
        // give false.
        googleAppointment.internalAppointment.Accepted = "confirmed".Equals(_appointment.Status);
        googleAppointment.internalAppointment.CalendarSourceId = sourceCalendarId;
        googleAppointment.internalAppointment.GuestsCanInviteOthers = _appointment.GuestsCanInviteOthers;
        googleAppointment.internalAppointment.GuestsCanModify = _appointment.GuestsCanModify;
        googleAppointment.internalAppointment.GuestsCanSeeOtherGuests = _appointment.GuestsCanSeeOtherGuests;

        if (_appointment.Summary != null)
            googleAppointment.GetAppointment().Title = _appointment.Summary;

        if (_appointment.HangoutLink != null && configuration.GoogleExportMigrateHangoutLinks == true)
            googleAppointment.GetAppointment().HangoutLink = _appointment.HangoutLink;

        // CommonId is derived from the iCalUID by InternalAppointment.GetCommonId;
        // CreateGoogleEvent later writes CommonId back as the iCalUID on the destination.
        if (!string.IsNullOrEmpty(_appointment.ICalUID))
            googleAppointment.GetAppointment().CommonId =
                InternalAppointment.GetCommonId(configuration, _appointment.ICalUID);

        if (!string.IsNullOrEmpty(_appointment.Description))
            googleAppointment.GetAppointment().HtmlContent = _appointment.Description;

        if (configuration.GoogleExportMigrateHangoutLinks == true && _appointment.ConferenceData != null)
            googleAppointment.GetAppointment().ConferenceData = GetMappingService().Map<Google.Apis.Calendar.v3.Data.ConferenceData, InternalConferenceData>(_appointment.ConferenceData);

        // These instance methods write into internalAppointment, which was assigned through
        // SetAppointment above; they must not run before it.
        googleAppointment.SetVisibilityViaExport(_appointment);
        googleAppointment.SetLocation(_appointment);
        googleAppointment.SetReminders(_appointment);
        googleAppointment.SetDates(_appointment);
        googleAppointment.SetAttendees(_appointment);

        if (string.IsNullOrEmpty(googleAppointment.GetAppointment().FromAddress)
            && _appointment.Organizer != null
            && !string.IsNullOrEmpty(_appointment.Organizer.Email))
        {
            // A secondary-calendar organizer is replaced by destEmail unless the import target is
            // G Suite or deprovisioning mode is on. In every other case the organizer's email and,
            // if present, its display name are copied.
            if (!IsGSuiteImport(configuration.MigrationPlatformImport)
                && _appointment.Organizer.Email.EndsWith("group.calendar.google.com")
                && configuration.IsDeprovisioningMode == false)
            {
                googleAppointment.GetAppointment().FromAddress = destEmail;
            }
            else
            {
                googleAppointment.GetAppointment().FromAddress = _appointment.Organizer.Email;
                if (!string.IsNullOrEmpty(_appointment.Organizer.DisplayName))
                    googleAppointment.GetAppointment().FromName = _appointment.Organizer.DisplayName;
            }
        }


        if (googleAppointment.GetAppointment().IsOwner && !HasAttendees(googleAppointment.GetAppointment()))
        {
            // Mark appointment as a Calendar Entry since appointment is owned by migration user and does not have any attendees
            googleAppointment.GetAppointment().ExchangeIsMeeting = false;
        }

        if (_appointment.ColorId != null)
        {
            // A non-numeric ColorId fails TryParse and leaves color at 0, so a category with
            // ColorIndex 0 is still added.
            int.TryParse(_appointment.ColorId, out int color);
            ColoredCategory colorCategory = new ColoredCategory { ColorIndex = color };
            googleAppointment.GetAppointment().Categories.Add(colorCategory);
        }


        return googleAppointment.GetAppointment();
    }

    /// <summary>
    /// Counts only To and Cc entries; resources alone do not make the appointment a meeting.
    /// </summary>
    private static bool HasAttendees(InternalAppointment internalAppointment) => internalAppointment.ToList.Count > 0 || internalAppointment.CcList.Count > 0;

    /// <summary>
    /// Builds the destination event for importUser. The attendee list is created before
    /// SetFromAddress, which may add the organizer first; SetAttendeesAdvanced then fills up to
    /// MaxAppointmentAttendees - 1 and AddAttendee adds the import user. allAppointmentCalendars
    /// maps secondary-calendar addresses to destination addresses and may gain an entry here. In
    /// restore mode a deleted item returns early with only iCalUID, OriginalStartTime, the empty
    /// attendee list and status "cancelled".
    /// </summary>
    public static GoogleAppointment CreateGoogleEvent(Configuration configuration,
                                                      UserConfiguration user,
                                                      InternalAppointment internalAppointment,
                                                      string importUser,
                                                      string calendarName,
                                                      bool defaultCalendar,
                                                      Dictionary<string, string> allAppointmentCalendars)
    {
        logger.Debug("Creating GoogleAppointment (v3): {AppointmentId}", internalAppointment.Id);

        GoogleAppointment aptCreator = new GoogleAppointment(configuration);
        aptCreator.SetGoogleEvent(new Google.Apis.Calendar.v3.Data.Event());

        // Init Coop fields
        if (configuration.IsCoop)
        {
            aptCreator.coopSourceEmail = EmailAddressUtil.GetEmail(user.ExportName, configuration.ExportDomain);
            aptCreator.coopDestEmail = GoogleAddressUtil.GetEmail(user.ImportName, configuration, Direction.Import);
            aptCreator.coopDestinationResolver = DIProvider.Resolve<ICoopDestinationUserResolver>();
            aptCreator.coopBackendServiceUrl = configuration.MaasSettings?.CoopBackendServiceUrl;
            // The tenant id falls back to 0 when the helper or its metadata is null; a value of
            // zero or below only produces a warning and is stored as is.
            long coopTenantId = DIProvider.Resolve<IMetadataHelper>()?.GetMetadataAttributes()?.TenantId ?? 0;
            if (coopTenantId <= 0)
                logger.Warn("Coop tenant id unavailable for appointment {AppointmentId}; attendee/organizer destination mapping will keep original emails.", internalAppointment.Id);
            aptCreator.coopTenantId = coopTenantId;
        }

        #region set ICalUID
        //setting the ICalUID
        if (!string.IsNullOrEmpty(internalAppointment.CommonId) && !configuration.AppointmentCommonUidPrefixValue.Equals(internalAppointment.CommonId) && !configuration.IsDeprovisioningRestoreBackup)
        {
            // CommonId is reused as the iCalUID unless it is empty, equals the configured prefix
            // exactly, or the run is a restore. In those cases a random GUID is used, so restored
            // events get a new iCalUID on every run.
            aptCreator.GetGoogleEvent().ICalUID = internalAppointment.CommonId;
        }
        else
        {
            aptCreator.GetGoogleEvent().ICalUID = Guid.NewGuid().ToString();
        }
        #endregion

        //set attendees
        aptCreator.GetGoogleEvent().Attendees = new List<EventAttendee>();

        #region Support deprovisioning backups
        if (configuration.IsDeprovisioningRestoreBackup)
        {
            //handle OriginalStartTime. Deprovisioning backup captures both DateTimeRaw
            //(timed exceptions) and Date (all-day exceptions); write whichever was captured.
            if (!string.IsNullOrEmpty(internalAppointment.OriginalStartTimeDateTimeRaw)
                || !string.IsNullOrEmpty(internalAppointment.OriginalStartTimeDate))
            {
                // Both DateTimeRaw and Date are copied as captured; normally only one of them is
                // set, matching a timed or all-day exception.
                aptCreator.GetGoogleEvent().OriginalStartTime = new EventDateTime
                {
                    DateTimeRaw = internalAppointment.OriginalStartTimeDateTimeRaw,
                    Date = internalAppointment.OriginalStartTimeDate,
                    TimeZone = internalAppointment.OriginalStartTimeTimeZone,
                };
            }

            //handle deletes
            if (internalAppointment.IsDeleted == true)
            {
                // A deleted item returns before the organizer, text, dates, provenance property
                // and re-keying steps.
                aptCreator.GetGoogleEvent().Status = "cancelled";
                if (logger.IsTraceEnabled) logger.Trace("Final Appointment JSON\n{0}", JsonConvert.SerializeObject(aptCreator.GetGoogleEvent()));
                return aptCreator;
            }

            //map the exported organizer to the import user
            if (internalAppointment.FromAddress != null && internalAppointment.FromAddress.Equals(EmailAddressUtil.GetEmail(user.ExportName, configuration.ExportDomain)))
            {
                // The exported user as organizer becomes importUser. Mapping importUser to itself
                // lets a secondary-calendar import user pass the lookups in SetFromAddress and
                // CreateAttendee instead of being dropped.
                internalAppointment.FromAddress = importUser;
                if (!allAppointmentCalendars.ContainsKey(importUser))
                    allAppointmentCalendars.Add(importUser, importUser);
            }
        }
        #endregion

        //set the organizer
        aptCreator.SetFromAddress(internalAppointment, allAppointmentCalendars);

        // For example, title "Standup" with tag "[x]" gives "Standup [x]"; with no tag the title
        // is used alone, and a null title gives an empty summary.
        aptCreator.GetGoogleEvent().Summary = internalAppointment.Title + (!string.IsNullOrEmpty(configuration.AppointmentSubjectTag) ? " " + configuration.AppointmentSubjectTag : string.Empty);
        aptCreator.GetGoogleEvent().Description = GetAppointmentText(internalAppointment, configuration);
        aptCreator.GetGoogleEvent().GuestsCanInviteOthers = internalAppointment.GuestsCanInviteOthers;
        aptCreator.GetGoogleEvent().GuestsCanModify = internalAppointment.GuestsCanModify;
        aptCreator.GetGoogleEvent().GuestsCanSeeOtherGuests = internalAppointment.GuestsCanSeeOtherGuests;
        // calendarName is passed as the calendarId parameter, which SetAllDaySettings uses as a
        // fallback time-zone id looked up in TimeZoneUtil.OlsonMap.
        aptCreator.SetAllDaySettings(internalAppointment, calendarName);
        aptCreator.SetReminders(internalAppointment);

        if (!string.IsNullOrEmpty(internalAppointment.Location))
            aptCreator.GetGoogleEvent().Location = internalAppointment.Location;


        aptCreator.SetAttendeesAdvanced(internalAppointment, allAppointmentCalendars);
        // importUser is passed as destEmail; AddAttendee only derives an address from UserId when
        // importUser is null.
        AddAttendee(configuration, internalAppointment, importUser, aptCreator);

        aptCreator.SetVisibilityViaImport(internalAppointment);
        AddHangoutsConferenceData(internalAppointment, aptCreator, configuration);

        aptCreator.SetEntryId(internalAppointment.Id);

        // This overrides the Transparency that SetAllDaySettings set from ShowBusy, but only for
        // busy items when the setting is on.
        if (configuration.ForceBusyStatus && internalAppointment.FreeBusyType == FreeBusyType.Busy)
        {
            aptCreator.GetGoogleEvent().Transparency = "opaque";
        }

        if (configuration.GoogleColoredCategories == true)
        {
            // The second argument is true when the export platform is MsGraph. ColorId is written
            // only for the Assign outcome and stays null otherwise.
            GoogleEventColorSelector.ColorSelection colorSelection = GoogleEventColorSelector.Select(internalAppointment.Categories, configuration.MigrationPlatform == MigrationPlatformExport.MsGraph);
            if (colorSelection.Outcome == GoogleEventColorSelector.ColorOutcome.Assign)
            {
                aptCreator.GetGoogleEvent().ColorId = colorSelection.ColorId;
            }
        }

        // Provenance marker: records the origin id on the destination event.
        aptCreator.GetGoogleEvent().ExtendedProperties = new Google.Apis.Calendar.v3.Data.Event.ExtendedPropertiesData
        {
            Private__ = new Dictionary<string, string> { { "CloudMigrator-OriginId", internalAppointment.Id } }
        };

        // Runs after the iCalUID has been set, so a matching exception row replaces the copied
        // iCalUID; importUser serves as the mailbox checked for a resource address.
        RekeyOrphanedRecurrenceException(configuration, aptCreator.GetGoogleEvent(), internalAppointment, importUser);

        if (logger.IsTraceEnabled) logger.Trace("Final Appointment JSON\n{0}", JsonConvert.SerializeObject(aptCreator.GetGoogleEvent()));

        return aptCreator;
    }

    /// <summary>
    /// The same condition decides in GetAppointmentText whether a plain "Join Hangout" line is
    /// appended instead of structured conference data.
    /// </summary>
    private static void AddHangoutsConferenceData(InternalAppointment internalAppointment, GoogleAppointment googleAppointment, Configuration configuration)
    {
        if (ShouldAttachHangoutsConferenceData(configuration, internalAppointment))
        {
            googleAppointment.GetGoogleEvent().ConferenceData = GetMappingService().Map<InternalConferenceData, Google.Apis.Calendar.v3.Data.ConferenceData>(internalAppointment.ConferenceData);
        }
    }

    private static bool ShouldAttachHangoutsConferenceData(Configuration configuration, InternalAppointment internalAppointment)
    {
        return configuration.GoogleExportMigrateHangoutLinks && internalAppointment.ConferenceData != null;
    }

    /// <summary>
    /// HTML content wins over text content. Outside restore mode either one is passed through
    /// StripHtmlAgility, while a restore keeps the raw text. When conference data is not attached
    /// and a HangoutLink exists, a join line is appended; for example "Agenda" becomes "Agenda",
    /// newline, empty line, "Join Hangout: " plus the link, newline. An empty body gets the same
    /// two line breaks before the join line.
    /// </summary>
    private static string GetAppointmentText(InternalAppointment cloudMigratorApt, Configuration configuration)
    {
        var result = string.Empty;
        if (!string.IsNullOrEmpty(cloudMigratorApt.HtmlContent))
        {
            result = configuration.IsDeprovisioningRestoreBackup ? cloudMigratorApt.HtmlContent : StringUtil.StripHtmlAgility(cloudMigratorApt.HtmlContent, true);
        }
        else if (!string.IsNullOrEmpty(cloudMigratorApt.TextContent))
        {
            result = configuration.IsDeprovisioningRestoreBackup ? cloudMigratorApt.TextContent : StringUtil.StripHtmlAgility(cloudMigratorApt.TextContent, true);
        }

        if (!ShouldAttachHangoutsConferenceData(configuration, cloudMigratorApt) && !string.IsNullOrEmpty(cloudMigratorApt.HangoutLink))
        {
            if (!result.EndsWith(Environment.NewLine))
                result += Environment.NewLine;
            result += Environment.NewLine;
            result += "Join Hangout: " + cloudMigratorApt.HangoutLink;
            result += Environment.NewLine;
        }

        return result;
    }

    /// <summary>
    /// Makes sure the destination user is an attendee with status accepted. It skips the user when
    /// the address is already present, when a secondary-calendar destEmail is already the
    /// organizer, or when CheckDefaultRecipient matches.
    /// </summary>
    private static void AddAttendee(Configuration configuration,
        InternalAppointment cloudMigratorApt,
        string destEmail,
        GoogleAppointment googleAppointment)
    {
        string email = destEmail ?? GoogleAddressUtil.GetEmail(cloudMigratorApt.UserId, configuration, Direction.Import);

        // This comparison is ordinal and case-sensitive, unlike the case-insensitive checks in
        // SetFromAddress and CreateAttendee.
        if (googleAppointment.GetGoogleEvent().Attendees.Any(x => x.Email == email))
        {
            return;
        }

        //if this is a secondary calendar, then it isn't a person
        if (!string.IsNullOrEmpty(destEmail) && destEmail.EndsWith("group.calendar.google.com"))
        {
            if (!string.IsNullOrEmpty(googleAppointment.GetGoogleEvent().Organizer?.Email) &&
               string.Equals(googleAppointment.GetGoogleEvent().Organizer.Email, destEmail))
                return;
        }


        //not sure what to do with attendee entries that have no email addresses. This happens for emails on export...
        if (destEmail != null)
        {
            // Only this branch URL-decodes the address before the default-recipient check, and
            // only this branch computes the Resource flag; the attendee itself is stored with the
            // undecoded email.
            if (cloudMigratorApt.CheckDefaultRecipient(HttpUtility.UrlDecode(email)))
                return;

            googleAppointment.GetGoogleEvent().Attendees.Add(new EventAttendee
            {
                Email = email, ResponseStatus = "accepted", Resource = IsResourceEmail(email)
            });
        }
        else
        {
            if (cloudMigratorApt.CheckDefaultRecipient(email))
                return;

            googleAppointment.GetGoogleEvent().Attendees.Add(new EventAttendee
            {
                Email = email, ResponseStatus = "accepted", Resource = false
            });
        }
    }

    /// <summary>
    /// Builds a GData attendee with the attendee relation; its status is set to accepted only when
    /// ForceAppointmentAcceptance is on, otherwise it is left unset.
    /// </summary>
    private static Google.GData.Extensions.Who createAttendee(Configuration configuration, string attendeeEmail)
    {

        Google.GData.Extensions.Who who = new Google.GData.Extensions.Who();
        who.Email = attendeeEmail;
        who.Rel = "http://schemas.google.com/g/2005#event.attendee";

        if (configuration.ForceAppointmentAcceptance == true)
        {
            who.Attendee_Status = new Google.GData.Extensions.Who.AttendeeStatus();
            who.Attendee_Status.Value = "http://schemas.google.com/g/2005#event.accepted";
        }

        return who;
    }
    /// <summary>
    /// Function to check if an appointment is internal or external.
    /// Only use this function on export.
    /// </summary>
    /// <param name="configuration">Configuration object from App</param>
    /// <param name="cloudMigratorApt">InternalAppointment object</param>
    /// <returns>true if external, otherwise false</returns>
    private static bool IsExternalAppointment(Configuration configuration, InternalAppointment cloudMigratorApt)
    {
        //if a FromAddress exists, then check it
        if (!string.IsNullOrEmpty(cloudMigratorApt.FromAddress) &&
            configuration.InternalAppointmentDomains != null &&
            configuration.InternalAppointmentDomains.Count > 0)
        {
            foreach (string domainPattern in configuration.InternalAppointmentDomains)
            {
                if (cloudMigratorApt.FromAddress.EndsWith(domainPattern.Trim(), StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Maps FromAddress to a destination address. Secondary-calendar addresses go through
    /// allAppointmentCalendars and return early when unmapped, coop runs use the resolver and keep
    /// the original when it returns nothing, and all others go through domain replacement. Only a
    /// valid mapped address becomes the organizer. A non-secondary-calendar organizer is also added
    /// as an accepted attendee unless it is already present, ignoring case.
    /// </summary>
    private void SetFromAddress(InternalAppointment cloudMigratorApt, Dictionary<string, string> allAppointmentCalendars)
    {
        if (String.IsNullOrEmpty(cloudMigratorApt.FromAddress))
        {
            return;
        }

        string sFromAddress = cloudMigratorApt.FromAddress;

        //Handle sharing secondary calendars
        //Organizer "[EMAILADDRESS]" is a secondary calendar, and we have a mapping to a destination calendar
        if (sFromAddress.EndsWith("group.calendar.google.com"))
        {
            if (allAppointmentCalendars.ContainsKey(sFromAddress))
            {
                logger.Trace("Organizer '{Address}' is a secondary calendar, and we have a mapping to a destination calendar", sFromAddress);
                sFromAddress = allAppointmentCalendars[sFromAddress];
            }
            else
            {
                //Organizer "[EMAILADDRESS]" is a secondary calendar, but there is no mapping to a destination calendar
                logger.Trace("Attendee '{Address}' is a secondary calendar, but there is no mapping to a destination calendar", sFromAddress);
                return;
            }
        }
        else if (configuration.IsCoop)
        {
            // Coop organizer resolution: use the resolved destination email, else keep the original email.
            string coopOrganizer = ResolveCoopDestinationEmail(sFromAddress);
            if (!string.IsNullOrEmpty(coopOrganizer))
                sFromAddress = coopOrganizer;
        }
        else
        {
            //normal conversion
            DomainReplacer.ReplaceDomainAddreses(ref sFromAddress, DomainReplacementType.Email, configuration, null);
        }

        // An address that is invalid after mapping leaves the event without an organizer.
        if (StringUtil.IsValidEmail(sFromAddress))
        {
            appointment.Organizer = new Google.Apis.Calendar.v3.Data.Event.OrganizerData
            {
                Email = sFromAddress,
                DisplayName = string.IsNullOrEmpty(cloudMigratorApt.FromName) ? null : RemoveInvalidNameChars(cloudMigratorApt),
            };

            if (!sFromAddress.EndsWith("group.calendar.google.com") &&
                !appointment.Attendees.Any(x => sFromAddress.Equals(x.Email, StringComparison.OrdinalIgnoreCase)))
            {
                appointment.Attendees.Add(new EventAttendee()
                {
                    Email = sFromAddress, ResponseStatus = "accepted", Resource = IsResourceEmail(sFromAddress)
                });
            }
        }
    }

    private static string RemoveInvalidNameChars(InternalAppointment cloudMigratorApt)
    {
        // Called only when FromName is non-empty, so FromName is not null here.
        return cloudMigratorApt.FromName.ReplaceAll(NameInvalidChars, "");
    }

    /// <summary>
    /// Export-side attendee encoding. Addresses are lowercased; invalid ones are skipped, and so
    /// are secondary-calendar ones unless the import target is G Suite. The organizer attendee
    /// fills FromAddress and FromName instead of being added to the list.
    /// </summary>
    private void SetAttendees(Google.Apis.Calendar.v3.Data.Event _appointment)
    {
        if (_appointment.Attendees != null && _appointment.Attendees.Count > 0)
        {
            foreach (EventAttendee objAttendee in _appointment.Attendees)
            {
                if (objAttendee.Email != null && StringUtil.IsValidEmail(objAttendee.Email))
                {
                    if (IsGSuiteImport(configuration.MigrationPlatformImport) || !objAttendee.Email.EndsWith("group.calendar.google.com"))
                    {
                        string to = objAttendee.Email.ToLowerInvariant();
                        if (objAttendee.Organizer == true)
                        {
                            internalAppointment.FromAddress = to;
                            if (!string.IsNullOrEmpty(objAttendee.DisplayName))
                            {
                                internalAppointment.FromName = objAttendee.DisplayName;
                            }
                            continue;
                        }

                        if (objAttendee.ResponseStatus != null)
                        {
                            if ("accepted".Equals(objAttendee.ResponseStatus))
                                to += ":" + 0;
                            else if ("declined".Equals(objAttendee.ResponseStatus))
                                to += ":" + 1;
                            else if ("needsAction".Equals(objAttendee.ResponseStatus))
                                to += ":" + 2;
                            else if ("tentative".Equals(objAttendee.ResponseStatus))
                                to += ":" + 3;
                        }
                        else
                            to += ":" + 2;

                        internalAppointment.AddTo(to);
                    }
                }
            }
        }
    }

    // Adds an attendee entry ("email:status") to the Google event.
    private void CreateAttendee(string email, Dictionary<string, string> allAppointmentCalendars)
    {
        string sAttendeeEmail = email;
        // The default applies when the entry has no status suffix or an empty one.
        string strStatus = configuration.ForceAppointmentAcceptance ? "accepted" : "needsAction";

        if (string.IsNullOrEmpty(sAttendeeEmail))
        {
            return;
        }

        int iLastColon = sAttendeeEmail.LastIndexOf(':');
        if (iLastColon > -1)
        {
            if (iLastColon < sAttendeeEmail.Length - 1)
            {
                strStatus = configuration.ForceAppointmentAcceptance ? "accepted" : GetAttendeeStatus(sAttendeeEmail.Substring(iLastColon + 1));
            }
            sAttendeeEmail = sAttendeeEmail.Substring(0, iLastColon);
        }

        //Handle sharing secondary calendars
        //Attendee "[EMAILADDRESS]" is a secondary calendar, and we have a mapping to a destination calendar
        if (sAttendeeEmail.EndsWith("group.calendar.google.com"))
        {
            if (allAppointmentCalendars.ContainsKey(sAttendeeEmail))
            {

                logger.Trace("Attendee '{Attendee}' is a secondary calendar, and we have a mapping to a destination calendar", sAttendeeEmail);
                sAttendeeEmail = allAppointmentCalendars[sAttendeeEmail];
            }
            else
            {
                //Attendee "[EMAILADDRESS]" is a secondary calendar, but there is no mapping to a destination calendar
                logger.Trace("Attendee '{Attendee}' is a secondary calendar, but there is no mapping to a destination calendar", sAttendeeEmail);
                // Unmapped secondary calendars are dropped, not added under their source address.
                return;
            }
        }
        else if (configuration.IsCoop)
        {
            // Coop attendee resolution: use the resolved destination email, else keep the original email.
            string coopAttendee = ResolveCoopDestinationEmail(sAttendeeEmail);
            if (!string.IsNullOrEmpty(coopAttendee))
                sAttendeeEmail = coopAttendee;
        }
        else
        {
            //normal conversion
            DomainReplacer.ReplaceDomainAddreses(ref sAttendeeEmail, DomainReplacementType.Email, configuration, null);
        }

        //check to see if we already have this ResourceAddress in the list already
        if (IsValidAttendeeEmail(sAttendeeEmail) == true && !this.appointment.Attendees.Any(ea => sAttendeeEmail.Equals(ea.Email, StringComparison.OrdinalIgnoreCase)))
        {

            // Addresses that are invalid after mapping, or duplicates ignoring case, are dropped
            // silently.
            this.appointment.Attendees.Add(new EventAttendee
            {
                Email = sAttendeeEmail, ResponseStatus = strStatus, Resource = IsResourceEmail(sAttendeeEmail)
            });
        }
    }

    /// <summary>
    /// Logs a warning when no resolver exists and the address is not the coop source user. It hands
    /// CoopAttendeeResolution a lookup delegate, or null without a resolver, bound to the backend
    /// URL and tenant id. Callers treat a null or empty result as "keep the original address".
    /// </summary>
    private string ResolveCoopDestinationEmail(string sourceEmail)
    {
        if (coopDestinationResolver == null && !string.IsNullOrEmpty(sourceEmail) && !sourceEmail.Equals(coopSourceEmail, StringComparison.OrdinalIgnoreCase))
        {
            logger.Warn("Coop destination resolver unavailable; keeping original email for {SourceEmail}", sourceEmail);
        }
        return CoopAttendeeResolution.ResolveDestinationEmail(sourceEmail, coopSourceEmail, coopDestEmail,
            coopDestinationResolver == null
                ? null
                : new Func<string, CoopDestinationUserResolution>(email => coopDestinationResolver.ResolveDestinationUser(coopBackendServiceUrl, coopTenantId, email)));
    }

    /// <summary>
    /// Processes To, then resources, then Cc. The count is checked before each entry, so attendees
    /// stop at MaxAppointmentAttendees - 1, leaving one slot for AddAttendee. For example, with a
    /// maximum of 5 and the organizer already present, at most three list entries are added, and
    /// skipped or duplicate entries do not use up slots. A maximum of 1 or less adds none.
    /// </summary>
    private void SetAttendeesAdvanced(InternalAppointment internalAppointment, Dictionary<string, string> allAppointmentCalendars)
    {
        List<string> attendees = new List<string>(internalAppointment.ToList);
        attendees.AddRange(internalAppointment.ResourceList);
        attendees.AddRange(internalAppointment.CcList);

        foreach (string attendee in attendees)
        {
            if (this.appointment.Attendees.Count >= configuration.MaxAppointmentAttendees - 1)
            {
                break;
            }

            CreateAttendee(attendee, allAppointmentCalendars);
        }
    }

    /// <summary>
    /// Rejects empty, invalid, or already-present addresses, ignoring case.
    /// </summary>
    private bool IsValidAttendeeEmail(string email)
    {
        if (string.IsNullOrEmpty(email)
            || !StringUtil.IsValidEmail(email)
            || appointment.Attendees.FirstOrDefault(ea => email.Equals(ea.Email, StringComparison.OrdinalIgnoreCase)) != null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Inverse of the codes written by SetAttendees. A non-numeric suffix gives needsAction, while
    /// a number outside 0 to 3, such as "7", gives accepted.
    /// </summary>
    private static string GetAttendeeStatus(string strStatus)
    {
        int iStatus = 2;
        if (int.TryParse(strStatus, out iStatus))
        {
            if (iStatus == 0)
                return "accepted";
            else if (iStatus == 1)
                return "declined";
            else if (iStatus == 2)
                return "needsAction";
            else if (iStatus == 3)
                return "tentative";
            else
                return "accepted";
        }
        return "needsAction";

    }
    private void SetVisibilityViaExport(Google.Apis.Calendar.v3.Data.Event _appointment)
    {
        // Only "private" sets the Private flag; "confidential" maps to Private visibility without
        // it. A null or unknown value falls through to AppointmentPrivacy.Default.
        internalAppointment.Private = ("private".Equals(_appointment.Visibility));

        switch (_appointment.Visibility)
        {
            case "default":
                internalAppointment.Visibility = AppointmentPrivacy.Normal;
                break;
            case "public":
                internalAppointment.Visibility = AppointmentPrivacy.Public;
                break;
            case "private":
            case "confidential":
                internalAppointment.Visibility = AppointmentPrivacy.Private;
                break;
            default:
                internalAppointment.Visibility = AppointmentPrivacy.Default;
                break;
        }
    }
    private void SetVisibilityViaImport(InternalAppointment cloudMigratorApt)
    {
        // A configured Normal, Public or Private value overrides each item. Under Default, the
        // item's Private flag wins, then its Visibility, and anything else becomes "default".
        var configuredPrivaacy = configuration.AppointmentPrivacy;

        switch (configuredPrivaacy)
        {
            case AppointmentPrivacy.Normal:
                {
                    appointment.Visibility = "default";
                    break;
                }
            case AppointmentPrivacy.Public:
                {
                    appointment.Visibility = "public";
                    break;
                }
            case AppointmentPrivacy.Private:
                {
                    appointment.Visibility = "private";
                    break;
                }
            case AppointmentPrivacy.Default:
            default:
                {
                    if (cloudMigratorApt.Private)
                    {
                        appointment.Visibility = "private";
                    }
                    else
                    {
                        switch (cloudMigratorApt.Visibility)
                        {
                            case AppointmentPrivacy.Public:
                                appointment.Visibility = "public";
                                break;
                            case AppointmentPrivacy.Private:
                                appointment.Visibility = "private";
                                break;
                            case AppointmentPrivacy.Normal:
                            default:
                                appointment.Visibility = "default";
                                break;
                        }
                    }
                    break;
                }
        }
    }


    //migrate appointment dates
    private void SetDates(Google.Apis.Calendar.v3.Data.Event _appointment)
    {
        // Start and End are dereferenced without null checks, so both must be present. AllDay
        // follows from Start.Date being set, and WindowsTzId is filled only when TzId is a known
        // key in OlsonMap.
        internalAppointment.RecurranceRule = BuildRecurrenceRule(_appointment);
        internalAppointment.StartDate = GoogleAppointmentDateParser.ParseStartDate(_appointment);
        internalAppointment.TzId = _appointment.Start.TimeZone ?? String.Empty;
        internalAppointment.EndDate = GoogleAppointmentDateParser.ParseEndDate(_appointment);
        internalAppointment.EndTzId = _appointment.End.TimeZone ?? String.Empty;
        internalAppointment.AllDay = !string.IsNullOrEmpty(_appointment.Start.Date);
        if (!String.IsNullOrEmpty(internalAppointment.TzId) && TimeZoneUtil.OlsonMap.ContainsKey(internalAppointment.TzId))
            internalAppointment.WindowsTzId = TimeZoneUtil.OlsonMap[internalAppointment.TzId].WindowsName;

        // A missing Transparency or "opaque" means busy; any other value, such as "transparent",
        // means free.
        if (string.IsNullOrEmpty(_appointment.Transparency) || "opaque".Equals(_appointment.Transparency))
        {
            internalAppointment.ShowBusy = true;
            internalAppointment.FreeBusyType = FreeBusyType.Busy;
        }
        else
        {
            internalAppointment.ShowBusy = false;
            internalAppointment.FreeBusyType = FreeBusyType.Free;
        }

    }

    /// <summary>
    /// Timed events get RFC3339 start and end values, while all-day events get only Date strings.
    /// TimeZone is set only for recurring items, because GetTimeZone returns null otherwise.
    /// Transparency always follows ShowBusy here.
    /// </summary>
    private void SetAllDaySettings(InternalAppointment cloudMigratorApt, string calendarId)
    {
        appointment.Start = new EventDateTime()
        {
            DateTimeRaw = (cloudMigratorApt.AllDay) ? null : DateTimeUtility.GetRFC3339String(cloudMigratorApt.StartDate),
            TimeZone = GetTimeZone(cloudMigratorApt, calendarId)
        };
        if (cloudMigratorApt.AllDay)
        {
            appointment.Start.Date = GetAllDayDate(cloudMigratorApt.AllDayStartDateString, cloudMigratorApt.StartDate, calendarId);
        }

        appointment.End = new EventDateTime()
        {
            DateTimeRaw = (cloudMigratorApt.AllDay) ? null : DateTimeUtility.GetRFC3339String(cloudMigratorApt.EndDate),
            TimeZone = GetTimeZone(cloudMigratorApt, calendarId, false)
        };
        if (cloudMigratorApt.AllDay)
        {
            appointment.End.Date = GetAllDayDate(cloudMigratorApt.AllDayEndDateString, cloudMigratorApt.EndDate, calendarId);
        }

        if (!string.IsNullOrEmpty(cloudMigratorApt.RecurranceRule))
        {
            // The rule text is split back into lines, any VTIMEZONE block is removed, and only the
            // listed property kinds go into Recurrence.
            string[] rules = cloudMigratorApt.RecurranceRule.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            rules = ICalHelper.RemoveRange(rules, "VTIMEZONE");

            appointment.Recurrence = ICalHelper.GetItems(rules, new[] { "RRULE", "EXRULE", "RDATE", "EXDATE", "RENDDATE", "EXCEPTIONPAIR" });
        }

        if (cloudMigratorApt.ShowBusy == true)
        {
            appointment.Transparency = "opaque";
        }
        else
        {
            appointment.Transparency = "transparent";
        }

    }

    /// <summary>
    /// An explicit all-day string wins. A value at exact midnight, or a calendarId unknown to
    /// OlsonMap, uses the date part as is; for example 2024-03-01 00:00 gives "2024-03-01". Any
    /// other value is first converted to that zone's Windows time and then formatted.
    /// </summary>
    private string GetAllDayDate(string allDayDateString, DateTime appointmentDate, string calendarId)
    {
        if (!string.IsNullOrEmpty(allDayDateString))
        {
            logger.Trace("Setting date from AllDay date string {AllDayDateString}", allDayDateString);
            return allDayDateString;
        }

        if (appointmentDate.TimeOfDay.Ticks == 0 || !TimeZoneUtil.OlsonMap.ContainsKey(calendarId))
        {
            logger.Trace("Appointment DateTime ({Appointment}) has no time component so just use date component without adjusting for timezone ({Date})", appointmentDate, appointmentDate.ToString("yyyy-MM-dd"));
            return appointmentDate.ToString("yyyy-MM-dd");
        }

        TimeZoneDetail tzDetail = TimeZoneUtil.OlsonMap[calendarId];
        logger.Trace("Appointment DateTime ({Appointment}) has time component it will be adjusted for timezone {TimeZone}", appointmentDate, calendarId);
        return DateTimeUtility.ConvertTime(appointmentDate, tzDetail.WindowsName).ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Returns null for items without a recurrence rule. The start uses TzId, and the end uses
    /// EndTzId or falls back to TzId. An id missing from OlsonMap is replaced by a known TZID taken
    /// from the rule lines, otherwise by calendarId.
    /// </summary>
    private static string GetTimeZone(InternalAppointment cloudMigratorApt, string calendarId, bool isStartTimeZone = true)
    {
        if (string.IsNullOrEmpty(cloudMigratorApt.RecurranceRule))
        {
            return null;
        }

        string timezoneIdToLookFor = null;
        if (isStartTimeZone)
        {
            timezoneIdToLookFor = cloudMigratorApt.TzId;
        }
        else
        {
            timezoneIdToLookFor = string.IsNullOrEmpty(cloudMigratorApt.EndTzId) ? cloudMigratorApt.TzId : cloudMigratorApt.EndTzId;
        }

        if (string.IsNullOrEmpty(timezoneIdToLookFor) || !TimeZoneUtil.OlsonMap.ContainsKey(timezoneIdToLookFor))
        {
            string val = ICalHelper.GetICalItemValue(cloudMigratorApt.RecurranceRule.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries), "TZID");

            if (!string.IsNullOrEmpty(val) && TimeZoneUtil.OlsonMap.ContainsKey(val))
            {
                return val;
            }
            else
            {
                return calendarId;
            }
        }

        if (TimeZoneUtil.OlsonMap.ContainsKey(timezoneIdToLookFor))
        {
            return timezoneIdToLookFor;
        }
        return calendarId;
    }


    //migreate location
    private void SetLocation(Google.Apis.Calendar.v3.Data.Event _appointment)
    {
        if (_appointment.Location != null)
            internalAppointment.Location = _appointment.Location;
    }

    //migreate reminders
    private void SetReminders(Google.Apis.Calendar.v3.Data.Event _appointment)
    {
        // Reminders left null keep Reminder and ReminderTime untouched on the appointment.
        if (_appointment.Reminders != null)
        {
            if (_appointment.Reminders.UseDefault.HasValue && _appointment.Reminders.UseDefault.Value)
            {
                // Default reminders are stored as a 10-minute reminder.
                internalAppointment.Reminder = true;
                internalAppointment.ReminderTime = 10;
            }
            else if (_appointment.Reminders.Overrides != null && _appointment.Reminders.Overrides.Count > 0)
            {
                internalAppointment.Reminder = true;
                // The first override's minutes become ReminderTime, and every override, including
                // the first, is also copied to ExtraReminders. For example, overrides popup 15 and
                // email 60 give ReminderTime 15 and two extra reminders. Null minutes count as 10.
                internalAppointment.ReminderTime = _appointment.Reminders.Overrides[0].Minutes ?? 10;

                //get the rest of the reminders
                foreach (EventReminder eventReminder in _appointment.Reminders.Overrides)
                    internalAppointment.ExtraReminders.Add(new Alarm
                    {
                        AlarmType = eventReminder.Method, AlarmMinutes = eventReminder.Minutes ?? 10
                    });
            }
        }

    }

    private void SetReminders(InternalAppointment cloudMigratorApt)
    {
        // ReminderTime only gates this step and is not written to the event. Extra reminders
        // become overrides with minutes capped at 40320 whenever their absolute value reaches that
        // limit, so -50000 becomes 40320. With no extra reminders the calendar default is used.
        if (cloudMigratorApt.Reminder == true && cloudMigratorApt.ReminderTime > 0)
        {
            if (cloudMigratorApt.ExtraReminders != null && cloudMigratorApt.ExtraReminders.Count > 0)
            {
                appointment.Reminders = new Google.Apis.Calendar.v3.Data.Event.RemindersData
                {
                    UseDefault = false, Overrides = cloudMigratorApt.ExtraReminders
                        .Select(eventReminder => new EventReminder
                        {
                            Method = eventReminder.AlarmType, Minutes = Math.Abs(eventReminder.AlarmMinutes) >= 40320 ? 40320 : eventReminder.AlarmMinutes
                        }).ToList()
                };
            }

            else
            {
                appointment.Reminders = new Google.Apis.Calendar.v3.Data.Event.RemindersData()
                {
                    UseDefault = true
                };
            }

        }
    }

    /// <summary>
    /// True only for the G Suite import platform; it decides whether secondary-calendar attendees
    /// are kept and whether a secondary-calendar organizer is replaced.
    /// </summary>
    private static bool IsGSuiteImport(MigrationPlatformImport migrationPlatformImport)
    {
        return migrationPlatformImport == MigrationPlatformImport.GSuite;
    }
}
