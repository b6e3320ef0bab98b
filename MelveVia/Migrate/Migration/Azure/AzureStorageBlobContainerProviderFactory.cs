/*
 * Builds a new blob container provider on each call, for the export or import side as isExport
 * selects.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.AzureUtils;

namespace MelveVia.Migrate.Migration.Azure
{
    public class AzureStorageBlobContainerProviderFactory : IAzureStorageBlobContainerProviderFactory
    {
        public IAzureStorageBlobContainerProvider GetStorageBlobContainerProvider(Configuration configuration, bool isExport)
        {
            return new AzureStorageBlobContainerProvider(configuration, isExport);
        }
    }
}
