/*
 * Plain record of one scanned task; TaskStatsAggregator counts only its IsComplete, IsRecurring
 * and HasAttachments flags, not its dates, subject or owner.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Tasks;

public class TaskScanItem
{
    public string Subject { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime DueDate { get; set; }
    public string Owner { get; set; }
    
    public bool HasAttachments { get; set; }
    public bool IsImportant { get; set; }
    public bool IsComplete { get; set; }
    public bool IsRecurring { get; set; }
}
