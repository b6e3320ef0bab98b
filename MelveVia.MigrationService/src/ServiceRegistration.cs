using MelveVia.Grpc.Clients.Factories;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Clients.Utils;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Services.Factories;
using MelveVia.Grpc.Services.Interfaces;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Amazon;
using MelveVia.Migrate.Migration.Azure;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Report;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics;
using MelveVia.Migrate.Migration.Core.FailedItems;
using MelveVia.Migrate.Migration.Core.Groups;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.LicenseV2;
using MelveVia.Migrate.Migration.Core.LinkParser;
using MelveVia.Migrate.Migration.Core.MetricsLogging;
using MelveVia.Migrate.Migration.Core.MetricsLogging.ProcessMetrics;
using MelveVia.Migrate.Migration.Core.MetricsLogging.RedisMetrics;
using MelveVia.Migrate.Migration.Core.MigrationStats;
using MelveVia.Migrate.Migration.Core.MigrationStats.Interfaces;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using MelveVia.Migrate.Migration.Core.PowerShell;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Migrate.Migration.Core.TotalStats;
using MelveVia.Migrate.Migration.Core.Windows;
using MelveVia.Migrate.Migration.Core.Windows.StorageLocationManager;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.ExchangeWS.Credentials;
using MelveVia.Migrate.Migration.ExchangeWS.PowerShell;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.MigrationProcess.Groups;
using MelveVia.Migrate.Migration.PowerShell;
using MelveVia.Migrate.Migration.PowerShell.Exchange;
using MelveVia.Migrate.Migration.Report;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using NLog.Config;
using NLog.Extensions.Logging;
using NLog.Targets;
using ObbeNo.Common;
using ObbeNo.Common.EncryptionManager;
#if NOT_YET_BUILT
using ObbeNo.Common.Interfaces;
#endif
using ObbeNo.Common.Notification;
using ObbeNo.Common.User;
using ObbeNo.Common.Utils;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.DbManager.Postgre;
using ObbeNo.DataAccess.DbManager.Interfaces;
using ObbeNo.DataAccess.PostgreRepositories;
using ObbeNo.DataAccess.PostgreRepositories.DomainStatistics;
using ObbeNo.DataAccess.Repositories;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain;
using ObbeNo.Domain.Audit;
#if NOT_YET_BUILT
using ObbeNo.Domain.BatchConfigSettingsHashing;
using ObbeNo.Domain.CloudStorageLogs;
#endif
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.CoExistence;
using ObbeNo.Domain.Crypto;
#if NOT_YET_BUILT
using ObbeNo.Domain.Dependencies;
#endif
using ObbeNo.Domain.EmailNotifications;
#if NOT_YET_BUILT
using ObbeNo.Domain.Flamingo;
#endif
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.Jwt;
using ObbeNo.Domain.LargeFileUpload;
using ObbeNo.Domain.License;
using ObbeNo.Domain.MigrationReadiness;
using ObbeNo.Domain.MigrationReadiness.DomainItems;
using ObbeNo.Domain.Notification;
#if NOT_YET_BUILT
using ObbeNo.Domain.Results;
#endif
using ObbeNo.Domain.Settings;
using ObbeNo.Domain.TotalStatistics;
using ObbeNo.Domain.PrimaryServiceRegistry;
using ObbeNo.Domain.Utils;
using ObbeNo.Domain.VolumeSizeValidator;
using ObbeNo.Localization;
using ObbeNo.MasterService;
using ObbeNo.MasterService.CoExistence;
#if NOT_YET_BUILT
using ObbeNo.MasterService.Dependencies;
#endif
using ObbeNo.MasterService.EmailNotifications;
using ObbeNo.MasterService.EnvironmentScan;
using ObbeNo.MasterService.Events;
using ObbeNo.MasterService.MigrationReadiness;
using ObbeNo.MasterService.MigrationHistory;
using ObbeNo.MasterService.Report;
#if NOT_YET_BUILT
using ObbeNo.MasterService.RedisHeartbeat;
#endif
using ObbeNo.MasterService.ScheduleMigration;
using ObbeNo.MasterService.ServiceSettings;
#if NOT_YET_BUILT
using ObbeNo.MasterService.Utils;
#endif
using ObbeNo.MigrationInterface;
using ObbeNo.MigrationInterface.Grpc;
#if NOT_YET_BUILT
using ObbeNo.MigrationService.Common.Dependencies;
#endif
using ObbeNo.ResultsProvider;
using ObbeNo.SlaveService;
using ObbeNo.TestConnectionService;
using ObbeNo.ToolsService;
using ObbeNo.ToolsService.DomainItems;
using RestSharp;
using System;
#if NOT_YET_BUILT
using ICommonDependencies = ObbeNo.MigrationService.Common.Dependencies.ICommonDependencies;
using CommonDependencies = ObbeNo.MigrationService.Common.Dependencies.CommonDependencies;
#endif

