/*
 * Serves a test-connection gRPC service by handing each call to an injected
 * ITestConnectionService. Each public override checks that its request and call context are not
 * null. It then passes its private one-argument overload and a trace label to a shared executer.
 * That overload maps the proto request to the service's model, awaits the service, and maps the
 * result back, except that Stop returns a fixed Ok status.
 */
using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using EnsureThat;
using Grpc.Core;

namespace MelveVia.Grpc.Services.Services
{
    public class TestConnectionServiceImplementation : TestConnectionService.TestConnectionServiceBase
    {
        private readonly ITestConnectionService _testConnectionService;

        /// <summary>
        /// Created once per service object with fixed arguments and shared by all three endpoints.
        /// </summary>
        private GrpcServiceExecuter GrpcExe { get; set; } = new GrpcServiceExecuter(false, 3600, 5);

        public TestConnectionServiceImplementation(ITestConnectionService testConnectionService)
        {
            // Failing here surfaces a missing dependency at construction instead of on the first
            // call.
            _testConnectionService = testConnectionService ?? throw new ArgumentNullException(nameof(testConnectionService));
        }

        public override async Task<StartTestResponse> StartTest(StartTestRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // The method group binds to the private single-argument overload, since this
            // two-parameter override cannot match, so the executer runs the mapping logic rather
            // than recursing.
            return await GrpcExe.ExecuteAsync<StartTestRequest, StartTestResponse>(StartTest, request, GetMethodTrace(nameof(StartTest)));
        }

        public override async Task<GetProgressResponse> GetProgress(GetProgressRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            return await GrpcExe.ExecuteAsync<GetProgressRequest, GetProgressResponse>(GetProgress, request, GetMethodTrace(nameof(GetProgress)));
        }

        public override async Task<ResponseStatus> Stop(StopTestRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            return await GrpcExe.ExecuteAsync<StopTestRequest, ResponseStatus>(Stop, request, GetMethodTrace(nameof(Stop)));
        }

        /// <summary>
        /// For example, "Stop" gives the label "TestConnectionService.Stop".
        /// </summary>
        private static string GetMethodTrace(string method)
        {
            return "TestConnectionService." + method;
        }

        private async Task<StartTestResponse> StartTest(StartTestRequest request)
        {
            var req = GrpcModelsMapper.FromGrpcModel(request);
            var result = await _testConnectionService.StartTest(req);

            return GrpcModelsMapper.ToGrpcModel(result);
        }

        private async Task<GetProgressResponse> GetProgress(GetProgressRequest request)
        {
            var req = GrpcModelsMapper.FromGrpcModel(request);
            var result = await _testConnectionService.GetProgress(req);

            return GrpcModelsMapper.ToGrpcModel(result);
        }

        private async Task<ResponseStatus> Stop(StopTestRequest request)
        {
            var req = GrpcModelsMapper.FromGrpcModel(request);
            await _testConnectionService.Stop(req);

            // The service's Stop yields nothing to map, so success is reported as Ok once the
            // awaited call completes without throwing.
            return new ResponseStatus() { Status = Proto.Enums.Status.Ok };
        }
    }
}
