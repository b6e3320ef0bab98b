/*
 * Contract for calls to a primary migration service client that wrap their results in
 * ServiceCallResult rather than returning bare values. The calls cover migration state queries per
 * application name, the list of connected secondary servers and an availability check.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.MigrationProcess.Service
{
    public interface ISafeServiceCaller
    {
        ServiceCallResult<MigrationStateInfo> GetMigrationStateInfo(IPrimaryMigrationServiceClient service, string applicationName);
        ServiceCallResult<MigrationStateInfoExtended> GetMigrationStateInfoExtended(IPrimaryMigrationServiceClient service, string applicationName);
        ServiceCallResult<MigrationProcessState> GetMigrationState(IPrimaryMigrationServiceClient service, string applicationName);
        /// <summary>
        /// Here and in the availability check, the timeout defaults to 60000 when omitted.
        /// </summary>
        ServiceCallResult<List<ActiveSecondaryServiceData>> GetConnectedServers(IPrimaryMigrationServiceClient service, int timeout = 60000);
        bool CheckIsMigrationServiceAvailable(IPrimaryMigrationServiceClient service, int timeout = 60000);
    }
}
