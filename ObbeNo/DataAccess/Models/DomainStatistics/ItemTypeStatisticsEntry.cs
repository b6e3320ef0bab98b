namespace ObbeNo.DataAccess.Models.DomainStatistics;

/// <summary>
/// What was migrated of one item type (a MessageType value), for a domain or one of its users.
/// </summary>
public class ItemTypeStatisticsEntry
{
    public string? UserId { get; set; }

    public int ItemType { get; set; }

    public long Count { get; set; }

    public long Size { get; set; }
}
