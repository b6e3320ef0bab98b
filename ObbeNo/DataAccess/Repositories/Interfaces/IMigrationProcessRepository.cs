using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IMigrationProcessRepository
{
    MigrationProcessHistoryEntry? GetLatestHistoryEntry(string configurationId);

    /// <summary>
    /// The batch's newest history samples, newest first.
    /// </summary>
    IEnumerable<MigrationProcessHistoryEntry> GetLatestMigrationProcessHistoryEntries(string configurationId, int count);
}
