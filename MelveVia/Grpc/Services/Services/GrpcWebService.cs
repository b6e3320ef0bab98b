/*
 * Hosts the web-facing gRPC endpoint on the port from IGrpcServiceConfig and maps
 * WebServiceImplementation to it. The constructor rejects null for each of its five dependencies.
 * Start copies the four non-config instances into the new app's own container, builds the app and
 * launches it without awaiting. The inherited _server field holds the running app, so a second
 * call to Start returns at once.
 */
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Services.Interfaces;
using Ensure.That;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace MelveVia.Grpc.Services.Services;

public class GrpcWebService : GrpcBaseService, IGrpcWebService
{
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(GrpcWebService));
    private readonly IGrpcServiceConfig _grpcServiceConfig;
    private readonly IWebEventsToBrowser _webEventsToBrowser;
    private readonly IMigrationReadinessEventResolver _migrationReadinessEventResolver;
    private readonly IUserContextSetter _userContextSetter;
    private readonly IPowerShellUtil _powerShellUtil;

    public GrpcWebService(
        IGrpcServiceConfig config,
        IWebEventsToBrowser webEventsToBrowser,
        IMigrationReadinessEventResolver migrationReadinessEventResolver,
        IUserContextSetter userContextSetter,
        IPowerShellUtil powerShellUtil) : base(_logger)
    {
        _grpcServiceConfig = EnsureArg.IsNotNull(config);
        _webEventsToBrowser = EnsureArg.IsNotNull(webEventsToBrowser);
        _migrationReadinessEventResolver = EnsureArg.IsNotNull(migrationReadinessEventResolver);
        _userContextSetter = EnsureArg.IsNotNull(userContextSetter);
        _powerShellUtil = EnsureArg.IsNotNull(powerShellUtil);
    }
    
    protected override string ServiceName => nameof(GrpcWebService);
    
    public void Start()
    {
        // Don't start if we're already running.
        if (_server != null) return;
        
        _logger.Info("Starting gRPC {ServiceName}", ServiceName);
        
        var builder = CreateBuilder(_grpcServiceConfig.Port);
        // Registrations must come before Build, after which the container is fixed.
        // WebServiceImplementation is resolved from this container, not the caller's, so these
        // same instances are shared with it.
        builder.Services.AddSingleton(_webEventsToBrowser);
        builder.Services.AddSingleton(_migrationReadinessEventResolver);
        builder.Services.AddSingleton(_userContextSetter);
        builder.Services.AddSingleton(_powerShellUtil);
        _server = builder.Build();
        _server.MapGrpcService<WebServiceImplementation>();
        _server.RunAsync();
        
        // CreateBuilder receives only the port, so the Host in this message is taken straight from
        // config rather than from the builder.
        _logger.Info("Started gRPC {ServiceName} on {Host}:{Port}", 
            ServiceName, _grpcServiceConfig.Host, _grpcServiceConfig.Port);
    }
}
