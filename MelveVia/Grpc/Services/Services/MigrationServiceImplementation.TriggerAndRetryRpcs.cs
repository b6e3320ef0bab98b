/*
 * Handles the migration gRPC calls by handing each one to the migration back end. Some handlers
 * check the request and context with EnsureArg, then run a private asynchronous worker through the
 * executer from GetServiceExecuter, passing an error message built from the RPC's name. The other
 * handlers call primaryMigrationService or eventsSubscriber synchronously and map between gRPC and
 * domain models with GrpcModelsMapper. They then return an already completed task. The handlers
 * that return ResponseStatus this way report Success once the call returns without throwing.
 */
using System.Linq;

namespace MelveVia.Grpc.Services.Services;

using System.Threading.Tasks;

using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Enums;
using MelveVia.Grpc.Proto.Services;
using MelveVia.Grpc.Services.Interceptors;
using MelveVia.Grpc.Services.Utils.Extensions;

using EnsureThat;

using Grpc.Core;
using MelveVia.Grpc.Common.Utils;

using MelveVia.Grpc.Common.Utils.Extensions;
using System;

using Status = MelveVia.Grpc.Proto.Enums.Status;

public partial class MigrationServiceImplementation : MigrationService.MigrationServiceBase
{
    /// <inheritdoc cref="MigrationService.MigrationServiceBase.ScheduleMigration"/>
    public override async Task<ResponseStatus> ScheduleMigration(MigrationRequest request, ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        // The request is passed on to StartMigrationAsync. Using nameof keeps the error message
        // tied to the RPC name if the method is renamed.
        return await this.GetServiceExecuter().ExecuteAsync(StartMigrationAsync, request, BuildErrorMessage(nameof(ScheduleMigration)));
    }

    /// <inheritdoc cref="MigrationService.MigrationServiceBase.GetMigrationProcessState"/>
    public async override Task<MigrationProcessStateResponse> GetMigrationProcessState(MigrationRequest request, ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));
        return await this.GetServiceExecuter().ExecuteAsync(GetMigrationProcessStateAsync, request, BuildErrorMessage(nameof(GetMigrationProcessState)));
    }

    public async override Task<MigrationStateInfoExtendedResponse> GetMigrationProcessStateExtended(MigrationRequest request, ServerCallContext context)
    {
        // This call runs synchronously. The mapped result is wrapped in an already completed task,
        // so the await continues without yielding.
        var migrationState = this.primaryMigrationService.GetMigrationProcessStateInfoExtended(request.MigrationId);

        return await Task.FromResult(GrpcModelsMapper.ToGrpcModel(migrationState));
    }

    public async override Task<ResponseStatus> TriggerManualMigration(MigrationRequest request, ServerCallContext context)
    {
        // Only the migration id is mapped and scheduled. No other request field is read here.
        this.primaryMigrationService.ScheduleMigration(GrpcModelsMapper.FromGrpcModel(request.MigrationId));

        return await Task.FromResult(new ResponseStatus { Status = Status.Success });
    }

    public async override Task<ResponseStatus> StopMigrateItem(ItemToMigrateRequest request, ServerCallContext context)
    {
        // The whole request is mapped into the domain item to stop, not just an id.
        var itemToStop = GrpcModelsMapper.FromGrpcModel(request);

        this.primaryMigrationService.StopMigrateItem(itemToStop);

        return await Task.FromResult(new ResponseStatus { Status = Status.Success });
    }

    public async override Task<ResponseStatus> PublishMigrationStopped(PublishMigrationStoppedRequest request, ServerCallContext context)
    {
        // The request is mapped first, so the subscriber receives domain arguments rather than the
        // gRPC message.
        var migrationStoppedArgs = GrpcModelsMapper.FromGrpcModel(request);

        // Inform the slave migrator (this migrator) that the migration has finished
        this.eventsSubscriber.OnSlaveMigrationStopped(migrationStoppedArgs);

        return await Task.FromResult(new ResponseStatus { Status = Status.Success });
    }

    public async override Task<ResponseStatus> PublishStateChanged(PublishStateChangedRequest request, ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        return await this.GetServiceExecuter().ExecuteAsync(PublishStateChangedAsync, request, BuildErrorMessage(nameof(PublishStateChanged)));
    }

    public async override Task<ResponseStatus> MicrosoftGraphDeviceFlowSave(MicrosoftGraphDeviceFlowSaveRequest request, ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));
        return await this.GetServiceExecuter().ExecuteAsync(SaveMicrosoftGraphDeviceFlowAsync, request, BuildErrorMessage(nameof(MicrosoftGraphDeviceFlowSave)));
    }

    public async override Task<CheckExportMigrationHistoryStateResponse> CheckExportMigrationHistoryState(EmptyRequest request, ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));
        return await this.GetServiceExecuter().ExecuteAsync(GetExportMigrationHistoryStateAsync, request, BuildErrorMessage(nameof(CheckExportMigrationHistoryState)));
    }

    public async override Task<RunningMigrationsResponse> GetRunningMigrations(EmptyRequest request, ServerCallContext context)
    {
        var runningMigrations = this.primaryMigrationService.GetRunningMigrations();
        // Keeps only each running migration's id, converted to its gRPC form. When no migrations
        // are running, the list is empty and the response carries no ids.
        var migrationIds = runningMigrations.Select(r => r.MigrationId.ToGrpcModel()).ToList();

        // Generated protobuf repeated fields have no setter, so the collection initializer adds
        // every element of the list to MigrationIds.
        return await Task.FromResult(new RunningMigrationsResponse
        {
            MigrationIds = { migrationIds }
        });
    }

    public async override Task<ResponseStatus> GenerateReportProcessingMigration(GenerateReportProcessingMigrationRequest request, ServerCallContext context)
    {
        // The migration id goes through the mapper, while the item id is passed on exactly as
        // received.
        this.primaryMigrationService.GenerateReportProcessingMigration(GrpcModelsMapper.FromGrpcModel(request.MigrationId), request.MigrationItemId);

        return await Task.FromResult(new ResponseStatus { Status = Status.Success });
    }

    public async override Task<ResponseStatus> RetryItemMigration(ItemToMigrateRequest request, ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        // This follows the same pattern as ScheduleMigration. The ResponseStatus returned here is
        // whatever the executer yields for RetryItemMigrationAsync.
        return await this.GetServiceExecuter().ExecuteAsync(RetryItemMigrationAsync, request, BuildErrorMessage(nameof(RetryItemMigration)));
    }
}
