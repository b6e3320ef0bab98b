/*
 * Builds the Autofac container for the migration worker from the given WorkerOptions. It first
 * copies an HttpClient factory setup from a Microsoft ServiceCollection, then registers the
 * worker's services against their interfaces, mostly as single shared instances. A few option
 * values are handed directly to constructors: the feature flags, the parallel migration type and
 * the choice of repository factory for the configured database provider. The caller gets the built
 * container and owns its lifetime.
 */
using Autofac;
using Autofac.Core;
using Autofac.Extensions.DependencyInjection;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Common.DI.MaaS;
using MelveVia.Migrate.Migration.Amazon;
using MelveVia.Migrate.Migration.Azure;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DestinationFolderProcessor;
using MelveVia.Migrate.Migration.Core.FailedItems;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.LicenseV2;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Core.MigrationStats;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using MelveVia.Migrate.Migration.Core.ParallelMigration;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.SqlServer;
using MelveVia.Migrate.Migration.Core.Storage;
using MelveVia.Migrate.Migration.Core.Utils;
using MelveVia.Migrate.Migration.ExchangeWS.Credentials;
using MelveVia.Migrate.Migration.Google.Auth;
using MelveVia.Migrate.Migration.Google.OrphanedDocuments;
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.Common.Utils;

namespace MelveVia.Migrate.Migration.MigrationWorker.Utils;

