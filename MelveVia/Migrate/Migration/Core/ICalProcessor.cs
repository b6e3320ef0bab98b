/*
 * Turns internal appointments and tasks into UTF-8 iCalendar bytes, and reads attachment content
 * back out of iCalendar data, using the DDay.iCal object model. Each Create method starts from the
 * calendar built by GetICalobjectforItem, fills one VEVENT or VTODO through the Set helpers, adds
 * it, and passes the calendar to Seralize. SetAttachments writes an X-FILENAME parameter on every
 * attachment, and SetAttachmentsFromStream reads that same parameter to match parsed attachments
 * to the item's own attachments by file name. The class keeps no state, so its calls need no
 * particular order.
 */
using MelveVia.Migrate.Common;
using DDay.iCal;
using DDay.iCal.Serialization;
using DDay.iCal.Serialization.iCalendar;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MelveVia.Migrate.Migration.Core
{
    public class ICalProcessor
    {
        public ICalProcessor()
        {
        }

        #region Public Methods

        /// <summary>
        /// Builds a one-event calendar from the appointment and returns it serialized; a null
        /// appointment throws before any calendar is created.
        /// </summary>
        public byte[] CreateICalObject(InternalAppointment appointment)
        {
            ThrowIf.Argument.IsNull(appointment, nameof(appointment));

            var iCalendar = GetICalobjectforItem(appointment);
            var appointmentICal = new Event
            {
                IsAllDay = appointment.AllDay
            };

            appointmentICal.UID = appointment.CommonId;
            appointmentICal.Location = appointment.Location;
            appointmentICal.Summary = appointment.Title;
            appointmentICal.Description = appointment.TextContent;
            // An empty or null EndTzId falls back to the start's TzId, so an appointment with one
            // zone uses it for both ends.
            appointmentICal.End =  new iCalDateTime(Convert.ToDateTime(appointment.EndDate), string.IsNullOrEmpty(appointment.EndTzId) ? appointment.TzId : appointment.EndTzId);
            appointmentICal.Start = new iCalDateTime(Convert.ToDateTime(appointment.StartDate), appointment.TzId);
            appointmentICal.Sequence = appointment.Sequence;
            appointmentICal.Class = "Public";
            // Created is taken from the start date and zone, not from the current time.
            appointmentICal.Created = new iCalDateTime(Convert.ToDateTime(appointment.StartDate), appointment.TzId);
            appointmentICal.Priority = (int)appointment.Priority;
            // ShowBusy true gives OPAQUE (blocks free/busy time); false gives TRANSPARENT.
            appointmentICal.Transparency = appointment.ShowBusy ? TransparencyType.Opaque : TransparencyType.Transparent;
            appointmentICal.Organizer = SetOrganizer(appointment);
            appointmentICal.Attendees = SetAttendees(appointment.ToList, appointment.CcList);
            appointmentICal.Resources = SetResources(appointment.ResourceList);
            appointmentICal.Status = SetStatus(appointment);

            // With no rule text the event keeps no recurrence rules, so it serializes as a single
            // occurrence.
            if (!string.IsNullOrEmpty(appointment.RecurranceRule))
            {
                appointmentICal.RecurrenceRules = SetRecurrenceRules(appointment.RecurranceRule);
            }

            appointmentICal.Attachments = SetAttachments(appointment.Attachments, appointmentICal);

            // Alarms are added to the event after it is fully populated, and only when the
            // appointment's Reminder flag is set.
            SetAlarms(appointment, appointmentICal);

            iCalendar.Events.Add(appointmentICal);

            return Seralize(iCalendar);
        }

        public byte[] CreateICalTask(InternalTask task)
        {
            ThrowIf.Argument.IsNull(task, nameof(task));

            var iCalendar = GetICalobjectforItem(task);
            var todo = new Todo
            {
                Status = SetStatus(task.Status),
                Location = task.Location,
                // The location is free text; only a "latitude;longitude" pair is also a GEO value.
                GeographicLocation = IsGeographicPosition(task.Location) ? new GeographicLocation(task.Location) : null
            };
            todo.UID = task.CommonId;
            todo.Summary = task.Title;
            todo.Description = task.TextContent;
            todo.Sequence = task.Sequence;
            todo.Class = "Public";
            todo.Priority = (int)task.Priority;
            todo.RecurrenceRules = SetRecurrenceRules(task.RecurranceRule);

            if (task.StartDate != DateTimeUtility.EpochTime)
            {
                todo.Start = new iCalDateTime(task.StartDate);
                todo.Created = new iCalDateTime(task.StartDate);
            }

            if (task.EndDate != DateTimeUtility.EpochTime)
            {
                todo.Start = new iCalDateTime(task.EndDate);
                todo.Created = new iCalDateTime(task.EndDate);
            }

            if (task.CompletedDate != DateTimeUtility.EpochTime)
            {
                todo.Completed = new iCalDateTime(task.CompletedDate);
            }

            // This check runs last, so when UpdatedDate is set it decides the final Created value.
            if (task.UpdatedDate != DateTimeUtility.EpochTime)
            {
                todo.Created = new iCalDateTime(task.UpdatedDate);
            }

            todo.Attachments = SetAttachments(task.Attachments, todo);
            // The final status comes from the Accepted and Completed flags. Completed outranks
            // Accepted, so a task with both flags set becomes COMPLETED.
            todo.Status = SetStatus(task);

            iCalendar.Todos.Add(todo);
            return Seralize(iCalendar);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Creates the empty calendar shared by both Create methods. It adds name properties and a
        /// time-zone entry only when the item supplies them.
        /// </summary>
        private static iCalendar GetICalobjectforItem(InternalRepeatingItem item)
        {
            var iCalendar = new iCalendar();

            // The calendar name is written under both X-WR-CALNAME and X-NAME, so clients that
            // read either property show it.
            if (!string.IsNullOrEmpty(item.CalendarName))
            {
                iCalendar.AddProperty("X-WR-CALNAME", item.CalendarName);
                iCalendar.AddProperty("X-NAME", item.CalendarName);
            }

            //Add timezone parameter
            if (!string.IsNullOrEmpty(item.TzId) && TimeZoneUtil.OlsonMap.ContainsKey(item.TzId))
            {
                // The VTIMEZONE is added only for zone ids that are keys of TimeZoneUtil.OlsonMap.
                // It carries just the TZID and the item's location, with no offset rules.
                var timeZone = new iCalTimeZone
                {
                    TZID = item.TzId, Location = item.Location
                };
                iCalendar.TimeZones.Add(timeZone);
            }
            return iCalendar;
        }

        public void SetAttachmentsFromStream(Stream stream, InternalRepeatingItem item)
        {
            ThrowIf.Argument.IsNull(stream, nameof(stream));
            ThrowIf.Argument.IsNull(item, nameof(item));
            var iCals = iCalendar.LoadFromStream(stream, Encoding.UTF8);
            var calendar = iCals.FirstOrDefault();

            if (calendar != null)
            {
                IRecurringComponent recurring = null;
                if (item is InternalAppointment)
                {
                    var eventItem = calendar.Events.FirstOrDefault();
                    recurring = eventItem;
                }
                else
                {
                    var todoItem = calendar.Todos.FirstOrDefault();
                    recurring = todoItem;
                }

                if (recurring != null)
                {
                    foreach (var attachment in recurring.Attachments)
                    {
                        // The parameter name comparison is case-sensitive. Attachments without an
                        // X-FILENAME parameter, or with an empty value, are skipped.
                        var param = attachment.Parameters.FirstOrDefault(n => n.Name.Equals("X-FILENAME"));

                        if (param != null)
                        {
                            var fileName = param.Value;

                            if (!string.IsNullOrEmpty(fileName))
                            {
                                // The first item attachment whose FileName equals the parameter
                                // (ordinal, case-sensitive) takes the content. Attachments with no
                                // match are ignored.
                                var itemAttachment = item.Attachments.FirstOrDefault(c => c.FileName.Equals(fileName));

                                if (itemAttachment != null)
                                {
                                    itemAttachment.Content = attachment.Data;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the whole calendar to text and encodes it as UTF-8 bytes, which is the form
        /// both Create methods return.
        /// </summary>
        private static byte[] Seralize(iCalendar iCalendar)
        {
            var iCalendarSerializer = new iCalendarSerializer(new SerializationContext());
            var iCalendarString = iCalendarSerializer.SerializeToString(iCalendar);
            return Encoding.UTF8.GetBytes(iCalendarString);
        }

        /// <summary>
        /// Adds one alarm per extra reminder. A trigger of -AlarmMinutes fires before the
        /// component's start; for example, AlarmMinutes 15 gives a trigger of -PT15M.
        /// </summary>
        private void SetAlarms(InternalAppointment appointment, Event appointmentICal)
        {
            if (appointment.Reminder)
            {
                foreach (var reminder in appointment.ExtraReminders)
                {
                    var alarm = new DDay.iCal.Alarm
                    {
                        Trigger = new DDay.iCal.Trigger(TimeSpan.FromMinutes(-(long)reminder.AlarmMinutes)), Action = GetAlarmType(reminder.AlarmType)
                    };
                    appointmentICal.Alarms.Add(alarm);
                }
            }
        }

        /// <summary>
        /// The Email and audio constants get their own actions. Any other value, including null,
        /// falls back to DISPLAY.
        /// </summary>
        private AlarmAction GetAlarmType(string alarmType)
        {
            AlarmAction alarmAction = AlarmAction.Display;

            switch (alarmType)
            {
                case Constants.EMAIL:
                    alarmAction = AlarmAction.Email;

                    break;

                case Constants.AUDIO:
                    alarmAction = AlarmAction.Procedure;

                    break;

                default:
                    alarmAction = AlarmAction.Display;

                    break;
            }

            return alarmAction;
        }

        /// <summary>
        /// Wraps each item attachment as inline data tied to the given component. The X-FILENAME
        /// parameter is what SetAttachmentsFromStream later matches on, so it must stay in step
        /// with that method.
        /// </summary>
        private IList<IAttachment> SetAttachments(List<ItemAttachment> itemAttachments, ICalendarObject component)
        {
            var attachments = new List<IAttachment>();

            foreach (var itemAttachment in itemAttachments)
            {
                var attachment = new DDay.iCal.Attachment
                {
                    AssociatedObject = component,
                    Data = itemAttachment.Content,
                    ValueEncoding = Encoding.UTF8,
                    Parameters =
                    {
                        {
                            "X-FILENAME", itemAttachment.FileName
                        }
                    }
                };

                attachments.Add(attachment);
            }

            return attachments;
        }

        /// <summary>
        /// The status starts at NEEDS-ACTION. Accepted raises it to IN-PROCESS, and Completed,
        /// checked second, overrides both with COMPLETED.
        /// </summary>
        private TodoStatus SetStatus(InternalTask task)
        {
            var todoStatus = TodoStatus.NeedsAction;

            if (task.Accepted)
            {
                todoStatus = TodoStatus.InProcess;
            }

            if (task.Completed)
            {
                todoStatus = TodoStatus.Completed;
            }

            return todoStatus;
        }

        /// <summary>
        /// Starts as TENTATIVE and becomes CONFIRMED when the appointment is accepted.
        /// </summary>
        private EventStatus SetStatus(InternalAppointment appointment)
        {
            var status = EventStatus.Tentative;

            if (appointment.Accepted)
            {
                status = EventStatus.Confirmed;
            }

            // A tentative free/busy type wins over acceptance. An accepted appointment marked
            // tentative therefore still ends up TENTATIVE.
            if (appointment.FreeBusyType == FreeBusyType.Tentative)
            {
                status = EventStatus.Tentative;
            }

            return status;
        }

        private IList<IAttendee> SetAttendees(List<string> toList, List<string> ccList)
        {
            var attendees = new List<IAttendee>();

            foreach (var toAttendee in toList)
            {
                var attendee = new Attendee(string.Format("mailto:{0}", toAttendee))
                {
                    CommonName = toAttendee, Role = Constants.REQ_PARTICIPANT,
                };

                attendees.Add(attendee);
            }

            foreach (var ccAttendee in ccList)
            {
                var attendee = new Attendee(string.Format("mailto:{0}", ccAttendee))
                {
                    CommonName = ccAttendee, Role = Constants.OPT_PARTICIPANT
                };

                attendees.Add(attendee);
            }

            return attendees;
        }

        private IOrganizer SetOrganizer(InternalAppointment appointment)
        {
            // Only a null FromName falls back to the address as display name; an empty FromName is
            // kept as it is.
            return new Organizer(string.Format("mailto:{0}", appointment.FromAddress))
            {
                CommonName = appointment.FromName ?? appointment.FromAddress
            };
        }

        /// <summary>
        /// Converts the stored multi-line recurrence text into DDay recurrence patterns. Null or
        /// empty text returns an empty list, so CreateICalTask can call this without its own check.
        /// </summary>
        private IList<IRecurrencePattern> SetRecurrenceRules(string recurranceRule)
        {
            var recurrenceTypes = new List<IRecurrencePattern>();

            if (!string.IsNullOrEmpty(recurranceRule))
            {
                // The text is split on CR and LF with empty entries dropped, so both CRLF and bare
                // LF line endings produce one entry per line.
                var rulesAndDates = recurranceRule.Split(new[] {
                    '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                var rulesAndDatesWithoutRangeOfOccurances = ICalHelper.RemoveRange(rulesAndDates, ";RANGE=THISANDALL");
                var items = ICalHelper.GetItems(rulesAndDatesWithoutRangeOfOccurances, "EXDATE", "RRULE", "RDATE", "EXRULE");

                foreach (var item in items)
                {
                    var recurrenceItem = item;

                    // TrimEnd removes every trailing semicolon, so "FREQ=DAILY;COUNT=3;;" becomes
                    // "FREQ=DAILY;COUNT=3" before it is parsed.
                    if (item.EndsWith(";"))
                    {
                        recurrenceItem = item.TrimEnd(';');
                    }

                    var recurrenceType = new RecurrencePattern(recurrenceItem);
                    recurrenceTypes.Add(recurrenceType);
                }
            }

            return recurrenceTypes;
        }

        /// <summary>
        /// Reports whether the location is exactly two semicolon-separated numbers, read with
        /// invariant culture. For example, "52.5;13.4" is true, while "Room 4", "1;2;3" and null
        /// are false.
        /// </summary>
        private static bool IsGeographicPosition(string location)
        {
            var parts = location?.Split(';');
            return parts is { Length: 2 }
                   && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                   && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// Returns a new list with the same entries, so the event does not share the appointment's
        /// list. A null list throws at the foreach.
        /// </summary>
        private IList<string> SetResources(List<string> resourceList)
        {
            var resources = new List<string>();

            foreach (var resource in resourceList)
            {
                resources.Add(resource);
            }

            return resources;
        }

        private TodoStatus SetStatus(TaskStatus status)
        {
            var taskStatus = TodoStatus.NeedsAction;

            switch (status)
            {
                case TaskStatus.Completed:
                    taskStatus = TodoStatus.Completed;

                    break;

                case TaskStatus.InProgress:
                    taskStatus = TodoStatus.InProcess;

                    break;

                case TaskStatus.NotStarted:
                    taskStatus = TodoStatus.NeedsAction;

                    break;

                case TaskStatus.WaitingOnOthers:
                    taskStatus = TodoStatus.Cancelled;

                    break;
            }

            return taskStatus;
        }

        #endregion Private Methods
    }
}
