namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The result of one migrated object, as archived at the end of a run.
/// </summary>
public class ItemResultArchiveEntry
{
    public int ArchiveId { get; set; }

    public string UserId { get; set; }

    public string ItemId { get; set; }

    public int Code { get; set; }

    public string? Reason { get; set; }

    public string? Details { get; set; }

    public string? DetailedType { get; set; }
}
