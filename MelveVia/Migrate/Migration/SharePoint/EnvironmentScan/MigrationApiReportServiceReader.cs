/*
 * Reads SharePoint or OneDrive library content for an environment scan by running a Migration API
 * export and passing each reported item to a delegate the caller supplies. The constructor wires
 * an export-direction CSOM client, a manifest reader, an Azure blob wrapper and a retry executer
 * once, and every later call on the instance reuses them. Export containers are keyed by the SHA1
 * of the import name, so the same name ties a scan to the later deletion of its container.
 */
using MelveVia.Migrate.Migration.Core;
using static MelveVia.Migrate.Migration.Core.Configuration;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using static MelveVia.Migrate.Migration.Microsoft.Models.Delegates;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.ManifestReader;
using Azure.Storage.Blobs;
using Microsoft.SharePoint.Client;
using System.Security;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.AzureUtils;
using System.Security.Principal;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Core.Exceptions;

namespace MelveVia.Migrate.Migration.SharePoint.EnvironmentScan
{
    using MelveVia.Migrate.Migration.Microsoft;
    public class MigrationApiReportServiceReader : OneDriveServiceReader, ISharePointReportServiceReader
    {
        /// <summary>
        /// Set only in the constructor and shared by every report and deletion call on this
        /// instance.
        /// </summary>
        private readonly IOneDriveCsom _csom;
        private readonly IAzureServiceWrapper _azureServiceWrapper;
        private readonly IManifestReader _manifestReader;
        private readonly IRetryExecuter _retryExecuter;

        /// <summary>
        /// The admin name, domain and admin URL passed to the base come from the export-side
        /// settings of configuration. isGoogleSharedDrive only reaches the manifest reader.
        /// </summary>
        public MigrationApiReportServiceReader(Microsoft.Interfaces.ISharePointAdminService sharePointAdminService, Configuration configuration, string userId, string serviceTargetUrl, bool isGoogleSharedDrive)
            : base(configuration, sharePointAdminService, configuration.ExchangeWsAdminNameExport,
            configuration.ExchangeWsDomainNameExport, configuration.SharePointAdminUrlExport, false, userId, serviceTargetUrl)
        {

            var oneDriveObjectFactory = new OneDriveSharePointObjectFactory(new ConfigurationResolver(configuration, Direction.Export));
            _csom = oneDriveObjectFactory.CreateOneDriveCsom();

            _manifestReader = new ManifestReaderExport(configuration, _csom, userId, isGoogleSharedDrive, true);

            // Blob access takes its environment, account name, key and retry count from
            // ConfigurationResolver. This client backs both export processing and container
            // deletion.
            var blobServiceClient = AzureClientHelper.GetBlobServiceClient(ConfigurationResolver.AzureEnvironment, ConfigurationResolver.AzureAccountName,
                    ConfigurationResolver.AzureAccountKey, ConfigurationResolver.RetryCount);

            _azureServiceWrapper = new AzureServiceWrapper(blobServiceClient);
            // Fixed retry settings that do not depend on configuration. The executer is passed to
            // both the export service and container deletion.
            _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 100, 10000));
        }

        public SharePointSiteDetail GetSiteDetails(string siteUrl)
        {
            // Site admins and title come from the base-class lookup, with the second argument
            // fixed at 0.
            return this.GetSiteAdminsSiteTitle(siteUrl, 0);
        }

        public void ProcessFilesFoldersReport(InternalSharePointList library, ProcessReportItemDelegate processItem, SharePointScanProcessUserContext sharePointScanProcessUserContext)
        {
            ThrowIf.Argument.IsNull(library);
            ThrowIf.Argument.IsNull(processItem);
            ThrowIf.Argument.IsNull(sharePointScanProcessUserContext);

            // Each call builds a new export service keyed by SHA1 of the import name. Two scans
            // with the same import name therefore use the same container key.
            var migrationApiExportService = new MigrationApiExportService(_manifestReader,
                _azureServiceWrapper, _csom, _configuration, StringUtil.SHA1(sharePointScanProcessUserContext.ImportName), _retryExecuter, sharePointScanProcessUserContext.ImportName, true, null);

            // The site URL, list id and list URL are resolved from the library's title, not its
            // id, through Config.AuthenticateUrl.
            var migrationApiConfiguration = _csom.GetMigrationApiConfiguration(Config.AuthenticateUrl, library.Title, 0);

            // The scan flag, the item delegate and the user context travel into Process together
            // with the list's site URL, id and URL.
            var migrationApiScanConfiguration = new MigrationApiExportConfiguration(migrationApiConfiguration.SiteUrl, migrationApiConfiguration.ListId,
                migrationApiConfiguration.ListUrl)
            {
                IsEnvironmentScan = true,
                ProcessItem = processItem,
                SharePointUserContext = sharePointScanProcessUserContext
            };

            migrationApiExportService.Process(migrationApiScanConfiguration);
        }

        public void DeleteExportContainer(string importName)
        {
            // Hashes importName the same way as ProcessFilesFoldersReport. Passing the same import
            // name therefore targets the container that scan used, and the deletion goes through
            // the shared retry executer.
            MigrationApiExportContainer.Delete(_azureServiceWrapper.CloudBlobClientWrapper, _retryExecuter, StringUtil.SHA1(importName));
        }
    }
}
