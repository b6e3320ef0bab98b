/*
 * Thin adapter over an Azure QueueClient, exposing receive, delete, clear, create, delete-queue
 * and SAS operations behind ICloudQueueWrapper. The name and URI are captured once at
 * construction. The message count is cached and is refreshed only by FetchAttributes, so callers
 * must fetch before reading it. The storage kind given at construction controls whether Clear
 * touches the service.
 */
using System;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Queues;
using Azure.Storage.Queues.Models;
using Azure.Storage.Sas;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Logging;
using static MelveVia.Migrate.Common.ThrowIf;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    public class CloudQueueWrapper : ICloudQueueWrapper
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(CloudQueueWrapper));
        private readonly QueueClient _cloudQueue;
        private readonly SharePointMigrationApiStorage _sharePointMigrationApiStorage;
        private readonly string _name;
        private readonly Uri _uri;
        /// <summary>
        /// Stays null until FetchAttributes runs, and reading ApproximateMessageCount never calls
        /// the service.
        /// </summary>
        private int? _cachedApproximateMessageCount;

        public CloudQueueWrapper(QueueClient cloudQueue, SharePointMigrationApiStorage sharePointMigrationApiStorage)
        {
            Argument.IsNull(cloudQueue, nameof(cloudQueue));
            Argument.IsNull(sharePointMigrationApiStorage, nameof(sharePointMigrationApiStorage));
            _cloudQueue = cloudQueue;
            _uri = cloudQueue.Uri;
            _name = cloudQueue.Name;
            _sharePointMigrationApiStorage = sharePointMigrationApiStorage;
        }

        public int? ApproximateMessageCount => _cachedApproximateMessageCount;

        private void SetCachedApproximateMessageCount(int? count)
        {
            _cachedApproximateMessageCount = count;
        }

        public string Name => _name;

        public Uri StorageUri => _uri;

        public void Clear()
        {
            // Clear is a no-op for any storage kind other than Azure and only logs the skip.
            if (_sharePointMigrationApiStorage != SharePointMigrationApiStorage.Azure)
            {
                Logger.Debug("Skipping {0} as not required for File", nameof(Clear));
                return;
            }

            _cloudQueue.ClearMessages();
        }

        public void CreateIfNotExists()
        {
            _cloudQueue.CreateIfNotExists();
        }

        public bool DeleteIfExists()
        {
            return _cloudQueue.DeleteIfExists();
        }

        public void DeleteMessage(QueueMessage message)
        {
            Argument.IsNull(message, nameof(message));
            // The pop receipt must be the one from the receive that returned this message for the
            // service to accept the delete.
            _cloudQueue.DeleteMessage(message.MessageId, message.PopReceipt);
        }

        public void FetchAttributes()
        {
            Response<QueueProperties> properties = _cloudQueue.GetProperties();
            SetCachedApproximateMessageCount(properties.Value.ApproximateMessagesCount);
        }

        public QueueMessage GetMessage(TimeSpan? visibilityTimeout)
        {
            // Response<QueueMessage> converts implicitly to its Value, which can be null when no
            // message is visible.
            return _cloudQueue.ReceiveMessage(visibilityTimeout);
        }

        public QueueMessage[] GetMessages(TimeSpan? visibilityTimeout = null)
        {
            // 32 is the service's per-call maximum, so one call returns between zero and 32
            // messages; a null timeout uses the service default.
            var response = _cloudQueue.ReceiveMessages(32, visibilityTimeout);
            return response.Value;
        }

        public Task<Response<QueueMessage[]>> GetMessagesAsync(TimeSpan? visibilityTimeout = null)
        {
            return _cloudQueue.ReceiveMessagesAsync(32, visibilityTimeout);
        }

        public Uri GetSharedAccessSignature(QueueSasBuilder queueSasBuilder)
        {
            Argument.IsNull(queueSasBuilder, nameof(queueSasBuilder));
            // GenerateSasUri works only when the QueueClient was built with a shared key
            // credential.
            return _cloudQueue.GenerateSasUri(queueSasBuilder);
        }
    }
}
