using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TaskStatus = MelveVia.Migrate.Migration.Core.TaskStatus;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Parses iCal content into a repeating item.
    /// </summary>
    public class ICalParser
    {
        /// <summary>
        /// The NLog logger for this class.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Migration.Core.Parser.ICalParser");

        /// <summary>
        /// The import definition name.
        /// </summary>
        private readonly string _importName;

        /// <summary>
        /// The message id used by the logging so you can tell which
        /// email a log message came from.
        /// </summary>
        private readonly string _messageId;

        /// <summary>
        /// The user object holding user specific information.
        /// </summary>
        private readonly UserConfiguration m_user;

        /// <summary>
        /// The repeating item currently being parsed.
        /// </summary>
        private readonly IRepeatingItem m_item;

        /// <summary>
        /// The configuration settings.
        /// </summary>
        private readonly Configuration m_configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ICalParser"/> class.
        /// </summary>
        public ICalParser()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ICalParser"/> class.
        /// </summary>
        /// <param name="configuration">
        /// The configuration settings.
        /// </param>
        /// <param name="user">
        /// The user configuration class with mailbox and url hosting connection settings.
        /// </param>
        /// <param name="item">
        /// The repeating item being migrated.
        /// </param>
        /// <param name="messageId">
        /// The id of the message being migrated.
        /// </param>
        public ICalParser(Configuration configuration, UserConfiguration user, IRepeatingItem item, string messageId)
        {
            this.m_configuration = configuration;
            this.m_user = user;
            this._importName = user.ImportName;
            this._messageId = messageId;
            this.m_item = item;
        }

        /// <summary>
        /// Parse the ical todo.
        /// </summary>
        /// <param name="ics">
        /// The ical from the email.
        /// </param>
        /// <returns>
        /// True if the todo should be migrated. Otherwise false if it should be ignored due to date range filter.
        /// </returns>
        public bool ParseICalTodo(string ics)
        {
            // Define the line endings
            var eventsInput = new List<string>(ics.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            // Unfolding and trimming to the VCALENDAR block happens before any field lookup, so
            // folded property lines are read whole and lines outside the calendar are ignored.
            eventsInput = this.ExtractICalFromInput(eventsInput, CalendarConstant.VCALENDARBEGIN, CalendarConstant.VCALENDAREND);

            // ExtractICalFromInput returns an empty list rather than null when the block is
            // absent, so this branch does not run for input without BEGIN:VCALENDAR; later lookups
            // then see no lines.
            if (eventsInput == null)
            {
                throw new ICalException("Input string is not in the correct format! BEGIN:VCALENDAR not found");
            }

            // One time zone context is shared by the three date lookups below, so a zone resolved
            // for an earlier date can carry into the later ones.
            TimeZoneDetail timeZone = null;

            DateTime endDateTime;
            DateTime startDateTime;
            DateTime complateDateTime;

            // Optional dates come back as the epoch time when missing or unparsable; every check
            // below treats the epoch as "not set".
            startDateTime = this.FindOptionalICalItemDate(ics, eventsInput, CalendarConstant.DTSTART, ref timeZone);
            complateDateTime = this.FindOptionalICalItemDate(ics, eventsInput, CalendarConstant.TAGCOMPLETED, ref timeZone);
            endDateTime = this.FindOptionalICalItemDate(ics, eventsInput, CalendarConstant.DTDUE, ref timeZone);

            // Only the due date is filtered against the configured range; a task with no due date
            // is always migrated, whatever its start date.
            if (!endDateTime.Equals(DateTimeUtility.EpochTime))
            {
                // Both bounds are inclusive: a due date equal to AppointmentsFromDate or
                // AppointmentsToDate is kept.
                if (endDateTime < this.m_configuration.AppointmentsFromDate || endDateTime > this.m_configuration.AppointmentsToDate)
                {
                    Logger.Debug("ParseICalEvent - Outside processing date range, subject being skipped. mailid: {0}", this._messageId);
                    return false;
                }
            }

            // Dates left at the epoch are not written, so the item keeps whatever start, end or
            // completed value it already held.
            if (!startDateTime.Equals(DateTimeUtility.EpochTime))
            {
                this.m_item.StartDate = startDateTime;
            }

            if (!endDateTime.Equals(DateTimeUtility.EpochTime))
            {
                this.m_item.EndDate = endDateTime;
            }

            if (!complateDateTime.Equals(DateTimeUtility.EpochTime))
            {
                this.m_item.CompletedDate = complateDateTime;
            }

            this.ParseDescription(eventsInput);
            this.ParseOrganizerForAddress(eventsInput);
            this.ParseSummary(eventsInput);
            this.ParseLocation(eventsInput);
            this.ParseClass(eventsInput);
            // The task's own component is VTODO, so the alarm parser checks for that block instead
            // of VEVENT.
            this.ParseAlarm(eventsInput, "VTODO");
            this.ParseStatusType(eventsInput);
            // Percent complete is read after status, so a task can end up with a status and a
            // percentage that disagree; neither overrides the other here.
            this.ParsePercentComplete(eventsInput);

            return true;
        }

        /// <summary>
        /// Parses the ical events returning a list.
        /// </summary>
        /// <param name="ical">
        /// The ical containing multiple events.
        /// </param>
        /// <returns>
        /// List of events.
        /// </returns>
        public List<ICalEvent> ParseICalEvents(string ical)
        {
            StringBuilder res;
            List<string> eventsInput = new List<string>(ical.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

            // Each event found below is rewrapped in its own VCALENDAR, so the outer block is
            // needed only to limit the search.
            eventsInput = this.ExtractICalFromInput(eventsInput, CalendarConstant.VCALENDARBEGIN, CalendarConstant.VCALENDAREND);

            if (eventsInput == null)
            {
                throw new ICalException("Input string is not in the correct format! BEGIN:VCALENDAR not found");
            }

            StringBuilder vcalendar;
            List<ICalEvent> res2 = new List<ICalEvent>();

            vcalendar = new StringBuilder();
            // The first VTIMEZONE block is copied into every split event so each one can still
            // resolve its TZID on its own.
            List<string> vcalendarContent = this.ExtractICalFromInput(eventsInput, CalendarConstant.VTIMEZONEBEGIN, CalendarConstant.VTIMEZONEEND);

            if (vcalendarContent != null)
            {
                foreach (var icalLine in vcalendarContent)
                {
                    vcalendar.AppendWindowsEndOfLine(icalLine);
                }
            }

            // A null builder means "not inside a VEVENT"; lines before the first BEGIN:VEVENT or
            // between events are dropped.
            res = null;

            foreach (string s in eventsInput)
            {
                // A second BEGIN:VEVENT before an END starts a fresh builder, discarding the
                // unfinished event.
                if (s.StartsWith(CalendarConstant.VEVENTBEGIN))
                {
                    res = new StringBuilder();
                    res.AppendWindowsEndOfLine(s);
                }
                else if (s.StartsWith(CalendarConstant.VEVENTEND))
                {
                    // An END:VEVENT with no matching BEGIN is ignored.
                    if (res != null)
                    {
                        res.AppendWindowsEndOfLine(s);
                        StringBuilder item = new StringBuilder();
                        item.AppendWindowsEndOfLine(CalendarConstant.VCALENDARBEGIN);

                        if (vcalendar.Length > 0)
                        {
                            item.Append(vcalendar);
                        }

                        item.Append(res);
                        item.AppendWindowsEndOfLine(CalendarConstant.VCALENDAREND);
                        // The builder is not reset after END, so lines that follow an event keep
                        // being appended to it until the next BEGIN; they are not emitted because
                        // no END closes them.
                        res2.Add(new ICalEvent { Content = item.ToString() });
                    }
                }
                else
                {
                    // only listen, if we have already a result, because this should not go to the result itself
                    if (res != null)
                    {
                        // extend to our list and not newly starting vEvent
                        res.AppendWindowsEndOfLine(s);
                    }
                }
            }

            // The result is empty when the calendar holds no complete VEVENT.
            return res2;
        }

        /// <summary>
        /// Parses an ical event.
        /// </summary>
        /// <param name="ics">
        /// The ical event.
        /// </param>
        /// <returns>
        /// True if the event should be migrated. Otherwise false if it should be ignored due to the filter settings.
        /// </returns>
        public bool ParseICalEvent(string ics)
        {
            List<string> eventInput = this.GetInputEventList(ics);

            // Cancelled events are dropped before any field of the item is set.
            if (!this.CheckIsValidEvent(eventInput))
            {
                return false;
            }

            // AllDay must be known before dates are read, because an all day event may omit DTEND
            // and then ends one day after its start.
            this.ParseAllDay(eventInput);

            this.ParseDtStamp(ics, eventInput, false, this.m_item.AllDay);
            // The range check uses the start date just set by ParseDtStamp, so it must come after
            // it.
            if (!AppointmentFilter.CheckAppointmentDateIsInRange(this.m_configuration, this._messageId, string.Empty, string.Empty, this.m_item.StartDate))
            {
                return false;
            }

            this.ParseCategories(eventInput);
            // The organizer address is needed by the owner checks below, so it must be parsed
            // before them.
            this.ParseOrganizerForAddress(eventInput);

            // With legacy options, events the user does not own may be rejected outright;
            // otherwise they are kept and only flagged through IsOwner.
            if (this.m_configuration.LegacySyncEventOptions)
            {
                if (!ItemExporterBase.AllowOwnerMigration(
                    this.m_configuration,
                    this.m_item.FromAddress,
                    this.m_user.ObjectRef,
                    this._importName,
                    false))
                {
                    return false;
                }
            }
            else
            {
                this.m_item.IsOwner = ItemExporterBase.IsAppointmentOwner(this.m_item.FromAddress, this.m_user.ObjectRef);
            }

            this.ParseSequence(eventInput);
            this.ParseDescription(eventInput);
            this.ParseSummary(eventInput);
            this.ParseLocation(eventInput);
            this.ParseTranparent(eventInput);
            this.ParseClass(eventInput);
            this.ParseAttendees(eventInput);
            // Reminders relative to start or end read StartDate and EndDate, so the alarm is
            // parsed last, after the dates.
            this.ParseAlarm(eventInput, "VEVENT");

            return true;
        }

        /// <summary>
        /// Parses the input ical event for RRULE and EXDATE entries and returns
        /// a mail rule string with these entries.
        /// </summary>
        /// <param name="ics">
        /// The ical input string.
        /// </param>
        /// <returns>
        /// The mail rule string with RRULE and EXDATE entries.
        /// </returns>
        public string ParseRecurrenceExceptions(string ics)
        {
            List<string> eventInput = this.GetInputEventList(ics);
            if (!this.CheckIsValidEvent(eventInput))
            {
                // A null result means the event is cancelled and gives no rule.
                return null;
            }

            this.ParseAllDay(eventInput);

            // Passing true makes ParseDtStamp take the single-occurrence path and append RDATE and
            // EXDATE lines to the item's rule instead of replacing it.
            this.ParseDtStamp(ics, eventInput, true, this.m_item.AllDay);
            // The returned value is the item's accumulated rule, so repeated calls on the same
            // item keep adding lines to it.
            return this.m_item.RecurranceRule;
        }

        /// <summary>
        /// Parses the date stamp un-processed value.
        /// Extracts the recurrence rule and recurrence exception date from the ICAL item.
        /// </summary>
        /// <param name="ics">
        /// The ICAL input.
        /// </param>
        /// <param name="eventInput">
        /// The input ICAL as a list.
        /// </param>
        /// <param name="recurrenceException">
        /// Return only the recurrence exception string if true.
        /// </param>
        /// <param name="fullDay">
        /// True if this is all day event, otherwise false.
        /// </param>
        private void ParseDtStamp(string ics, List<string> eventInput, bool recurrenceException, bool fullDay)
        {
            TimeZoneDetail timeZoneContext = null;
            // A null rule means the event has no RRULE; the else branch then handles it as a
            // single occurrence.
            string recurrenceRule = this.DecodeDateTime(eventInput);

            // As with the other extracts, a missing VEVENT gives an empty list rather than null,
            // and the date lookups below then raise ICalException.
            List<string> vevents = this.ExtractICalFromInput(eventInput, CalendarConstant.VEVENTBEGIN, CalendarConstant.VEVENTEND);
            if (vevents == null)
            {
                throw new ICalException(@"Input string is not in the correct format! BEGIN:VEVENT not found");
            }

            // Recurring events take their full rule from DecodeDateTime; with recurrenceException
            // true even a recurring event takes the single-date path below.
            if (!recurrenceException && !string.IsNullOrEmpty(recurrenceRule))
            {
                this.m_item.RecurranceRule = recurrenceRule;

                // Passing timeZoneContext by ref lets the DTSTART zone be reused when DTEND is
                // read.
                this.m_item.StartDate = this.FindICalItemDate(ics, vevents, CalendarConstant.DTSTART, ref timeZoneContext);

                // on events that are not converted from All Day is always have defined Exdate and RDate fields
                // in this case we're overwriting value in TZID in appointment from opposite file tz by value from current file
                if (timeZoneContext != null)
                {
                    this.m_item.TzId = timeZoneContext.OlsonId;
                    this.m_item.WindowsTzId = timeZoneContext.WindowsName;
                }

                // now overwrite the appointment end date if it is explicitly set in the ical
                // when an appointment is a whole day event it usually does not have a DTEND property set
                this.ParseEndDate(ics, fullDay, vevents, timeZoneContext);
            }
            else
            {
                StringBuilder repeatingRule = new StringBuilder();

                // MinValue marks "no RECURRENCE-ID"; the EXDATE test below relies on it.
                DateTime recurrenceExceptionDate = DateTime.MinValue;

                // See if this is a recurrence exception
                if (!string.IsNullOrEmpty(this.GetICalItemValue(vevents, CalendarConstant.RECURRENCEID)))
                {
                    this.m_item.IsRecurrenceException = true;
                    // The RECURRENCE-ID lookup runs first, so its zone, if any, becomes the
                    // context when DTSTART is read.
                    recurrenceExceptionDate = this.FindICalItemDate(ics, vevents, CalendarConstant.RECURRENCEID, ref timeZoneContext);
                }

                // StartDate is overwritten here, after RECURRENCE-ID was read, so the EXDATE test
                // compares the moved start with the original date.
                this.m_item.StartDate = this.FindICalItemDate(ics, vevents, CalendarConstant.DTSTART, ref timeZoneContext);

                // on events that are not converted from All Day is always have defined Exdate and RDate fields
                // in this case we're overwriting value in TZID in appointment from opposite file tz by value from current file
                if (timeZoneContext != null)
                {
                    this.m_item.TzId = timeZoneContext.OlsonId;
                    this.m_item.WindowsTzId = timeZoneContext.WindowsName;
                }

                // Store in UTC
                repeatingRule.AppendWindowsEndOfLine(string.Format(CalendarConstant.RDATE, this.m_item.StartDate.ToUniversalTime().ToString(CalendarConstant.DEFAULT)));

                // If this is an exception and the start date of the event is not the exception date then
                // add it to the exceptions.
                if (this.m_item.StartDate != recurrenceExceptionDate && recurrenceExceptionDate != DateTime.MinValue)
                {
                    repeatingRule.AppendWindowsEndOfLine(string.Format(CalendarConstant.EXDATE, recurrenceExceptionDate.ToUniversalTime().ToString(CalendarConstant.DEFAULT)));
                }

                // The RDATE and EXDATE lines are only kept on the recurrence-exception pass; on
                // the normal pass they are built and discarded.
                if (recurrenceException)
                {
                    this.m_item.RecurranceRule += repeatingRule.ToString();
                }

                this.ParseEndDate(ics, fullDay, vevents, timeZoneContext);
            }
        }

        /// <summary>
        /// Get the End DateTime value.
        /// </summary>
        /// <param name="ics">The ICAL input.</param>
        /// <param name="fullDay">True if All Day event, otherwise false.</param>
        /// <param name="vevents">List of VEvent items.</param>
        /// <param name="timeZoneContext">The TimeZoneContext wit default timezone if found.</param>
        private void ParseEndDate(string ics, bool fullDay, List<string> vevents, TimeZoneDetail timeZoneContext)
        {
            try
            {
                this.m_item.EndDate = this.FindICalItemDate(ics, vevents, CalendarConstant.DTEND, ref timeZoneContext);
            }
            catch (ICalException)
            {
                if (fullDay)
                {
                    // An all day event without DTEND lasts exactly one day, for example start
                    // 2024-03-05 gives end 2024-03-06.
                    this.m_item.EndDate = this.m_item.StartDate.AddDays(1);
                }
                else
                {
                    // A timed event without a valid DTEND is rejected by rethrowing.
                    throw;
                }
            }
        }

        /// <summary>
        /// Validates and Gets the input event list.
        /// </summary>
        /// <param name="ics">The string event with multiple lines separated by <![CDATA[\r\n]]>.</param>
        /// <returns>The ICAL parsed as a list removing end lines.</returns>
        private List<string> GetInputEventList(string ics)
        {
            var eventInput = new List<string>(ics.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

            eventInput = this.ExtractICalFromInput(eventInput, CalendarConstant.VCALENDARBEGIN, CalendarConstant.VCALENDAREND);

            if (eventInput == null)
            {
                throw new ICalException("Input string is not in the correct format! BEGIN:VCALENDAR not found");
            }

            return eventInput;
        }

        /// <summary>
        /// Parse the organizer to get the from address.
        /// </summary>
        /// <param name="eventsInput">Ical list contents.</param>
        private void ParseOrganizerForAddress(List<string> eventsInput)
        {
            string organizer = this.GetICalItemValue(eventsInput, CalendarConstant.ORGANIZER);
            if (string.IsNullOrEmpty(organizer))
            {
                this.m_item.FromAddress = string.Empty;
                return;
            }

            // Skips the first 10 characters, which is the length of "ORGANIZER;" or "ORGANIZER:";
            // the rest is split on colons into parameters and value.
            String[] orgSegments = organizer.Substring(10).Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> list = new List<string>();
            string lastSegmentHasQuotes = null;
            foreach (string segment in orgSegments)
            {
                // A segment ending in a quote was split inside a quoted value that contained a
                // colon, so it is rejoined with the following segment.
                if (segment.EndsWith("\"", StringComparison.OrdinalIgnoreCase))
                {
                    lastSegmentHasQuotes = segment;
                }
                else if (lastSegmentHasQuotes != null)
                {
                    list.Add(string.Format("{0}:{1}", lastSegmentHasQuotes, segment));
                    lastSegmentHasQuotes = null;
                }
                else
                {
                    list.Add(segment);
                }
            }

            foreach (string s in list)
            {
                // Parameter segments and bare MAILTO prefixes carry no address of their own and
                // are skipped; the first other segment that holds an email wins.
                if (s == null ||
                    s.StartsWith("INCP", StringComparison.OrdinalIgnoreCase) ||
                    s.StartsWith("RSVP", StringComparison.OrdinalIgnoreCase) ||
                    s.StartsWith("CN", StringComparison.OrdinalIgnoreCase) ||
                    s.StartsWith("MAILTO", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string emailAddress = StringUtil.ExtractEmailAddress(s);
                if (!string.IsNullOrEmpty(emailAddress))
                {
                    this.m_item.FromAddress = emailAddress;
                    return;
                }
            }

            // From address for Google Appointment
            String emailaddress2 = StringUtil.ExtractEmailAddress(organizer);
            this.m_item.FromAddress = string.IsNullOrEmpty(emailaddress2) ? string.Empty : emailaddress2;
        }

        /// <summary>
        /// Parse the sequence to get the update count.
        /// </summary>
        /// <param name="eventsInput">Ical list contents.</param>
        private void ParseSequence(List<string> eventsInput)
        {
            foreach (string s in this.GetICalItems(eventsInput, CalendarConstant.TAGSEQUENCE))
            {
                int value;
                // Skips the 9 characters of "SEQUENCE:"; the last parsable SEQUENCE line wins, and
                // an unparsable one leaves the old value.
                if (int.TryParse(s.Substring(9), out value))
                {
                    this.m_item.Sequence = value;
                }
            }
        }

        /// <summary>
        /// Parse the status so we can correctly migrate tasks.
        /// </summary>
        /// <param name="eventsInput">Ical list contents.</param>
        private void ParseStatusType(List<string> eventsInput)
        {
            foreach (string s in this.GetICalItems(eventsInput, CalendarConstant.TAGSTATUS))
            {
                // The tests are ordered and use Contains, so the first matching status in this
                // order decides the result; the last STATUS line read overrides earlier ones.
                if (s.Contains(StatusType.WgOnOthers))
                {
                    this.m_item.Status = TaskStatus.WaitingOnOthers;
                }
                else if (s.Contains(StatusType.Deferred))
                {
                    this.m_item.Status = TaskStatus.Deferred;
                }
                else if (s.Contains(StatusType.InProgress))
                {
                    this.m_item.Status = TaskStatus.InProgress;
                }
                else if (s.Contains(StatusType.Completed))
                {
                    this.m_item.Status = TaskStatus.Completed;
                }
                else if (s.Contains(StatusType.NeedsAction))
                {
                    this.m_item.Status = TaskStatus.NotStarted;
                }
            }
        }

        /// <summary>
        /// Parse the percent complete so we can determing if a task is complete.
        /// </summary>
        /// <param name="eventsInput">Ical list contents.</param>
        private void ParsePercentComplete(List<string> eventsInput)
        {
            foreach (string s in this.GetICalItems(eventsInput, CalendarConstant.TAGPERCENTCOMPLETED))
            {
                double value;
                // Skips the 17 characters of "PERCENT-COMPLETE:"; TryParse uses the current
                // culture, so the decimal separator follows the machine settings.
                if (double.TryParse(s.Substring(17), out value))
                {
                    this.m_item.PercentageComplete = value;
                }
            }
        }

        /// <summary>
        /// Used to extract the lines with a given name from a input of ICAL text.
        /// </summary>
        /// <param name="src">
        /// The source ICAL items.
        /// </param>
        /// <param name="name">
        /// The name of the item to find.
        /// </param>
        /// <returns>
        /// The ICAL lines starting with the name.
        /// </returns>
        private List<string> GetICalItems(List<string> src, string name)
        {
            List<string> result = new List<string>();
            foreach (string s in src)
            {
                // Matching is by ordinal prefix and case-sensitive, so a name that is a prefix of
                // another property also matches it.
                if (s.StartsWith(name))
                {
                    result.Add(s);
                }
            }

            return result;
        }

        /// <summary>
        /// Parse the required attendees from the ical data.
        /// </summary>
        /// <param name="icalItems">
        /// The ical data.
        /// </param>
        private void ParseAttendees(List<string> icalItems)
        {
            foreach (string s in this.GetICalItems(icalItems, CalendarConstant.ATTENDEES))
            {
                // Attendee lines without a usable email address are skipped.
                string attendee = StringUtil.ExtractEmailAddress(s);
                if (string.IsNullOrEmpty(attendee))
                {
                    continue;
                }

                // Splitting on both separators turns the line into KEY=VALUE pieces; pieces
                // without exactly one '=' (names, the address) are ignored.
                string[] keyValues = s.Split(new[] { ';', ':' });

                bool required = true;
                // Any PARTSTAT other than ACCEPTED, TENTATIVE or DECLINED leaves the response as
                // None.
                int responseType = MailResponseType.None;

                foreach (string keyValue in keyValues)
                {
                    string[] split = keyValue.Split(new[] { '=' });

                    if (split.Length != 2)
                    {
                        continue;
                    }

                    if (split[0].Equals("ROLE")
                        && split[1].Equals("OPT-PARTICIPANT"))
                    {
                        required = false;
                    }

                    if (split[0].Equals("PARTSTAT"))
                    {
                        if (split[1].Equals("ACCEPTED"))
                        {
                            responseType = MailResponseType.Accepted;
                        }
                        else if (split[1].Equals("TENTATIVE"))
                        {
                            responseType = MailResponseType.Tentative;
                        }
                        else if (split[1].Equals("DECLINED"))
                        {
                            responseType = MailResponseType.Declined;
                        }
                    }
                }

                string attendeeTypeString = string.Concat(attendee, CalendarConstant.CHARATTENDEESPLITER, responseType.ToString());

                // Optional participants go to Cc; everyone else, including attendees with no ROLE,
                // goes to To.
                if (required)
                {
                    this.m_item.AddTo(attendeeTypeString);
                }
                else
                {
                    this.m_item.AddCc(attendeeTypeString);
                }
            }
        }

        /// <summary>
        /// Check the event is valid according to the filter settings.
        /// Cancelled events are not valid.
        /// </summary>
        /// <param name="eventInput">
        /// The event being processed.
        /// </param>
        /// <returns>
        /// False if the event should be ignored due to the filter settings.
        /// </returns>
        private bool CheckIsValidEvent(List<string> eventInput)
        {
            // Check the status type - cancelled events will not be imported
            string lastMod = this.GetICalItemValue(eventInput, CalendarConstant.TAGSTATUS);

            if (!string.IsNullOrEmpty(lastMod) && lastMod.Contains(StatusType.Cancelled))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parse the ical class value as classification for an event.
        /// </summary>
        /// <param name="icalItems">
        /// The ical items.
        /// </param>
        private void ParseClass(List<string> icalItems)
        {
            string classValue = this.GetICalItemValue(icalItems, CalendarConstant.CLASS);
            // Both PRIVATE and CONFIDENTIAL map to private; any other or missing CLASS leaves the
            // item public.
            this.m_item.Private = !string.IsNullOrEmpty(classValue) &&
                                  (classValue.Contains(CalendarConstant.CLASSPRIVATE) || classValue.Contains(CalendarConstant.CLASSCONFIDENTIAL));
        }

        /// <summary>
        /// Buys status of busy and free
        /// </summary>
        /// <param name="icalItems">
        /// The ical items.
        /// </param>
        private void ParseTranparent(List<string> icalItems)
        {
            // TRANSP is preferred; STATUS is only used as a fallback when no TRANSP line exists.
            string classValue = this.GetICalItemValue(icalItems, CalendarConstant.TRANSP);
            if (string.IsNullOrEmpty(classValue))
            {
                classValue = this.GetICalItemValue(icalItems, CalendarConstant.TAGSTATUS);
            }

            if (!string.IsNullOrEmpty(classValue))
            {
                // The ordered Contains tests map the first match to a busy state; anything else,
                // including TRANSP values, leaves the time shown as free with no type.
                if (classValue.Contains(StatusType.Cancelled))
                {
                    this.m_item.ShowBusy = false;
                    this.m_item.FreeBusyType = FreeBusyType.Free;
                }
                else if (classValue.Contains(StatusType.Deferred))
                {
                    this.m_item.ShowBusy = true;
                    this.m_item.FreeBusyType = FreeBusyType.Tentative;
                }
                else if (classValue.Contains(StatusType.InProgress))
                {
                    this.m_item.ShowBusy = true;
                    this.m_item.FreeBusyType = FreeBusyType.Busy;
                }
                else if (classValue.Contains(StatusType.NeedsAction))
                {
                    this.m_item.ShowBusy = true;
                    this.m_item.FreeBusyType = FreeBusyType.OutOfOffice;
                }
                else
                {
                    this.m_item.FreeBusyType = FreeBusyType.None;
                    this.m_item.ShowBusy = false;
                }
            }
            else
            {
                this.m_item.FreeBusyType = FreeBusyType.None;
                this.m_item.ShowBusy = false;
            }
        }

        /// <summary>
        /// Check for full day and varients.
        /// </summary>
        /// <param name="icalItems">
        /// The ical items.
        /// </param>
        private void ParseAllDay(List<string> icalItems)
        {
            string dtStartLine = this.GetICalItemValue(icalItems, CalendarConstant.DTSTART);
            // Only the first DTSTART line is checked for the date-only value marker.
            this.m_item.AllDay = !string.IsNullOrEmpty(dtStartLine) && dtStartLine.Contains(CalendarConstant.VALUEDATE);
        }

        /// <summary>
        /// Parse the common id of the item.
        /// </summary>
        /// <param name="icalItems">
        /// The ical items.
        /// </param>
        private void ParseCategories(List<string> icalItems)
        {
            string categoriesValue = this.GetICalItemValue(icalItems, CalendarConstant.CATEGORIES);

            if (string.IsNullOrEmpty(categoriesValue))
            {
                this.m_item.CommonId = string.Empty;
                return;
            }

            // Skips the 11 characters of "CATEGORIES:"; the remaining parts are joined one per
            // line and trimmed before the common id is derived.
            string[] categoriesValueB = categoriesValue.Substring(11).Split(new[] { CalendarConstant.SPLITFORCATEGORIES }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder strb = new StringBuilder();

            // merge parts of categories values
            foreach (string categoriesValueC in categoriesValueB)
            {
                strb.AppendWindowsEndOfLine(categoriesValueC);
            }

            this.m_item.CommonId = InternalAppointment.GetCommonId(this.m_configuration, strb.ToString().Trim());
        }

        /// <summary>
        /// The ParseLocation.
        /// </summary>
        /// <param name="icalItems">
        /// The value.
        /// </param>
        private void ParseLocation(List<string> icalItems)
        {
            string locationValue = this.GetICalItemValue(icalItems, CalendarConstant.LOCATION);
            // Skips the 9 characters of "LOCATION:"; parameters on the line stay part of the text.
            this.m_item.Location = string.IsNullOrEmpty(locationValue) ? string.Empty : Unescape(locationValue.Substring(9));
        }

        /// <summary>
        /// Parses the Summary line of an ICAL VEvent entry,
        /// placing it into the current event's Title property.
        /// </summary>
        /// <param name="icalItems">
        /// The value.
        /// </param>
        private void ParseSummary(List<string> icalItems)
        {
            // This uses ICalHelper's lookup, and the whole line is kept, including the SUMMARY
            // name.
            string summaryValue = ICalHelper.GetICalItemValue(icalItems, CalendarConstant.SUMMARY);

            this.m_item.Title = string.IsNullOrEmpty(summaryValue) ? string.Empty : Unescape(summaryValue);
        }

        /// <summary>
        /// The parse description.
        /// </summary>
        /// <param name="icalItems">
        /// The value.
        /// </param>
        private void ParseDescription(List<string> icalItems)
        {
            string descriptionValue = this.GetICalItemValue(icalItems, CalendarConstant.DESCRIPTION);

            if (string.IsNullOrEmpty(descriptionValue))
            {
                this.m_item.TextContent = string.Empty;
                return;
            }

            // Skips the 12 characters of "DESCRIPTION:".
            string descriptionText = descriptionValue.Substring(12);

            // Remove any Google Appointment text from the description.
            if (PlatformHelper.IsGoogleImport(this.m_configuration.MigrationPlatformImport))
            {
                // Google imports add this fixed invitation text, which is removed exactly as
                // written; any other wording is left in.
                descriptionText = descriptionText.Replace(
                    "Description:\\nPlease make sure you can attend this video conference using Hangouts meet:\\nhttps://meet.google.com/lookup/\\n\\n\\n",
                    string.Empty);
            }

            // Escaped CRLF pairs are reduced to single escaped newlines first so Unescape yields
            // one line break for each.
            this.m_item.TextContent = Unescape(descriptionText.Replace("\\r\\n", "\\n").Replace(CalendarConstant.SPLITFORCATEGORIES, "\r\n"));
        }

        /// <summary>
        /// Used to unescape back some characters to be regular.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The unescaped value.
        /// </returns>
        private static string Unescape(string value)
        {
            // The escaped backslash is replaced first, so an escaped backslash followed by n
            // becomes a backslash and n rather than a newline.
            return value.Replace(@"\\", @"\")
                        .Replace(@"\,", ",")
                        .Replace(@"\n", "\n")
                        .Replace(@"\;", ";");
        }

        /// <summary>
        /// Parses trigger of alarm sub-entry
        /// </summary>
        /// <param name="icalItems">The iCal text as list of strings per line.</param>
        /// <param name="tagName">The name of the component holding the alarm.</param>
        private void ParseAlarm(List<string> icalItems, string tagName)
        {
            ICalParser.Logger.Debug("ParseAlarm, mailid: {0}", this._messageId);

            // The component named by tagName must be present; only the first VALARM anywhere in
            // the input is then used.
            if (this.ExtractICalFromInput(icalItems, "BEGIN:" + tagName, "END:" + tagName) == null)
            {
                throw new ICalException("Input string is not in the correct format! BEGIN:VEVENT not found");
            }

            List<string> vcalarm = this.ExtractICalFromInput(icalItems, CalendarConstant.VALARMBEGIN, CalendarConstant.VALARMEND);
            if (vcalarm == null)
            {
                return;
            }

            string triggerLine = this.GetICalItemValue(vcalarm, CalendarConstant.TRIGGER);
            if (string.IsNullOrEmpty(triggerLine))
            {
                return;
            }

            Logger.Debug("Alarm snippet extracted '{0}', mailid:{1}", triggerLine, this._messageId);

            // The defaults of 5 minutes remain when the trigger has no colon-separated value.
            this.m_item.Reminder = true;
            this.m_item.ReminderTime = 5;

            bool isRelative = true;
            bool isBeforeStart = true;

            // An end-related trigger is treated as an absolute time; a start-related one measures
            // from the end date below.
            if (triggerLine.Contains(CalendarConstant.RELATED_END))
            {
                isRelative = false;
            }
            else if (triggerLine.Contains(CalendarConstant.RELATED_START))
            {
                isBeforeStart = false;
            }

            int index = triggerLine.LastIndexOf(':');
            if (index == -1)
            {
                return;
            }

            string triggerValue = triggerLine.Substring(index + 1);

            // An absolute trigger gives the minutes between the reference date and the alarm, for
            // example start 10:00 and alarm 09:45 give 15.
            if (!isRelative)
            {
                // The alarm time is not relative to the start or end time
                try
                {
                    DateTime dt = DateTime.ParseExact(triggerValue, CalendarConstant.DEFAULT, CultureInfo.InvariantCulture);
                    this.m_item.Reminder = true;
                    this.m_item.ReminderTime = isBeforeStart ? (int)(this.m_item.StartDate - dt).TotalMinutes : (int)(this.m_item.EndDate - dt).TotalMinutes;
                }
                catch (Exception ex)
                {
                    // A trigger value that does not match the date format only logs a warning and
                    // keeps the 5 minute default.
                    Logger.Warn("ParseAlarm, {0}", ex.Message);
                }
            }
            else
            {
                int value = StringUtil.ExtractTimeMins(triggerValue);

                // int.MaxValue is the helper's failure signal; the 5 minute default is then kept.
                if (value == int.MaxValue)
                {
                    Logger.Warn("ParseAlarm, could not extract time {0}", triggerValue);
                    return;
                }

                // A leading minus means before the event, which is stored as a positive minute
                // count, for example "-PT15M" gives 15.
                this.m_item.ReminderTime = triggerValue.StartsWith("-") ? value : -value; // Reminder time stored in minutes
            }
        }

        /// <summary>
        /// Used to extract an optional DateTime parameter from the ICAL entry.
        /// </summary>
        /// <param name="src">
        /// The name string.
        /// </param>
        /// <param name="items">
        /// The <see cref="string"/> list of ICAL items.
        /// </param>
        /// <param name="name">
        /// The name of the item to extract.
        /// </param>
        /// <param name="timeZone">
        /// The <see cref="TimeZoneDetail"/> used for the date time offset. Olson id, Windows Zone Id, Zone value minutes.
        /// </param>
        /// <returns>
        /// The <see cref="System.DateTime"/> value of this item, or the epoch time if it is missing or invalid.
        /// </returns>
        private DateTime FindOptionalICalItemDate(string src, List<string> items, string name, ref TimeZoneDetail timeZone)
        {
            DateTime result;
            string value = this.GetICalItemValue(items, name);

            // A missing line returns the epoch time; parse errors do the same, so callers cannot
            // tell the two apart.
            if (string.IsNullOrEmpty(value))
            {
                return DateTimeUtility.EpochTime;
            }

            try
            {
                result = ICalHelper.GetDtDateTime(src, value, ref timeZone);
            }
            catch (Exception)
            {
                result = DateTimeUtility.EpochTime;
            }

            return result;
        }

        /// <summary>
        /// Used to extract a DateTime parameter from the ICAL entry.
        /// </summary>
        /// <param name="src">
        /// The name string.
        /// </param>
        /// <param name="items">
        /// The <see cref="string"/> list of ICAL items.
        /// </param>
        /// <param name="name">
        /// The name of the item to extract.
        /// </param>
        /// <param name="timeZone">
        /// The <see cref="TimeZoneDetail"/> used for the date time offset. Olson id, Windows Zone Id, Zone value minutes.
        /// </param>
        /// <returns>
        /// The <see cref="System.DateTime"/> value of this item.
        /// </returns>
        private DateTime FindICalItemDate(string src, List<string> items, string name, ref TimeZoneDetail timeZone)
        {
            string ics = this.GetICalItemValue(items, name);
            if (string.IsNullOrEmpty(ics))
            {
                // Unlike the optional form, a missing line is an error here.
                throw new ICalException("Not correct data in ics.");
            }

            return FindICalItemDate(src, ics, ref timeZone);
        }

        /// <summary>
        /// Used to extract a DateTime parameter from the ICAL entry.
        /// </summary>
        /// <param name="src">
        /// The name string.
        /// </param>
        /// <param name="ics">The iCal line holding the date.</param>
        /// <param name="timeZone">
        /// The <see cref="TimeZoneDetail"/> used for the date time offset. Olson id, Windows Zone Id, Zone value minutes.
        /// </param>
        /// <returns>
        /// The <see cref="System.DateTime"/> value of this item.
        /// </returns>
        private static DateTime FindICalItemDate(string src, string ics, ref TimeZoneDetail timeZone)
        {
            DateTime result;
            try
            {
                result = ICalHelper.GetDtDateTime(src, ics, ref timeZone);
            }
            catch (Exception ex)
            {
                throw new ICalException(string.Format("Invalid parameter, data: '{0}', message: {1}", ics, ex.Message));
            }

            // A MinValue result from the helper counts as an invalid date, not as a real value.
            if (result == DateTime.MinValue)
            {
                throw new ICalException(string.Format("Invalid date, data: '{0}'", ics));
            }

            return result;
        }

        /// <summary>
        /// Extracts a single line from an vcc input sequence.
        /// </summary>
        /// <param name="items">
        /// The input sequence - each item is a line from the vcc.
        /// </param>
        /// <param name="name">
        /// The name of the line to extract.
        /// </param>
        /// <returns>
        /// The <see cref="string"/> entire value of the line similar to name:value
        /// Such as END:VCALENDAR
        /// </returns>
        private string GetICalItemValue(List<string> items, string name)
        {
            foreach (string s in items)
            {
                // The first line whose ordinal, case-sensitive prefix matches is returned; an
                // empty string means no match.
                if (s.StartsWith(name))
                {
                    return s;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Used to extract an ICAL construct from the wider text.
        /// This is normally used to take all the ICAL items relating to an event.
        /// </summary>
        /// <param name="inputSequence">
        /// The input items.
        /// </param>
        /// <param name="markStart">
        /// The opening ICAL marker.
        /// </param>
        /// <param name="markEnd">
        /// The closing ICAL marker.
        /// </param>
        /// <returns>
        /// The section as text, or null if it was not found.
        /// </returns>
        private string ExtractICalSection(List<string> inputSequence, string markStart, string markEnd)
        {
            // Default is null to imply the section was not found.
            StringBuilder result = new StringBuilder();
            // Lines before the start marker are skipped; a second start marker inside the section
            // appends its text without a line break.
            bool collect = false;
            for (int i = 0; i < inputSequence.Count; i++)
            {
                string sNext = inputSequence[i];

                if (sNext.StartsWith(markStart))
                {
                    // Start output
                    result.Append(sNext);
                    collect = true;
                }
                else if (collect)
                {
                    // A line starting with a space continues the previous line; the leading space
                    // is removed when joining.
                    if (!sNext.StartsWith(" "))
                    {
                        result.AppendWindowsEndOfLine();
                        result.Append(sNext);
                    }
                    else
                    {
                        result.Append(sNext, 1, sNext.Length - 1);
                    }

                    if (sNext.Equals(markEnd))
                    {
                        return result.ToString();
                    }
                }
            }

            // A section with no closing marker gives null, which callers treat as absent.
            return null;
        }

        /// <summary>
        /// Used to extract an ICAL construct from the wider text.
        /// This is normally used to take all the ICAL items relating to an event.
        /// </summary>
        /// <param name="inputSequence">
        /// The input items.
        /// </param>
        /// <param name="markStart">
        /// The opening ICAL marker.
        /// </param>
        /// <param name="markEnd">
        /// The closing ICAL marker.
        /// </param>
        /// <returns>
        /// A <see cref="List{T}"/> of lines of text, empty if the section was not found.
        /// </returns>
        private List<string> ExtractICalFromInput(List<string> inputSequence, string markStart, string markEnd)
        {
            List<string> result = new List<string>();
            string lineItem;
            int lineIndex;
            bool collect = false;

            for (lineIndex = 0; lineIndex < inputSequence.Count; lineIndex++)
            {
                lineItem = inputSequence[lineIndex];

                if (lineItem.StartsWith(markStart))
                {
                    // Start output
                    result.Add(lineItem);
                    collect = true;
                }
                else if (collect)
                {
                    // A continuation line before any start marker cannot occur here because
                    // collect is only set after the start marker adds a line.
                    if (lineItem.StartsWith(" "))
                    {
                        // The first chartacter is a space lets remove the last end-line and add this to the same line.
                        // Update the last items ending of line.
                        string currentItem = result[result.Count - 1];
                        currentItem += lineItem.Substring(1);
                        result[result.Count - 1] = currentItem;
                    }
                    else
                    {
                        // This is a new line.
                        result.Add(lineItem);
                    }

                    // The end marker is compared exactly, so trailing spaces or different case on
                    // it prevent a match.
                    if (lineItem.Equals(markEnd))
                    {
                        return result;
                    }
                }
            }

            // The section is empty both when it is missing and when it is never closed.
            return new List<string>();
        }

        /// <summary>
        /// Used to extract and return the Recurrence rule and exceptions
        /// from a single event (of possibly many) passed into the method.
        /// </summary>
        /// <param name="eventInput">
        /// The event input.
        /// </param>
        /// <returns>
        /// The recurring event text including exceptions if they exist, or null if there is no recurrence rule.
        /// </returns>
        private string DecodeDateTime(List<string> eventInput)
        {
            Logger.Debug("#StartDecodeDateTime mailid: {0}", this._messageId);

            // Get all items between the BEGIN:VEVENT and END:VEVENT pairs.
            List<string> vevents = this.ExtractICalFromInput(eventInput, CalendarConstant.VEVENTBEGIN, CalendarConstant.VEVENTEND);
            if (vevents == null)
            {
                throw new ICalException(@"Input string is not in the correct format! BEGIN:VEVENT not found");
            }

            string rrule = this.GetICalItemValue(vevents, CalendarConstant.RRULE);

            // Null marks a non-recurring event for ParseDtStamp.
            if (string.IsNullOrEmpty(rrule))
            {
                return null;
            }

            StringBuilder result = new StringBuilder();
            // The zone block is copied into the rule so DTSTART and DTEND with TZID can still be
            // resolved from the rule alone.
            string timeZoneSection = this.ExtractICalSection(eventInput, CalendarConstant.VTIMEZONEBEGIN, CalendarConstant.VTIMEZONEEND);
            string dtStart = this.GetICalItemValue(vevents, CalendarConstant.DTSTART);
            string dtEnd = this.GetICalItemValue(vevents, CalendarConstant.DTEND);

            if (!string.IsNullOrEmpty(timeZoneSection))
            {
                result.AppendWindowsEndOfLine(timeZoneSection);
            }

            if (string.IsNullOrEmpty(dtStart))
            {
                throw new ICalException("Input string is not in the correct format! DTSTART not found");
            }

            result.AppendWindowsEndOfLine(dtStart);

            if (string.IsNullOrEmpty(dtEnd))
            {
                // An all day event without an end ends one day after its start.
                string allDayLine = this.GetICalItemValue(vevents, CalendarConstant.DTSTART);
                // A missing DTEND is allowed only for date-only starts; the added end is the start
                // plus one day.
                if (!string.IsNullOrEmpty(allDayLine) && allDayLine.Contains(CalendarConstant.VALUEDATE))
                {
                    TimeZoneDetail timeZone = null;
                    DateTime startDate = FindICalItemDate(null, dtStart, ref timeZone);
                    // The start date is parsed with no source text, so a date-only value must be
                    // resolvable without the calendar's zone block.
                    result.Append(string.Format("DTEND:{0}\r\n", ICalHelper.GetZDate(startDate.AddDays(1))));
                }
                else
                {
                    throw new ICalException("Input string is not in the correct format! DTEND not found");
                }
            }
            else
            {
                result.AppendWindowsEndOfLine(dtEnd);
            }

            result.AppendWindowsEndOfLine(rrule);

            // EXDATE lines are collected from the whole input, not only from the event, and are
            // kept in their original order.
            List<string> exdates = this.GetICalItems(eventInput, "EXDATE");
            if (exdates != null && exdates.Count > 0)
            {
                foreach (string exdate in exdates)
                {
                    result.AppendWindowsEndOfLine(exdate);
                }
            }

            return result.ToString();
        }
    }
}
