/*
 * Passes the connection factory to RepositoryPostgreBase to satisfy IMigrationHistoryRepository,
 * and declares no queries of its own.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class MigrationHistoryRepositoryPostgre : RepositoryPostgreBase, IMigrationHistoryRepository
{
    public MigrationHistoryRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
