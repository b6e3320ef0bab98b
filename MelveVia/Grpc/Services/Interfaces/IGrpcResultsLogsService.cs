namespace MelveVia.Grpc.Services.Interfaces;

/// <summary>
/// Starts and stops the results and logs gRPC server.
/// </summary>
public interface IGrpcResultsLogsService : IGrpcBaseService
{
}
