/*
 * Wraps a given blob container or queue client for bulk storage after a null check. Containers
 * wrapped here are tagged Bulk, so CloudContainerWrapper.DeleteIfExists on them logs and returns
 * false instead of deleting.
 */
using Azure.Storage.Blobs;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper;

public class AzureServiceWrapperO365 : Interfaces.IAzureServiceWrapperO365
{
    public Interfaces.ICloudContainerWrapper CloudBlobContainerWrapper(BlobContainerClient cloudBlobContainer)
    {
        ThrowIf.Argument.IsNull(cloudBlobContainer);
        return new CloudContainerWrapper(cloudBlobContainer, MelveVia.Migrate.Common.SharePointMigrationApiStorage.Bulk);
    }

    public Interfaces.ICloudQueueWrapper CloudQueueWrapper(global::Azure.Storage.Queues.QueueClient cloudQueue)
    {
        ThrowIf.Argument.IsNull(cloudQueue);
        return new CloudQueueWrapper(cloudQueue, MelveVia.Migrate.Common.SharePointMigrationApiStorage.Bulk);
    }
}
