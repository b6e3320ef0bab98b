using System;
using System.Collections.Generic;
using System.Linq;
using Azure;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Queues.Models;
using Azure.Storage.Sas;
using MelveVia.Migrate.Common;

using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using NLog;
using ThrowIf = MelveVia.Migrate.Common.ThrowIf;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    public partial class AzureContainerQueueHostedManager : AzureContainerQueueManager, IAzureContainerQueueManager
    {
        #region Members
        /// <summary>
        /// Logger is named after this class and hides the base class logger, so messages from this
        /// file are tagged separately from the shared base code.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(AzureContainerQueueHostedManager));

        private readonly IAzureServiceWrapper _azureServiceWrapper; //Reference to the azure service wrapper.
        private readonly string _migrationContainerName;            //Name of the (BLOB) migration container
        private readonly string _migrationQueueName;                //Name of the (DB) migration queue

        /// <summary>
        /// Remembers every container name handed out by this instance, so GetUniqueContainerName
        /// never returns the same name twice within its lifetime.
        /// </summary>
        private readonly ConcurrentHashSet<string> ContainerNamesWithHashes = new ConcurrentHashSet<string>();

        #endregion

        public AzureContainerQueueHostedManager(Configuration configuration, string userConfigurationNodeId, IAzureServiceWrapper azureServiceWrapper, IRetryExecuter retryExecuter) : base(configuration, retryExecuter)
        {
            ThrowIf.Argument.IsNull(configuration, "Configuration is not Set");
            ThrowIf.Argument.IsEmpty(userConfigurationNodeId, "UserConfigurationNodeId is not Set");

            _azureServiceWrapper = azureServiceWrapper;

            // Hyphens are removed and the result is lower-cased because queue names must be lower
            // case. For example, an id of "AB-12" gives "migrationqueue-ab12".
            _migrationQueueName = (@"migrationqueue-" + userConfigurationNodeId.Replace(@"-", string.Empty)).ToLower();
            // The id is kept with its hyphens here and only lower-cased. PrepareContainerInfo
            // later adds a "-meta" or "-data" suffix.
            _migrationContainerName = (userConfigurationNodeId + @"-migration_container").ToLower();
        }

        #region Public Methods

        /// <summary>
        /// Creates the refresh containers.
        /// </summary>
        /// <returns>ProvisionedMigrationContainersInfo.</returns>
        public ProvisionedMigrationContainersInfo CreateRefreshContainers()
        {
            // The manifest and user map temp paths come from separate GetTempFileName calls, with
            // an extension added to each.
            var tempManifestFile = Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + ".xml"; //Manifest temp file
            var tempUserMapTempFile = Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + ".txt"; //UserMap temp file

            var returnContainer = new ProvisionedMigrationContainersInfo();

            (var metadataContainer, var dataContainer) = PrepareContainerInfo(returnContainer, false);

            returnContainer.MetadataContainer = metadataContainer;
            returnContainer.DataContainer = dataContainer;
            returnContainer.ManifestTempFile = tempManifestFile;
            returnContainer.UserGroupMapTempFile = tempUserMapTempFile;

            // Signing needs DataContainer and MetadataContainer, so they must be assigned above
            // before this call.
            returnContainer = GetMigrationContainersReferences(returnContainer);

            returnContainer.DataContainerUri = returnContainer.DataContainerUri;
            returnContainer.MetadataContainerUri = returnContainer.MetadataContainerUri;

            return returnContainer;
        }

        /// <summary>
        /// Tries to delete the containers
        /// </summary>
        /// <returns></returns>
        public void DeleteContainers()
        {
            DeleteMigrationContainers();
        }

        /// <summary>
        /// Gets the queue reference.
        /// </summary>
        /// <param name="queueUri">The queue URI.</param>
        /// <returns>ICloudQueueWrapper.</returns>
        public ICloudQueueWrapper GetQueueReference(string queueUri)
        {
            // Only the path of the URI is used. The queue is resolved through the configured
            // client, so the host and any query string in queueUri are ignored.
            var accountName = new Uri(queueUri);
            var queueName = accountName.AbsolutePath.Trim('/');
            return _azureServiceWrapper.CloudQueueClientWrapper.GetQueueReference(queueName);
        }

        /// <summary>
        /// Deletes the message.
        /// </summary>
        /// <param name="queueUri">The queue URI.</param>
        /// <param name="message">The message.</param>
        public void DeleteMessage(string queueUri, QueueMessage message)
        {
            GetQueueReference(queueUri).DeleteMessage(message);
        }

        /// <summary>
        /// Tries to delete a single container
        /// </summary>
        /// <param name="cloudContainerWrapper"></param>
        public bool DeleteContainer(ICloudContainerWrapper cloudContainerWrapper)
        {
            return cloudContainerWrapper.DeleteIfExists();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates a cloudQueue. If the queue exists then the queue is returned
        /// </summary>
        public ICloudQueueWrapper CreateCloudQueue()
        {
            Logger.Debug("Creating Cloud Storage Queue Named {0}- started.", _migrationQueueName);
            // GetSharedCloudQueue creates the queue if it is missing. Any creation failure is
            // rethrown, so a null here can only come from the wrapper.
            var queue = GetSharedCloudQueue(_migrationQueueName);
            if (queue == null)
            {
                throw new SharePointMigrationException("Could not retrieve Cloud storage queue " + _migrationQueueName);
            }

            // The queue link is signed for read, add and update, and lasts 21 days from
            // GetFileSasUri. Its expiry is read back from this link.
            _queueUri = GetFileSasUri(queue, QueueSasPermissions.Read | QueueSasPermissions.Add | QueueSasPermissions.Update);
            Logger.Debug("Successfully Created Cloud Storage queue {0} - Done", queue.Name);

            //Calculate the queueExpiration date
            QueueExpiryDateTime = WebHelpers.GetUrlExpiryDate(_queueUri);

            // ShouldRenewCreateQueue depends on QueueExpiryDateTime, so it must be set before the
            // queue is returned.
            Logger.Debug("Queue {0} expires at {1}", queue.Name, QueueExpiryDateTime);

            return queue;
        }

        /// <summary>
        /// Gets the container reference.
        /// </summary>
        /// <param name="containerName">Name of the container.</param>
        /// <returns>ICloudContainerWrapper.</returns>
        private ICloudContainerWrapper GetContainerReference(string containerName)
        {
            var container = _azureServiceWrapper.CloudBlobClientWrapper.GetContainerReference(containerName);
            try
            {
                // If creation fails, the exception is always rethrown through
                // LogCreateCloudStorageContainerException. The container is returned only when
                // creation succeeds or the container already exists.
                container.CreateIfNotExists();
            }
            catch (Exception containerException)
            {
                LogCreateCloudStorageContainerException(containerException);
            }

            return container;
        }

        /// <summary>
        /// Logs the create cloud storage container exception.
        /// </summary>
        /// <param name="containerException">The container exception.</param>
        private static void LogCreateCloudStorageContainerException(Exception containerException)
        {
            // A null exception is ignored, so the caller carries on and returns the reference.
            if (containerException == null)
            {
                return;
            }

            Logger.Error(containerException);
            // Only the innermost exception's message is checked. A "not exist" text is taken to
            // mean a missing storage account, and a configuration hint is added.
            if (containerException.GetBaseException().Message?.Contains("not exist") ?? false)
            {
                throw new SharePointMigrationException(
                    "The specified Migration Storage does not exist. Please provide a valid storage account in appConfig setting 'Azure.SharePointMigration.ConnectionString' at location 'CTM.SharePointConfiguration.dll.config'.");
            }
            
            // The base exception is rethrown on its own, so the outer wrapper exceptions and their
            // stack traces are lost.
            throw containerException.GetBaseException();
        }

        /// <summary>
        /// Gets the shared cloud queue.
        /// </summary>
        /// <param name="queueName">Name of the queue.</param>
        /// <returns>ICloudQueueWrapper.</returns>
        private ICloudQueueWrapper GetSharedCloudQueue(string queueName)
        {
            var queue = _azureServiceWrapper.CloudQueueClientWrapper.GetQueueReference(queueName);
            try
            {
                queue.CreateIfNotExists();
            }
            catch (Exception containerException)
            {
                LogCreateCloudStorageContainerException(containerException);
            }

            return queue;
        }

        /// <summary>
        /// Prepares the metadata and data containers.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="performCleanUp">if set to <c>true</c> [perform clean up].</param>
        /// <returns>The metadata and data containers.</returns>
        private (ICloudContainerWrapper metadataContainer, ICloudContainerWrapper dataContainer) PrepareContainerInfo(
            IProvisionedMigrationContainersInfo container, bool performCleanUp)
        {
            // Each call gets a new ContainerId, even when the container name is reused from the
            // set.
            container.ContainerId = Guid.NewGuid();

            // The unique base name is reserved once. Both the meta and data containers share it,
            // so they always come as a matched pair.
            var containerName = GetUniqueContainerName(_migrationContainerName);
            Logger.Debug("{0}: {1} cloud migration storage container {2}", "Source",
                performCleanUp ? "Recreating" : "Creating", containerName);

            var metadataContainer = GetContainerReference($"{containerName}-meta");
            var dataContainer = GetContainerReference($"{containerName}-data");

            Logger.Debug("{0}: {1} cloud migration storage container {2}", "Source",
                performCleanUp ? "Recreated" : "Created", containerName);
            return (metadataContainer, dataContainer);
        }

        /// <summary>
        /// Gets the migration containers references.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <returns>ProvisionedMigrationContainersInfo.</returns>
        private ProvisionedMigrationContainersInfo GetMigrationContainersReferences(ProvisionedMigrationContainersInfo container)
        {
            // The data container link is read and list only. The metadata link also allows write.
            var dataContainerUri = GetBlobSasUri(container.DataContainer, BlobSasPermissions.Read | BlobSasPermissions.List);
            var metadataContainerUri = GetBlobSasUri(container.MetadataContainer, BlobSasPermissions.Read | BlobSasPermissions.Write | BlobSasPermissions.List);

            // If signing returns null, the matching URI property is left null instead of throwing.
            container.MetadataContainerUri = metadataContainerUri?.OriginalString;
            container.DataContainerUri = dataContainerUri?.OriginalString;

            return container;
        }

        /// <summary>
        /// Gets the container URI with the specified permission (http://msdn.microsoft.com/en-gb/library/ee395415.aspx). Doc name: Create an ad-hoc SAS URI for a container or blob using the .NET client library.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="permission">The permission.</param>
        /// <returns>System.Nullable&lt;Uri&gt;.</returns>
        private static Uri GetBlobSasUri(ICloudContainerWrapper container, BlobSasPermissions permission)
        {
            // The start time is set one day back to allow for clock skew on the receiving side.
            // The link is valid for 7 days from now, so the window is 8 days in total.
            var sasBuilder = new BlobSasBuilder(permission, DateTime.UtcNow.AddDays(7))
            {
                StartsOn = DateTime.UtcNow.AddDays(-1)
            };
            return container.GenerateSasUri(sasBuilder);
        }

        /// <summary>
        /// Gets the queue URI with the specified permission (http://msdn.microsoft.com/en-gb/library/ee395415.aspx).
        /// Doc name: Create an ad-hoc SAS URI for a container or blob using the .NET client library.
        /// </summary>
        /// <param name="queueClient">The queue.</param>
        /// <param name="permission">The permission.</param>
        /// <returns>System.String.</returns>
        private static string GetFileSasUri(ICloudQueueWrapper queueClient, QueueSasPermissions permission)
        {
            // The queue link lasts 21 days. ShouldRenewCreateQueue reports that renewal is needed
            // once fewer than 48 hours remain.
            var expiryDate = DateTime.UtcNow.AddDays(21); //The Expiry date
            var builder = new QueueSasBuilder(permission, expiryDate);
            return queueClient.GetSharedAccessSignature(builder).OriginalString;
        }

        private string GetUniqueContainerName(string containerName)
        {
            ThrowIf.Argument.IsEmpty(containerName, "The container name is not set");

            // The loop repeats until it finds a name not yet in the set. Each pass raises the
            // trailing number by one.
            while (true)
            {
                if (!ContainerNamesWithHashes.Contains(containerName))
                {
                    break;
                }

                // The suffix after the last hyphen is treated as a counter. If that suffix does
                // not parse, it is counted as 0, stripped, and replaced with "-1".
                var hashIndex = containerName.LastIndexOf(@"-", StringComparison.Ordinal);
                var containerHashValue = 0;
                // With no hyphen in the name, the counter stays 0 and "-0" is added. For example,
                // "abc" becomes "abc-0" and then "abc-1".
                if (hashIndex != -1)
                {
                    _ = int.TryParse(containerName[(hashIndex + 1)..], out containerHashValue);
                    containerName = containerName[..hashIndex];
                    containerHashValue++;
                }

                containerName = $@"{containerName}-{containerHashValue}";
            }

            ContainerNamesWithHashes.Add(containerName);
            return containerName;
        }

        #endregion
    }
}
