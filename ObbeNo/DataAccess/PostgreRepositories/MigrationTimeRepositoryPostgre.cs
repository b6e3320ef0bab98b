/*
 * Passes the connection factory to RepositoryPostgreBase to satisfy IMigrationTimeRepository, and
 * declares no queries of its own.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class MigrationTimeRepositoryPostgre : RepositoryPostgreBase, IMigrationTimeRepository
{
    public MigrationTimeRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
