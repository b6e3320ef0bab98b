/*
 * Sends migration, scheduling, scan-state and report requests to a gRPC migration service and
 * turns the replies into application models. Each method builds a proto request from its
 * arguments. It then either passes a delegate and the request to GrpcServiceExecuter.ExecuteAsync,
 * with action info named after the calling method, or calls migrationServiceClient directly with
 * the shared CallOptions. GrpcModelsMapper converts between application models and proto messages
 * in both directions.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using MelveVia.Migrate.Common.Model;
using EnsureThat;

namespace MelveVia.Grpc.Clients.Services;

public partial class PrimaryMigrationServiceClient : BaseServiceClient, IPrimaryMigrationServiceClient
{
    /// <summary>
    /// Runs the settings-defaults RPC through the executer with an empty request and returns the
    /// received message without mapping it.
    /// </summary>
    public async Task<PrimaryServiceSettingsDefaults> GetPrimaryServiceSettingsDefaults()
    {
        var responseStream = await GrpcServiceExecuter.ExecuteAsync<EmptyRequest, PrimaryServiceSettingsDefaults>(GetPrimaryServiceSettingsDefaults2,
            new EmptyRequest(), BuildActionInfo(nameof(GetPrimaryServiceSettingsDefaults)));

        return responseStream;
    }

    public async Task AddItemsToMigrateAsync(ItemToMigrate requestParam)
    {
        // Throws before any RPC is made if the item is null.
        EnsureArg.IsNotNull(requestParam);

        // Mapping happens inside the delegate, so the executer receives the application model and
        // the proto conversion runs only when the executer invokes the call.
        await GrpcServiceExecuter.ExecuteAsync(async item => await migrationServiceClient.ProvideItemToMigrateAsync(GrpcModelsMapper.ToGrpcModel(item), CallOptions),
            requestParam, BuildActionInfo(nameof(AddItemsToMigrateAsync)));
    }

    /// <summary>
    /// Unlike AddItemsToMigrateAsync, there is no argument check, and the call goes straight to the
    /// stub with CallOptions instead of through the executer.
    /// </summary>
    public async Task RestartMigrateItemAsync(ItemToMigrate requestParam)
    {
        var requestGrpcModel = GrpcModelsMapper.ToGrpcModel(requestParam);

        await migrationServiceClient.RestartMigrateItemAsync(requestGrpcModel, CallOptions);
    }

    public async Task<EnvironmentMigrationScanStatusModel> GetEnvironmentScanState()
    {
        var responseResult = await migrationServiceClient.GetEnvironmentScanStateAsync(new EmptyRequest(), CallOptions);

        return GrpcModelsMapper.FromGrpcModel(responseResult);
    }

    public async Task StopEnvironmentScanAsync(string migrationId)
    {
        await migrationServiceClient.StopEnvironmentScanAsync(new MigrationRequest { MigrationId = migrationId }, CallOptions);
    }

    public async Task ScheduleMigrationAsync(string migrationId)
    {
        // Rejects null or empty IDs, so the schedule request never carries a blank MigrationId.
        EnsureArg.IsNotNullOrEmpty(migrationId);

        await GrpcServiceExecuter.ExecuteAsync(ScheduleMigration2,
            new MigrationRequest { MigrationId = migrationId }, BuildActionInfo(nameof(ScheduleMigrationAsync)));
    }

    public async Task CancelScheduleMigrationAsync(string migrationId)
    {
        await migrationServiceClient.CancelScheduleMigrationAsync(new CancelScheduleMigrationRequest { MigrationId = migrationId }, CallOptions);
    }

    public async Task OnSecondaryMigrationServiceError(ErrorMessageEvent errorMessage)
    {
        var grpcModel = GrpcModelsMapper.ToGrpcModel(errorMessage);
        await migrationServiceClient.OnSecondaryMigrationServiceErrorAsync(grpcModel, CallOptions);
    }

    public async Task GenerateReportProcessingMigrationRequestAsync(string migrationId, string? migrationItemId = null)
    {
        EnsureArg.IsNotNullOrEmpty(migrationId);

        // Proto string fields do not accept null, so a missing item ID is sent as an empty string;
        // calling with only "m1" sends MigrationId "m1" and MigrationItemId "".
        var request = new GenerateReportProcessingMigrationRequest { MigrationId = migrationId, MigrationItemId = migrationItemId ?? string.Empty };
        await GrpcServiceExecuter.ExecuteAsync(QueueReportProcessingMigration,
            request, BuildActionInfo(nameof(GenerateReportProcessingMigrationRequestAsync)));
    }

    public async Task<MigrationStateInfoExtended> GetMigrationStateAsync(string migrationId)
    {
        EnsureArg.IsNotNullOrEmpty(migrationId);

        var request = new MigrationRequest { MigrationId = migrationId };
        // Explicit type arguments fix the request and response types the executer works with.
        return await GrpcServiceExecuter.ExecuteAsync<MigrationRequest, MigrationStateInfoExtended>(GetMigrationStateExtended,
            request, BuildActionInfo(nameof(GetMigrationStateAsync)));
    }

    public async Task<SecondaryServiceStateResult?> GetSecondaryServiceState(string migrationId, string serviceUrl)
    {
        var request = new GetSecondaryServiceStateRequest { MigrationId = migrationId, ServiceUrl = serviceUrl };
        var responseResult = await migrationServiceClient.GetSecondaryServiceStateAsync(request, CallOptions);

        // The mapper's result is nullable, so callers must handle a null state.
        return GrpcModelsMapper.FromGrpcModel(responseResult);
    }

    public async Task<ExportMigrationHistoryFromRedisToSqliteState> CheckExportMigrationHistoryState()
    {
        var responseResult = await migrationServiceClient.CheckExportMigrationHistoryStateAsync(new EmptyRequest(), CallOptions);

        // Only the State field of the response is returned; any other fields are dropped.
        return responseResult.State;
    }
}
