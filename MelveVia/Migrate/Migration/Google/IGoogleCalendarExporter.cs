using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// Exports a user's Google calendars (GoogleCalendarExporter).
/// </summary>
internal interface IGoogleCalendarExporter
{
    string GetMainCalendarTimezone();

    void ProcessCalendars(IUserStatistics stats);

    void ProcessResourceCalendar(IUserStatistics stats);
}
