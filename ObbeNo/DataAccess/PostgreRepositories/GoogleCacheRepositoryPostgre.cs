/*
 * Passes the connection factory to RepositoryPostgreBase to satisfy IGoogleCacheRepository, and
 * declares no queries of its own.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class GoogleCacheRepositoryPostgre : RepositoryPostgreBase, IGoogleCacheRepository
{
    public GoogleCacheRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
