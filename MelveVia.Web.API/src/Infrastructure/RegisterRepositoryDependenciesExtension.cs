/*
 * Chooses the data-access implementations for the API at startup: it reads the configured database
 * provider, refuses to start unless it is PostgreSQL, and then binds each repository interface to
 * its PostgreSQL class in the service container. Every registration is a singleton except the user
 * repository, which is scoped. Because of the early throw, a non-PostgreSQL configuration leaves
 * the container without any of these bindings rather than half-filled.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.PostgreRepositories;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace MelveVia.Web.API.Infrastructure;

public static class RegisterRepositoryDependenciesExtension
{
    /// <summary>
    /// Meant to be called once while services are being built; it returns the same collection so
    /// further registrations can be chained.
    /// </summary>
    public static IServiceCollection AddRepositoryDependencies(this IServiceCollection services)
    {
        // The provider comes from the static configuration helper, not from the container, so the
        // check runs before any repository could be resolved.
        var databaseProvider = ConfigurationDatabaseProvider.GetDatabaseProvider();

        // Any value other than Postgre (for example a SQL Server setting) ends startup here with
        // the configured value in the message.
        if (databaseProvider != DatabaseProvider.Postgre)
        {
            throw new NotSupportedException($"Migration API only supports PostgreSQL. Current configuration: {databaseProvider}");
        }

        // Scoped, so each request gets its own user repository; the singletons below are built
        // once and shared by all requests, so none of them can take a scoped dependency such as
        // this one.
        services.AddScoped<IUserRepository, ApiUserRepositoryPostgre>();
        services.AddSingleton<ICustomerRepository, CustomerRepositoryPostgre>();
        // Registration order does not affect resolution in the default container, so the
        // connection factory can follow the repositories that may depend on it.
        services.AddSingleton<IConnectionFactory, PostgreConnectionFactory>();
        services.AddSingleton<IProjectRepository, ProjectRepositoryPostgre>();
        services.AddSingleton<IConfigurationRepository, ConfigurationRepositoryPostgre>();
        services.AddSingleton<IAuditRepository, AuditRepositoryPostgre>();
        services.AddSingleton<IPlatformConnectionRepository, PlatformConnectionRepositoryPostgre>();
        services.AddSingleton<IProjectConnectionRepository, ProjectConnectionRepositoryPostgre>();
        services.AddSingleton<INotificationRepository, NotificationRepositoryPostgre>();
        services.AddSingleton<IMasterRegistryRepository, MasterRegistryRepositoryPostgre>();
        services.AddSingleton<IPlatformConnectionFileRepository, PlatformConnectionFileRepositoryPostgre>();
        services.AddSingleton<IAvailableHostedPlatformRepository, AvailableHostedPlatformRepositoryPostgre>();
        services.AddSingleton<IMigrationItemRepository, MigrationItemRepositoryPostgre>();
        services.AddSingleton<IAuthorizationRepository, AuthorizationRepositoryPostgre>();
        // The repository factory is a singleton like the repositories it sits beside.
        services.AddSingleton<IRepositoryFactory, RepositoryFactoryPostgre>();
        services.AddSingleton<IConfigurationFileRepository, ConfigurationFileRepositoryPostgre>();
        services.AddSingleton<IEnvironmentScanRepository, EnvironmentScanRepositoryPostgre>();
        services.AddSingleton<IArchiveStatisticMigrationRepository, ArchiveStatisticMigrationRepositoryPostgre>();
        services.AddSingleton<IMigrationProcessRepository, MigrationProcessRepositoryPostgre>();
        services.AddSingleton<IStatisticMigrationRepository, StatisticMigrationRepositoryPostgre>();
        services.AddSingleton<IMigrationHistoryRepository, MigrationHistoryRepositoryPostgre>();
        services.AddSingleton<IGoogleCacheRepository, GoogleCacheRepositoryPostgre>();
        services.AddSingleton<IMicrosoftGraphCacheRepository, MicrosoftGraphCacheRepositoryPostgre>();
        services.AddSingleton<IDropboxCacheRepository, DropboxCacheRepositoryPostgre>();
        services.AddSingleton<IMigrationProcessInternalRepository, MigrationProcessInternalRepositoryPostgre>();
        services.AddSingleton<IMigrationSchedulingRepository, MigrationSchedulingRepositoryPostgre>();
        services.AddSingleton<IEmailNotificationsRepository, EmailNotificationsRepositoryPostgre>();
        services.AddSingleton<IConfigurationReportRepository, ConfigurationReportRepositoryPostgre>();
        // These two implementations sit in a sub-namespace that is not imported, so they are
        // written with their full type names.
        services.AddSingleton<IDomainStatisticsRepository, ObbeNo.DataAccess.PostgreRepositories.DomainStatistics.DomainStatisticsRepositoryPostgre>();
        services.AddSingleton<IStatisticsAggregatorRepository, ObbeNo.DataAccess.PostgreRepositories.DomainStatistics.StatisticsAggregatorRepositoryPostgre>();
        services.AddSingleton<ICentralisedObjectCacheRepository, CentralisedObjectCacheRepositoryPostgre>();
        services.AddSingleton<IMigrationReadinessRepository, MigrationReadinessRepositoryPostgre>();
        services.AddSingleton<IOfficeCoExistenceRepository, OfficeCoExistenceRepositoryPostgre>();
        services.AddSingleton<IMigrationResultRepository, MigrationResultRepositoryPostgre>();
        services.AddSingleton<IMigrationServicesRepository, MigrationServicesRepositoryPostgre>();
        services.AddSingleton<IServiceSettingsRepository, ServiceSettingsRepositoryPostgre>();
        services.AddSingleton<IAppMetadataRepository, AppMetadataRepositoryPostgre>();

        // Returning the collection lets the caller chain the next Add call.
        return services;
    }
}
