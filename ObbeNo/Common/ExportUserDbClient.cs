using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.MasterService.EnvironmentScan;

namespace ObbeNo.Common;

/// <summary>
/// The items to scan, read through the migration item repository and chosen as the scan service
/// chooses them when a scan request names none. The import platform does not change the choice.
/// </summary>
public sealed class ExportUserDbClient(IMigrationItemRepository migrationItemRepository) : IExportUserDbClient
{
    public List<ItemToScan> GetItemsToScan(string configurationId, MigrationPlatformImport importPlatform)
    {
        return EnvironmentScanService.GetItemsToScan(null, migrationItemRepository.GetByConfigurationId(Guid.Parse(configurationId)));
    }

    public void Dispose()
    {
    }
}
