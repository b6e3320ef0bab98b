/*
 * Creates gRPC and web service clients and caches them in one dictionary, so repeated requests
 * return the same instance. Single-service clients are keyed by their interface name, and per-host
 * clients append the lowercased host. Each builder wraps a new GrpcServiceConfig made from a
 * service type, the primary service guard, and the ports and retry options. Every Build method
 * takes one static lock, so cache lookups and builds are serialized across all factory instances.
 */
using System;
using System.Collections.Concurrent;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Clients.Services;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using Microsoft.Extensions.Options;
using EnsureThat;

namespace MelveVia.Grpc.Clients.Factories;

public partial class GrpcClientsFactory : IGrpcClientsFactory
{
    /// <summary>
    /// Static, so it is shared by all factory instances even though each has its own _clients.
    /// While one Build call holds it, no other can run, so no builder runs twice at once.
    /// </summary>
    private static readonly object LockObject = new();

    /// <summary>
    /// Values are stored as object and cast back with as, so each key must hold only the client
    /// type its Build method expects.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _clients = new();
    private readonly IPrimaryServiceGuard _guard;
    private readonly IOptions<GrpcServicePortsConfig> _servicePortsOptions;
    private readonly IOptions<GrpcServiceRetryConfig> _servicesOptions;
    private readonly IServiceJwtProvider _tokenProvider;

    public GrpcClientsFactory(IPrimaryServiceGuard primaryServiceGuard,
        IOptions<GrpcServicePortsConfig> grpcServicePortsConfig,
        IOptions<GrpcServiceRetryConfig> grpcServiceRetryConfig, IServiceJwtProvider tokenProvider = null)
    {
        _guard = primaryServiceGuard ?? throw new ArgumentNullException(nameof(primaryServiceGuard));
        _servicePortsOptions = grpcServicePortsConfig ?? throw new ArgumentNullException(nameof(grpcServicePortsConfig));
        _servicesOptions = grpcServiceRetryConfig ?? throw new ArgumentNullException(nameof(grpcServiceRetryConfig));
        // Stays null when not supplied, and BuildWebServiceClient then throws because
        // WebServiceHttpClient rejects a null token provider.
        _tokenProvider = tokenProvider;
    }

    public IPrimaryMigrationServiceClient BuildPrimaryMigrationServiceClient(bool recreateClient = false)
    {
        lock (LockObject)
        {
            Func<string, object> builder = BuildMigrationPrimaryServiceClient;

            // With recreateClient, AddOrUpdate builds a new client and replaces any cached one.
            // Otherwise the cached client is returned, and the builder runs only when the key is
            // absent.
            return recreateClient
                ? _clients.AddOrUpdate(nameof(IPrimaryMigrationServiceClient), builder,
                    BuildMigrationPrimaryServiceClient) as IPrimaryMigrationServiceClient
                : _clients.GetOrAdd(nameof(IPrimaryMigrationServiceClient), builder) as
                    IPrimaryMigrationServiceClient;
        }
    }

    public ISecondaryMigrationServiceClient BuildSecondaryMigrationServiceClient(string host,
        bool recreateClient = false)
    {
        EnsureArg.IsNotNullOrEmpty(host, nameof(host));

        lock (LockObject)
        {
            Func<string, object> builder = _ => BuildMigrationSecondaryServiceClient(host);


            // The key is the interface name plus the lowercased host, so "DbNode" and "dbnode"
            // share the entry "ISecondaryMigrationServiceClientdbnode". The update lambda ignores
            // the key and the old value and always builds a new client.
            return recreateClient
                ? _clients.AddOrUpdate(nameof(ISecondaryMigrationServiceClient) + host.ToLower(), builder,
                    (_, _) => BuildMigrationSecondaryServiceClient(host)) as ISecondaryMigrationServiceClient
                : _clients.GetOrAdd(nameof(ISecondaryMigrationServiceClient) + host.ToLower(), builder) as
                    ISecondaryMigrationServiceClient;
        }
    }

