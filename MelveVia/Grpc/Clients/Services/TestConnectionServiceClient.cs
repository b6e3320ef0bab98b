/*
 * Forwards connection-test requests to a remote gRPC service on the client side. The constructor
 * builds one generated gRPC stub from the configured host and port, and every call reuses it. Each
 * method checks its request, converts it to the proto model and sends it with the shared
 * CallOptions inside GrpcServiceExecuter.ExecuteAsync. Any reply is mapped back to a domain model.
 */
using System.Threading.Tasks;

using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.TestConnection;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Services;

using EnsureThat;

using NLog;

namespace MelveVia.Grpc.Clients.Services;

public class TestConnectionServiceClient : BaseServiceClient, ITestConnectionService
{
    private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();

    private readonly TestConnectionService.TestConnectionServiceClient
        r_testConnectionService;

    public TestConnectionServiceClient(IGrpcServiceConfig serviceConfig)
        : base(serviceConfig, false)
    {
        r_testConnectionService =
            new TestConnectionService.TestConnectionServiceClient(
                BuildChannelCallInvoker(
                    _serviceConfig.Host,
                    _serviceConfig.Port));

        s_logger.Trace("Connceted to [{0}] [{1}].", serviceConfig.Host, serviceConfig.Port);
    }

    public async Task<ConnectionTestResultModel> GetProgress(
        TestConnectionProgressRequest request)
    {
        // A null request throws here, before any network call is made.
        EnsureArg.IsNotNull(request, nameof(request));

        ConnectionTestResultModel progressResponse =
            await GrpcServiceExecuter.ExecuteAsync(async _ =>
            {
                var progressResponse =
                     await r_testConnectionService.GetProgressAsync(request.ToGrpcModel(), CallOptions);

                return progressResponse.FromGrpcModel();
            }, request, BuildActionInfo());

        return progressResponse;
    }

    public async Task<TestStartModel> StartTest(TestConnectionRequest request)
    {
        EnsureArg.IsNotNull(request, nameof(request));

        var response =
            await GrpcServiceExecuter.ExecuteAsync(async _ =>
            {
                var startTestResponse =
                    await r_testConnectionService.StartTestAsync(request.ToGrpcModel(), CallOptions);

                return startTestResponse.FromGrpcModel();
            }, request, BuildActionInfo());

        return response;
    }

    public async Task Stop(TestConnectionStopRequest request)
    {
        EnsureArg.IsNotNull(request, nameof(request));

        // Nothing is returned; the task completes once the remote StopAsync call finishes.
        await GrpcServiceExecuter.ExecuteAsync(async _ =>
            {
                var protoRequest = request.ToGrpcModel();
                await r_testConnectionService.StopAsync(protoRequest, CallOptions);
            }, request, BuildActionInfo());
    }
}
