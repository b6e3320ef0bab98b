/*
 * Resolves the host, port and retry options for one gRPC service, and passes primary-service
 * lookups on to an injected guard. The constructor does all the work. It null-checks its three
 * dependencies, falls back to the machine name for the host, and picks the port from the ports
 * options by service type. After that the object only exposes those values.
 */
using System;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using Microsoft.Extensions.Options;

namespace MelveVia.Grpc.Common.Configs
{
    public class GrpcServiceConfig : IGrpcServiceConfig
    {
        private readonly IPrimaryServiceGuard _primaryServiceGuard;
        private IOptions<GrpcServicePortsConfig> _servicePortConfig;

        public GrpcServiceConfig(GrpcServiceType grpcServiceType,
            IPrimaryServiceGuard primaryServiceGuard,
            IOptions<GrpcServicePortsConfig> servicePortConfig,
            IOptions<GrpcServiceRetryConfig> serviceRetryConfig,
            string? host = null)
        {
            this._primaryServiceGuard = primaryServiceGuard ?? throw new ArgumentNullException(nameof(primaryServiceGuard));
            this._servicePortConfig = servicePortConfig ?? throw new ArgumentNullException(nameof(servicePortConfig));
            this.RetryConfig = serviceRetryConfig ?? throw new ArgumentNullException(nameof(serviceRetryConfig));

            this.Host = host;
            // Null and empty both fall back to Environment.MachineName, but a whitespace-only host
            // is kept as given.
            if (string.IsNullOrEmpty(this.Host))
                this.Host = Environment.MachineName;

            // The ports options Value is read once here and copied into Port, so later changes to
            // the options do not move Port. An enum value with no case throws ArgumentException.
            switch (grpcServiceType)
            {
                case GrpcServiceType.PrimaryService:
                    this.Port = this._servicePortConfig.Value.PrimaryServicePort;
                    break;

                case GrpcServiceType.SecondaryService:
                    this.Port = this._servicePortConfig.Value.SecondaryServicePort;
                    break;

                case GrpcServiceType.ResultsLogsService:
                    this.Port = this._servicePortConfig.Value.ResultsLogsServicePort;
                    break;

                case GrpcServiceType.ServiceController:
                    this.Port = this._servicePortConfig.Value.ServiceControllerPort;
                    break;

                // Port keeps its int default of 0 for this type.
                case GrpcServiceType.WebService:
                    // No specific port needed for web service, use default
                    break;

                default:
                    throw new ArgumentException("Invalid GRPC service type");
            }
        }

        public string Host
        {
            get; private set;
        }

        public int Port { get; private set; }

        /// <summary>
        /// Both lookups go to the guard on every call, and nothing is cached here.
        /// </summary>
        public string GetPrimaryServiceHost()
        {
            return this._primaryServiceGuard.GetPrimaryServiceHost();
        }

        public string GetPrimaryServiceUrl()
        {
            return this._primaryServiceGuard.GetPrimaryServiceUrl();
        }

        public IOptions<GrpcServiceRetryConfig> RetryConfig { get; private set; }
    }
}
