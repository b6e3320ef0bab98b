// Stand-in for the DDay.iCal package (not served): writing a calendar as iCalendar text, handed on to the served
// Ical.Net, for 032's ICalProcessor.
using System.Globalization;
using Ical.Net.DataTypes;
using IcalAlarm = Ical.Net.CalendarComponents.Alarm;
using IcalAttachment = Ical.Net.DataTypes.Attachment;
using IcalAttendee = Ical.Net.DataTypes.Attendee;
using IcalOrganizer = Ical.Net.DataTypes.Organizer;
using IcalRecurrence = Ical.Net.DataTypes.RecurrencePattern;

namespace DDay.iCal.Serialization
{
    public class SerializationContext
    {
    }
}

namespace DDay.iCal.Serialization.iCalendar
{
    public class iCalendarSerializer
    {
        /// <summary>
        /// The context argument is ignored in this stub, whereas DDay.iCal's serializer keeps the
        /// context it is given and serializes through it.
        /// </summary>
        public iCalendarSerializer(SerializationContext context)
        {
        }

        public string SerializeToString(global::DDay.iCal.iCalendar calendar)
        {
            var target = new Ical.Net.Calendar();
            foreach (var property in calendar.Properties)
            {
                target.AddProperty(property.Key, property.Value);
            }

            foreach (var zone in calendar.TimeZones)
            {
                // In this stub a time zone is written with only its TZID and Location and no
                // STANDARD or DAYLIGHT parts, whereas DDay.iCal writes a zone together with its
                // observances.
                target.TimeZones.Add(new Ical.Net.CalendarComponents.VTimeZone { TzId = zone.TZID, Location = zone.Location });
            }

            foreach (var item in calendar.Events)
            {
                var e = new Ical.Net.CalendarComponents.CalendarEvent
                {
                    Location = item.Location,
                    DtStart = ToIcal(item.Start, item.IsAllDay),
                    DtEnd = ToIcal(item.End, item.IsAllDay),
                    Transparency = item.Transparency == TransparencyType.Opaque ? "OPAQUE" : "TRANSPARENT",
                    Status = item.Status.ToString().ToUpperInvariant(),
                    Organizer = item.Organizer == null ? null : new IcalOrganizer(item.Organizer.Value) { CommonName = item.Organizer.CommonName },
                    Resources = item.Resources.ToList()
                };
                CopyCommon(item, e);
                foreach (var attendee in item.Attendees)
                {
                    e.Attendees.Add(new IcalAttendee(attendee.Value) { CommonName = attendee.CommonName, Role = attendee.Role });
                }

                foreach (var alarm in item.Alarms)
                {
                    e.Alarms.Add(new IcalAlarm { Trigger = alarm.Trigger == null ? null : new Ical.Net.DataTypes.Trigger(Duration.FromTimeSpanExact(alarm.Trigger.Duration)), Action = alarm.Action.ToString().ToUpperInvariant() });
                }

                target.Events.Add(e);
            }

            foreach (var item in calendar.Todos)
            {
                var t = new Ical.Net.CalendarComponents.Todo
                {
                    Location = item.Location,
                    DtStart = ToIcal(item.Start, false),
                    Completed = ToIcal(item.Completed, false),
                    Status = item.Status == TodoStatus.InProcess ? "IN-PROCESS" : item.Status == TodoStatus.NeedsAction ? "NEEDS-ACTION" : item.Status.ToString().ToUpperInvariant(),
                    GeographicLocation = ToIcal(item.GeographicLocation)
                };
                CopyCommon(item, t);
                target.Todos.Add(t);
            }

            return new Ical.Net.Serialization.CalendarSerializer().SerializeToString(target);
        }

        private static void CopyCommon(RecurringComponent source, Ical.Net.CalendarComponents.RecurringComponent target)
        {
            target.Uid = source.UID;
            target.Summary = source.Summary;
            target.Description = source.Description;
            target.Class = source.Class;
            target.Sequence = source.Sequence;
            target.Priority = source.Priority;
            target.Created = ToIcal(source.Created, false);
            foreach (var rule in source.RecurrenceRules)
            {
                AddRecurrence(rule.Value, target);
            }

            foreach (var attachment in source.Attachments)
            {
                var a = new IcalAttachment(attachment.Data ?? Array.Empty<byte>());
                if (attachment is Attachment own && own.ValueEncoding != null)
                {
                    a.ValueEncoding = own.ValueEncoding;
                }

                foreach (var p in attachment.Parameters)
                {
                    a.Parameters.Add(p.Name, p.Value);
                }

                target.Attachments.Add(a);
            }
        }

        /// <summary>A bare value is a rule; "NAME;PARAMS:VALUE" lines go by their name (RRULE, EXRULE, EXDATE, RDATE).</summary>
        private static void AddRecurrence(string line, Ical.Net.CalendarComponents.RecurringComponent target)
        {
            var name = "RRULE";
            string tzid = null;
            var value = line;
            var colon = line.IndexOf(':');
            if (colon > 0 && !line.StartsWith("FREQ=", StringComparison.OrdinalIgnoreCase))
            {
                var head = line.Substring(0, colon).Split(';');
                name = head[0].ToUpperInvariant();
                tzid = head.Skip(1).Where(p => p.StartsWith("TZID=", StringComparison.OrdinalIgnoreCase)).Select(p => p.Substring(5).Trim('"')).FirstOrDefault();
                value = line.Substring(colon + 1);
            }

            switch (name)
            {
                case "EXRULE":
                    target.ExceptionRules.Add(new IcalRecurrence(value));
                    break;
                case "EXDATE":
                    target.ExceptionDates.AddRange(value.Split(',').Select(v => new CalDateTime(v, tzid)));
                    break;
                case "RDATE":
                    target.RecurrenceDates.AddRange(value.Split(',').Select(v => new CalDateTime(v, tzid)));
                    break;
                default:
                    target.RecurrenceRules.Add(new IcalRecurrence(value));
                    break;
            }
        }

        private static CalDateTime ToIcal(iCalDateTime value, bool dateOnly)
        {
            if (value == null)
            {
                return null;
            }

            return dateOnly
                ? new CalDateTime(DateOnly.FromDateTime(value.Value))
                : new CalDateTime(value.Value, string.IsNullOrEmpty(value.TZID) ? null : value.TZID, true);
        }

        private static Ical.Net.DataTypes.GeographicLocation ToIcal(global::DDay.iCal.GeographicLocation value)
        {
            var parts = value?.Value?.Split(';');
            if (parts is { Length: 2 }
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                return new Ical.Net.DataTypes.GeographicLocation(latitude, longitude);
            }

            return null;
        }
    }
}
