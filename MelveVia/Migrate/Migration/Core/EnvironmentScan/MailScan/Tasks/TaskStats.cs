/*
 * Plain snapshot of task totals over all users, built anew by TaskStatsAggregator.OverallStats on
 * each read.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Tasks;

public class TaskStats
{
    public long TotalTasks { get; set; }
    public long TotalComplete { get; set; }
    public long TotalRecurring { get; set; }
    public long TotalWithAttachment { get; set; }
    public long TotalErrors { get; set; }
}
