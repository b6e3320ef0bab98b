/*
 * Registers the database access chain and the service controller as singletons in the dependency
 * injection container, and binds the gRPC port and retry settings from configuration sections
 * named after their config types.
 */
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Migrate.Common;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.Common;
using ObbeNo.Common.Utils;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.PostgreRepositories;
using ObbeNo.DataAccess.Repositories.Interfaces;

internal static class ServiceRegistration
{
    public static void AddServices(
        ConfigurationManager Configuration,
        IServiceCollection Services)
    {
        // Both arguments are checked before any registration, so a null argument leaves the
        // collection untouched.
        ThrowIf.Argument.IsNull(Configuration);
        ThrowIf.Argument.IsNull(Services);
        
        Services.AddSingleton<IRetryExecuter, RetryExecuter>();
        
        Services.AddSingleton<IConnectionFactory, PostgreConnectionFactory>();
        Services.AddSingleton<IConnectionStringProvider, ConnectionStringProvider>();
        
        Services.AddSingleton<IMigrationServicesRepository, MigrationServicesRepositoryPostgre>();
        
        // Registered as a singleton, so one controller instance serves every caller that resolves
        // IServiceController.
        Services.AddSingleton<IServiceController, MigrationServiceController2>();

        Services.Configure<GrpcServicePortsConfig>(Configuration.GetSection(nameof(GrpcServicePortsConfig)));
        Services.Configure<GrpcServiceRetryConfig>(Configuration.GetSection(nameof(GrpcServiceRetryConfig)));
    }
}
