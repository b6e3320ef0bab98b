/*
 * Serves a gRPC results-and-logs service. One call streams a generated log back to the client in
 * chunks, and the other returns a page of import or export migration results. Both public handlers
 * check their arguments, then run their work through one shared GrpcServiceExecuter, together with
 * the request and a "Write Error <method>" message. Log streams come from a provider built for
 * each request from the injected factory and storage location manager. Results come from the
 * injected results service and are mapped to and from gRPC models.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.ResultsLogs;
using EnsureThat;
using Google.Protobuf;
using Grpc.Core;

namespace MelveVia.Grpc.Services.Services;

public class ResultsLogsServiceImplementation : ResultsLogsService.ResultsLogsServiceBase
{
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly ILogProviderFactory _logProviderFactory;
    private readonly IResultsService _resultsService;
    /// <summary>
    /// Created once for each instance and shared by both handlers. The private overload below can
    /// replace it.
    /// </summary>
    private GrpcServiceExecuter _grpcServiceExecuter = new(false, 3600, 5);

    public ResultsLogsServiceImplementation(
        IStorageLocationManager storageLocationManager,
        ILogProviderFactory logProviderFactory,
        IResultsService resultService
    )
    {
        _storageLocationManager = storageLocationManager ??
                                  throw new ArgumentNullException(nameof(storageLocationManager));
        _logProviderFactory = logProviderFactory ?? throw new ArgumentNullException(nameof(logProviderFactory));
        _resultsService = resultService ?? throw new ArgumentNullException(nameof(resultService));
    }

    /// <summary>
    /// These two overloads act as a getter and setter pair for the executer field. This one returns
    /// the instance that every handler calls.
    /// </summary>
    private GrpcServiceExecuter GrpcServiceExecuter()
    {
        return _grpcServiceExecuter;
    }

    private void GrpcServiceExecuter(GrpcServiceExecuter value)
    {
        _grpcServiceExecuter = value;
    }

    public override async Task GetFile(
        FileRequest request,
        IServerStreamWriter<FileResponse> responseStream,
        ServerCallContext context
    )
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(responseStream, nameof(responseStream));
        EnsureArg.IsNotNull(context, nameof(context));

        // The lambda ignores the executer's argument and captures request and responseStream
        // itself.
        await GrpcServiceExecuter()
            .ExecuteAsync(
                async _ => await HandleGetFileAsync(request, responseStream),
                request,
                BuildWriteErrorMessage("GetFile")
            );
    }

    public override async Task<ResultsResponse> GetResults(ResultsRequest request, ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        return await GrpcServiceExecuter()
            .ExecuteAsync(
                async _ =>
                {
                    Paging paging = GrpcModelsMapper.FromGrpcModel(request.Paging);
                    // This is a plain numeric cast, so the proto and domain enums must keep
                    // matching values. An undefined number passes through unchecked.
                    MigrationResultType migrationResultType = (MigrationResultType)request.MigrationItemStatus;

                    // IsExport only selects which service method runs, because both calls take the
                    // same arguments.
                    ItemResultWrapper results = request.IsExport
                        ? _resultsService.GetExportResults(
                            request.ApplicationName,
                            request.UserId,
                            request.Search,
                            paging,
                            request.CustomerFolderPath,
                            (ParallelMigrationType)request.ParallelMigrationType,
                            migrationResultType
                        )
                        : _resultsService.GetImportResults(
                            request.ApplicationName,
                            request.UserId,
                            request.Search,
                            paging,
                            request.CustomerFolderPath,
                            (ParallelMigrationType)request.ParallelMigrationType,
                            migrationResultType
                        );
                    // The mapping is synchronous, so awaiting an already completed ValueTask just
                    // yields the mapped response.
                    return await new ValueTask<ResultsResponse>(GrpcModelsMapper.ToGrpcModel(results));
                },
                request,
                BuildWriteErrorMessage("GetResults")
            );
    }

    private async Task HandleGetFileAsync(FileRequest request, IServerStreamWriter<FileResponse> responseStream)
    {
        // With a null request nothing is written, and the client sees an empty stream.
        if (request == null)
        {
            return;
        }

        Guid customerId = GrpcModelsMapper.FromGrpcModel(request.CustomerId);

        // Generate supplies the log content as a stream. The using below disposes it when the
        // method exits, including when a write throws.
        Stream stream = await _logProviderFactory.CreateLogProvider(
            _storageLocationManager,
            (LogType)request.LogType,
            request.ApplicationName,
            customerId,
            request.ConfigurationId,
            request.ConfigurationName,
            request.ExportUserName,
            request.ParallelMigrationMode,
            (ParallelMigrationType)request.ParallelMigrationType
        ).Generate();
        using Stream logStream = stream;

        // Each chunk is at most 512000 bytes. For example, a 1,200,000-byte log goes out as
        // 512000, 512000 and 176000 bytes when every Read fills the buffer.
        byte[] buffer = new byte[512000];
        int bytesRead;

        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            // CopyFrom copies only the bytesRead bytes, so the next Read can reuse the buffer
            // without altering a chunk already handed to the stream.
            await responseStream.WriteAsync(
                new FileResponse { Chunk = ByteString.CopyFrom(buffer, 0, bytesRead) }
            );
        }

        // Cleanup
        stream = null!;
        buffer = null!;
    }

    /// <summary>
    /// The argument is the calling method's name, so "GetFile" gives "Write Error GetFile".
    /// </summary>
    private static string BuildWriteErrorMessage(string ex)
    {
        return "Write Error " + ex;
    }
}
