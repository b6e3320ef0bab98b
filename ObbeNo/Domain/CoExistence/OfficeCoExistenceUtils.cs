using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Models.OfficeCoExistence;

namespace ObbeNo.Domain.CoExistence;

public class OfficeCoExistenceUtils : IOfficeCoExistenceUtils
{
    /// <summary>
    /// Co-existence is set up between Google Workspace and Office 365, in either direction.
    /// </summary>
    public bool CoExistenceAvailable(Configuration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        var export = configuration.MigrationPlatform;
        var import = configuration.MigrationPlatformImport;
        return (PlatformHelper.IsGoogleExport(export) && import == MigrationPlatformImport.Office365)
               || (export == MigrationPlatformExport.Office365 && import.IsGoogleImport());
    }

    public string BuildCoExistenceId(string exportDomain, string importDomain)
        => $"{exportDomain}_{importDomain}".ToLowerInvariant();

    /// <summary>
    /// Idle is the only state at rest; any other one is a set-up under way.
    /// </summary>
    public bool IsCoExistenceInProgress(OfficeCoExistenceStatus status) => status != OfficeCoExistenceStatus.Idle;
}
