/*
 * Builds the worker's dependency-injection setup: a fresh ServiceCollection gets HTTP client
 * support, the mapper registrations from RegisterMigrationWorkerMapping, and the worker's
 * singleton and transient services. The collection is returned unbuilt, so the caller creates the
 * provider, and no registered type is constructed here except ConfigurationProvider. WorkerOptions
 * reaches the services in two ways. ConfigurationProvider gets it right away.
 * FeaturesConfiguration and ParallelMigrationController read it through factory lambdas that run
 * only on first resolution.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Common.DI.MaaS;
using MelveVia.Migrate.Migration.Amazon;
using MelveVia.Migrate.Migration.Azure;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.ConfigProvider;
using MelveVia.Migrate.Migration.Core.DestinationFolderProcessor;
using MelveVia.Migrate.Migration.Core.FailedItems;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.LicenseV2;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Core.MetricsLogging;
using MelveVia.Migrate.Migration.Core.MetricsLogging.ProcessMetrics;
using MelveVia.Migrate.Migration.Core.MetricsLogging.RedisMetrics;
using MelveVia.Migrate.Migration.Core.MigrationStats;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using MelveVia.Migrate.Migration.Core.ParallelMigration;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Migrate.Migration.Core.Storage;
using MelveVia.Migrate.Migration.Core.Utils;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.Auth;
using MelveVia.Migrate.Migration.Google.Coop;
using MelveVia.Migrate.Migration.Google.OrphanedDocuments;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.Common.Utils;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Utils
{
    public static class DIRegistration
    {
        public static IServiceCollection Build(WorkerOptions workerOptions)
        {
            // The options are checked first because the factory lambdas below capture
            // workerOptions and read it only when first resolved, so a null would otherwise
            // surface far from this call.
            ThrowIf.Argument.IsNull(workerOptions, nameof(workerOptions));

            var services = new ServiceCollection();

            // Add HttpClient support
            services.AddHttpClient();

            services.RegisterMigrationWorkerMapping();

            //DI Singleton services:
            services.AddSingleton<IMigrationHistoryWorkerManager, MigrationHistoryWorkerManager>();

            services.AddSingleton<IItemResultSaveStrategy, ItemResultSaveStrategy>();

            services.AddSingleton<IGoogleAccessTokenRequester, CertificateBasedGoogleAccessTokenRequester>();

            services.AddSingleton<ICoopDestinationUserResolver, CoopDestinationUserResolver>();

            services.AddSingleton<IRetryExecuterConfiguration, RetryExecuterConfiguration>();

            // A factory is used so RetryExecuterBase receives the singleton
            // IRetryExecuterConfiguration registered above. Registration order does not matter
            // here, since the lookup happens at resolve time, not here.
            services.AddSingleton<IRetryExecuter>(serviceProvider => new RetryExecuterBase(
                serviceProvider.GetRequiredService<IRetryExecuterConfiguration>()));

            services.AddSingleton<IFailedItemManager, FailedItemManager>();

            services.AddSingleton<IFailedItemsProvider, FailedItemsProvider>();

            // The three flags are read when IFeaturesConfiguration is first resolved, not now, and
            // then stay fixed for the life of the provider. For example, if a flag is false here,
            // set true later, and the service is resolved only after that, the service sees true.
            services.AddSingleton<IFeaturesConfiguration>(serviceProvider => new FeaturesConfiguration(
                workerOptions.FeatureFailureItemsRetryEnabled,
                workerOptions.FeatureDummyPlatformEnabled,
                workerOptions.FeatureThrottlingNotificationsEnabled));

            //DI Transient services:
            services.AddTransient<IMigrationMode, MigrationMode>();

            services.AddTransient<IImportMonitorFactory, ImportMonitorFactory>();

            services.AddTransient<IMultipleSourceAccountStatisticsSynchronizerFactory,
                MultipleSourceAccountStatisticsSynchronizerFactory>();

            services.AddSingleton<IMicrosoftTokenManagerFactory, MicrosoftTokenManagerFactory>();

            services.AddSingleton<IOAuthTokenGenerator, MelveVia.Migrate.Migration.ExchangeWS.Credentials.OAuthTokenGenerator>();

            // One MemoryCache instance backs the whole process as a singleton, so every
            // ICacheProvider consumer sees the same cached entries.
            services.AddSingleton<IMemoryCache, MemoryCache>();
            services.AddSingleton<ICacheProvider, MemoryCacheProvider>();

            // Transient, so each consumer gets its own message object rather than sharing one.
            services.AddTransient<IInternalMailMessage, InternalMailMessage>();

            //DI Singleton services:
            services.AddSingleton<IDbAccessCreator, DbAccessCreator>();

            services.AddSingleton<ICloudStorageItemExporterFactory, CloudStorageItemExporterFactory>();

            services.AddSingleton<IServerLicenseVerifier, ServerLicenseVerifier>();

            services.AddSingleton<IOrphanedDocumentProcessorFactory, OrphanedDocumentProcessorFactory>();
            services.AddSingleton<IAzureStorageBlobContainerProviderFactory, AzureStorageBlobContainerProviderFactory>();

            services.AddSingleton<IAmazonSecretsProvider, AmazonDefaultSecretsProvider>();

            services.AddSingleton<IDataDispatcher, DataDispatcher>();

            services.AddSingleton<IMicrosoftGraphTokenProvider, MicrosoftGraphTokenProvider>();

            // Like the features flags, ParallelMigrationType is captured and read only at first
            // resolution, giving one controller with that mode for the provider's lifetime.
            services.AddSingleton<IParallelMigrationController>(
                serviceProvider =>
                    new ParallelMigrationController(workerOptions.ParallelMigrationType));

            services.AddSingleton<IStatisticsManager, StatisticsManager>();

            services.AddSingleton<IThrottlingNotificationManager, ThrottlingNotificationManager>();

            services.AddSingleton<IDestinationFolderProcessorFactory, DestinationFolderProcessorFactory>();

            services.AddSingleton<ISharedDriveResolver, SharedDriveResolver>();

            services.AddSingleton<IRedisMetricsFetcher, RedisMetricsFetcher>();

            services.AddSingleton<IProcessRamUsageProvider, ProcessRamUsageProvider>();

            //Register MetricsLogger
            services.AddSingleton<IMetricsLogger, MetricsLogger>();

            services.AddSingleton<IPeriodicMetricsScheduler, PeriodicMetricsScheduler>();

            // Unlike the factory registrations, this instance is created immediately while Build
            // runs. Because the container did not create it, the container will not dispose it.
            services.AddSingleton<IConfigurationProvider>(new ConfigurationProvider(workerOptions));

            //Register DB access
            services.AddSingleton<IRepositoryFactory, RepositoryFactoryPostgre>();

            services.AddSingleton<ISharedFolderOwnerRecognizerFactory, SharedFolderOwnerRecognizerFactory>();

            // The backup platforms' exporters (Amazon S3 and Google Cloud Storage backups) resolve it.
            services.AddSingleton<MelveVia.Migrate.Migration.Backup.Interfaces.IBackupDependencyFactory, MelveVia.Migrate.Migration.Backup.Services.BackupDependencyFactory>();

            // The caller must still build the provider. Any registration it adds for one of these
            // service types afterwards wins for single-service resolution, since the container
            // uses the last registration.
            return services;
        }
    }
}
