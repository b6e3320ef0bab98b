using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Tasks
{
    /// <summary>
    /// Aggregates the discovered task items of each user, and their errors.
    /// </summary>
    public interface ITaskStatsAggregator : IMailItemStatsAggregator<TaskScanItem, TaskStats, UserTaskStats>, IUserErrorTracker
    {
    }
}
