using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// Imports a user's or a resource's calendars into Google (GoogleCalendarImporter).
/// </summary>
internal interface IGoogleCalendarImporter
{
    void CreateCalendars(IUserStatistics statistics);

    void ProcessCalendars(IUserStatistics statistics);

    void ProcessResourceCalendar(IUserStatistics statistics);
}