public static class DIRegistration
{
    /// <summary>
    /// Disposing the returned container also disposes the singletons it created, except for
    /// components marked as externally owned.
    /// </summary>
    public static IContainer Build(WorkerOptions workerOptions)
    {
        ThrowIf.Argument.IsNull(workerOptions, nameof(workerOptions));

        var serviceCollection = new ServiceCollection();
        // Registers IHttpClientFactory and its support services so that components can take them
        // as constructor dependencies.
        serviceCollection.AddHttpClient();

        var builder = new ContainerBuilder();
        // Populate copies the collection's registrations as they are at this point, so anything
        // added to serviceCollection afterwards does not reach the container.
        builder.Populate(serviceCollection);

        builder.RegisterType<MigrationHistoryWorkerManager>()
            .As<IMigrationHistoryWorkerManager>()
            .SingleInstance();
        builder.RegisterType<ItemResultSaveStrategy>()
            .As<IItemResultSaveStrategy>()
            .SingleInstance();
        builder.RegisterType<CertificateBasedGoogleAccessTokenRequester>()
            .As<IGoogleAccessTokenRequester>()
            .SingleInstance();
        builder.RegisterType<RetryExecuterConfiguration>()
            .As<IRetryExecuterConfiguration>()
            .SingleInstance();
        // Without SingleInstance, each resolution of IRetryExecuter creates a new
        // RetryExecuterBase. ResolvedParameter.ForNamed fills its IRetryExecuterConfiguration
        // parameter from the registration keyed by the name "IRetryExecuterConfiguration".
        builder.RegisterType<RetryExecuterBase>()
            .As<IRetryExecuter>()
            .WithParameter(ResolvedParameter.ForNamed<IRetryExecuterConfiguration>(nameof(IRetryExecuterConfiguration)));
        builder.RegisterType<FailedItemManager>()
            .As<IFailedItemManager>()
            .SingleInstance();
        builder.RegisterType<FailedItemsProvider>()
            .As<IFailedItemsProvider>()
            .SingleInstance();
        // Autofac matches each NamedParameter to a constructor parameter by name, and the names
        // here come from nameof on the properties. Renaming a property or a constructor parameter
        // so that the two no longer match leaves that flag unset by these values.
        builder.RegisterType<FeaturesConfiguration>()
            .As<IFeaturesConfiguration>()
            .WithParameters(new[]
            {
                new NamedParameter(nameof(FeaturesConfiguration.FailureItemsRetry), workerOptions.FeatureFailureItemsRetryEnabled),
                new NamedParameter(nameof(FeaturesConfiguration.DummyPlatform), workerOptions.FeatureDummyPlatformEnabled),
                new NamedParameter(nameof(FeaturesConfiguration.ThrottlingNotifications), workerOptions.FeatureThrottlingNotificationsEnabled)
            })
            .SingleInstance();
        // The next three registrations have no lifetime setting, so a new instance is created for
        // every resolution.
        builder.RegisterType<MigrationMode>()
            .As<IMigrationMode>();
        builder.RegisterType<ImportMonitorFactory>()
            .As<IImportMonitorFactory>();
        builder.RegisterType<MultipleSourceAccountStatisticsSynchronizerFactory>()
            .As<IMultipleSourceAccountStatisticsSynchronizerFactory>();
        builder.RegisterType<MicrosoftTokenManagerFactory>()
            .As<IMicrosoftTokenManagerFactory>()
            .SingleInstance();
        builder.RegisterType<OAuthTokenGenerator>()
            .As<IOAuthTokenGenerator>()
            .SingleInstance();
        builder.RegisterType<MemoryCacheProvider>()
            .As<ICacheProvider>()
            .SingleInstance();
        // ExternallyOwned means the container never disposes InternalMailMessage instances;
        // whoever resolves one must dispose it if it needs disposing.
        builder.RegisterType<InternalMailMessage>()
            .As<IInternalMailMessage>()
            .ExternallyOwned();
        builder.RegisterType<DbAccessCreator>()
            .As<IDbAccessCreator>()
            .SingleInstance();
        builder.RegisterType<CloudStorageItemExporterFactory>()
            .As<ICloudStorageItemExporterFactory>()
            .SingleInstance();
        builder.RegisterType<ServerLicenseVerifier>()
            .As<IServerLicenseVerifier>()
            .SingleInstance();
        builder.RegisterType<OrphanedDocumentProcessorFactory>()
            .As<IOrphanedDocumentProcessorFactory>()
            .SingleInstance();
        builder.RegisterType<AzureStorageBlobContainerProviderFactory>()
            .As<IAzureStorageBlobContainerProviderFactory>()
            .SingleInstance();
        builder.RegisterType<AmazonDefaultSecretsProvider>()
            .As<IAmazonSecretsProvider>()
            .SingleInstance();
        builder.RegisterType<DataDispatcher>()
            .As<IDataDispatcher>()
            .SingleInstance();
        builder.RegisterType<MicrosoftGraphTokenProvider>()
            .As<IMicrosoftGraphTokenProvider>()
            .SingleInstance();
        // The TypedParameter supplies the option value to the constructor parameter of type
        // ParallelMigrationType, while the controller's other dependencies are still resolved from
        // the container.
        builder.RegisterType<ParallelMigrationController>()
            .WithParameter(new TypedParameter(typeof(ParallelMigrationType), workerOptions.ParallelMigrationType))
            .As<IParallelMigrationController>()
            .SingleInstance();
        builder.RegisterType<StatisticsManager>()
            .As<IStatisticsManager>()
            .SingleInstance();
        builder.RegisterType<ThrottlingNotificationManager>()
            .As<IThrottlingNotificationManager>()
            .SingleInstance();
        builder.RegisterType<DestinationFolderProcessorFactory>()
            .As<IDestinationFolderProcessorFactory>()
            .SingleInstance();

        // Only one IRepositoryFactory is registered. Postgre selects the Postgre implementation,
        // and any other DatabaseProvider value falls through to RepositoryFactory.
        if (workerOptions.DatabaseProvider == DatabaseProvider.Postgre)
        {
            builder.RegisterType<RepositoryFactoryPostgre>()
                .As<IRepositoryFactory>()
                .SingleInstance();
        }
        else
        {
            builder.RegisterType<RepositoryFactory>()
                .As<IRepositoryFactory>()
                .SingleInstance();
        }

        // Build can be called only once per ContainerBuilder, so each call to this method creates
        // a new builder and a separate set of singletons.
        return builder.Build();
    }
}
