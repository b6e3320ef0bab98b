/*
 * Hosts a gRPC endpoint on the configured service-controller port, and its handler reaches the
 * injected IServiceController. Start gets a builder from CreateBuilder, registers the controller
 * instance in it, maps ServiceControllerImplementation and launches the host. The running app is
 * kept in the inherited _server field, which also works as the already-started flag.
 */
using System;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Services.Interfaces;
using Ensure.That;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace MelveVia.Grpc.Services.Services;

public class GrpcServiceController : GrpcBaseService, IGrpcServiceController
{
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(GrpcServiceController));
    private readonly IServiceController _serviceController;
    private readonly IOptions<GrpcServicePortsConfig> _grpcServicePortsConfig;

    public GrpcServiceController(
        IOptions<GrpcServicePortsConfig> grpcServicePortsConfig,
        IServiceController serviceController) : base(_logger)
    {
        // Ensure Service controller is not null.
        _grpcServicePortsConfig = EnsureArg.IsNotNull(grpcServicePortsConfig);
        _serviceController = EnsureArg.IsNotNull(serviceController);
    }

    protected override string ServiceName => nameof(GrpcServiceController);

    public void Start()
    {
        // Don't start if we're already running.
        if (_server != null) return;
            
        _logger.Info("Starting gRPC {ServiceName}", ServiceName);
            
        var builder = CreateBuilder(_grpcServicePortsConfig.Value.ServiceControllerPort);
        // ServiceControllerImplementation is resolved from this new app's own container, not the
        // caller's, so the existing instance must be registered here, before Build fixes the
        // container.
        builder.Services.AddSingleton(_serviceController);
            
        _server = builder.Build();
        _server.MapGrpcService<ServiceControllerImplementation>();
        // The returned task is not awaited, so Start returns while the host keeps running.
        _server.RunAsync();
            
        _logger.Info("Started gRPC {ServiceName} on {Machine}:{Port}", 
            ServiceName, Environment.MachineName, _grpcServicePortsConfig.Value.ServiceControllerPort);
    }
}
