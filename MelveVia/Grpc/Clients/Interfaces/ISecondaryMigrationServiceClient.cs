/*
 * Declares the client for one secondary migration service, built per host by the factory. It
 * starts, restarts, stops and kills single migration items, stops or completes a whole migration,
 * and reports its active worker count.
 */
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Utils;

namespace MelveVia.Grpc.Clients.Interfaces;

public interface ISecondaryMigrationServiceClient
{
    GrpcServiceExecuter GrpcServiceExecuter { get; }

    Task KillMigrationItemProcess(string migrationId, string id);

    Task MigrationCompleted(string migrationId);

    Task RestartMigrateItem(ItemToMigrate request);

    Task<ResponseStatus> StartItemMigration(ItemToMigrate request);

    /// <summary>
    /// When no reason is passed, stopReason is StopReason.NotDefined.
    /// </summary>
    Task Stop(string migrationId, StopReason stopReason = StopReason.NotDefined);

    Task StopMigrateItem(ItemToMigrate request);

    Task<int> GetTotalActiveMigrationWorkers();
}
