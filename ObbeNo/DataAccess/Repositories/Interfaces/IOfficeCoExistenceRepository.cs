using ObbeNo.DataAccess.Models.OfficeCoExistence;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IOfficeCoExistenceRepository
{
    /// <summary>
    /// The co-existence state of the domain pair; null when co-existence never ran for it.
    /// </summary>
    OfficeCoExistenceEntry? GetById(string id);
}
