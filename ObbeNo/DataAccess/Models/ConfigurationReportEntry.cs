namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A generated migration report of a batch; <see cref="MigrationItemId"/> is empty for the
/// batch-wide reports.
/// </summary>
public class ConfigurationReportEntry
{
    public Guid ConfigurationId { get; set; }

    public ConfigurationReportType ReportType { get; set; }

    public string MigrationItemId { get; set; }

    public byte[]? ReportData { get; set; }

    public DateTime GeneratedOn { get; set; }
}
