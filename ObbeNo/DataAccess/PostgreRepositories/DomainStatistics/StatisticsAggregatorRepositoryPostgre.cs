using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories.DomainStatistics;

public class StatisticsAggregatorRepositoryPostgre : RepositoryPostgreBase, IStatisticsAggregatorRepository
{
    public StatisticsAggregatorRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
