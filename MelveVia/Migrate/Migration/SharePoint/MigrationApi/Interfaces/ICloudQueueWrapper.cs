/*
 * Abstraction over one storage queue, so migration code can receive, delete and count messages and
 * issue SAS URIs without depending on QueueClient. In CloudQueueWrapper, ApproximateMessageCount
 * shows the result of the last FetchAttributes call.
 */
using System;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Queues.Models;
using Azure.Storage.Sas;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface ICloudQueueWrapper
    {
        string Name { get; }
        Uri StorageUri { get; }
        int? ApproximateMessageCount { get; }
        void Clear();
        void CreateIfNotExists();
        bool DeleteIfExists();
        void DeleteMessage(QueueMessage message);
        QueueMessage[] GetMessages(TimeSpan? timeSpan = null);
        Task<Response<QueueMessage[]>> GetMessagesAsync(TimeSpan? timeSpan = null);
        Uri GetSharedAccessSignature(QueueSasBuilder queueSasBuilder);
        QueueMessage GetMessage(TimeSpan? visibilityTimeout);
        void FetchAttributes();
    }
}
