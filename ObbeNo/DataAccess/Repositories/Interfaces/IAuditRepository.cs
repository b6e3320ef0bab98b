using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public partial interface IAuditRepository
{
    AuditEntry? GetAuditEntry(int id);

    /// <summary>
    /// The audit entries that match every given filter, newest first. The dates are inclusive.
    /// </summary>
    IEnumerable<AuditRecord> GetAuditData(AuditSearchParameters parameters);
}
