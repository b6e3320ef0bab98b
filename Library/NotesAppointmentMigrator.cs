/*
 * Converts Notes calendar documents into InternalAppointment objects. BuildAppointment handles
 * user calendar entries: it filters by start date, drops some type-1 entries, checks the
 * organizer, and collects reply statuses through GetAcceptedResponsesMap. It then feeds each
 * attendee field through TransformUserNameList into the To, resource or Cc lists, and maps
 * all-day, busy, reminder, category, time zone, attachment and recurrence data.
 * BuildResourceAppointment is a narrower path for resource calendars that keeps only entries whose
 * organizer is the resource itself. Both methods return null for an entry that is skipped, and
 * both treat int.MinValue from GetItemInt as an absent value.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Notes;
using Domino;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using NLogger = NLog.Logger;
using LogManager = NLog.LogManager;

/// <summary>
/// Holds only static members. BuildRecurrenceRule and MigrateAttachments are not declared here, so
/// they resolve through the AppointmentRecurrenceMapper base hierarchy.
/// </summary>
internal sealed class NotesAppointmentMigrator : AppointmentRecurrenceMapper
{
    /// <summary>
    /// The logger category is a fixed string, so log filtering and levels follow that name rather
    /// than this class's name.
    /// </summary>
    private static NLogger logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Notes.NotesExporterAppointments");

    /// <summary>
    /// Joins the document's UniversalID and the migration id with a dot, so "ABC" and "m1" give
    /// "ABC.m1". Any exception while reading the document, including a null doc, is swallowed and
    /// yields null, so callers must handle a null key.
    /// </summary>
    public static string FormatDocumentKey(NotesDocument doc, string migrationId)
    {
        try
        {
            return string.Format("{0}.{1}", doc.UniversalID, migrationId);
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Returns null when the entry is skipped: the start date is out of range, it is a type-1 entry
    /// with an empty or matching $PublicAccess, or legacy owner rules refuse it. Otherwise it
    /// returns a filled appointment whose Id is fallbackId.
    /// </summary>
    public static InternalAppointment BuildAppointment(Configuration config, NotesSession session, NotesDocument doc, IUserStatistics importStats, string fallbackId, string userName)
    {
        // The full item dump runs only at trace level, because it reads every item on the
        // document.
        if (logger.IsTraceEnabled)
            NotesItemReader.ReadDocumentItems(config, doc, "Appointment raw Dump");

        string Subject = NotesItemReader.GetFirstItemText(doc, "Subject");

        DateTime dtStart = NotesItemReader.GetItemDate(doc, "StartDateTime");
        // The range check comes before the other item reads, so an entry outside the range costs
        // only the Subject and start reads. The result is null rather than an exception.
        if (!AppointmentFilter.CheckAppointmentDateIsInRange(config, fallbackId, Subject, string.Empty, dtStart))
            return null;

        int AppointmentType = NotesItemReader.GetItemInt(doc, "AppointmentType");
        string CallSub = NotesItemReader.GetFirstItemText(doc, "$PublicAccess");
        DateTime dtEnd = NotesItemReader.GetItemDate(doc, "EndDateTime");
        string EnterpriseGUID = NotesItemReader.GetFirstItemText(doc, "EnterpriseGUID");

        logger.Debug("Subject:{0} CallSub:{1} dtStart:{2} dtEnd:{3}", Subject, CallSub, dtStart, dtEnd);

        // For AppointmentType 1 the entry is discarded when $PublicAccess is empty or contains any
        // of three lookup values. The same type value later decides whether a recurrence rule is
        // built.
        if (AppointmentType == 1)
        {
            if (string.IsNullOrEmpty(CallSub)
                || CallSub.Contains(ObfuscatedStrings.Lookup(522554403))
                || CallSub.Contains(ObfuscatedStrings.Lookup(522554411))
                || CallSub.Contains(ObfuscatedStrings.Lookup(522554451)))
            {
                logger.Debug("Ignoring Notes Calendar Meeting Reminder/ MeetingNote");
                return null;
            }
        }

        // Falls back to the document's UniversalID, so CommonId always has a non-empty source even
        // without an EnterpriseGUID.
        if (string.IsNullOrEmpty(EnterpriseGUID))
            EnterpriseGUID = doc.UniversalID;

        InternalAppointment appointment = new InternalAppointment(config, userName);

        appointment.Id = fallbackId;
        appointment.UserId = userName;
        appointment.CalendarName = InternalCalendar.MAIN_CALENDAR;

        appointment.CommonId = InternalAppointment.GetCommonId(config, EnterpriseGUID);

        if (!string.IsNullOrEmpty(Subject))
        {
            appointment.Title = Subject;
        }

        // $Room is preferred. Only when it is empty is the whole $Roomlist text used as the
        // location. $Roomlist is also parsed into resources further down.
        string location = NotesItemReader.GetFirstItemText(doc, "$Room");
        string encodedRoomlist = NotesItemReader.GetItemText(doc, "$Roomlist");
        if (!string.IsNullOrEmpty(location))
        {
            logger.Debug("Setting location to:{0}", location);
            appointment.Location = location;
        }
        else if (!string.IsNullOrEmpty(encodedRoomlist))
        {
            logger.Debug("Setting location to:{0}", encodedRoomlist);
            appointment.Location = encodedRoomlist;
        }

        string TextContent = NotesItemReader.GetFirstItemText(doc, "Body");
        appointment.TextContent = TextContent;

        // The organizer is looked up first in the configuration and then in UserCache. An
        // organizer not found in either still gets a FromAddress below but skips the ownership
        // checks.
        string From = NotesItemReader.GetFirstItemText(doc, "$OrgUserName");
       
        if (!string.IsNullOrEmpty(From))
        {
            UserConfiguration existingUser = config.LocateUserFromObjectRef(From, true);

            if (existingUser == null)
                existingUser = UserCache.LocateUserFromObjectRef(From, true);

            if (existingUser != null)
            {
                // With the legacy option a refused owner drops the whole entry. Otherwise the
                // entry is kept and only IsOwner records whether this user organised it.
                if (config.LegacySyncEventOptions)
                {   
                    if (!ItemExporterBase.AllowOwnerMigration(config, existingUser.ImportName, userName, userName, true))
                    {
                        return null;
                    }
                }
                else
                {
                    appointment.IsOwner = ItemExporterBase.IsAppointmentOwner(existingUser.ImportName, userName);
                }
            }

            // Only the first resolved name becomes FromAddress. If resolution yields nothing,
            // FromAddress keeps its default.
            List<NameValueStringPair> fromlist = NotesMailExporter2.ResolveNotesNameList(config, session, From, config.NotesNameResolutionAppointments);
            if (fromlist.Count > 0)
                appointment.FromAddress = fromlist[0].Value;
        }

        // The reply map is built before the attendee lists, because TransformUserNameList appends
        // each attendee's status from it.
        Dictionary<string, SyncMarker> responderMap = GetAcceptedResponsesMap(config, session, doc, userName);
        foreach (string key in responderMap.Keys)
        {
            logger.Debug("InfoContainer Map:{0} -> Status:{1} PollsUpdated:{2}", key, responderMap[key].GetResponseStatus(), responderMap[key].GetResponseTime());
        }

        logger.Debug("Transforming Required List");
        // Required, optional, visitor and the lookup-named field all feed AddTo, while $Roomlist
        // and $AdminNames feed AddResource and the Alt* fields feed AddCc. The call order fixes
        // the order of entries in each list.
        TransformUserNameList(config, session, appointment, NotesItemReader.GetItemText(doc, "RequiredName"), responderMap, appointment.AddTo);

        logger.Debug("Transforming Optional List");
        TransformUserNameList(config, session, appointment, NotesItemReader.GetItemText(doc, "OptionalName"), responderMap, appointment.AddTo);

        logger.Debug("Transforming Visitor List");
        TransformUserNameList(config, session, appointment, NotesItemReader.GetItemText(doc, "Visitor"), responderMap, appointment.AddTo);

        logger.Debug(ObfuscatedStrings.Lookup(522555030));
        TransformUserNameList(config, session, appointment, NotesItemReader.GetItemText(doc, ObfuscatedStrings.Lookup(522555048)), responderMap, appointment.AddTo);

        logger.Debug(ObfuscatedStrings.Lookup(522555099));
        TransformUserNameList(config, session, appointment, NotesItemReader.GetItemText(doc, "$Roomlist"), responderMap, appointment.AddResource);

        logger.Debug("Transforming Location List");
        TransformUserNameList(config, session, appointment, NotesItemReader.GetItemText(doc, "$AdminNames"), responderMap, appointment.AddResource);

        logger.Debug("ToList" + StringUtil.GetListString(appointment.ToList));

        logger.Debug("Transforming AltRequired List");
        TransformUserNameList(config, session, appointment, NotesItemReader.GetItemText(doc, "AltRequiredName"), responderMap, appointment.AddCc);

        logger.Debug("Transforming AltOptional List");
        TransformUserNameList(config, session, appointment, NotesItemReader.GetItemText(doc, "AltOptionalName"), responderMap, appointment.AddCc);

        logger.Debug("Transforming AltVisitor List");
        TransformUserNameList(config, session, appointment, NotesItemReader.GetItemText(doc, "AltVisitor"), responderMap, appointment.AddCc);

        logger.Debug("Transforming AltConfirm List");
        TransformUserNameList(config, session, appointment, NotesItemReader.GetItemText(doc, "AltConfirmName"), responderMap, appointment.AddCc);

        logger.Debug("CcList" + StringUtil.GetListString(appointment.CcList));

        // A value of 1 or 2 marks the entry all-day. The same value is reused below: 1 or 4 give
        // Free when $DUETIME is absent, and 2 stops the equal start and end from being stretched.
        int letendday = NotesItemReader.GetItemInt(doc, "$ALLOWPURGE");
        if ((letendday == 2) || (letendday == 1))
            appointment.AllDay = true;

        // When $DUETIME is present, 1 means Busy and every other value, 2 included, means
        // Transparent. Only when it is absent does the $ALLOWPURGE fallback decide.
        int letonlyatthisdatetime = NotesItemReader.GetItemInt(doc, "$DUETIME");
        if (letonlyatthisdatetime != int.MinValue)
            switch (letonlyatthisdatetime)
            {
                case 1:
                    appointment.ShowBusy = true;
                    appointment.FreeBusyType = FreeBusyType.Busy;
                    break;
                case 2:
                default:
                    appointment.ShowBusy = false;
                    appointment.FreeBusyType = FreeBusyType.Transparent;
                    break;
            }
        else
        {
            if ((letendday == 1) ||
            (letendday == 4))
            {
                appointment.ShowBusy = false;
                appointment.FreeBusyType = FreeBusyType.Free;
            }
            else
            {
                appointment.ShowBusy = true;
                appointment.FreeBusyType = FreeBusyType.Busy;
            }
        }

        // Process - Reminder Time - RemindTime
        int RemindTime = NotesItemReader.GetItemInt(doc, "$AlarmOffset");
        int RemindAlarm = NotesItemReader.GetItemInt(doc, "$Alarm");

        // A reminder is set only when $Alarm is exactly 1. The offset is negated, so an
        // $AlarmOffset of -15 gives a ReminderTime of 15, and a missing offset leaves ReminderTime
        // unset.
        if (RemindAlarm == 1)
        {
            appointment.Reminder = true;
            if (RemindTime != int.MinValue)
            {
                appointment.ReminderTime = -RemindTime;
            }
        }

        // Process Categories - Categories
        var categories = NotesItemReader.GetItemTextList(doc, "$Categories");
        // Empty category names are skipped so no blank ColoredCategory is added.
        foreach (string name in categories)
        {
            if (!string.IsNullOrEmpty(name))
                appointment.Categories.Add(new ColoredCategory { Name = name });
        }

        // An end before the start is replaced by start plus 15 minutes, so 10:00–09:00 becomes
        // 10:00–10:15. After that the end can equal the start only if the two were equal in the
        // document, and such entries are stretched by 15 minutes unless $ALLOWPURGE is 2.
        if (dtStart > dtEnd)
            dtEnd = dtStart.AddMinutes(15);
        if ((letendday != 2) && (dtStart == dtEnd))
            dtEnd = dtEnd.AddMinutes(15);

        appointment.StartDate = dtStart;
        appointment.EndDate = dtEnd;

        // All-day entries are widened to whole days. A start at 10:00 on day D and an end at 10:15
        // on day D become day D 00:00 to day D+1 00:00, so the end is exclusive.
        if (appointment.AllDay)
        {
            appointment.StartDate = appointment.StartDate.Date;
            appointment.EndDate = appointment.EndDate.Date.AddDays(1);
        }

        // Process - Private - Appointment is marked Private
        int Private = NotesItemReader.GetItemInt(doc, "$Secure");
        if (Private == 1)
        {
            appointment.Private = true;
        }

        // Set Timezone for Appointment
        // For TzId - first create TimeZoneString
        string TimeZoneString = NotesItemReader.GetFirstItemText(doc, "$TimeZone");
        // The time zone ids are set only when the $TimeZone text resolves. Otherwise WindowsTzId
        // and TzId keep whatever the constructor gave them.
        TimeZoneDetail TimeZoneDetail = NotesTimeZoneUtils.GetTimeZone(TimeZoneString);
        if (TimeZoneDetail != null)
        {
            appointment.WindowsTzId = TimeZoneDetail.WindowsName;
            appointment.TzId = TimeZoneDetail.OlsonId;
        }

        // Attachments are added before the summary log so that the logged count includes them.
        MigrateAttachments(config, doc, appointment, userName);

        logger.Debug("@DueTime:{0} $Alarm:{1} $AlarmOffset:{2} $AllowPurge:{3} $Secure:{4} $TimeZone:{5} #Attachments:{6}",
            letonlyatthisdatetime, RemindAlarm, RemindTime, letendday, Private, TimeZoneString, appointment.Attachments.Count);

        // Only type-1 entries get a recurrence rule. The Exchange WS import flag is passed through
        // so the rule can be shaped for that target.
        if (AppointmentType == 1)
        {
            logger.Debug("Setting Resource");
            BuildRecurrenceRule(appointment, doc, TimeZoneDetail, userName, config.IsExchangeWsImport());
            return appointment;
        }
        return appointment;
    }

    /// <summary>
    /// Keeps only entries the resource organised itself. An organizer that cannot be found gives
    /// null when NotesIgnoreResourceAppointmentsWithoutConfig is set and throws
    /// NotesExporterException otherwise. An organizer found but different from the resource gives
    /// null.
    /// </summary>
    public static InternalAppointment BuildResourceAppointment(Configuration config, NotesSession session, NotesDocument doc, IUserStatistics importStats, string fallbackId, UserConfiguration userConfiguration)
    {
        if (logger.IsTraceEnabled)
            NotesItemReader.ReadDocumentItems(config, doc, "Appointment raw Dump");
        string userName = userConfiguration.ImportName;

        string From = NotesItemReader.GetFirstItemText(doc, "$OrgUserName");
        // Unlike BuildAppointment, the lookup runs even when $OrgUserName is empty, and such an
        // entry then falls into the not-found branch.
        UserConfiguration existingUser = config.LocateUserFromObjectRef(From, true);
        if (existingUser == null)
            existingUser = UserCache.LocateUserFromObjectRef(From, true);

        if (existingUser == null)
        {
            if (config.NotesIgnoreResourceAppointmentsWithoutConfig)
            {
                logger.Debug("Ignoring Appointment not created by User found from -> {0}", From);
                return null;
            }
            throw new NotesExporterException("Cannot decode organizer - delegate access granted?");
        }

        // Both ImportName values are compared case-insensitively, so only the resource's own
        // bookings pass.
        if (!existingUser.ImportName.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
        {
            logger.Debug("Ignoring Resource Appointment not created by Resource: '{0}'", From);
            return null;
        }

        // Here the date range is checked after the organizer checks. An out-of-range entry made by
        // another organizer is therefore logged as "not created by Resource".
        DateTime dtStart = NotesItemReader.GetItemDate(doc, "StartDateTime");
        string Subject = NotesItemReader.GetFirstItemText(doc, "Subject");
        if (!AppointmentFilter.CheckAppointmentDateIsInRange(config, fallbackId, Subject, string.Empty, dtStart))
            return null;

        DateTime dtEnd = NotesItemReader.GetItemDate(doc, "EndDateTime");

        logger.Debug("Resource Appointment:{0} dtStart:{1} dtEnd:{2}", Subject, dtStart, dtEnd);

        InternalAppointment appointment = new InternalAppointment(config, userName);

        appointment.Id = fallbackId;
        appointment.UserId = userName;
        appointment.CalendarName = InternalCalendar.MAIN_CALENDAR;

        // CommonId comes straight from UniversalID. EnterpriseGUID is not consulted on this path.
        appointment.CommonId = InternalAppointment.GetCommonId(config, doc.UniversalID);

        if (!string.IsNullOrEmpty(Subject))
        {
            appointment.Title = Subject;
        }

        string location = NotesItemReader.GetFirstItemText(doc, "$Room");
        if (!string.IsNullOrEmpty(location))
        {
            appointment.Location = location;
        }

        string senderIdentity = NotesItemReader.GetFirstItemText(doc, "$OrgUserName");
       
        if (!string.IsNullOrEmpty(senderIdentity))
        {
            List<NameValueStringPair> fromlist = NotesMailExporter2.ResolveNotesNameList(config, session, senderIdentity, config.NotesNameResolutionAppointments);
            if (fromlist.Count > 0)
                appointment.FromAddress = fromlist[0].Value;
        }

        // Same 15-minute repair as in BuildAppointment, but an equal start and end is always
        // stretched, because resource entries get no all-day handling.
        if (dtStart > dtEnd)
            dtEnd = dtStart.AddMinutes(15);
        if (dtStart == dtEnd)
            dtEnd = dtEnd.AddMinutes(15);

        appointment.StartDate = dtStart;
        appointment.EndDate = dtEnd;

        // Set Timezone for Appointment
        // For TzId - first create TimeZoneString
        string TimeZoneString = NotesItemReader.GetFirstItemText(doc, "$TimeZone");
        TimeZoneDetail TimeZoneDetail = NotesTimeZoneUtils.GetTimeZone(TimeZoneString);
        if (TimeZoneDetail != null)
        {
            appointment.WindowsTzId = TimeZoneDetail.WindowsName;
            appointment.TzId = TimeZoneDetail.OlsonId;
        }

        MigrateAttachments(config, doc, appointment, userName);

        // A missing $DUETIME counts as Busy here, and any value other than 1 means Transparent.
        // There is no $ALLOWPURGE fallback.
        int letonlyatthisdatetime = NotesItemReader.GetItemInt(doc, "$DUETIME");
        if ((letonlyatthisdatetime == int.MinValue) ||
            (letonlyatthisdatetime == 1))
        {
            appointment.ShowBusy = true;
            appointment.FreeBusyType = FreeBusyType.Busy;
        }
        else
        {
            appointment.ShowBusy = false;
            appointment.FreeBusyType = FreeBusyType.Transparent;
        }

        return appointment;
    }

    #region Notes GetResponse List methods

    /// <summary>
    /// Walks the reply documents of the calendar entry and keys each reply status by the
    /// responder's resolved address. When polls are allowed on the entry (RespondToPollsAllowed is
    /// 1), only replies with RespondToPolls 1 count. Any exception is logged as a warning and the
    /// entries gathered so far are returned, so the map may be partial but is never null.
    /// </summary>
    private static Dictionary<string, SyncMarker> GetAcceptedResponsesMap(Configuration config, NotesSession session, NotesDocument cal, string userName)
    {
        NotesDocument doc;
        Dictionary<string, SyncMarker> results = new Dictionary<string, SyncMarker>();
        try
        {
            NotesDocumentCollection col = cal.Responses;
            if (col.Count > 0)
            {
                bool pollsEnabled = NotesItemReader.GetItemInt(cal, "RespondToPollsAllowed") == 1;
                logger.Debug("Processing Accepted Map for {0} responses RespondToPollsAllowed:{1}", col.Count, pollsEnabled);

                doc = col.GetFirstDocument();
                while (doc != null)
                {
                    string form = NotesItemReader.GetFirstItemText(doc, "Form");
                    DateTime pollDateTime = NotesItemReader.GetItemDate(doc, "PollUserDateTime");
                    DateTime modDatTime = NotesItemReader.GetItemDate(doc, "$UpdatedBy");
                    int respondToPolls = NotesItemReader.GetItemInt(doc, "RespondToPolls");
                    bool pollResponses = respondToPolls == 1;
                    logger.Debug("Processing Accepted Map from '{0}' PollDate:{1} ModiDate:{2} RespondToPolls:{3}", form,
                        pollDateTime.ToString(ObfuscatedStrings.Lookup(522552480)), modDatTime.ToString(ObfuscatedStrings.Lookup(522552480)), respondToPolls);

                    // The Form match ignores case. With polls off, every reply with a "Response"
                    // form passes, whatever its RespondToPolls value.
                    if (form.Equals("Response", StringComparison.InvariantCultureIgnoreCase) && (!pollsEnabled || (pollResponses)))
                    {
                        if (logger.IsTraceEnabled)
                            NotesItemReader.ReadDocumentItems(config, doc, "Regular Response");

                        string RequiredName = NotesItemReader.GetFirstItemText(doc, "$OrgUserName");
                        string ResponseStatusString = NotesItemReader.GetFirstItemText(doc, "ResponseStatus");
                        DateTime responseDateTime = NotesItemReader.GetItemDate(doc, ObfuscatedStrings.Lookup(522552553));
                        logger.Debug("From: {0} Status:{1}", RequiredName, ResponseStatusString);

                        // Replies with no sender or no status are skipped, and so are senders
                        // whose name does not resolve to an address.
                        if (!string.IsNullOrEmpty(RequiredName) && !string.IsNullOrEmpty(ResponseStatusString))
                        {
                            NameValueStringPair pair = NotesMailExporter2.ResolveNotesName(config, session, RequiredName, config.NotesNameResolutionAppointments);
                            if (!string.IsNullOrEmpty(pair.Value))
                            {
                                int status = DecodeResponseStatus(ResponseStatusString);

                                // When an address has replied more than once, the reply with the
                                // later time wins. On equal times the reply seen first is kept.
                                if (results.ContainsKey(pair.Value))
                                {
                                    if (responseDateTime > results[pair.Value].GetResponseTime())
                                    {
                                        SyncMarker marker = new SyncMarker();
                                        marker.SetResponseStatus(status);
                                        marker.SetResponseTime(responseDateTime);
                                        results[pair.Value] = marker;
                                    }
                                }
                                else
                                {
                                    SyncMarker marker = new SyncMarker();
                                    marker.SetResponseStatus(status);
                                    marker.SetResponseTime(responseDateTime);
                                    results[pair.Value] = marker;
                                }
                            }
                        }
                    }
                    // The next document is fetched before the current one is released, because
                    // GetNextDocument uses the current document as its position.
                    NotesDocument next = col.GetNextDocument(doc);
                    Marshal.ReleaseComObject(doc);
                    doc = next;
                }
            }
        }
        catch (Exception e)
        {
            logger.Warn("Exception calculating responseMap '{0}'", e.Message);
        }
        return results;
    }

    /// <summary>
    /// Maps "Declined" to 0, "Accepted" and "Confirmed" to 1, and "Tentative" to 3. Empty text and
    /// any other text give 2. Matching is case-sensitive, so "accepted" also gives 2.
    /// </summary>
    private static int DecodeResponseStatus(string status)
    {
        if (string.IsNullOrEmpty(status))
            return 2;

        switch (status)
        {
            case "Declined":
                return 0;
            case "Accepted":
            case "Confirmed":
                return 1;
            case "Tentative":
                return 3;
            default:
                return 2;
        }
    }

    /// <summary>
    /// Resolves the field text into addresses and passes each one to the consumer. If the reply map
    /// has the address, a space and the numeric status are appended, so "a@x" with an accepted
    /// reply becomes "a@x 1". An empty field adds nothing.
    /// </summary>
    private static void TransformUserNameList(Configuration config, NotesSession session, InternalAppointment appointment, string names, Dictionary<string, SyncMarker> acceptedMap, Action<string> consumer)
    {
        if (!string.IsNullOrEmpty(names))
        {
            logger.Debug("Process Notes Field '{0}' into list", names);
            List<NameValueStringPair> attendeeNameList = NotesMailExporter2.ResolveNotesNameList(config, session, names, config.NotesNameResolutionAppointments);
            foreach (NameValueStringPair pair in attendeeNameList)
            {
                if (acceptedMap.ContainsKey(pair.Value))
                {
                    consumer(pair.Value + " " + acceptedMap[pair.Value].GetResponseStatus().ToString());
                }
                else
                {
                    consumer(pair.Value);
                }
            }
        }
    }

    #endregion
}
