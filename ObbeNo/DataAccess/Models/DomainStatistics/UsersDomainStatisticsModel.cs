namespace ObbeNo.DataAccess.Models.DomainStatistics;

/// <summary>
/// A page of a domain's per-user statistics, with the number of users that match the filter.
/// </summary>
public class UsersDomainStatisticsModel
{
    public List<UserDomainStatisticsEntry> Items { get; set; } = new();

    public int TotalCount { get; set; }
}
