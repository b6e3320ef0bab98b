/*
 * Names three iCalendar component kinds: events, time zones and alarms.
 */
namespace MelveVia.Migrate.Migration.Oracle.Communications.Models
{
    public enum ICalendarElement
    {
        VEVENT,
        VTIMEZONE,
        VALARM,
    }
}
