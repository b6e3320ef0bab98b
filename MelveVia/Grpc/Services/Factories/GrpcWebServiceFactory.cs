/*
 * Builds the gRPC web service, whose config uses the Interop service type. The constructor
 * null-checks and stores its dependencies. Each call to BuildGrpcWebService creates a new
 * GrpcServiceConfig and a new GrpcWebService that share the injected instances.
 */
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Services.Interfaces;
using MelveVia.Grpc.Services.Services;
using Microsoft.Extensions.Options;

namespace MelveVia.Grpc.Services.Factories;

public class GrpcWebServiceFactory : IGrpcWebServiceFactory
{
    private readonly IWebEventsToBrowser _webEventsToBrowser;
    private readonly IMigrationReadinessEventResolver _migrationReadinessEventResolver;
    private readonly IUserContextSetter _userContextSetter;
    private readonly IPowerShellUtil _powerShellUtil;
    private readonly IPrimaryServiceGuard _primaryServiceGuard;
    private IOptions<GrpcServicePortsConfig> _servicePortConfig;
    private IOptions<GrpcServiceRetryConfig> _serviceRetryConfig;

    public GrpcWebServiceFactory(IWebEventsToBrowser webEventsToBrowser,
        IMigrationReadinessEventResolver migrationReadinessEventResolver,
        IUserContextSetter userContextSetter,
        IPowerShellUtil powerShellUtil,
        IPrimaryServiceGuard primaryServiceGuard,
        IOptions<GrpcServicePortsConfig> servicePortConfig,
        IOptions<GrpcServiceRetryConfig> serviceRetryConfig)
    {
        // Null arguments throw ArgumentNullException naming the parameter, so a missing
        // registration fails as soon as the factory is created.
        _webEventsToBrowser = webEventsToBrowser ?? throw new ArgumentNullException(nameof(webEventsToBrowser));
        _migrationReadinessEventResolver = migrationReadinessEventResolver ?? throw new ArgumentNullException(nameof(migrationReadinessEventResolver));
        _userContextSetter = userContextSetter ?? throw new ArgumentNullException(nameof(userContextSetter));
        _powerShellUtil = powerShellUtil ?? throw new ArgumentNullException(nameof(powerShellUtil));
        _primaryServiceGuard = primaryServiceGuard ?? throw new ArgumentNullException(nameof(primaryServiceGuard));
        _servicePortConfig = servicePortConfig ?? throw new ArgumentNullException(nameof(servicePortConfig));
        _serviceRetryConfig = serviceRetryConfig ?? throw new ArgumentNullException(nameof(serviceRetryConfig));
    }

    public IGrpcWebService BuildGrpcWebService()
    {
        // The config combines the Interop type with the same guard, port options and retry options
        // used for the other service types. A new config is created on every call.
        var serviceConfig = new GrpcServiceConfig(Common.Models.Enums.GrpcServiceType.Interop, _primaryServiceGuard, _servicePortConfig, _serviceRetryConfig);

        // The web service receives the config plus four injected dependencies, in the order its
        // constructor expects.
        return new GrpcWebService(serviceConfig, _webEventsToBrowser, _migrationReadinessEventResolver,  _userContextSetter, _powerShellUtil);
    }
}
