/*
 * Defines no queries of its own; its constructor just passes the connection factory to the base.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class BoxCacheRepositoryPostgre : RepositoryPostgreBase, IBoxCacheRepository
{
    public BoxCacheRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
