/*
 * Declares a factory that hands out typed gRPC client interfaces. Clients for the secondary
 * migration, results-logs and service-controller services are built for a given host, while the
 * others take no address.
 */
using MelveVia.Grpc.Common.Interfaces;

namespace MelveVia.Grpc.Clients.Interfaces;

public interface IGrpcClientsFactory
{
    IPrimaryMigrationServiceClient BuildPrimaryMigrationServiceClient(bool recreateClient = false);

    ISecondaryMigrationServiceClient BuildSecondaryMigrationServiceClient(string host, bool recreateClient = false);
    
    IWebServiceClient BuildWebServiceClient();

    IEmailNotificationsService BuildEmailNotificationsClientService();

    ITestConnectionService BuildTestConnectionClientService();

    IToolsService BuildToolsClientService();

    IResultsLogsServiceClient BuildResultsLogsServiceClient(string host);

    IServiceControllerClient BuildServiceControllerClient(string host);
}
