using ObbeNo.DataAccess.Models.OfficeCoExistence;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IOfficeCoExistenceRepository
{
    /// <summary>
    /// The co-existence state of the domain pair; null when co-existence never ran for it.
    /// </summary>
    OfficeCoExistenceEntry? GetById(string id);

    /// <summary>
    /// Stores the domain pair's state, replacing the one it had.
    /// </summary>
    void Save(OfficeCoExistenceEntry entry);
}
