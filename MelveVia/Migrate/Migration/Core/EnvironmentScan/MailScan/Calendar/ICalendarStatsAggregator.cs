using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Calendar
{
    /// <summary>
    /// Aggregates the discovered calendar items of each user, and their errors.
    /// </summary>
    public interface ICalendarStatsAggregator : IMailItemStatsAggregator<CalendarScanItem, CalendarStats, UserCalendarStats>, IUserErrorTracker
    {
    }
}
