using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Common;

/// <summary>
/// Reads a configuration's migration items from the main database for the environment scan.
/// </summary>
public interface IExportUserDbClient : IDisposable
{
    /// <summary>
    /// The items to scan of the configuration: every item set to migrate that has an export name.
    /// </summary>
    List<ItemToScan> GetItemsToScan(string configurationId, MigrationPlatformImport importPlatform);
}
