/*
 * Describes where a gRPC service listens, how to reach the primary service, and its retry settings
 * supplied through IOptions.
 */
using MelveVia.Grpc.Common.Configs;
using Microsoft.Extensions.Options;

namespace MelveVia.Grpc.Common.Interfaces
{
    public interface IGrpcServiceConfig
    {
        int Port { get; }

        string Host { get; }

        string GetPrimaryServiceHost();

        string GetPrimaryServiceUrl();

        IOptions<GrpcServiceRetryConfig> RetryConfig { get; }
    }
}
