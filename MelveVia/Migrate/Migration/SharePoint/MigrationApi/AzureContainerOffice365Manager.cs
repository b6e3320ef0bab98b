/*
 * Office 365 variant of the container manager: it does not create containers but asks the service,
 * through the OneDrive CSOM interface, for a container pair for the current site and gets back
 * their URIs and an encryption key. The URIs are wrapped in CloudContainerWrapper objects so the
 * shared base methods can use them, and two temp file paths are added. Deletion does nothing,
 * because the service manages these containers. SetCurrentSite must run before
 * CreateRefreshContainers, since _siteUrl is passed to the provisioning call.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
	public class AzureContainerOffice365Manager : AzureContainerManager, IAzureContainerManager
	{
		private static readonly Logger Logger = LogManager.GetLogger(nameof(AzureContainerOffice365Manager));
		private readonly IOneDriveCsom _oneDriveCsom;

		public AzureContainerOffice365Manager(
			Configuration configuration,
			IOneDriveCsom oneDriveCsom,
			IAzureServiceWrapperO365 azureServiceWrapper,
			IRetryExecuter retryExecuter) : base(configuration, retryExecuter)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));

			_oneDriveCsom = oneDriveCsom;
		}
		public bool DeleteContainer(ICloudContainerWrapper cloudContainerWrapper)
		{
			Logger.Debug("Containers are dynamically created and managed by the service. No physical deletion required.");
			// Always returns false to report that nothing was deleted.
			return false;
		}

		public ProvisionedMigrationContainersInfo CreateRefreshContainers()
		{
			return CreateRefreshContainres();
		}

		public void DeleteContainers()
		{
			Logger.Debug("Skipping DeleteContainers for Office 365 as they are not box-specific containers.");
		}

		private ProvisionedMigrationContainersInfo CreateRefreshContainres()
		{
			ProvisionedMigrationContainersInfo provisionedMigrationContainers = CreateContainers();

			var manifestTempFile = Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + Constants.Reporting.LOG_MANIFEST_EXTENSION;
			var userGroupMapTempFile = Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + Constants.Reporting.USER_GROUP_MAP_EXTENSION;

			provisionedMigrationContainers.UserGroupMapTempFile = userGroupMapTempFile;
			provisionedMigrationContainers.ManifestTempFile = manifestTempFile;

			return provisionedMigrationContainers;
		}

		private ProvisionedMigrationContainersInfo CreateContainers()
		{
			ProvisionedMigrationContainersInfo provisionedMigrationContainers = new ProvisionedMigrationContainersInfo();
			{
				// A new ContainerId is assigned on every provisioning call.
				provisionedMigrationContainers.ContainerId = Guid.NewGuid();
			}

			// _siteUrl comes from SetCurrentSite on the base class and is null if that was never
			// called.
			ProvisionedMigrationContainersInfoCsom provisionedContainersCsom = _oneDriveCsom.ProvisionMigrationContainers(_siteUrl, 0);

			provisionedMigrationContainers.DataContainerUri = provisionedContainersCsom.DataContainerUri;
			provisionedMigrationContainers.MetadataContainerUri = provisionedContainersCsom.MetadataContainerUri;
			// The key arrives as bytes and is stored as base64, the form that the base class
			// download and AzureMessageFileHelper decode with FromBase64String; a null key makes
			// ToBase64String throw.
			provisionedMigrationContainers.EncryptionKey = Convert.ToBase64String(provisionedContainersCsom.EncryptionKey);
			// The same URI strings are kept both as text on the info object and as wrapped
			// container objects.
			provisionedMigrationContainers.DataContainer = new CloudContainerWrapper(new Uri(provisionedContainersCsom.DataContainerUri));
			provisionedMigrationContainers.MetadataContainer = new CloudContainerWrapper(new Uri(provisionedContainersCsom.MetadataContainerUri));

			Logger.Debug("Azure Containers Created", provisionedMigrationContainers.ContainerId, provisionedMigrationContainers.MetadataContainer.Name, provisionedMigrationContainers.DataContainer.Name);

			return provisionedMigrationContainers;
		}
	}
}
