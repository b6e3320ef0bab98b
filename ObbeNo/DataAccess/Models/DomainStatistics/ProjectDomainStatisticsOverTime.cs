namespace ObbeNo.DataAccess.Models.DomainStatistics;

/// <summary>
/// What was migrated of a domain at one point in time.
/// </summary>
public class ProjectDomainStatisticsOverTime
{
    public DateTime Date { get; set; }

    public long Count { get; set; }

    public long Size { get; set; }
}
