/*
 * Sends service-control commands (stop, start, restart, upgrade) and event-log page queries to a
 * remote service over gRPC. The constructor builds one generated stub from the configured host and
 * port. Every method runs its call through GrpcServiceExecuter.Execute, passing the request object
 * and the method name along with the call.
 */
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using NLog;

namespace MelveVia.Grpc.Clients.Services;

public class ServiceControllerClient : BaseServiceClient, IServiceControllerClient
{
    private readonly ServiceController.ServiceControllerClient _serviceClient;
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public ServiceControllerClient(IGrpcServiceConfig serviceConfig) : base(serviceConfig, false)
    {
        // The stub is built once per client, so every call shares it and its call invoker.
        _serviceClient = new ServiceController.ServiceControllerClient(BuildChannelCallInvoker(
            _serviceConfig.Host, _serviceConfig.Port));
        Logger.Trace("ServiceControllerClient created with Host: {Host} Port :{Port} ",
            serviceConfig.Host, serviceConfig.Port);
    }

    public async Task Stop()
    {
        // Stop, Start and Restart each send a fresh empty request and differ only in the remote
        // call made.
        await GrpcServiceExecuter.Execute(async request =>
            {
                await _serviceClient.StopAsync(request);
            },
            new EmptyRequest(), nameof(Stop));
    }

    public async Task Start()
    {
        await GrpcServiceExecuter.Execute(async request =>
            {
                await _serviceClient.StartAsync(request);
            },
            new EmptyRequest(), nameof(Start));
    }

    public async Task Restart()
    {
        await GrpcServiceExecuter.Execute(async request =>
            {
                await _serviceClient.RestartAsync(request);
            },
            new EmptyRequest(), nameof(Restart));
    }

    public async Task<EventLogsPage> GetEventLogs(string? nextPageToken,
        int maxRecords = 50, EventLogLevel minLevel = EventLogLevel.Information)
    {
        // A null token becomes an empty string because generated message string fields reject
        // null. minLevel is cast by numeric value, so both EventLogLevel enums must keep matching
        // numbers.
        var latestEventLogRequest = new GetLatestEventLogEntriesRequest()
        {
            NextPageToken = nextPageToken ?? string.Empty,
            MinLevel = (MelveVia.Grpc.Proto.Enums.EventLogLevel)minLevel,
            MaxRecords = maxRecords
        };
        return await
            GrpcServiceExecuter.Execute(async request =>
                {
                    // Sends the captured request, which is the same object handed to Execute as
                    // its request argument.
                    var grpcResponse =
                        await _serviceClient.GetLatestEventLogEntriesAsync(latestEventLogRequest);
                    // Converts the gRPC response into the EventLogsPage model returned to the
                    // caller.
                    return grpcResponse.FromGrpcModel();
                }, latestEventLogRequest, nameof(GetEventLogs));
    }

    public async Task Upgrade(string installerUrl, string versionToUpgrade)
    {
        var request = new UpgradeRequest()
        {
            InstallerUrl = installerUrl,
            VersionToUpgrade = versionToUpgrade
        };
        await GrpcServiceExecuter.Execute(async req =>
            {
                // Sends the captured request, the same object passed to Execute below.
                await _serviceClient.UpgradeAsync(request);
            },
            request, nameof(Upgrade));
    }
}
