using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IMasterRegistryRepository
{
    MasterRegistryEntry? Get();

    /// <summary>
    /// Writes the registry row; a value left null keeps the one stored.
    /// </summary>
    void Update(MasterRegistryEntry entry);
}
