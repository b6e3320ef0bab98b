namespace ObbeNo.DataAccess.Models;

/// <summary>
/// An archived run of a batch. <see cref="SerializedArchiveSummaryData"/> holds the run's
/// <see cref="ArchiveSummaryData"/> as JSON.
/// </summary>
public class ArchiveEntry
{
    public int Id { get; set; }

    public Guid ConfigurationId { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime? CompletedDate { get; set; }

    public string? SourcePlatform { get; set; }

    public string? DestinationPlatform { get; set; }

    public string? EditableLabel { get; set; }

    public string? SerializedArchiveSummaryData { get; set; }
}
