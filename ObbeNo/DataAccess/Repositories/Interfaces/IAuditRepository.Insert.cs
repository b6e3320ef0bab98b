using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public partial interface IAuditRepository
{
    /// <summary>
    /// Adds the entry and returns its id.
    /// </summary>
    int Insert(AuditEntry entry);
}