/// <summary>
/// Builds the service's dependency graph. Almost everything is registered as a singleton, so one
/// instance is shared for the whole life of the process. Types that keep per-call state must not be
/// added here as singletons without care.
/// </summary>
internal static class ServiceRegistration
{
    /// <summary>
    /// Must run before the provider is built. The database check below throws on an unsupported
    /// provider, so a bad setting stops startup here instead of at first use.
    /// </summary>
    public static void RegisterServices(
        ConfigurationManager configuration,
        IServiceCollection services)
    {
        // Both arguments are used throughout. Failing early gives a clear argument error rather
        // than a null dereference part way through registration.
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(services, nameof(services));

        // Runs first, so any later registration here of the same service type wins when a single
        // instance is resolved.
#if NOT_YET_BUILT
        services.RegisterMigrationServiceMapping();
#endif

#if NOT_YET_BUILT
        services.AddSingleton<IMigrationHistoryAllocator, MigrationHistoryAllocator>();
#endif
        services.AddSingleton<IRetryExecuter, RetryExecuter>();
        services.AddSingleton<IStorageLocationManager, WindowsStorageLocationManager>();
        services.AddSingleton<IUserInfoProvider, UserInfoProvider>();
        services.AddSingleton<IPrimaryMigrationService, PrimaryMigrationService>();
        services.AddSingleton<IEventsPublisher, EventsPublisher>();
        services.AddSingleton<IEventsSubscriber, EventsSubscriber>();
        services.AddSingleton<IToolsService, ToolsService>();
        services.AddSingleton<SecondaryMigrationService>();
        // The concrete type is registered once, and both interfaces forward to it. That way
        // ISecondaryMigrationService and ISecondaryService resolve to the same instance.
        // Registering each interface with its own implementation type would create two separate
        // objects with separate state.
        services.AddSingleton<ISecondaryMigrationService>(
            static serviceProvider => serviceProvider.GetRequiredService<SecondaryMigrationService>());
        services.AddSingleton<ISecondaryService>(
            static serviceProvider => serviceProvider.GetRequiredService<SecondaryMigrationService>());
        services.AddSingleton<ITestConnectionService, TestConnectionService>();
        services.AddSingleton<IEmailNotificationsService, EmailNotificationsService>();
#if NOT_YET_BUILT
        services.AddSingleton<IToolsDependencies, ToolsDependencies>();
        services.AddSingleton<IMigrationItemsProvider, MigrationItemsProvider>();
        services.AddSingleton<ITestConnectionDependencies, TestConnectionDependencies>();
#endif
        services.AddSingleton<IConfigurationFilesManager, ConfigurationFilesManager>();
        services.AddSingleton<ILicenseManager, LicenseManager>();
#if NOT_YET_BUILT
        services.AddSingleton<IResultsManager, ResultsManager>();
#endif
#if NOT_YET_BUILT // its INotifier (ServiceNotifier) is in no file, and nothing in the service resolves INotificationManager
        services.AddSingleton<INotificationManager, NotificationManager>();
#endif
#if NOT_YET_BUILT
        services.AddSingleton<IDataAccessDependencies, DataAccessDependencies>();
        services.AddSingleton<IConfigurationHelper, ConfigurationHelper>();
#endif
        services.AddSingleton<IConnectionConfigurationHelper, ConnectionConfigurationHelper>();
        services.AddSingleton<IConfigurationPreprocessor, ConfigurationPreprocessor>();
        services.AddSingleton<IEmailNotificationsManager, EmailNotificationsManager>();
#if NOT_YET_BUILT
        services.AddSingleton<IVolumeSizeValidator, VolumeSizeValidator>();
#endif
        services.AddSingleton<IVolumeCapRequester, VolumeCapRequester>();
        services.AddSingleton<IOfficeCoExistenceUtils, OfficeCoExistenceUtils>();
        services.AddSingleton<ICacheProvider, MemoryCacheProvider>();
        services.AddSingleton<ICacheManager, CacheManager>();
        services.AddSingleton<IHtmlMailReportWriter, HtmlMailReportWriter>();
        services.AddSingleton<ICsvMailReportWriter, CsvMailReportWriter>();
        services.AddSingleton<ILocalizationProvider, ResourceLocalizationProvider>();
#if NOT_YET_BUILT
        services.AddSingleton<IMigrationDependencies, MigrationDependencies>();
#endif
        services.AddSingleton<ILargeFileUploadManager, LargeFileUploadManager>();
#if NOT_YET_BUILT
        services.AddSingleton<ILargeFileUploadProcessor, LargeFileUploadProcessor>();
#endif
        services.AddSingleton<IVaultSemaphorePostgreSqlHelper, VaultSemaphorePostgreSqlHelper>();
        services.AddSingleton<ILargeFileUploadRepository, LargeFileUploadRepository>();
        services.AddSingleton<IMigrationBalancer, MigrationBalancer>();
#if NOT_YET_BUILT
        services.AddSingleton<IMigrationAggregationManager, MigrationAggregationManager>();
        services.AddSingleton<ISlaveServicesController, SlaveServicesController>();
        // This instance is built directly and captured by the lambda below. It is not the
        // IRepositoryFactory singleton registered in _RegisterPostgreServices, so the precheck
        // gets its own factory instance. It is also Postgre-specific and is created before the
        // database provider check runs.
        var repositoryFactory = new RepositoryFactoryPostgre();
        // A factory lambda is needed because the constructor takes delegates, which the container
        // cannot supply. The lambda's Configuration parameter is the value passed on each call,
        // not the ConfigurationManager given to RegisterServices. The first delegate opens
        // in-memory, writable access for UserStatistics with isSource false. The second does the
        // same for InternalDocumentRecord with isSource true.
#if NOT_YET_BUILT
        services.AddSingleton<ILinkParserMappingPrecheck>(serviceProvider =>
#endif
            new LinkParserMappingPrecheck(repositoryFactory.BuildIInternalDocumentMappingRepository,
                (Configuration configuration) => DbAccessFactory.Create(
                    configuration,
                    typeof(UserStatistics),
                    isSource: false,
                    isInMemory: true,
                    isReadOnly: false),
                (Configuration configuration) => DbAccessFactory.Create(
                    configuration,
                    typeof(InternalDocumentRecord),
                    isSource: true,
                    isInMemory: true,
                    isReadOnly: false)));
#endif
        services.AddSingleton<IMigrationSlavesManager, MigrationSlavesManager>();
        services.AddSingleton<IOverallMigrationsState, OverallMigrationsState>();
        services.AddSingleton<IPrimaryServiceGuard, PrimaryServiceGuard>();
        services.AddSingleton<IScheduleMigrationManager, ScheduleMigrationManager>();
#if NOT_YET_BUILT
        services.AddSingleton<IMasterServiceDependencies, MasterServiceDependencies>();
        services.AddSingleton<IMasterEventsManager, MasterEventsManager>();
        services.AddSingleton<IEmailNotificationsMonitor, EmailNotificationsMonitor>();
#endif
        services.AddSingleton<IEmailBuilder, EmailBuilder>();
        services.AddSingleton<IEmailSender, EmailSender>();
        services.AddSingleton<IReportManager, ReportManager>();
        services.AddSingleton<IOfficeCoExistenceService, OfficeCoExistenceService>();
#if NOT_YET_BUILT
        services.AddSingleton<ICloudStorageConfigurationFilesWatcher, CloudStorageConfigurationFilesWatcher>();
        services.AddSingleton<ICommonDependencies, CommonDependencies>();
#endif
        services.AddSingleton<IResultsService, ResultsService>();
        services.AddSingleton<IEnvironmentScanService, EnvironmentScanService>();
#if NOT_YET_BUILT
        services.AddSingleton<ICloudStorageTraceFilesWatcher, CloudStorageTraceFilesWatcher>();
        services.AddSingleton<ICloudStorageFilesDispatcher, CloudStorageFilesDispatcher>();
        services.AddSingleton<ICloudHostNameResolver, CloudHostNameResolver>();
#endif
        // Binds the section whose key equals the type name. Renaming the class silently changes
        // the key looked up. A missing section leaves the options with their default values
        // instead of failing.
#if NOT_YET_BUILT
        services.Configure<CloudStorageConfiguration>(
            configuration.GetSection(nameof(CloudStorageConfiguration)));
        services.Configure<FlamingoConfiguration>(
            configuration.GetSection(nameof(FlamingoConfiguration)));
#endif
        // Transient, so every resolution gets a new RestClient. A singleton that takes IRestClient
        // in its constructor still holds just one instance for its lifetime.
        services.AddTransient<IRestClient, RestClient>();

        services.AddSingleton<IPowerShellFunctionExecutor, PowerShellFunctionExecutor>();
        services.AddSingleton<IDataDispatcher, DataDispatcher>();
#if NOT_YET_BUILT
        services.AddSingleton<IConfigurationProvider, ConfigurationProvider>();
        services.AddSingleton<IBatchConfigSettingsHasher, BatchConfigSettingsHasher>();
#endif

        services.AddSingleton<IExchangePowershellUtil, ExchangePowershellUtil>();
        services.AddSingleton<IMigrationHistoryWorkerManager, MigrationHistoryWorkerManager>();
        services.AddSingleton<IMigrationHistoryExporter, MigrationHistoryExporter>();
        services.AddSingleton<ISharedFolderOwnerRecognizerFactory, SharedFolderOwnerRecognizerFactory>();

#if NOT_YET_BUILT
        services.AddSingleton<IMigrationUtil, MigrationUtil>();
        services.AddSingleton<IWindowUpdatesLogManager, WindowUpdatesLogManager>();
#endif
        services.AddSingleton<IMigrationReadinessScanService, MigrationReadinessScanService>();
        services.AddSingleton<IReadinessScannerFactory, ReadinessScannerFactory>();

        services.AddSingleton<IGroupExporterHelperFactory, GroupExporterHelperFactory>();
        services.AddSingleton<IDomainItemsCollectorFactory, DomainItemsCollectorFactory>();
        services.AddSingleton<IPowerShellExecuterFactory, ExchangePowerShellExecuterFactory>();
        services.AddSingleton<IEnvironmentScanReportGeneratorFactory, EnvironmentScanReportGeneratorFactory>();
        services.AddSingleton<IEnvironmentStatisticsAggregatorFactory, EnvironmentStatisticsAggregatorFactory>();
        services.AddSingleton<IHtmlFileReportWriterFactory, HtmlFileReportWriterFactory>();

        services.AddSingleton<IDbAccessCreator, DbAccessCreator>();
        // The full name selects the interface from the OAuth.Microsoft namespace. Shortening it
        // may bind a different type with the same simple name from the imported namespaces.
        services.AddSingleton<
            MelveVia.Migrate.Migration.Core.OAuth.Microsoft.IMicrosoftTokenManagerFactory,
            MicrosoftTokenManagerFactory>();
        services.AddSingleton<IOAuthTokenGenerator, OAuthTokenGenerator>();
        services.AddSingleton<IMicrosoftGraphTokenProvider, MicrosoftGraphTokenProvider>();
        services.AddSingleton<IAzureStorageBlobContainerProviderFactory, AzureStorageBlobContainerProviderFactory>();
        services.AddSingleton<IServiceJwtProvider, ServiceJwtProvider>();
        services.AddSingleton<IGrpcClientsFactory, GrpcClientsFactory>();
        services.AddSingleton<IGrpcServicesFactory, GrpcServicesFactory>();
#if NOT_YET_BUILT
        services.AddSingleton<INotifier, ServiceNotifier>();
#endif
        services.AddSingleton<ILogProviderFactory, LogProviderFactory>();
        services.AddSingleton<IFailedItemManager, FailedItemManager>();
        services.AddSingleton<IServerLicenseVerifier, ServerLicenseVerifier>();
        services.AddSingleton<IItemResultSaveStrategy, ItemResultSaveStrategy>();
        services.AddSingleton<IAmazonSecretsProvider, AmazonDefaultSecretsProvider>();
        services.AddSingleton<IConnectionEncryption, ConnectionEncryption>();
        services.AddSingleton<ITotalStatisticsFactory, TotalStatisticsFactory>();
        services.AddSingleton<IUserTotalStatisticsDispatcherFactory, UserTotalStatisticsDispatcherFactory>();
        services.AddSingleton<IStatisticsManager, StatisticsManager>();
        services.AddSingleton<IAuditManager, AuditManager>();
        services.AddSingleton<IFeaturesConfiguration, FeaturesConfiguration>();

        services.AddSingleton<IConnectionStringProvider, ConnectionStringProvider>();
#if NOT_YET_BUILT
        services.AddSingleton<IPlatformConnectionFilesManager, PlatformConnectionFilesManager>();
#endif
        services.AddSingleton<IFailedItemSynchronizer, FailedItemSynchronizer>();
#if NOT_YET_BUILT
        services.AddSingleton<IRedisHeartbeatService, RedisHeartbeatService>();
#endif
        services.AddSingleton<IMigrationResultRepository, MigrationResultHddRepository>();
        services.AddSingleton<IFailedItemsProvider, FailedItemsProvider>();
        services.AddSingleton<ICryptoManager, CryptoManager>();
        services.AddSingleton<IServiceSettingsManager, ServiceSettingsManager>();
        services.AddSingleton<IServiceSettingsResolver, ServiceSettingsResolver>();
        services.AddSingleton<IServiceSettingsDefaultsCache, ServiceSettingsDefaultsCache>();

        // The provider is read from ConfigurationDatabaseProvider, not from the configuration
        // argument. The ConnectionStringProvider built here is a separate instance from the
        // IConnectionStringProvider singleton. It is created only to supply the connection string
        // to the DbContext options below.
        var databaseProvider = ConfigurationDatabaseProvider.GetDatabaseProvider();
        var connectionStringProvider = new ConnectionStringProvider(configuration);
        // Only Postgre is accepted. Any other value throws NotSupportedException, so startup fails
        // rather than running without a database. This happens after most services are registered
        // but before any database-specific registration.
        if (databaseProvider != DatabaseProvider.Postgre)
        {
            throw new NotSupportedException($"Database type: {databaseProvider} is not supported");
        }

        // Pooled factory: AppDbContext instances are reset and reused from a pool, so a context
        // must not be kept after use or carry custom state between uses. The connection string is
        // read once, at registration time. A later change to it takes effect only after a restart.
        services.AddPooledDbContextFactory<AppDbContext>(
            options => options.UseNpgsql(connectionStringProvider.GetConnectionString()));
        // Registered only after the provider check, so these Postgre repositories are never wired
        // for another database.
        _RegisterPostgreServices(services);

        // Each options type binds to the section with its own name. A missing or misspelled
        // section yields default values without an error.
        services.Configure<FeatureSettings>(configuration.GetSection(nameof(FeatureSettings)));
        services.Configure<NotificationConfiguration>(configuration.GetSection(nameof(NotificationConfiguration)));
        services.Configure<ServiceConfig>(configuration.GetSection(nameof(ServiceConfig)));
        services.Configure<GrpcServicePortsConfig>(configuration.GetSection(nameof(GrpcServicePortsConfig)));
        services.Configure<GrpcServiceRetryConfig>(configuration.GetSection(nameof(GrpcServiceRetryConfig)));
        services.Configure<ServiceAuthConfig>(configuration.GetSection(nameof(ServiceAuthConfig)));

        services.AddSingleton<IRedisMetricsFetcher, RedisMetricsFetcher>();
        services.AddSingleton<IProcessRamUsageProvider, ProcessRamUsageProvider>();
        services.AddSingleton<IMetricsLogger, MetricsLogger>();
        services.AddSingleton<IPeriodicMetricsScheduler, PeriodicMetricsScheduler>();

        // Keyed registration: this provider is resolved only with the
        // AppMetadataType.ObbeNoToken key, not through a plain IJwtSecretProvider request.
        // ActivatorUtilities passes the key and InstanceIdSource.AppMetadata as explicit
        // constructor arguments and resolves the remaining parameters from the container. The
        // lambda is static, so it captures no outer state, and it ignores the key argument it is
        // given.
        services.AddKeyedSingleton<IJwtSecretProvider, JwtSecretProvider>(
            AppMetadataType.ObbeNoToken,
            static (serviceProvider, _) =>
                ActivatorUtilities.CreateInstance<JwtSecretProvider>(serviceProvider,
                    AppMetadataType.ObbeNoToken, InstanceIdSource.AppMetadata));
    }

