using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The result of a batch's environment scan for one report type. The options and the file and
/// mail reports are stored as JSON.
/// </summary>
public class EnvironmentScanEntry
{
    public Guid ConfigurationId { get; set; }

    public EnvironmentScanReportType ReportType { get; set; }

    public EnvironmentScannerStatus Status { get; set; }

    public DateTime? Start { get; set; }

    public DateTime? End { get; set; }

    public string? ProgressState { get; set; }

    public string? Options { get; set; }

    public string? FileReport { get; set; }

    public string? MailReport { get; set; }

    public int? ImportedItemsCount { get; set; }

    public DateTime? ImportItemsCompletedOn { get; set; }
}
