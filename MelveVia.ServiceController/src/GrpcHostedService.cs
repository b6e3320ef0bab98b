using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Services.Interfaces;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using NLog;

public sealed class GrpcHostedService : BackgroundService
{
    private readonly IServiceController _serviceController;
    private readonly IOptions<MelveVia.Grpc.Common.Configs.GrpcServicePortsConfig> _grpcServicePortsConfig;

    private readonly IGrpcServiceController _grpcServiceController;
    
    public GrpcHostedService(
        IServiceController serviceController,
        IOptions<MelveVia.Grpc.Common.Configs.GrpcServicePortsConfig> grpcServicePortsConfig)
    {
        _serviceController = serviceController ?? throw new ArgumentNullException(nameof(serviceController));
        _grpcServicePortsConfig = grpcServicePortsConfig ?? throw new ArgumentNullException(nameof(grpcServicePortsConfig));

        _grpcServiceController = new MelveVia.Grpc.Services.Services.GrpcServiceController(_grpcServicePortsConfig, _serviceController);
    }
    
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            // Start the gRPC servers
            _grpcServiceController.Start();
            
            // Keep the service alive until cancellation is requested
            await Task.Delay(Timeout.Infinite, stoppingToken);
        }
        catch (OperationCanceledException)
        {
            Logger.Error("MelveVia: Service controller stop operation was canceled.");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "MelveVia: An error occurred during service controller execution.");
        }
        finally
        {
            await _grpcServiceController.Stop();
        }
    }
}
