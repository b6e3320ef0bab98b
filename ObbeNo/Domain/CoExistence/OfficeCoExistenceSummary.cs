namespace ObbeNo.Domain.CoExistence;

/// <summary>
/// Whether Office 365 co-existence can be set up for a batch's domains, and the state of the last
/// set-up.
/// </summary>
public class OfficeCoExistenceSummary
{
    public bool Available { get; set; }

    public string Status { get; set; } = string.Empty;

    public DateTime? CompletedOn { get; set; }

    public bool IsRunning { get; set; }
}
