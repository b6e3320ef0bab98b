/*
 * Per-user migration summary of domains, export and import types, success and failure counts, size
 * and elapsed time, sent to the portal as one list item.
 */
namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class UserTotalStatistics
{
    public string UserId { get; set; }
    public string SourceDomain { get; set; }
    public string DestinationDomain { get; set; }
    public string UserExportType { get; set; }
    public string UserImportType { get; set; }
    public long ImportSuccessCount { get; set; }
    public long ImportFailureCount { get; set; }
    public long Size { get; set; }
    /// <summary>
    /// Elapsed time is kept as preformatted text rather than a TimeSpan.
    /// </summary>
    public string TotalElapsedTime { get; set; }
}
