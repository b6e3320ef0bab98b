/*
 * Contract for the Azure storage side of a Migration API run. It covers provisioning, refreshing
 * and deleting blob containers for the current site, uploading encrypted objects and files, and
 * downloading log files. It also creates the message queue, resolves queues by URI and deletes
 * their messages. AzureMessageQueueMonitor calls CreateCloudQueue first and then runs
 * CreateMonitorMigrationQueue on a background task with that queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Azure.Storage.Queues;
using Azure.Storage.Queues.Models;
using MelveVia.Migrate.Common;
using static MelveVia.Migrate.Common.ThrowIf;
using MelveVia.Migrate.Migration.Core.Interfaces;
using static MelveVia.Migrate.Migration.Microsoft.Constants;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IAzureContainerQueueManager
    {
        DateTime? QueueExpiryDateTime { get; set; }
        bool ShouldRenewCreateQueue();
        void DeleteContainers();
        void SetCurrentSite(string siteUrl);
        ProvisionedMigrationContainersInfo CreateRefreshContainers();
        /// <summary>
        /// The monitor passes a callback that receives lists of message strings, a token it cancels
        /// to stop the loop, and the queue from CreateCloudQueue.
        /// </summary>
        void CreateMonitorMigrationQueue(Action<List<string>> messages, CancellationToken cancellationToken, ICloudQueueWrapper cloudQueueWrapper);

        string UploadObject(
            ICloudBlobItem cloudBlobItem,
            Stream content,
            string encryptionKey,
            string documentId,
            string destinationContentHash = null,
            string testFilePath = null);

        void UploadFile(
            ICloudBlobItem cloudBlobItem,
            Core.Interfaces.DisposableStreamGetter streamGetter,
            string encryptionKey,
            Core.InternalDocument document,
            string testFilePath = null);

        string GetCurrentQueueUri();
        void DownloadLogFile(ICloudContainerWrapper cloudBlobContainer, string encryptionKey, bool deleteCloudBlockBlob, string logFile, string blobName);
        /// <summary>
        /// The monitor treats a null result as a failure and throws SharePointMigrationException.
        /// </summary>
        ICloudQueueWrapper CreateCloudQueue();
        ICloudQueueWrapper GetQueueReference(string queueUri);
        /// <summary>
        /// Targets a queue identified by URI, unlike ICloudQueueWrapper.DeleteMessage, which acts
        /// on its own queue.
        /// </summary>
        void DeleteMessage(string queueUri, QueueMessage message);

        bool DeleteContainer(ICloudContainerWrapper cloudContainerWrapper);
    }
}
