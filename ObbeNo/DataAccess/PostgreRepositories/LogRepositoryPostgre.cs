/*
 * Passes the connection factory to RepositoryPostgreBase to satisfy ILogRepository, and declares
 * no queries of its own.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class LogRepositoryPostgre : RepositoryPostgreBase, ILogRepository
{
    public LogRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
