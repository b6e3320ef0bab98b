using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Models.OfficeCoExistence;

namespace ObbeNo.Domain.CoExistence;

/// <summary>
/// Office 365 co-existence (free/busy between a Google and an Office 365 domain while users move).
/// </summary>
public interface IOfficeCoExistenceUtils
{
    bool CoExistenceAvailable(Configuration configuration);

    /// <summary>
    /// The id of the co-existence state of a pair of domains.
    /// </summary>
    string BuildCoExistenceId(string exportDomain, string importDomain);

    bool IsCoExistenceInProgress(OfficeCoExistenceStatus status);
}
