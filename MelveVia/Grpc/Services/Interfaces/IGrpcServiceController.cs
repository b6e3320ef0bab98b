namespace MelveVia.Grpc.Services.Interfaces;

/// <summary>
/// Starts and stops the service controller's gRPC server.
/// </summary>
public interface IGrpcServiceController : IGrpcBaseService
{
}
