/*
 * Wraps a QueueServiceClient so callers get queues as ICloudQueueWrapper instances. Each queue it
 * returns is tagged as Azure storage, so Clear on that queue really removes its messages.
 */
using Azure.Storage.Queues;
using MelveVia.Migrate.Common;
using static MelveVia.Migrate.Common.ThrowIf;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    public class CloudQueueClientWrapper : ICloudQueueClientWrapper
    {
        private readonly QueueServiceClient _cloudQueueClient;

        public CloudQueueClientWrapper(QueueServiceClient cloudQueueClient)
        {
            Argument.IsNull(cloudQueueClient, nameof(cloudQueueClient));
            _cloudQueueClient = cloudQueueClient;
        }

        public ICloudQueueWrapper GetQueueReference(string queueName)
        {
            Argument.IsEmpty(queueName, nameof(queueName));
            // GetQueueClient only builds a client for the name and does not check that the queue
            // exists; use CreateIfNotExists on the wrapper for that.
            return new CloudQueueWrapper(_cloudQueueClient.GetQueueClient(queueName), SharePointMigrationApiStorage.Azure);
        }
    }
}
