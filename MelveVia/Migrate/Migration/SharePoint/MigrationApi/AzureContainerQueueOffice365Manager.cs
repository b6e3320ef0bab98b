using System;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Queues;
using Azure.Storage.Queues.Models;
using MelveVia.Migrate.Common;

using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using NLog;
using ThrowIf = MelveVia.Migrate.Common.ThrowIf;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    public class AzureContainerQueueOffice365Manager : AzureContainerQueueManager, IAzureContainerQueueManager
    {
        #region Members

        private static readonly Logger Logger =
            LogManager.GetLogger(nameof(AzureContainerQueueOffice365Manager));

        private readonly IAzureServiceWrapperO365 _azureServiceWrapper;
        private readonly IOneDriveCsom OneDriveCsom;

        #endregion

        #region Constructors

        /// <summary>
        /// Standard constructor for MigrationStorageContext Class
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="oneDriveCsom"></param>
        /// <param name="azureServiceWrapper"></param>
        /// <param name="retryExecuter"></param>
        public AzureContainerQueueOffice365Manager(Configuration configuration, IOneDriveCsom oneDriveCsom, IAzureServiceWrapperO365 azureServiceWrapper, IRetryExecuter retryExecuter) : base(configuration, retryExecuter)
        {
            ThrowIf.Argument.IsNull(configuration, "Configuration is not Set");
            ThrowIf.Argument.IsNull(oneDriveCsom, "The OneDriveClient is not set");
            OneDriveCsom = oneDriveCsom;
            _azureServiceWrapper = azureServiceWrapper;
        }

        #endregion

        #region Public Methods

        public ICloudQueueWrapper CreateCloudQueue()
        {
            return RequestO365MigrationQueue();
        }

        public ICloudQueueWrapper GetQueueReference(string queueUri)
        {
            // The queue URI provisioned by the O365 service is used in full, including its
            // signature, unlike the hosted manager, which uses only the path.
            return _azureServiceWrapper.CloudQueueWrapper(new QueueClient(new Uri(queueUri)));
        }

        public void DeleteMessage(string queueUri, QueueMessage message)
        {
            GetQueueReference(queueUri).DeleteMessage(message);
        }

        /// <summary>
        /// This just returns false as the Office365 migration will manage this through the Provision Migration Containers
        /// </summary>
        /// <param name="cloudContainerWrapper"></param>
        public bool DeleteContainer(ICloudContainerWrapper cloudContainerWrapper)
        {
            Logger.Debug("Not Deleted CloudContainer for O365");
            return false;
        }

        /// <summary>
        /// Creates the refresh containers.
        /// </summary>
        /// <returns>ProvisionedMigrationContainersInfo.</returns>
        public ProvisionedMigrationContainersInfo CreateRefreshContainers()
        {
            return RequestO365MigrationContainers();
        }

        /// <summary>
        /// Tries to delete the containers
        /// </summary>
        /// <returns></returns>
        public void DeleteContainers()
        {
            //Don't delete containers as this will be done via Provision Migration Containers in O365
            Logger.Debug("Not Deleted Containers for O365");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates a cloudQueue. If the queue exists then the queue is returned
        /// </summary>
        private ICloudQueueWrapper RequestO365MigrationQueue()
        {
            //Create or get queue...
            Logger.Debug("Calling O365 'ProvisionMigrationQueue' via CSOM");

            // Requires SetCurrentSite to have run, because _siteUrl is passed through here.
            var migrationQueue = OneDriveCsom.ProvisionMigrationQueue(_siteUrl, 0);
            if (migrationQueue == null)
            {
                throw new SharePointMigrationException("The specified site is not a valid office365 teams or SharePoint site.");
            }

            if (string.IsNullOrEmpty(migrationQueue.JobQueueUri))
            {
                throw new SharePointMigrationException("Invalid SharePoint Queue URI.");
            }

            _queueUri = migrationQueue.JobQueueUri;

            // The expiry comes from the returned URI, which feeds ShouldRenewCreateQueue.
            QueueExpiryDateTime = WebHelpers.GetUrlExpiryDate(_queueUri);

            var cloudQueueWrapper = _azureServiceWrapper.CloudQueueWrapper(new QueueClient(new Uri(migrationQueue.JobQueueUri)));

            Logger.Debug("Queue {0} expires at {1}", cloudQueueWrapper.Name, QueueExpiryDateTime);

            return cloudQueueWrapper;
        }

        /// <summary>
        /// Requests new migration containers for a specific document library or the root folder of a site (this will be provisioned to a document library or the root folder)
        /// </summary>
        /// <returns></returns>
        private ProvisionedMigrationContainersInfo RequestO365MigrationContainers()
        {
            var returnContainer = BuildNewContainerInfo();

            var tempManifestFile = Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + ".xml"; //Manifest temp file
            var tempUserMapTempFile = Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + ".txt"; //UserMap temp file

            returnContainer.UserGroupMapTempFile = tempUserMapTempFile;
            returnContainer.ManifestTempFile = tempManifestFile;

            return returnContainer;
        }


        /// <summary>
        /// Builds the container information provided by the o365 migration services.
        /// The information includes:
        ///  -- ContainerId - Identifier of the assigned containers
        ///  -- DataContainerUri - a fully qualified uri for data collection
        ///  -- MetadataContainerUri - Fully qualified uri for a metadata collection
        ///  -- EncryptionKey - converted to a Base64 string
        ///  -- DataContainer - A container wrapper for DataContainerUri
        ///  -- MetadataContainer -- A container wrapper for the metadata uri.
        /// Returns the container information.
        /// </summary>
        private ProvisionedMigrationContainersInfo BuildNewContainerInfo()
        {
            var container = new ProvisionedMigrationContainersInfo
            {
                ContainerId = Guid.NewGuid()
            };

            // The O365 service supplies the containers and key. The GUID above is only a local
            // identifier and is not sent to the service.
            var returnValue = OneDriveCsom.ProvisionMigrationContainers(_siteUrl, 0);
            container.DataContainerUri = returnValue.DataContainerUri;
            container.MetadataContainerUri = returnValue.MetadataContainerUri;
            // The raw key bytes are stored as Base64, the format DownloadFile expects when it
            // decodes them.
            container.EncryptionKey = Convert.ToBase64String(returnValue.EncryptionKey);

            container.DataContainer = new CloudContainerWrapper(new Uri(returnValue.DataContainerUri));
            container.MetadataContainer = new CloudContainerWrapper(new Uri(returnValue.MetadataContainerUri));

            Logger.Debug("Onboarding CSOM Provision returned containerId= {0} metadata= {1} and datacontainer= {2}", container.ContainerId, container.MetadataContainer.Name, container.DataContainer.Name);
            
            return container;
        }

        #endregion
    }
}
