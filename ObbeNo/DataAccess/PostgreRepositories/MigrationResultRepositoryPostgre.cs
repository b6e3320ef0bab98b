/*
 * Loads an archived result by its archive id and returns its bytes wrapped in a MemoryStream, or
 * null when no row has that id.
 */
using Dapper;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

/// <summary>
/// Archived results kept in the database, one zip archive a run.
/// </summary>
public class MigrationResultRepositoryPostgre : RepositoryPostgreBase, IMigrationResultRepository
{
    public MigrationResultRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public MigrationResultEntry? Get(int archiveId)
    {
        using var connection = OpenConnection();
        var row = connection.QuerySingleOrDefault<StoredResult>("SELECT Date, Results FROM MigrationResults WHERE ArchiveId = @archiveId", new { archiveId });
        return row == null ? null : new MigrationResultEntry { ArchiveId = archiveId, Date = row.Date, Results = new MemoryStream(row.Results) };
    }

    /// <summary>
    /// Row shape for Dapper: it receives the Date and Results columns before they are wrapped into
    /// a MigrationResultEntry.
    /// </summary>
    private sealed class StoredResult
    {
        public DateTime Date { get; set; }

        public byte[] Results { get; set; }
    }
}
