/*
 * Empties the MigrationProcessInternal table; Cleanup has no filter, so it removes every row of
 * every configuration in one statement.
 */
using Dapper;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class MigrationProcessInternalRepositoryPostgre : RepositoryPostgreBase, IMigrationProcessInternalRepository
{
    public MigrationProcessInternalRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public void Cleanup()
    {
        using var connection = OpenConnection();
        connection.Execute("DELETE FROM MigrationProcessInternal");
    }
}