    /// <summary>
    /// There is no recreate option here, so the first web service client built stays cached in this
    /// factory.
    /// </summary>
    public IWebServiceClient BuildWebServiceClient()
    {
        lock (LockObject)
        {
            return _clients.GetOrAdd(nameof(IWebServiceClient),
                    BuildWebServiceGrpcClient)
                       as IWebServiceClient;
        }
    }

    /// <summary>
    /// The email, test connection and tools clients all target GrpcServiceType.PrimaryMigrator, the
    /// same service as the primary migration client, but each has its own cached instance and
    /// config.
    /// </summary>
    public Common.Interfaces.IEmailNotificationsService BuildEmailNotificationsClientService()
    {
        lock (LockObject)
        {
            return _clients.GetOrAdd(nameof(Common.Interfaces.IEmailNotificationsService),
                    BuildEmailNotificationsGrpcServiceClient)
                       as Common.Interfaces.IEmailNotificationsService;
        }
    }

    public ITestConnectionService BuildTestConnectionClientService()
    {
        lock (LockObject)
        {
            return _clients.GetOrAdd(nameof(ITestConnectionService),
                    BuildTestConnectionGrpcServiceClient)
                       as ITestConnectionService;
        }
    }

    public IToolsService BuildToolsClientService()
    {
        lock (LockObject)
        {
            return _clients.GetOrAdd(nameof(IToolsService),
                    BuildToolsGrpcServiceClient)
                       as IToolsService;
        }
    }

    public IResultsLogsServiceClient BuildResultsLogsServiceClient(string host)
    {
        EnsureArg.IsNotEmpty(host, nameof(host));
        lock (LockObject)
        {
            // Keyed per host like the secondary migration client, but with no way to recreate the
            // client.
            return _clients.GetOrAdd(nameof(IResultsLogsServiceClient) + host.ToLower(),
                    _ => BuildResultsLogsGrpcServiceClient(host))
                       as IResultsLogsServiceClient;
        }
    }

    public IServiceControllerClient BuildServiceControllerClient(string host)
    {
        EnsureArg.IsNotEmpty(host, nameof(host));
        lock (LockObject)
        {
            return _clients.GetOrAdd(nameof(IServiceControllerClient) + host.ToLower(),
                    _ => BuildServiceControllerGrpcServiceClient(host))
                       as IServiceControllerClient;
        }
    }

    private object BuildMigrationPrimaryServiceClient(string _)
    {
        return new PrimaryMigrationServiceClient(
            new GrpcServiceConfig(GrpcServiceType.PrimaryMigrator, _guard, _servicePortsOptions,
                _servicesOptions));
    }

    /// <summary>
    /// This overload matches AddOrUpdate's (key, old value) delegate; it ignores both and builds
    /// the same client as the one-argument version.
    /// </summary>
    private object BuildMigrationPrimaryServiceClient(string _, object __)
    {
        return new PrimaryMigrationServiceClient(
            new GrpcServiceConfig(GrpcServiceType.PrimaryMigrator, _guard, _servicePortsOptions,
                _servicesOptions));
    }

    private object BuildWebServiceGrpcClient(string _)
    {
        // Uses GrpcServiceType.WebService, and WebServiceHttpClient reads this config's primary
        // service url to build its post address.
        return new WebServiceClient(new WebServiceHttpClient(
            new GrpcServiceConfig(GrpcServiceType.WebService, _guard, _servicePortsOptions,
                _servicesOptions), _tokenProvider));
    }

    private object BuildEmailNotificationsGrpcServiceClient(string _)
    {
        return new EmailNotificationsServiceClient(new GrpcServiceConfig(GrpcServiceType.PrimaryMigrator,
            _guard, _servicePortsOptions, _servicesOptions));
    }

    private object BuildTestConnectionGrpcServiceClient(string _)
    {
        return new TestConnectionServiceClient(new GrpcServiceConfig(GrpcServiceType.PrimaryMigrator,
            _guard, _servicePortsOptions, _servicesOptions));
    }

    private object BuildToolsGrpcServiceClient(string _)
    {
        return new ToolsServiceClient(new GrpcServiceConfig(GrpcServiceType.PrimaryMigrator,
            _guard, _servicePortsOptions, _servicesOptions));
    }
}
