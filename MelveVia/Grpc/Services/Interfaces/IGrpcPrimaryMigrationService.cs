namespace MelveVia.Grpc.Services.Interfaces;

/// <summary>
/// Starts and stops the primary migration service's gRPC server (migration, tools, test-connection and e-mail services).
/// </summary>
public interface IGrpcPrimaryMigrationService : IGrpcBaseService
{
}
