/*
 * Returns a configuration's recent migration process history, newest first; the single latest
 * entry is the first row of a one-row query.
 */
using Dapper;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class MigrationProcessRepositoryPostgre : RepositoryPostgreBase, IMigrationProcessRepository
{
    public MigrationProcessRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public MigrationProcessHistoryEntry? GetLatestHistoryEntry(string configurationId)
    {
        return GetLatestMigrationProcessHistoryEntries(configurationId, 1).FirstOrDefault();
    }

    public IEnumerable<MigrationProcessHistoryEntry> GetLatestMigrationProcessHistoryEntries(string configurationId, int count)
    {
        using var connection = OpenConnection();
        // Id DESC breaks ties between entries with the same Timestamp, which keeps the order
        // stable; an empty result makes GetLatestHistoryEntry return null.
        return connection.Query<MigrationProcessHistoryEntry>(
            "SELECT * FROM MigrationProcessHistory WHERE ConfigurationId = @configurationId ORDER BY Timestamp DESC, Id DESC LIMIT @count",
            new { configurationId, count }).ToList();
    }
}
