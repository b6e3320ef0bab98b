namespace MelveVia.Grpc.Services.Interfaces;

/// <summary>
/// Starts and stops the secondary migration service's gRPC server.
/// </summary>
public interface IGrpcSecondaryMigrationService : IGrpcBaseService
{
}
