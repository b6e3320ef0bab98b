/*
 * Passes the connection factory to RepositoryPostgreBase to satisfy IDropboxCacheRepository, and
 * declares no queries of its own.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class DropboxCacheRepositoryPostgre : RepositoryPostgreBase, IDropboxCacheRepository
{
    public DropboxCacheRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
