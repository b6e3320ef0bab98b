/*
 * Builds the primary and secondary migration services, and a results-logs service for either role.
 */
namespace MelveVia.Grpc.Services.Interfaces;

public interface IGrpcServicesFactory
{
    IGrpcPrimaryMigrationService BuildGrpcPrimaryMigrationService();

    IGrpcSecondaryMigrationService BuildGrpcSecondaryMigrationService();

    IGrpcResultsLogsService BuildResultsLogsService(bool isPrimaryService);
}
