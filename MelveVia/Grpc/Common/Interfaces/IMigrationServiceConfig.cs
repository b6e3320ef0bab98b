/*
 * Extends the gRPC service config with flags for the primary and secondary roles.
 */
namespace MelveVia.Grpc.Common.Interfaces
{
    public interface IMigrationServiceConfig : IGrpcServiceConfig
    {
        bool RunPrimary { get; }

        bool RunSecondary { get; }
    }
}
