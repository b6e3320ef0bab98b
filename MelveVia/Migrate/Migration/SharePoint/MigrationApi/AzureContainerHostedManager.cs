/*
 * Provisions a metadata container and a data container in the storage account reached through the
 * injected service wrapper, and returns them with signed access URLs and two temp file paths.
 * CreateRefreshContainers passes through CreateRefreshContainres to a private overload that
 * assigns a new ContainerId, picks a suffix with CreateContainerName and opens or creates both
 * containers through GetContainerReference. CreateAccessUrls then signs both containers. The
 * _containerNames set lasts as long as the instance, so each provisioning call gets a suffix no
 * earlier call returned. Container creation failures are logged and rethrown by
 * HandleContainerException.
 */
using System;
using Azure.Storage.Sas;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
	public partial class AzureContainerHostedManager : AzureContainerManager, IAzureContainerManager
	{
		private readonly IAzureServiceWrapper _azureServiceWrapper;
		private readonly string _containerNamePrefix;
		/// <summary>
		/// Every suffix this instance has handed out; CreateContainerName reads and extends it.
		/// </summary>
		private readonly ConcurrentHashSet<string> _containerNames = new ConcurrentHashSet<string>();
		private static readonly Logger Logger = LogManager.GetLogger(nameof(AzureContainerHostedManager));

		public AzureContainerHostedManager(
			Configuration configuration,
			string userConfigurationNodeId,
			IAzureServiceWrapper azureServiceWrapper,
			IRetryExecuter retryExecuter) : base(configuration, retryExecuter)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsEmpty(userConfigurationNodeId, nameof(userConfigurationNodeId));

			_azureServiceWrapper = azureServiceWrapper;
			// Lowercased because Azure container names must be lowercase; this is the first
			// candidate suffix on every provisioning call.
			_containerNamePrefix = (userConfigurationNodeId + "_cytevik_api").ToLower();
		}

		public ProvisionedMigrationContainersInfo CreateRefreshContainers()
		{
			return CreateRefreshContainres();
		}

		private ProvisionedMigrationContainersInfo CreateRefreshContainres()
		{
			var manifestTempFile = Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + Constants.Reporting.LOG_MANIFEST_EXTENSION;
			var userGroupMapTempFile = Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + Constants.Reporting.USER_GROUP_MAP_EXTENSION;

			var provisionedMigrationContainers = new ProvisionedMigrationContainersInfo();
			var (metadataContainer, dataContainer) = CreateRefreshContainers(provisionedMigrationContainers, false);

			provisionedMigrationContainers.MetadataContainer = metadataContainer;
			provisionedMigrationContainers.DataContainer = dataContainer;
			provisionedMigrationContainers.ManifestTempFile = manifestTempFile;
			provisionedMigrationContainers.UserGroupMapTempFile = userGroupMapTempFile;

			// The containers must already be on the info object here, because CreateAccessUrls
			// reads DataContainer and MetadataContainer from it to sign them.
			var containersWithAccessUrls = CreateAccessUrls(provisionedMigrationContainers);
			provisionedMigrationContainers.DataContainerUri = containersWithAccessUrls.DataContainerUri;
			provisionedMigrationContainers.MetadataContainerUri = containersWithAccessUrls.MetadataContainerUri;

			return provisionedMigrationContainers;
		}

		public void DeleteContainers()
		{
			DeleteContainersInt();
		}

		public bool DeleteContainer(ICloudContainerWrapper cloudContainerWrapper)
		{
			return cloudContainerWrapper.DeleteIfExists();
		}

		/// <summary>
		/// Creates the container reference
		/// Creates a new container if it does not exist
		/// </summary>
		/// <param name="containerName">Name of the container.</param>
		private ICloudContainerWrapper GetContainerReference(string containerName)
		{
			var containerWrapper = _azureServiceWrapper.CloudBlobClientWrapper.GetContainerReference(containerName);

			try
			{
				containerWrapper.CreateIfNotExists();
			}
			catch (Exception ex)
			{
				// The caught exception is never null, and HandleContainerException throws for any
				// non-null exception, so a reference is only returned after CreateIfNotExists
				// succeeded.
				HandleContainerException(ex);
			}

			return containerWrapper;
		}

		private static void HandleContainerException(Exception ex)
		{
			if (ex == null)
				return;

			Logger.Error(ex);

			// A base message containing "Forbidden" becomes a SharePointMigrationException that
			// suggests another storage; any other failure rethrows the innermost exception itself
			// rather than its wrapper.
			if (ex.GetBaseException().Message?.Contains("Forbidden") ?? false)
				throw new SharePointMigrationException("Container not found. Storage might be not available. Try another Storage.");

			throw ex.GetBaseException();
		}

		private (ICloudContainerWrapper MetadataContainer, ICloudContainerWrapper DataContainer) CreateRefreshContainers(
			IProvisionedMigrationContainersInfo info, bool isRetry)
		{
			// A new ContainerId is assigned on every call, retries included, so the info object
			// identifies the latest container pair.
			info.ContainerId = Guid.NewGuid();
			var containerSuffix = CreateContainerName(_containerNamePrefix);

			Logger.Debug("{0}: {1}, container suffix: {2}", "Azure Containers", isRetry ? "Creating (retry)" : "Creating", containerSuffix);

			// Both names are built from the same suffix through the metadata and data name
			// formats, so one suffix identifies the pair.
			var metaDataContainer = GetContainerReference($"{string.Format(Constants.Migration.Azure.CONTAINER_NAME_METADATA, containerSuffix)}");
			var dataContainer = GetContainerReference($"{string.Format(Constants.Migration.Azure.CONTAINER_NAME_DATA, containerSuffix)}");

			Logger.Debug("{0}: {1}, container suffix: {2}", "Azure Containers", isRetry ? "Created (retry)" : "Created", containerSuffix);

			return (metaDataContainer, dataContainer);
		}

		private ProvisionedMigrationContainersInfo CreateAccessUrls(ProvisionedMigrationContainersInfo provisionedMigrationContainers)
		{
			// The data container gets read and list access only; the metadata container also gets
			// write access.
			var dataContainerSasUri = GenerateContainerAccessUrl(provisionedMigrationContainers.DataContainer, BlobSasPermissions.Read | BlobSasPermissions.List);
			var metaDataContainerSasUri = GenerateContainerAccessUrl(provisionedMigrationContainers.MetadataContainer, BlobSasPermissions.Read | BlobSasPermissions.Write | BlobSasPermissions.List);

			provisionedMigrationContainers.MetadataContainerUri = metaDataContainerSasUri?.OriginalString;
			provisionedMigrationContainers.DataContainerUri = dataContainerSasUri?.OriginalString;
			return provisionedMigrationContainers;
		}

		private static Uri GenerateContainerAccessUrl(ICloudContainerWrapper cloudContainer, BlobSasPermissions permissions)
		{
			// The token is valid from one day before now until seven days after, so a storage
			// service whose clock lags this machine still accepts it.
			var containerSAS = new BlobSasBuilder(permissions, DateTime.UtcNow.AddDays(7))
			{
				StartsOn = DateTime.UtcNow.AddDays(-1)
			};
			return cloudContainer.GenerateSasUri(containerSAS);
		}

		private string CreateContainerName(string containerNamePrefix)
		{
			ThrowIf.Argument.IsEmpty(containerNamePrefix, nameof(containerNamePrefix));

			// Worked example with prefix p: the first call stores and returns p; the next finds p
			// taken, sees no dash and tries p-0; the one after finds p-0 taken, parses the 0 after
			// the last dash, strips it and tries p-1. The loop repeats until a free name appears.
			while (_containerNames.Contains(containerNamePrefix))
			{
				var dashIndex = containerNamePrefix.LastIndexOf("-", StringComparison.Ordinal);
				var postfix = 0;
				if (dashIndex != -1)
				{
					// Text after the dash that is not a number leaves postfix at 0, and the
					// increment below makes it 1.
					int.TryParse(containerNamePrefix.Substring(dashIndex + 1), out postfix);
					containerNamePrefix = containerNamePrefix.Substring(0, dashIndex);
					postfix++;
				}
				containerNamePrefix = $"{containerNamePrefix}-{postfix}";
			}

			_containerNames.Add(containerNamePrefix);
			return containerNamePrefix;
		}
	}
}
