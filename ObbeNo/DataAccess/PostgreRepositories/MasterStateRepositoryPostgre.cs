/*
 * Passes the connection factory to RepositoryPostgreBase to satisfy IMasterStateRepository, and
 * declares no queries of its own.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class MasterStateRepositoryPostgre : RepositoryPostgreBase, IMasterStateRepository
{
    public MasterStateRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
