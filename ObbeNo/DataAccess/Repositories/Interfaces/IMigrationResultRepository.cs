using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IMigrationResultRepository
{
    /// <summary>
    /// The results of the archived run; null when it has none.
    /// </summary>
    MigrationResultEntry? Get(int archiveId);
}
