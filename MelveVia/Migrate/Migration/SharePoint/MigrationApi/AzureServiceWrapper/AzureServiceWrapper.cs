/*
 * Bundles the blob-service wrapper and, optionally, the queue-service wrapper for one storage
 * account behind a single object. Each constructor checks its client for null before wrapping it.
 * The two-argument constructor runs the one-argument constructor first and then adds the queue
 * wrapper.
 */
using Azure.Storage.Blobs;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    public class AzureServiceWrapper : Interfaces.IAzureServiceWrapper
    {
        private readonly Interfaces.ICloudBlobClientWrapper _cloudBlobClientWrapper;
        private readonly Interfaces.ICloudQueueClientWrapper _cloudQueueClientWrapper;

        public AzureServiceWrapper(BlobServiceClient cloudBlobClient)
        {
            ThrowIf.Argument.IsNull(cloudBlobClient);
            _cloudBlobClientWrapper = new CloudBlobClientWrapper(cloudBlobClient);
        }

        /// <summary>
        /// With the account's queue client too, for the queue-based container manager.
        /// </summary>
        public AzureServiceWrapper(BlobServiceClient cloudBlobClient, global::Azure.Storage.Queues.QueueServiceClient cloudQueueClient) : this(cloudBlobClient)
        {
            ThrowIf.Argument.IsNull(cloudQueueClient);
            _cloudQueueClientWrapper = new CloudQueueClientWrapper(cloudQueueClient);
        }

        public Interfaces.ICloudBlobClientWrapper CloudBlobClientWrapper => _cloudBlobClientWrapper;

        /// <summary>
        /// This is null when the object was built with the blob client only, because only the
        /// two-argument constructor assigns the queue field.
        /// </summary>
        public Interfaces.ICloudQueueClientWrapper CloudQueueClientWrapper => _cloudQueueClientWrapper;
    }
}
