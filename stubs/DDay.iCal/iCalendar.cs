// Stand-in for the DDay.iCal package (not served): the calendar objects that 032's ICalProcessor and 025's
// TimeZoneUtil build and read. Reading and writing iCalendar text hand on to the served Ical.Net
// (see iCalendarSerializer.cs); these classes only hold what the callers set.
using System.Text;

namespace DDay.iCal;

/// <summary>What an attachment or a date can belong to.</summary>
public interface ICalendarObject
{
}

public class iCalendar : ICalendarObject
{
    public List<Event> Events { get; } = new();

    public List<Todo> Todos { get; } = new();

    public List<iCalTimeZone> TimeZones { get; } = new();

    /// <summary>Calendar-level properties, written in the order they were added.</summary>
    internal List<KeyValuePair<string, string>> Properties { get; } = new();

    /// <summary>The parsed calendar this one was loaded from, for time zone lookups.</summary>
    internal Ical.Net.Calendar Source { get; set; }

    public void AddProperty(string name, string value)
    {
        Properties.Add(new KeyValuePair<string, string>(name, value));
    }

    public static IList<iCalendar> LoadFromStream(Stream stream)
    {
        return LoadFromStream(stream, Encoding.UTF8);
    }

    public static IList<iCalendar> LoadFromStream(Stream stream, Encoding encoding)
    {
        using var reader = new StreamReader(stream, encoding, true, 4096, leaveOpen: true);
        return Ical.Net.CalendarCollection.Load(reader).Select(FromIcal).ToList();
    }

    private static iCalendar FromIcal(Ical.Net.Calendar source)
    {
        var calendar = new iCalendar { Source = source };
        foreach (var e in source.Events)
        {
            var item = new Event();
            item.Attachments = e.Attachments.Select(FromIcal).ToList();
            calendar.Events.Add(item);
        }

        foreach (var t in source.Todos)
        {
            var item = new Todo();
            item.Attachments = t.Attachments.Select(FromIcal).ToList();
            calendar.Todos.Add(item);
        }

        foreach (var tz in source.TimeZones)
        {
            calendar.TimeZones.Add(new iCalTimeZone { TZID = tz.TzId, Location = tz.Location });
        }

        return calendar;
    }

    private static IAttachment FromIcal(Ical.Net.DataTypes.Attachment source)
    {
        var attachment = new Attachment { Data = source.Data };
        foreach (var p in source.Parameters)
        {
            attachment.Parameters.Add(p.Name, p.Value);
        }

        return attachment;
    }
}

public class iCalTimeZone
{
    public string TZID { get; set; }

    public string Location { get; set; }
}

public interface IRecurringComponent : ICalendarObject
{
    IList<IAttachment> Attachments { get; set; }
}

/// <summary>What events and to-dos have in common.</summary>
public abstract class RecurringComponent : IRecurringComponent
{
    public string UID { get; set; }

    public string Summary { get; set; }

    public string Description { get; set; }

    public string Location { get; set; }

    public string Class { get; set; }

    public int Sequence { get; set; }

    public int Priority { get; set; }

    public iCalDateTime Start { get; set; }

    public iCalDateTime Created { get; set; }

    public IList<IRecurrencePattern> RecurrenceRules { get; set; } = new List<IRecurrencePattern>();

    public IList<IAttachment> Attachments { get; set; } = new List<IAttachment>();
}

public class Event : RecurringComponent
{
    public bool IsAllDay { get; set; }

    public iCalDateTime End { get; set; }

    public TransparencyType Transparency { get; set; }

    public IOrganizer Organizer { get; set; }

    public IList<IAttendee> Attendees { get; set; } = new List<IAttendee>();

    public IList<string> Resources { get; set; } = new List<string>();

    public EventStatus Status { get; set; }

    public IList<Alarm> Alarms { get; } = new List<Alarm>();
}

public class Todo : RecurringComponent
{
    public TodoStatus Status { get; set; }

    public GeographicLocation GeographicLocation { get; set; }

    public iCalDateTime Completed { get; set; }
}

public enum EventStatus
{
    Tentative,
    Confirmed,
    Cancelled
}

public enum TodoStatus
{
    NeedsAction,
    Completed,
    InProcess,
    Cancelled
}

public enum TransparencyType
{
    Opaque,
    Transparent
}

public enum AlarmAction
{
    Audio,
    Display,
    Email,
    Procedure
}

public class Alarm
{
    /// <summary>Written as the alarm's TRIGGER.</summary>
    public Trigger Trigger { get; set; }

    public AlarmAction Action { get; set; }
}

/// <summary>When an alarm goes off: an offset from the start (negative: before it).</summary>
public class Trigger
{
    public Trigger(TimeSpan duration)
    {
        Duration = duration;
    }

    public TimeSpan Duration { get; }
}

public interface IAttachment
{
    CalendarParameterList Parameters { get; }

    byte[] Data { get; set; }
}

public class Attachment : IAttachment
{
    public ICalendarObject AssociatedObject { get; set; }

    public byte[] Data { get; set; }

    public Encoding ValueEncoding { get; set; }

    public CalendarParameterList Parameters { get; } = new();
}

public class CalendarParameter
{
    public CalendarParameter(string name, string value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; }

    public string Value { get; }
}

public class CalendarParameterList : List<CalendarParameter>
{
    public void Add(string name, string value)
    {
        Add(new CalendarParameter(name, value));
    }
}

public interface IAttendee
{
    string Value { get; }

    string CommonName { get; set; }

    string Role { get; set; }
}

public class Attendee : IAttendee
{
    public Attendee(string value)
    {
        Value = value;
    }

    public string Value { get; }

    public string CommonName { get; set; }

    public string Role { get; set; }
}

public interface IOrganizer
{
    string Value { get; }

    string CommonName { get; set; }
}

public class Organizer : IOrganizer
{
    public Organizer(string value)
    {
        Value = value;
    }

    public string Value { get; }

    public string CommonName { get; set; }
}

public interface IRecurrencePattern
{
    string Value { get; }
}

/// <summary>A recurrence line as the source gives it: a rule ("FREQ=…", "RRULE:…", "EXRULE:…") or dates ("EXDATE…", "RDATE…").</summary>
public class RecurrencePattern : IRecurrencePattern
{
    public RecurrencePattern(string value)
    {
        Value = value;
    }

    public string Value { get; }
}

/// <summary>A GEO value ("latitude;longitude"); text that is not one is not written.</summary>
public class GeographicLocation
{
    public GeographicLocation(string value)
    {
        Value = value;
    }

    public string Value { get; }
}
