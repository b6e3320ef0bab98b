namespace MelveVia.Migrate.Migration.SharePoint
{
    using System;
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Migration.Core;
    using MelveVia.Migrate.Migration.Core.AzureUtils;
    using MelveVia.Migrate.Migration.Core.Interfaces;
    using MelveVia.Migrate.Migration.Microsoft;
    using MelveVia.Migrate.Migration.Microsoft.Exceptions;
    using MelveVia.Migrate.Migration.Microsoft.Interfaces;
    using MelveVia.Migrate.Migration.Microsoft.Service;
    using MelveVia.Migrate.Migration.SharePoint.Common;
    using MelveVia.Migrate.Migration.SharePoint.MigrationApi;
    using MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper;
    using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
    using MelveVia.Migrate.Migration.SharePoint.MigrationApi.ManifestReader;
    using MelveVia.Migrate.Migration.SharePoint.O365Group;
    using MelveVia.Migrate.Migration.SharePoint.O365Group.Service;
    using NLog;
    using GraphConfigurationResolver = global::MelveVia.Migrate.Migration.Microsoft.GraphConfigurationResolver;
    using GraphService = global::MelveVia.Migrate.Migration.Microsoft.Service.GraphService;
    using MicrosoftGroupTeamException = global::MelveVia.Migrate.Migration.SharePoint.O365Group.MicrosoftGroupTeamException;

    /// <summary>
    /// Provides functionality to create all OneDrive-related objects used to perform the migration.
    /// </summary>
    public class OneDriveSharePointObjectFactory : IOneDriveSharePointObjectFactory
    {
        /// <summary>
        /// Logger is named after the type, so every factory instance writes to the same NLog
        /// target.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(OneDriveSharePointObjectFactory));

        private readonly IConfigurationResolver configurationResolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="OneDriveSharePointObjectFactory"/> class.
        /// </summary>
        /// <param name="configurationResolver">The configuration resolver.</param>
        public OneDriveSharePointObjectFactory(IConfigurationResolver configurationResolver)
        {
            Logger.Debug(nameof(OneDriveSharePointObjectFactory));

            // The factory reads settings from the resolver on every call, so a null resolver is
            // rejected at construction time.
            this.configurationResolver = configurationResolver ?? throw new ArgumentNullException(nameof(configurationResolver));
        }

        /// <summary>
        /// Creates the one drive online service.
        /// </summary>
        /// <param name="userConfiguration">The user configuration.</param>
        /// <param name="unifiedGroupMicrosoftTeamUrl">Url of the microsoft team site for the unified group.</param>
        /// <param name="isTestConnection">Indicated wheater it is a test.</param>
        /// <param name="isSitesMigration">Indicated wheater it is a sites migration.</param>
        /// <param name="userStatistics">The user section of statistics file.</param>
        /// <returns>
        /// The <see cref="ISharePointOnlineService"/> instance.
        /// </returns>
        public ISharePointOnlineService CreateSharePointOnlineService(
            UserConfiguration userConfiguration,
            string unifiedGroupMicrosoftTeamUrl = null,
            bool isTestConnection = false,
            bool isSitesMigration = false,
            IUserStatistics userStatistics = null)
        {
            // The target config is keyed by the resolver's domain and the profile's import name.
            // isSitesMigration is passed through unchanged.
            var oneDriveConfig = this.CreateOneDriveConfig(this.configurationResolver.Domain, userConfiguration.ImportName, isSitesMigration);
            var adminService = this.CreateOneDriveAdminService();
            var csomService = this.CreateOneDriveCsom();
            var restService = this.CreateOneDriveRest();
            // This stays null unless Microsoft Graph authentication is configured. The services
            // built below must accept a null Graph service.
            IGraphService graphService = null;

            if (this.configurationResolver.AuthenticationMethod == ExchangeWSAuthenticationMethod.MicrosoftGraph)
            {
                graphService = this.CreateGraphService();
            }

            // autoUpdateSchema lets the document store add missing columns for InternalDocument
            // before either service uses it.
            var internalDocumentDbAccess = DbAccessFactory.Create(this.configurationResolver.Configuration, typeof(InternalDocument), userConfiguration.ImportName, autoUpdateSchema: true);

            // The migration API path and the legacy path take the same shared dependencies. Only
            // the migration API path adds storage, manifest and job handling.
            if (this.configurationResolver.IsSharePointMigrationApi)
            {
                return this.CreateMigrationApiService(
                    userConfiguration,
                    unifiedGroupMicrosoftTeamUrl,
                    csomService,
                    adminService,
                    oneDriveConfig,
                    restService,
                    graphService,
                    internalDocumentDbAccess,
                    userStatistics);
            }

            Logger.Trace("Legacy SharePoint Service selected for domain {0}.", this.configurationResolver.Domain);
            return new SharePointOnlineService(
                userConfiguration,
                adminService,
                oneDriveConfig,
                csomService,
                restService,
                this.configurationResolver,
                graphService,
                internalDocumentDbAccess,
                userStatistics,
                unifiedGroupMicrosoftTeamUrl);
        }

        /// <summary>
        /// This builds the bulk migration API import service. It wires container storage, a retry
        /// executer, a job store, a job manager and a manifest builder around the same shared
        /// services the legacy path uses.
        /// </summary>
        private ISharePointOnlineService CreateMigrationApiService(
            UserConfiguration userConfiguration,
            string unifiedGroupMicrosoftTeamUrl,
            IOneDriveCsom csomService,
            ISharePointAdminService adminService,
            IOneDriveConfig oneDriveConfig,
            IOneDriveRest restService,
            IGraphService graphService,
            IDbAccess internalDocumentDbAccess,
            IUserStatistics userStatistics)
        {
            Logger.Trace("Creating sharePoint migrationApiImportService for domain {0}.", this.configurationResolver.Domain);

            // The choice between the Office 365 provided container and a hosted storage account
            // depends only on the configured storage kind.
            IAzureContainerManager azureContainerManager;
            // The configuration gives the backoff in seconds, and the retry configuration takes
            // milliseconds. For example, 5 seconds becomes 5000.
            var retryBackoffSeconds = this.configurationResolver.Configuration.SharePointOnlineMigrationApiStorageRetryBackoffSeconds;
            // The container manager and the job manager share this one executer, so both use the
            // same retry count and backoff.
            var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(this.configurationResolver.Configuration.SharePointOnlineMigrationApiStorageRetryCount, retryBackoffSeconds * 1000, 10000));

            // With Office 365 storage, containers are obtained through CSOM, so no account name or
            // key is needed.
            if (this.configurationResolver.Configuration.SharePointOnlineMigrationApiStorage == SharePointMigrationApiStorage.Office365)
            {
                azureContainerManager = new AzureContainerOffice365Manager(
                    this.configurationResolver.Configuration,
                    csomService,
                    new AzureServiceWrapperO365(),
                    retryExecuter);
            }
            else
            {
                // Any other storage value uses a blob client built from the resolver's Azure
                // environment, account name, key and retry count.
                var azureServiceWrapper = new AzureServiceWrapper(
                    AzureClientHelper.GetBlobServiceClient(
                        this.configurationResolver.AzureEnvironment,
                        this.configurationResolver.AzureAccountName,
                        this.configurationResolver.AzureAccountKey,
                        this.configurationResolver.RetryCount));

                // The hosted manager is given the node id, so its containers are scoped per node.
                azureContainerManager = new AzureContainerHostedManager(
                    this.configurationResolver.Configuration,
                    userConfiguration.NodeId,
                    azureServiceWrapper,
                    retryExecuter);
            }

            // A separate store holds migration API job records for this import name. CheckSchema
            // runs before the job manager gets it.
            var apiDbAccess = DbAccessFactory.Create(this.configurationResolver.Configuration, typeof(InternalSharePointMigrationApiImportJob), userConfiguration.ImportName, true, true, false);

            apiDbAccess.CheckSchema();

            IMigrationApiJobManager jobManager = new MigrationApiJobManager(
                this.configurationResolver,
                userStatistics,
                azureContainerManager,
                apiDbAccess,
                csomService,
                retryExecuter,
                userConfiguration.ImportName);

            // The manifest builder uses the same container manager as the service. Package size
            // and item limits come from configuration.
            return new MigrationApiImportService(
                userConfiguration,
                adminService,
                oneDriveConfig,
                csomService,
                restService,
                this.configurationResolver,
                graphService,
                internalDocumentDbAccess,
                userStatistics,
                azureContainerManager,
                new MigrationApiManifestBuilder(
                    azureContainerManager,
                    this.configurationResolver.Configuration.SharePointOnlineMigrationApiMaxPackageSize,
                    this.configurationResolver.Configuration.SharePointOnlineMigrationApiMaxPackageItems),
                jobManager,
                unifiedGroupMicrosoftTeamUrl);
        }

        /// <summary>
        /// Creates the one drive importer.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="sharePointOnlineService">The ISharePointOnlineService instance</param>
        /// <returns>
        /// The <see cref="IOneDriveImporter"/> instance
        /// </returns>
        public IOneDriveImporter CreateOneDriveImporter(UserConfiguration user, ISharePointOnlineService sharePointOnlineService)
        {
            Logger.Trace("Creating OneDriveImporter for domain {0}.", this.configurationResolver.Domain);
            // The importer gets null as its last argument.
            return new OneDriveImporter(this.configurationResolver.Configuration, user, sharePointOnlineService, null);
        }

        /// <summary>
        /// Creates the one drive exporter.
        /// </summary>
        /// <param name="userConfiguration">The user configuration.</param>
        /// <param name="userStatistics">The user statistics.</param>
        /// <param name="oneDriveServiceReader">The one drive service reader.</param>
        /// <param name="importMonitor">The import monitor.</param>
        /// <param name="exportBatchManager">The export batch manager.</param>
        /// <param name="failedItemManager">The failed items manager.</param>
        /// <param name="destinationUrl">Specifies a destination Url where items will be exported.</param>
        /// <param name="isPrivateMicrosoftTeamChannel">Whether the MicrosoftTeamChannel is private or public.</param>
        /// <returns>The <see cref="IOneDriveExporter"/> instance.</returns>
        public IOneDriveExporter CreateOneDriveExporter(
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            Microsoft.Interfaces.IOneDriveServiceReader oneDriveServiceReader,
            IImportMonitor importMonitor,
            IExportBatchManager exportBatchManager,
            IFailedItemManager failedItemManager,
            string destinationUrl,
            bool isPrivateMicrosoftTeamChannel)
        {
            // Private team channels can only be exported when a destination URL is given. The
            // exception is thrown before any service is built.
            if (this.IsDestinationUrlRequiredAndNotSet(userConfiguration, destinationUrl, isPrivateMicrosoftTeamChannel))
            {
                throw new MicrosoftGroupTeamException("Private Microsoft Teams channels cannot be exported unless a destination team is given through the destinationUrl parameter.");
            }

            // On the migration API path, one CSOM instance is shared by the export service and the
            // exporter.
            if (this.configurationResolver.IsSharePointMigrationApi)
            {
                var oneDriveCsom = this.CreateOneDriveCsom();

                var exportService = this.CreateMigrationApiExportService(userConfiguration, userStatistics, oneDriveCsom, importMonitor);
                // On both export paths a Graph service is always created, whatever the
                // authentication method.
                IGraphService graphService = this.CreateGraphService();

                return new OneDriveExporter4(oneDriveServiceReader, oneDriveCsom, exportService, importMonitor, userStatistics, this.configurationResolver.Configuration, userConfiguration, exportBatchManager, failedItemManager, graphService, destinationUrl);
            }

            return new OneDriveExporter(this.configurationResolver.Configuration, oneDriveServiceReader, userConfiguration, importMonitor, userStatistics, exportBatchManager, failedItemManager, destinationUrl, this.CreateGraphService());
        }

        /// <summary>
        /// Creates ExportBatchManager.
        /// </summary>
        /// <param name="userConfiguration">The user Configuration.</param>
        /// <param name="maxPackageSize">The maximum package size.</param>
        /// <param name="maxPackageItems">The maximum package items.</param>
        /// <returns>The  MelveVia.Migrate.Migration.Core.IExportBatchManager.</returns>
        public IExportBatchManager CreateExportBatchManager(UserConfiguration userConfiguration, long maxPackageSize, int maxPackageItems)
        {
            // The import name keys the batch state. The size and item limits are passed through
            // without checks.
            return new ExportBatchManager(this.configurationResolver.Configuration, userConfiguration.ImportName, maxPackageSize, maxPackageItems);
        }

        /// <summary>
        /// Creates the Graph service.
        /// </summary>
        /// <returns>The <see cref="IGraphService"/> instance</returns>
        public IGraphService CreateGraphService()
        {
            // The local resolver shadows the field. It is a Graph-specific resolver built from the
            // same configuration and direction.
            var configurationResolver = new GraphConfigurationResolver(this.configurationResolver.Configuration, this.configurationResolver.Direction);

            // Each call returns a new GraphService. No instance is cached.
            return new GraphService(configurationResolver);
        }

        /// <summary>
        /// This is true only when the URL is null or empty, the channel is private, and both the
        /// source and export object types are MicrosoftTeamChannel.
        /// </summary>
        private bool IsDestinationUrlRequiredAndNotSet(UserConfiguration userConfiguration, string destinationUrl, bool isPrivateMicrosoftTeamChannel)
        {
            return string.IsNullOrEmpty(destinationUrl) & isPrivateMicrosoftTeamChannel && userConfiguration.ObjectType == UserType.MicrosoftTeamChannel && userConfiguration.ExportObjectType == UserType.MicrosoftTeamChannel;
        }

        /// <summary>
        /// Creates the ONEDRIVE admin service.
        /// </summary>
        /// <param name="forceCheckSiteGlobalAdministrator">Flag of checking site global administrator.</param>
        /// <returns>
        /// The <see cref="ISharePointAdminService"/> instance.
        /// </returns>
        public ISharePointAdminService CreateOneDriveAdminService(bool forceCheckSiteGlobalAdministrator = false)
        {
            Logger.Trace("Creating OneDriveService for domain {0}.", this.configurationResolver.Domain);

            // On-premise SharePoint gets an admin service without Graph. Online gets one that also
            // holds a Graph service.
            if (this.configurationResolver.IsSharePointOnPremise)
            {
                return new SharePointOnPremiseAdminService(this.configurationResolver.Configuration, new OneDriveCsomService(this.configurationResolver));
            }
            else
            {
                return new SharePointOnlineAdminService(new OneDriveCsomService(this.configurationResolver), this.configurationResolver, this.CreateGraphService());
            }
        }

        /// <summary>
        /// Creates the ONEDRIVE CSOM.
        /// </summary>
        /// <returns>
        /// The <see cref="IOneDriveCsom"/> instance.
        /// </returns>
        public IOneDriveCsom CreateOneDriveCsom()
        {
            // Each call returns a new CSOM service. Callers that need a shared instance must keep
            // the one they get.
            return new OneDriveCsomService(this.configurationResolver);
        }

        /// <summary>
        /// Creates the ONEDRIVE REST.
        /// </summary>
        /// <returns>
        /// The <see cref="IOneDriveRest"/> instance.
        /// </returns>
        public IOneDriveRest CreateOneDriveRest()
        {
            return new OneDriveRestClient(this.configurationResolver);
        }

        /// <summary>
        /// Creates the SharePoint Online config.
        /// </summary>
        /// <param name="domainName">The target domain name.</param>
        /// <param name="userName">The target user name.</param>
        /// <param name="isSitesMigration">If true then ignora personal site labeling.</param>
        /// <returns>
        /// The <see cref="IOneDriveConfig"/> instance.
        /// </returns>
        public IOneDriveConfig CreateOneDriveConfig(string domainName, string userName, bool isSitesMigration)
        {
            Logger.Trace("Creating OneDriveConfig with domainName {0} and username {1} for isSiteMigration: {2}.", domainName, userName, isSitesMigration);
            // isSitesMigration is forwarded so the config can skip personal site labeling for site
            // migrations.
            var oneDriveConfig = new OneDriveConfig(domainName, userName, isSitesMigration);
            // The whole config object is logged through its string form.
            Logger.Trace("OneDriveConfig is {0}.", oneDriveConfig);

            return oneDriveConfig;
        }

        /// <summary>
        /// Creates the O365 group importer.
        /// </summary>
        /// <param name="userConfiguration">The user configuration.</param>
        /// <param name="statistics">The statistics.</param>
        /// <param name="monitor">The monitor.</param>
        /// <returns>The <see cref="IO365GroupImporter"/> instance.</returns>
        public IO365GroupImporter CreateO365GroupImporter(UserConfiguration userConfiguration, IUserStatistics statistics, IImportMonitor monitor)
        {
            Logger.Trace("Creating O365ProFinImporter for user {0}, admin account {1}", userConfiguration.ImportName, this.configurationResolver.AdminUserName);
            // The Graph resolver is built fresh here instead of reusing CreateGraphService, and a
            // new CSOM instance is created for the importer.
            return new TeamsGroupImporter(new GraphConfigurationResolver(this.configurationResolver.Configuration, this.configurationResolver.Direction), statistics, userConfiguration, this.CreateOneDriveCsom(), this.configurationResolver.SharePointUrl, monitor);
        }

        /// <summary>
        /// Creates the graph group service.
        /// </summary>
        /// <returns>The <see cref="IGraphGroupService"/> instance.</returns>
        public IGraphGroupService CreateGraphGroupService()
        {
            return new GraphGroupService(this.configurationResolver.Configuration);
        }

        /// <summary>
        /// Creates the o365 group exporter helper.
        /// </summary>
        /// <returns>
        /// Returns an instance of MelveVia.Migrate.Migration.Microsoft.Interfaces.IO365GroupsExporterHelper.
        /// </returns>
        public IO365GroupsExporterHelper CreateO365GroupExporterHelper()
        {
            Logger.Trace("Creating OneDriveExporter");

            return new O365GroupExporterHelper(this.configurationResolver.Configuration);
        }

        /// <summary>
        /// Creates the one drive service reader.
        /// </summary>
        /// <param name="configuration">Melvevia configuration.</param>
        /// <param name="importName">Import name.</param>
        /// <param name="userIdExport">User ID to export.</param>
        /// <param name="forceCheckSiteGlobalAdministrator">Value to force check site administrator login.</param>
        /// <param name="isSiteMigration">Indicates if it's a site migration.</param>
        /// <returns>One Drive service reader instance created.</returns>
        public Microsoft.Interfaces.IOneDriveServiceReader CreateOneDriveServiceReader(Configuration configuration, string importName, string userIdExport, bool forceCheckSiteGlobalAdministrator, bool isSiteMigration)
        {
            // The reader works on the export side: admin name, domain and admin URL all come from
            // the export settings of the given configuration, not from the resolver.
            Logger.Debug("Creating OneDriveServiceReader");
            var adminService = this.CreateOneDriveAdminService();
            // The admin URL is resolved from the export domain, the hybrid flag and the explicit
            // admin URL.
            var oneDriveServiceReader = new OneDriveServiceReader(configuration, adminService, configuration.ExchangeWsAdminNameExport, configuration.ExchangeWsDomainNameExport, OneDriveHelper.GetCheckSharePointAdminUrl(configuration.ExchangeWsDomainNameExport, configuration.SharePointHybridExport, configuration.SharePointAdminUrlExport), false, importName, userIdExport);
            var oneDriveConfig = this.CreateOneDriveConfig(configuration.ExchangeWsDomainNameExport, userIdExport, isSiteMigration);
            // SetUp must run before the reader is returned. Callers get a reader that is already
            // configured.
            oneDriveServiceReader.SetUp(isSiteMigration, oneDriveConfig, false);
            return oneDriveServiceReader;
        }

        /// <summary>
        /// Creates the Migration API Export service.
        /// </summary>
        /// <param name="userConfiguration">User configuration representing import profile.</param>
        /// <param name="userStatistics">User Statistics.</param>
        /// <param name="oneDriveCsom">The OneDfriveCsom instance.</param>
        /// <param name="importMonitor">The monitor.</param>
        /// <returns>Returns IMigrationApiExportService instance created.</returns>
        public IMigrationApiExportService CreateMigrationApiExportService(UserConfiguration userConfiguration, IUserStatistics userStatistics, IOneDriveCsom oneDriveCsom, IImportMonitor importMonitor)
        {
            // The retry count comes from SharePointOnlineMigrationApiStorageRetryCount. The second
            // argument is SharePointOnlineMigrationApiStorageRetryCountExport multiplied by 1000.
            var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(this.configurationResolver.Configuration.SharePointOnlineMigrationApiStorageRetryCount, this.configurationResolver.Configuration.SharePointOnlineMigrationApiStorageRetryCountExport * 1000, 10000));

            // Export always uses the hosted blob client, whatever storage kind is configured for
            // import.
            var azurestorage = new AzureServiceWrapper(AzureClientHelper.GetBlobServiceClient(
                this.configurationResolver.AzureEnvironment,
                this.configurationResolver.AzureAccountName,
                this.configurationResolver.AzureAccountKey,
                this.configurationResolver.RetryCount));
            // The fourth argument is true only when the exported object type is OneDrive.
            var manifestreader = new ManifestReaderExport(this.configurationResolver.Configuration, oneDriveCsom, userConfiguration.ImportName, userConfiguration.ObjectType == UserType.OneDrive, true);

            return new MigrationApiExportService(
                manifestReader: manifestreader,
                azureServiceWrapper: azurestorage,
                oneDriveCsom,
                this.configurationResolver.Configuration,
                userConfiguration.NodeId,
                retryExecuter,
                userConfiguration.ImportName,
                true,
                userStatistics: userStatistics);
        }

        /// <summary>
        /// Removes the migration api export container used by the Hosted Azure Blob storage.
        /// </summary>
        /// <param name="nodeId">The node identificator.</param>
        public void DeleteMigrationApiExportContainer(string nodeId)
        {
            // Only MelveVia-hosted storage has an export container to remove. For any other
            // storage kind this returns without touching storage.
            if (this.configurationResolver.Configuration.SharePointOnlineMigrationApiStorage != SharePointMigrationApiStorage.MelveVia)
            {
                Logger.Debug("Ignoring migrationApi export container deletion for nodeId {0} due Configuration.SharePointOnlineMigrationApiStorage is set to {1}.", nodeId, this.configurationResolver.Configuration.SharePointOnlineMigrationApiStorage);
                return;
            }

            var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(this.configurationResolver.Configuration.SharePointOnlineMigrationApiStorageRetryCount, this.configurationResolver.Configuration.SharePointOnlineMigrationApiStorageRetryCountExport * 1000, 10000));

            var azurestorage = new AzureServiceWrapper(AzureClientHelper.GetBlobServiceClient(
                this.configurationResolver.AzureEnvironment,
                this.configurationResolver.AzureAccountName,
                this.configurationResolver.AzureAccountKey,
                this.configurationResolver.RetryCount));

            // The container is identified by node id, so only this node's export container is
            // targeted.
            MigrationApiExportContainer.Delete(azurestorage.CloudBlobClientWrapper, retryExecuter, nodeId);
        }
    }
}
