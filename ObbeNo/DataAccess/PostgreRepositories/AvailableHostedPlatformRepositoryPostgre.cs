/*
 * Adds no queries: it only hands the connection factory to the shared Postgre repository base.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class AvailableHostedPlatformRepositoryPostgre : RepositoryPostgreBase, IAvailableHostedPlatformRepository
{
    public AvailableHostedPlatformRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