    /// <summary>
    /// Registers the Postgre implementation of each repository and database manager. It is called
    /// only after the provider check in RegisterServices. Each interface is registered once here,
    /// so adding a second implementation of the same interface would change which one a single
    /// resolution returns.
    /// </summary>
    private static void _RegisterPostgreServices(IServiceCollection services)
    {
        services.AddSingleton<IConnectionFactory, PostgreConnectionFactory>();
        services.AddSingleton<IConfigurationRepository, ConfigurationRepositoryPostgre>();
        services.AddSingleton<IMigrationProcessRepository, MigrationProcessRepositoryPostgre>();
        services.AddSingleton<IMigrationHistoryRepository, MigrationHistoryRepositoryPostgre>();
        services.AddSingleton<IGoogleCacheRepository, GoogleCacheRepositoryPostgre>();
        services.AddSingleton<ICentralisedObjectCacheRepository, CentralisedObjectCacheRepositoryPostgre>();
        services.AddSingleton<IStatisticMigrationRepository, StatisticMigrationRepositoryPostgre>();
        services.AddSingleton<IArchiveStatisticMigrationRepository, ArchiveStatisticMigrationRepositoryPostgre>();
        services.AddSingleton<IAuditRepository, AuditRepositoryPostgre>();
        services.AddSingleton<IMigrationProcessInternalRepository, MigrationProcessInternalRepositoryPostgre>();
        services.AddSingleton<ILogRepository, LogRepositoryPostgre>();
        services.AddSingleton<IProjectRepository, ProjectRepositoryPostgre>();
        services.AddSingleton<IStatisticsAggregatorRepository, StatisticsAggregatorRepositoryPostgre>();
        services.AddSingleton<IConfigurationFileRepository, ConfigurationFileRepositoryPostgre>();
        services.AddSingleton<IMigrationItemRepository, MigrationItemRepositoryPostgre>();
        services.AddSingleton<INotificationRepository, NotificationRepositoryPostgre>();
        services.AddSingleton<IMasterRegistryRepository, MasterRegistryRepositoryPostgre>();
        services.AddSingleton<ICustomerRepository, CustomerRepositoryPostgre>();
        services.AddSingleton<IMigrationSchedulingRepository, MigrationSchedulingRepositoryPostgre>();
        services.AddSingleton<IEmailNotificationsRepository, EmailNotificationsRepositoryPostgre>();
        services.AddSingleton<IMasterStateRepository, MasterStateRepositoryPostgre>();
        services.AddSingleton<IConfigurationReportRepository, ConfigurationReportRepositoryPostgre>();
        services.AddSingleton<IUserMigrationTimeRepository, UserMigrationTimeRepositoryPostgre>();
        services.AddSingleton<IDomainStatisticsRepository, DomainStatisticsRepositoryPostgre>();
        services.AddSingleton<IMigrationTimeRepository, MigrationTimeRepositoryPostgre>();
        services.AddSingleton<IMicrosoftGraphCacheRepository, MicrosoftGraphCacheRepositoryPostgre>();
        services.AddSingleton<IDomainStatisticsSqlDbManager, DomainStatisticsSqlDbManagerPostgre>();
        services.AddSingleton<IPlatformConnectionFileRepository, PlatformConnectionFileRepositoryPostgre>();
        services.AddSingleton<IPlatformConnectionRepository, PlatformConnectionRepositoryPostgre>();
        services.AddSingleton<IAvailableHostedPlatformRepository, AvailableHostedPlatformRepositoryPostgre>();
        services.AddSingleton<IProjectConnectionRepository, ProjectConnectionRepositoryPostgre>();
        // This is the container's repository factory. The precheck registered above uses its own
        // separately constructed instance instead.
        services.AddSingleton<IRepositoryFactory, RepositoryFactoryPostgre>();
        services.AddSingleton<IMigrationReadinessRepository, MigrationReadinessRepositoryPostgre>();
        services.AddSingleton<IDropboxCacheRepository, DropboxCacheRepositoryPostgre>();
        services.AddSingleton<IBoxCacheRepository, BoxCacheRepositoryPostgre>();
        services.AddSingleton<IOfficeCoExistenceRepository, OfficeCoExistenceRepositoryPostgre>();
        services.AddSingleton<IEnvironmentScanRepository, EnvironmentScanRepositoryPostgre>();
        services.AddSingleton<IDomainSqlDbManager, DomainSqlDbManagerPostgre>();
        services.AddSingleton<IConfigurationDbManager, ConfigurationDbManagerPostgre>();
        services.AddSingleton<IMigrationServicesRepository, MigrationServicesRepositoryPostgre>();
        services.AddSingleton<IServiceSettingsRepository, ServiceSettingsRepositoryPostgre>();
        services.AddSingleton<IAppMetadataRepository, AppMetadataRepositoryPostgre>();
        services.AddSingleton<ICryptoManagerRepository, CryptoManagerRepositoryPostgre>();
        services.AddSingleton<IIdleConnectionRepository, PostgreIdleConnectionRepository>();
        services.AddSingleton<IUserRepository, ServiceUserRepositoryPostgre>();
    }
}
