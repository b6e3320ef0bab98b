/*
 * Fetches export and import results and downloads log files from a remote gRPC service, using the
 * library's own parameter and result models. Each public method checks its argument, then passes
 * the work to GrpcServiceExecuter with a name from BuildActionInfo. Inside, GrpcModelsMapper
 * converts the request and the single generated client makes the call. Export and import share one
 * unary path that differs only by a flag, while log download copies a server stream chunk by
 * chunk.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.ResultsLogs;
using MelveVia.Migrate.Common;
using EnsureThat;
using Grpc.Core;
using NLog;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ApiService = MelveVia.Grpc.Proto.ResultsLogs.ResultsLogsService;
using ApiServiceClient = MelveVia.Grpc.Proto.ResultsLogs.ResultsLogsService.ResultsLogsServiceClient;

namespace MelveVia.Grpc.Clients.Services;

public class ResultsLogsServiceClient : BaseServiceClient, IResultsLogsServiceClient
{
    #region Private declarations

    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Created once in the constructor and shared by every call this instance makes.
    /// </summary>
    private readonly ApiServiceClient _apiClient;

    #endregion

    #region Constructors

    /// <summary>
    /// Instantiates ResultsLogsServiceClient with the specified <see cref="IGrpcServiceConfig"/>
    /// </summary>
    /// <param name="serviceConfig"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public ResultsLogsServiceClient(IGrpcServiceConfig serviceConfig)
        : base(serviceConfig, false)
    {
        ThrowIf.Argument.IsNull(serviceConfig, nameof(serviceConfig));

        // Host and port are read from the base class's _serviceConfig field, not from the
        // constructor parameter directly.
        _apiClient = new ApiServiceClient(BuildChannelCallInvoker(_serviceConfig.Host, _serviceConfig.Port));
        _logger.Trace("ResultsLogsServiceClient - host={0};port={1}", serviceConfig.Host, serviceConfig.Port);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Downloads a log file to stream <see cref="GetLogsParameters.Stream"/>
    /// </summary>
    public async Task DownloadAsync(GetLogsParameters request)
    {
        EnsureArg.IsNotNull(request, nameof(request));

        // The executer hands the request back as cp, which is mapped to a FileRequest before
        // streaming starts.
        await GrpcServiceExecuter.ExecuteAsync(async (cp) =>
        {
            var grpcRequest = GrpcModelsMapper.ToGrpcModel(cp);
            await BuildStreamWithWriteAsync(request.Stream, grpcRequest);
        },
            request,
            BuildActionInfo()
        );
    }

    /// <summary>
    /// Gets export results
    /// </summary>
    public async Task<ItemResultWrapper> GetExportResults(GetResultsParameters request)
    {
        EnsureArg.IsNotNull(request, nameof(request));

        return await ExecuteWithExceptionHandling(request, isExport: true, BuildActionInfo());
    }

    /// <summary>
    /// Gets import results
    /// </summary>
    public async Task<ItemResultWrapper> GetImportResults(GetResultsParameters request)
    {
        EnsureArg.IsNotNull(request, nameof(request));

        return await ExecuteWithExceptionHandling(request, isExport: false, BuildActionInfo());
    }

    #endregion

    #region Private Methods


    /// <summary>
    /// The request is mapped before the executer is entered, so the executer only ever sees the
    /// gRPC ResultsRequest; isExport picks export or import in that mapping.
    /// </summary>
    private async Task<ItemResultWrapper> ExecuteWithExceptionHandling(GetResultsParameters request, bool isExport, string actionName = default)
    {
        return await GrpcServiceExecuter.ExecuteAsync((grpcRequest) =>
        {
            return GetResults(grpcRequest);
        }, GrpcModelsMapper.ToGrpcModel(request,isExport), actionName);
    }

    // Passes request to server for results
    private async Task<ItemResultWrapper> GetResults(ResultsRequest request)
    {
        // Unary call using the base class's CallOptions; the reply is mapped back into an
        // ItemResultWrapper.
        var response = await _apiClient.GetResultsAsync(request, CallOptions);
        return GrpcModelsMapper.FromGrpcModel(response);
    }

    // Reads server stream and writes it to <paramref name="stream"/>
    private async Task BuildStreamWithWriteAsync(Stream stream, FileRequest request)
    {
        // A default token is never cancelled, so the loop ends only when the server completes the
        // stream or a read fails.
        var cancelToken = new CancellationToken();

        var call = _apiClient.GetFile(request);
        while (await call.ResponseStream.MoveNext(cancelToken))
        {
            var byteArray = call.ResponseStream.Current.Chunk.ToByteArray();
            // Chunks are written in arrival order at the stream's current position; the stream is
            // not flushed, rewound or disposed here.
            await stream.WriteAsync(byteArray, 0, byteArray.Length, cancelToken);
        }
    }

    #endregion
}
