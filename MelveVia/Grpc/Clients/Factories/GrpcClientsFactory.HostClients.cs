using MelveVia.Grpc.Clients.Services;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Clients.Factories;

public partial class GrpcClientsFactory
{
    /// <summary>
    /// The clients of services addressed by host get a config with that host and the port of their
    /// service type.
    /// </summary>
    private object BuildMigrationSecondaryServiceClient(string host)
    {
        return new SecondaryMigrationServiceClient(new GrpcServiceConfig(GrpcServiceType.SecondaryService,
            _guard, _servicePortsOptions, _servicesOptions, host));
    }

    private object BuildResultsLogsGrpcServiceClient(string host)
    {
        return new ResultsLogsServiceClient(new GrpcServiceConfig(GrpcServiceType.ResultsLogsService,
            _guard, _servicePortsOptions, _servicesOptions, host));
    }

    private object BuildServiceControllerGrpcServiceClient(string host)
    {
        return new ServiceControllerClient(new GrpcServiceConfig(GrpcServiceType.ServiceController,
            _guard, _servicePortsOptions, _servicesOptions, host));
    }
}
