/*
 * Lists the other idle sessions on the current database from PostgreSQL's pg_stat_activity view,
 * leaving out the session that runs the query.
 */
using Dapper;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class PostgreIdleConnectionRepository : RepositoryPostgreBase, IIdleConnectionRepository
{
    public PostgreIdleConnectionRepository(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public List<IdleConnectionInfoEntry> GetIdleConnections()
    {
        using var connection = OpenConnection();
        // IdleTime is the time since the session last changed state, and query is the last
        // statement it ran.
        return connection.Query<IdleConnectionInfoEntry>(@"
SELECT pid AS Pid, usename AS UserName, application_name AS ApplicationName, query AS Query, now() - state_change AS IdleTime
FROM pg_stat_activity
WHERE datname = current_database() AND state = 'idle' AND pid <> pg_backend_pid()").ToList();
    }
}
