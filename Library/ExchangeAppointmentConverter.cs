/*
 * Converts in both directions between Independentsoft Exchange Appointment objects and the
 * program's InternalAppointment model. ToInternalAppointment copies identity, flags, extended
 * properties, body, organizer, times and time zone, attendees, free/busy and any recurrence into a
 * new InternalAppointment, then hands it to AppendAttachments. Recurrence is turned into
 * iCal-style text through ICalHelper and ExchangeICalHelper. ExpandToAppointments goes the other
 * way and builds one converter per recurrence or RDATE repeat through FromInternalAppointment,
 * each exposing its Appointment via GetAppointment. FormatAttendee writes a response code after an
 * address, and AddAttendee reads codes with the same numbering (0 accept, 1 decline, 3 tentative)
 * from colon-separated addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;

using Independentsoft.Exchange;

using NLog;

using Appointment = Independentsoft.Exchange.Appointment;
using Attendee = Independentsoft.Exchange.Attendee;
using Configuration = MelveVia.Migrate.Migration.Core.Configuration;
using ExchangeService = MelveVia.Migrate.Migration.ExchangeWS.ExchangeService;
using Recurrence = Independentsoft.Exchange.Recurrence;
using Sensitivity = Independentsoft.Exchange.Sensitivity;

internal sealed partial class ExchangeAppointmentConverter : AttachmentCollector
{
    /// <summary>
    /// One shared logger for all instances; the category name is fixed here, not taken from this
    /// class.
    /// </summary>
    private static readonly Logger Log = LogManager.GetLogger("MelveVia.Migrate.Migration.ExchangeWS.AppointmentHelper");

    /// <summary>
    /// The Exchange appointment this converter carries; it stays null until SetAppointment is
    /// called.
    /// </summary>
    private Appointment appointment;

    /// <summary>
    /// The key and index go unchanged to the AttachmentCollector base.
    /// </summary>
    public ExchangeAppointmentConverter(string key, int index) : base(key, index)
    {
    }

    public Appointment GetAppointment()
    {
        return appointment;
    }

    public void SetAppointment(Appointment value)
    {
        appointment = value;
    }

    /// <summary>
    /// Builds the InternalAppointment Id from the EWS item id and the folder path, so the same item
    /// id in two folders gives two different keys.
    /// </summary>
    public static string FormatItemKey(ItemId itemId, string folderPath)
    {
        return string.Format(StringResolver.GetString(1588461869), itemId.Id, folderPath);
    }

    public static InternalAppointment ToInternalAppointment(
        Configuration config,
        Appointment appointment,
        ExchangeService service,
        ExchangeCategoryManager categoryManager,
        string folderPath)
    {
        // Id is set only when the item has an ItemId; otherwise it keeps whatever
        // InternalAppointment assigns by default.
        var internalAppointment = new InternalAppointment(config, folderPath);
        if (appointment.ItemId != null)
        {
            internalAppointment.Id = FormatItemKey(appointment.ItemId, folderPath);
        }

        internalAppointment.CommonId = InternalAppointment.GetCommonId(config, appointment.Uid);
        // State is read as bit flags: bit 1 marks a meeting, and bit 2 set means the mailbox is
        // not the owner. For example, State 3 gives meeting = true and IsOwner = false, while
        // State 1 gives meeting = true and IsOwner = true.
        internalAppointment.ExchangeIsMeeting = (appointment.State & 1) == 1;
        internalAppointment.IsOwner = !((appointment.State & 2) == 2);

        // Each MAPI or extended property is copied only when present; absent ones leave the
        // InternalAppointment defaults in place.
        var deliveryTime = appointment.ExtendedProperties[MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME];
        if (deliveryTime != null)
        {
            internalAppointment.ExchangeMessageDeliveryTime = deliveryTime.Value;
        }

        var submitTime = appointment.ExtendedProperties[MapiPropertyTag.PR_CLIENT_SUBMIT_TIME];
        if (submitTime != null)
        {
            internalAppointment.ExchangeClientSubmitTime = submitTime.Value;
        }

        var messageFlags = appointment.ExtendedProperties[MapiPropertyTag.PR_MESSAGE_FLAGS];
        if (messageFlags != null)
        {
            internalAppointment.ExchangeMessageFlags = messageFlags.Value;
        }

        var cleanGlobalObjectId = appointment.ExtendedProperties[PropertyDefinitions.SensitivityIdA];
        if (cleanGlobalObjectId != null)
        {
            internalAppointment.ExchangeCleanGlobalObjectId = cleanGlobalObjectId.Value;
        }

        var invitesSent = appointment.ExtendedProperties[PropertyDefinitions.ReminderSignalTimeId];
        // The value is stored only if it parses as a boolean; any other text leaves
        // ExchangeIsInvitesSent at its default.
        if (invitesSent != null && bool.TryParse(invitesSent.Value, out var isInvitesSent))
        {
            internalAppointment.ExchangeIsInvitesSent = isInvitesSent;
        }

        // An empty subject falls back to the appointment's ToString(), so Title is never taken
        // from a blank subject.
        internalAppointment.Title = !string.IsNullOrEmpty(appointment.Subject) ? appointment.Subject : appointment.ToString();
        // The organizer is used only when it has an email address; a missing display name falls
        // back to that address, and with no address both fields become empty strings.
        if (appointment.Organizer != null && !string.IsNullOrEmpty(appointment.Organizer.EmailAddress))
        {
            internalAppointment.FromAddress = appointment.Organizer.EmailAddress;
            internalAppointment.FromName = string.IsNullOrEmpty(appointment.Organizer.Name) ? internalAppointment.FromAddress : appointment.Organizer.Name;
        }
        else
        {
            internalAppointment.FromName = string.Empty;
            internalAppointment.FromAddress = string.Empty;
        }

        if (!string.IsNullOrEmpty(appointment.Location))
        {
            internalAppointment.Location = appointment.Location;
        }

        // The body goes to HtmlContent or TextContent by type; the two checks below then fill
        // whichever one is still empty from BodyPlainText or BodyHtmlText. An HTML body plus a
        // non-empty BodyPlainText therefore fills both fields.
        if (appointment.Body != null)
        {
            if (appointment.Body.Type == BodyType.Html)
            {
                internalAppointment.HtmlContent = appointment.Body.Text;
            }
            else
            {
                internalAppointment.TextContent = appointment.Body.Text;
            }
        }

        if (string.IsNullOrEmpty(internalAppointment.TextContent) && !string.IsNullOrEmpty(appointment.BodyPlainText))
        {
            internalAppointment.TextContent = appointment.BodyPlainText;
        }

        if (string.IsNullOrEmpty(internalAppointment.HtmlContent) && !string.IsNullOrEmpty(appointment.BodyHtmlText))
        {
            internalAppointment.HtmlContent = appointment.BodyHtmlText;
        }

        // StartDate and EndDate take the raw EWS times. localStart and localEnd stay at
        // DateTime.MinValue unless a time zone branch converts them, and the recurrence block
        // below uses that sentinel to fall back to StartDate and EndDate.
        internalAppointment.StartDate = appointment.StartTime;
        internalAppointment.EndDate = appointment.EndTime;
        var localStart = DateTime.MinValue;
        var localEnd = DateTime.MinValue;
        // For platforms newer than 2007, only StartTimeZone is used. The end time is converted
        // with EndTimeZone when it has an id, and with the start zone otherwise.
        if (PlatformVersionHelper.IsExchangeWSExportVersionNewerThan2007(config.MigrationPlatform))
        {
            if (appointment.StartTimeZone != null && !string.IsNullOrEmpty(appointment.StartTimeZone.Id))
            {
                internalAppointment.WindowsTzId = appointment.StartTimeZone.Id;
                // TzId is set only when the Windows id is a key in WindowsMap; unmapped ids leave
                // TzId unset while WindowsTzId still holds the raw id.
                if (TimeZoneUtil.WindowsMap.ContainsKey(internalAppointment.WindowsTzId))
                {
                    internalAppointment.TzId = TimeZoneUtil.WindowsMap[internalAppointment.WindowsTzId];
                }

                localStart = DateTimeUtility.ConvertTime(internalAppointment.StartDate, appointment.StartTimeZone.Id);
                localEnd = DateTimeUtility.ConvertTime(internalAppointment.EndDate, string.IsNullOrEmpty(appointment.EndTimeZone?.Id) ? appointment.StartTimeZone.Id : appointment.EndTimeZone.Id);
                // All-day events also keep their converted local start and end as formatted date
                // strings, alongside StartDate and EndDate.
                if (appointment.IsAllDayEvent)
                {
                    internalAppointment.AllDayStartDateString = localStart.ToString(StringResolver.GetString(1588461835));
                    internalAppointment.AllDayEndDateString = localEnd.ToString(StringResolver.GetString(1588461835));
                    Log.Trace(StringResolver.GetString(1588462074), internalAppointment.AllDayStartDateString, internalAppointment.AllDayEndDateString);
                }
            }
        }
        else if (config.MigrationPlatform == MigrationPlatformExport.ExchangeWS2007)
        {
            // Diagnostic logging only; any exception while reading these time zone properties is
            // swallowed so the conversion can continue.
            try
            {
                if (appointment.MeetingTimeZone != null)
                {
                    Log.Debug(StringResolver.GetString(1588461954), appointment.MeetingTimeZone.Name);
                }

                if (appointment.TimeZone != null)
                {
                    Log.Debug(StringResolver.GetString(1588462154), appointment.TimeZone);
                }

                if (appointment.StartTimeZone != null)
                {
                    Log.Debug(StringResolver.GetString(1588462124), appointment.StartTimeZone.Id);
                }
            }
            catch
            {
            }

            // On Exchange 2007 the lookup order is MeetingTimeZone.Name, then StartTimeZone.Id,
            // then the free-text TimeZone value.
            if (appointment.MeetingTimeZone != null && !string.IsNullOrEmpty(appointment.MeetingTimeZone.Name))
            {
                internalAppointment.WindowsTzId = appointment.MeetingTimeZone.Name;
                if (TimeZoneUtil.WindowsMap.ContainsKey(internalAppointment.WindowsTzId))
                {
                    internalAppointment.TzId = TimeZoneUtil.WindowsMap[internalAppointment.WindowsTzId];
                }

                localStart = DateTimeUtility.ConvertTime(internalAppointment.StartDate, appointment.MeetingTimeZone.Name);
                localEnd = DateTimeUtility.ConvertTime(internalAppointment.EndDate, appointment.MeetingTimeZone.Name);
            }
            else
            {
                try
                {
                    if (appointment.StartTimeZone != null && !string.IsNullOrEmpty(appointment.StartTimeZone.Id))
                    {
                        internalAppointment.WindowsTzId = appointment.StartTimeZone.Id;
                        if (TimeZoneUtil.WindowsMap.ContainsKey(internalAppointment.WindowsTzId))
                        {
                            internalAppointment.TzId = TimeZoneUtil.WindowsMap[internalAppointment.WindowsTzId];
                        }

                        localStart = DateTimeUtility.ConvertTime(internalAppointment.StartDate, appointment.StartTimeZone.Id);
                        localEnd = DateTimeUtility.ConvertTime(internalAppointment.EndDate, appointment.StartTimeZone.Id);
                    }
                    else if (appointment.TimeZone != null && !string.IsNullOrEmpty(appointment.TimeZone))
                    {
                        string windowsTzId = null;
                        if (TimeZoneUtil.WindowsMap.ContainsKey(appointment.TimeZone))
                        {
                            windowsTzId = appointment.TimeZone;
                        }
                        else
                        {
                            windowsTzId = TimeZoneUtil.WindowsIdFromDisplay(appointment.TimeZone);
                        }

                        if (windowsTzId == null)
                        {
                            windowsTzId = config.Exchange2007WsExportTimeZone;
                            if (!TimeZoneUtil.WindowsMap.ContainsKey(windowsTzId))
                            {
                                windowsTzId = TimeZoneUtil.WindowsIdFromDisplay(windowsTzId) ?? windowsTzId;
                            }
                        }

                        internalAppointment.WindowsTzId = windowsTzId;
                        if (TimeZoneUtil.WindowsMap.ContainsKey(internalAppointment.WindowsTzId))
                        {
                            internalAppointment.TzId = TimeZoneUtil.WindowsMap[internalAppointment.WindowsTzId];
                        }

                        localStart = DateTimeUtility.ConvertTime(internalAppointment.StartDate, windowsTzId);
                        localEnd = DateTimeUtility.ConvertTime(internalAppointment.EndDate, windowsTzId);
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug(StringResolver.GetString(1588462322), ex.Message);
                }
            }
        }

        internalAppointment.AllDay = appointment.IsAllDayEvent;
        // An item counts as private if its sensitivity is Private or its ItemClass equals one
        // specific resolved class name.
        internalAppointment.Private = appointment.Sensitivity == Sensitivity.Private || StringResolver.GetString(1588477907).Equals(appointment.ItemClass);
        // Unknown, Accept, Organizer and Tentative count as accepted; Decline, NoResponseReceived
        // and any other response give false.
        if (appointment.MyResponse == ResponseType.Unknown
            || appointment.MyResponse == ResponseType.Accept
            || appointment.MyResponse == ResponseType.Organizer
            || appointment.MyResponse == ResponseType.Tentative)
        {
            internalAppointment.Accepted = true;
        }
        else
        {
            internalAppointment.Accepted = false;
        }

        // Categories are copied only when both a category manager and a category list exist. A
        // name the manager knows gets its color index; an unknown name is kept without a color.
        if (categoryManager != null && appointment.Categories != null)
        {
            internalAppointment.Categories = appointment.Categories
                .Select(name => categoryManager.GetCategories().ContainsKey(name)
                    ? new ColoredCategory { Name = name, ColorIndex = categoryManager.GetCategories()[name].Color }
                    : new ColoredCategory { Name = name })
                .ToList();
        }

        // Reminder fields are written only when a reminder is set; otherwise Reminder and
        // ReminderTime keep their defaults.
        if (appointment.ReminderIsSet)
        {
            internalAppointment.Reminder = true;
            internalAppointment.ReminderTime = appointment.ReminderMinutesBeforeStart;
        }

        // Resources pass through ShouldAddResource, while required and optional attendees only
        // need a non-empty formatted address. Required attendees become To entries and optional
        // ones become Cc entries.
        foreach (Attendee resource in appointment.Resources)
        {
            var address = FormatAttendee(resource);
            if (!string.IsNullOrEmpty(address) && ShouldAddResource(config, resource, service))
            {
                internalAppointment.AddResource(address);
            }
        }

        foreach (Attendee attendee in appointment.RequiredAttendees)
        {
            var address = FormatAttendee(attendee);
            if (!string.IsNullOrEmpty(address))
            {
                internalAppointment.AddTo(address);
            }
        }

        foreach (Attendee attendee in appointment.OptionalAttendees)
        {
            var address = FormatAttendee(attendee);
            if (!string.IsNullOrEmpty(address))
            {
                internalAppointment.AddCc(address);
            }
        }

        // Busy, WorkingElsewhere and OutOfOffice show as busy; Free and Tentative do not. Any
        // other status leaves FreeBusyType and ShowBusy at their defaults.
        switch (appointment.BusyStatus)
        {
            case BusyStatus.Busy:
                internalAppointment.FreeBusyType = FreeBusyType.Busy;
                internalAppointment.ShowBusy = true;
                break;
            case BusyStatus.Free:
                internalAppointment.FreeBusyType = FreeBusyType.Free;
                internalAppointment.ShowBusy = false;
                break;
            case BusyStatus.WorkingElsewhere:
                internalAppointment.FreeBusyType = FreeBusyType.WorkingElsewhere;
                internalAppointment.ShowBusy = true;
                break;
            case BusyStatus.OutOfOffice:
                internalAppointment.FreeBusyType = FreeBusyType.OutOfOffice;
                internalAppointment.ShowBusy = true;
                break;
            case BusyStatus.Tentative:
                internalAppointment.FreeBusyType = FreeBusyType.Tentative;
                internalAppointment.ShowBusy = false;
                break;
        }

        // Recurrence is handled only when both Recurrence and its Pattern exist. The iCal text is
        // built in this order: start/end lines, rule, range, then modified and deleted
        // occurrences.
        if (appointment.Recurrence != null && appointment.Recurrence.Pattern != null)
        {
            var hasRule = false;
            if (localStart == DateTime.MinValue)
            {
                localStart = internalAppointment.StartDate;
            }

            if (localEnd == DateTime.MinValue)
            {
                localEnd = internalAppointment.EndDate;
            }

            Log.Debug(StringResolver.GetString(1588462264), internalAppointment.WindowsTzId);
            var startEnd = ICalHelper.BuildICalStartEnd(localStart, localEnd, internalAppointment.AllDay, internalAppointment.WindowsTzId);
            var ical = new StringBuilder();
            ical.Append(startEnd);
            var windowsTzId = internalAppointment.WindowsTzId;
            // A TimeZoneInfo is resolved only for all-day events and is passed to the range and
            // occurrence builders. A non-resolvable zone for an all-day event is logged as a
            // warning and passed on as null.
            var timeZoneInfo = appointment.IsAllDayEvent ? ICalHelper.TryResolveTimeZone(windowsTzId) : null;
            if (appointment.IsAllDayEvent && timeZoneInfo == null)
            {
                Log.Warn(StringResolver.GetString(1588462215), windowsTzId, appointment.Subject);
            }

            var rule = string.Format(StringResolver.GetString(1588462531), ExchangeICalHelper.BuildICalFromRecurrence(appointment.Recurrence.Pattern));
            if (rule != null)
            {
                ical.Append(rule);
                var range = ExchangeICalHelper.BuildRecurrenceRange(appointment.Recurrence.Range, config, appointment.StartTime, appointment.IsAllDayEvent, timeZoneInfo);
                if (range != null)
                {
                    ical.AppendLine(range);
                }

                hasRule = true;
            }

            var hasModified = appointment.ModifiedOccurrences != null && appointment.ModifiedOccurrences.Count > 0;
            var hasDeleted = appointment.DeletedOccurrences != null && appointment.DeletedOccurrences.Count > 0;
            // Modified and deleted occurrence lists are added only when a rule was appended,
            // because they refer to the rule's occurrences.
            if (hasRule && hasModified)
            {
                ical.AppendLine(ExchangeICalHelper.GetModifiedRange(appointment, timeZoneInfo));
            }

            if (hasRule && hasDeleted)
            {
                ical.AppendLine(ExchangeICalHelper.GetDeletedRange(appointment, timeZoneInfo));
            }

            // RecurranceRule is assigned only when a rule exists, so appointments without one keep
            // the default value.
            if (hasRule)
            {
                internalAppointment.RecurranceRule = ical.ToString();
                Log.Debug(StringResolver.GetString(1588462518), internalAppointment.RecurranceRule);
            }
        }

        // Attachments are gathered after every other field is filled in, and the finished
        // InternalAppointment is returned.
        AppendAttachments(config, appointment, service, categoryManager, folderPath, internalAppointment);
        return internalAppointment;
    }

    /// <summary>
    /// Resources are filtered only when importing into Google: a resource with no email is dropped,
    /// and so is a resource whose email matches the migrating mailbox, compared case-insensitively.
    /// That mailbox is the impersonated email under impersonation and the service's user email
    /// otherwise.
    /// </summary>
    private static bool ShouldAddResource(Configuration config, Attendee resource, ExchangeService service)
    {
        if (config.MigrationPlatformImport != MigrationPlatformImport.Google)
        {
            return true;
        }

        var email = resource.Mailbox.EmailAddress;
        if (string.IsNullOrEmpty(email))
        {
            return false;
        }

        if (config.ExchangeWsCredentialMethodExport != ExchangeCredentialMethod.Impersonation)
        {
            return !email.Equals(service.UserEmail, StringComparison.OrdinalIgnoreCase);
        }

        return !email.Equals(service.Service.ImpersonationEmail, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the lowercased address followed by a separator and a response code: 0 for Accept, 1
    /// for Decline, 3 for Tentative. Other responses get no code, and a null address gives an empty
    /// string, which callers skip.
    /// </summary>
    private static string FormatAttendee(Attendee attendee)
    {
        var address = attendee.Mailbox.EmailAddress;
        if (address != null)
        {
            switch (attendee.ResponseType)
            {
                case ResponseType.Accept:
                    address = address + StringResolver.GetString(1588464761) + 0.ToString();
                    break;
                case ResponseType.Decline:
                    address = address + StringResolver.GetString(1588464761) + 1.ToString();
                    break;
                case ResponseType.Tentative:
                    address = address + StringResolver.GetString(1588464761) + 3.ToString();
                    break;
            }

            return address.ToLowerInvariant();
        }

        return string.Empty;
    }

    /// <summary>
    /// Convert an internal appointment to Exchange appointments, one per recurrence
    /// </summary>
    /// <param name="config">holds the application configuration properties</param>
    public static List<ExchangeAppointmentConverter> ExpandToAppointments(
        Configuration config,
        InternalAppointment appointment,
        string folderPath)
    {
        // All three paths below build appointments through FromInternalAppointment with a running
        // id. Recurring ones start at 1, while a plain appointment uses index 0.
        Log.Debug("EWS: appointment Id {0} subject: {1}", appointment.Id, appointment.Title);
        var apptList = new List<ExchangeAppointmentConverter>();

        int id = 1;

        if (!string.IsNullOrEmpty(appointment.RecurranceRule))
        {
            Log.Debug("EWS: appointment recurrence rule {0}", appointment.RecurranceRule);

            // A null result means the rule could not be turned into Exchange recurrences. The
            // appointment is then expanded into one single item plus one item per RDATE repeat.
            var recurrences = ExchangeICalHelper.BuildRecurranceFromICal(appointment.StartDate, appointment.RecurranceRule);
            if (recurrences is null)
            {
                Log.Debug("EWS: No Melvevia.Migrate recurrences");
                var apptRecurance = FromInternalAppointment(config, appointment, folderPath, id++);
                apptList.Add(apptRecurance);

                var repeats = ExchangeICalHelper.BuildRepeatsFromRdate(appointment.RecurranceRule);
                if (repeats is not null)
                {
                    Log.Debug("EWS: Recurrance rule has RDATE: {0}", repeats.Count);

                    // Every repeat keeps the original length. For example, a 09:00–10:30
                    // appointment with a repeat at 14:00 gives an item from 14:00 to 15:30.
                    var duration = appointment.EndDate - appointment.StartDate;

                    foreach (var repeat in repeats)
                    {
                        // we handled the first one above
                        if (!repeat.Equals(appointment.StartDate))
                        {
                            // This changes the caller's InternalAppointment; after the loop it
                            // holds the dates of the last repeat that differed from the start.
                            appointment.StartDate = repeat;
                            appointment.EndDate = appointment.StartDate + duration;

                            apptRecurance = FromInternalAppointment(config, appointment, folderPath, id++);
                            apptList.Add(apptRecurance);
                        }
                    }
                }

                return apptList;
            }

            Log.Debug("EWS: Recurs Count {0}", recurrences.Count);
            // Each Exchange recurrence gets its own converted appointment carrying the same
            // content, with that recurrence attached.
            foreach (Recurrence recur in recurrences)
            {
                var apptRecur = FromInternalAppointment(config, appointment, folderPath, id++);
                try
                {
                    // The range start date is shifted a day by the zone's base offset. baseTime is
                    // midnight minus the offset: +02:00 gives 22:00, so a start time of 23:00
                    // moves StartDate forward one day. −05:00 gives 05:00, so a start time of
                    // 03:00 moves it back one day. A zero offset changes nothing.
                    var tzi = TimeZoneInfo.FindSystemTimeZoneById(appointment.WindowsTzId);

                    if (tzi.BaseUtcOffset > TimeSpan.Zero)
                    {
                        var baseDate = DateTime.UtcNow.Date;
                        baseDate = baseDate.Subtract(tzi.BaseUtcOffset);

                        var baseTime = baseDate.TimeOfDay;

                        if (apptRecur.GetAppointment().StartTime.TimeOfDay >= baseTime)
                        {
                            // StartDate is reached through reflection so the code works for any
                            // range type; a range without that property is left as it is.
                            var rdateProp = recur.Range.GetType().GetProperty("StartDate");
                            if (rdateProp != null)
                            {
                                var rdateVal = (DateTime)rdateProp.GetValue(recur.Range, null);
                                rdateProp.SetValue(recur.Range, rdateVal.AddDays(1), null);
                            }
                        }
                    }
                    else if (tzi.BaseUtcOffset < TimeSpan.Zero)
                    {
                        var baseDate = DateTime.UtcNow.Date;
                        baseDate = baseDate.Subtract(tzi.BaseUtcOffset);

                        var baseTime = baseDate.TimeOfDay;
                        if (apptRecur.GetAppointment().StartTime.TimeOfDay < baseTime)
                        {
                            var rdateProp = recur.Range.GetType().GetProperty("StartDate");
                            if (rdateProp != null)
                            {
                                var rdateVal = (DateTime)rdateProp.GetValue(recur.Range, null);
                                rdateProp.SetValue(recur.Range, rdateVal.AddDays(-1), null);
                            }
                        }

                        // For negative offsets, an end-date range is always moved back one day,
                        // whether or not the start date was shifted.
                        if (recur.Range is EndDateRecurrenceRange rng)
                        {
                            rng.EndDate = rng.EndDate.AddDays(-1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as an unknown or null time zone id, is only traced, and
                    // the recurrence is attached unchanged.
                    Log.Trace(ex, "Unexpected error updating recurrence start date for {0}");
                }

                apptRecur.GetAppointment().Recurrence = recur;
                apptList.Add(apptRecur);
            }

            return apptList;
        }

        apptList.Add(FromInternalAppointment(config, appointment, folderPath, 0));
        return apptList;
    }

    /// <summary>
    /// Only the first entry point is checked. The result is true when its URI is non-empty and
    /// contains one specific resolved marker string.
    /// </summary>
    private static bool HasConferenceLink(InternalAppointment appointment)
    {
        if (appointment.ConferenceData != null
            && appointment.ConferenceData.EntryPoints != null
            && appointment.ConferenceData.EntryPoints.Any()
            && !string.IsNullOrEmpty(appointment.ConferenceData.EntryPoints.First().Uri)
            && appointment.ConferenceData.EntryPoints.First().Uri.Contains(StringResolver.GetString(1588463641)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only values at exactly 00:00 with a zone id are converted from that zone to UTC. A time such
    /// as 09:15, or a missing zone id, returns the input unchanged.
    /// </summary>
    private static DateTime ToUtcWhenMidnight(DateTime date, string timeZoneId)
    {
        if (date.TimeOfDay.Ticks != 0L)
        {
            return date;
        }

        if (!string.IsNullOrEmpty(timeZoneId))
        {
            return DateTimeUtility.ConvertTime(date, timeZoneId, TimeZoneInfo.Utc.Id);
        }

        return date;
    }

    /// <summary>
    /// Builds a hex string from a resolved prefix, the date's ticks, a resolved middle part and the
    /// upper-case MD5 of the uid, then Base64-encodes the resulting bytes. Moving the date back
    /// 1600 years makes the tick count measure from the start of year 1601 instead of year 1.
    /// </summary>
    private static string BuildGlobalObjectId(string uid, DateTime date)
    {
        var hex = new StringBuilder(StringResolver.GetString(1588463623));
        hex.Append(StringUtil.ToHexString(BitConverter.GetBytes(date.AddYears(-1600).Ticks)));
        hex.Append(StringResolver.GetString(1588463824));
        hex.Append(StringUtil.MD5(uid, false).ToUpperInvariant());
        return Convert.ToBase64String(StringUtil.HexStringToByteArray(hex.ToString()));
    }

    /// <summary>
    /// A bare address gets domain replacement and becomes Accept only when
    /// ForceAppointmentAcceptance is set; otherwise it stays NoResponseReceived. An address with no
    /// email left after replacement is not added.
    /// </summary>
    private static void AddAttendee(Configuration config, string address, IList<Attendee> attendees)
    {
        var response = ResponseType.NoResponseReceived;
        var parts = address.Split(new[] { ':' });
        if (parts.Length == 1)
        {
            DomainReplacer.ReplaceDomainAddreses(ref address, DomainReplacementType.Email, config, null);
            if (config.ForceAppointmentAcceptance)
            {
                response = ResponseType.Accept;
            }

            if (!string.IsNullOrEmpty(address))
            {
                attendees.Add(new Attendee(address, response));
                return;
            }
        }
        else if (parts.Length == 2)
        {
            var email = parts[0];
            DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.Email, config, null);
            if (int.TryParse(parts[1], out var responseCode) && 0 <= responseCode && responseCode <= 3)
            {
                if (responseCode == 0)
                {
                    response = ResponseType.Accept;
                }
                else if (responseCode == 1)
                {
                    response = ResponseType.Decline;
                }
                else if (responseCode == 3)
                {
                    response = ResponseType.Tentative;
                }
            }

            if (!string.IsNullOrEmpty(address))
            {
                attendees.Add(new Attendee(email, response));
            }
        }
    }
}
