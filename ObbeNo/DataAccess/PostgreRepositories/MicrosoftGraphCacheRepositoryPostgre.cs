/*
 * Passes the connection factory to RepositoryPostgreBase to satisfy
 * IMicrosoftGraphCacheRepository, and declares no queries of its own.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class MicrosoftGraphCacheRepositoryPostgre : RepositoryPostgreBase, IMicrosoftGraphCacheRepository
{
    public MicrosoftGraphCacheRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
