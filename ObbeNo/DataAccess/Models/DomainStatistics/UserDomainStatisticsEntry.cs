namespace ObbeNo.DataAccess.Models.DomainStatistics;

/// <summary>
/// What was migrated of one user of a domain: objects, bytes and time (milliseconds).
/// </summary>
public class UserDomainStatisticsEntry
{
    public string UserId { get; set; }

    public long Count { get; set; }

    public long Size { get; set; }

    public long Duration { get; set; }
}
