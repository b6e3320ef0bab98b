namespace MelveVia.Grpc.Services.Interfaces;

/// <summary>
/// Starts and stops the web API's gRPC server for the services' events.
/// </summary>
public interface IGrpcWebService : IGrpcBaseService
{
}
