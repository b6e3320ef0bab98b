namespace ObbeNo.DataAccess.Models.DomainStatistics;

/// <summary>
/// A domain's totals per item type, and the time spent migrating it (milliseconds).
/// </summary>
public class ProjectDomainStatistics
{
    public List<ItemTypeStatisticsEntry> Statistics { get; set; } = new();

    public long Duration { get; set; }
}
