namespace ObbeNo.DataAccess.Repositories.Interfaces;

/// <summary>
/// Gathers what the runs migrated into the statistics of their import domains (DomainStatistics).
/// </summary>
public interface IStatisticsAggregatorRepository
{
    /// <summary>
    /// Adds what a run of the batch migrated since <paramref name="from"/> to the domain's
    /// statistics, dated <paramref name="statDate"/>.
    /// </summary>
    void AddRunStatistics(string domain, string configurationId, DateTime from, DateTime statDate);
}
