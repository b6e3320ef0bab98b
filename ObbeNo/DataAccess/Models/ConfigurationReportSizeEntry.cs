namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The size of a generated report, without its data.
/// </summary>
public class ConfigurationReportSizeEntry
{
    public long ReportDataSizeBytes { get; set; }

    public DateTime GeneratedOn { get; set; }
}
