namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The result of one migrated object (a message, file…) of an item.
/// </summary>
public class ItemResultEntry
{
    public string Id { get; set; }

    public string UserId { get; set; }

    public int Code { get; set; }

    public string? Reason { get; set; }

    public string? Details { get; set; }

    public string? DetailedType { get; set; }
}
