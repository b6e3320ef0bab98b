using Azure.Storage.Blobs;
using Azure.Storage.Queues;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    /// <summary>
    /// Wraps the containers and queues that the Office 365 service provisions, reached through
    /// their own signed URIs.
    /// </summary>
    public interface IAzureServiceWrapperO365
    {
        ICloudContainerWrapper CloudBlobContainerWrapper(BlobContainerClient cloudBlobContainer);
        ICloudQueueWrapper CloudQueueWrapper(QueueClient cloudQueue);
    }
}
