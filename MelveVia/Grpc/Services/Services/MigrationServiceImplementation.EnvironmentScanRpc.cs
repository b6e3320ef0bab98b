/*
 * Exposes migration operations over gRPC. Each public RPC override rejects a null request or
 * context, then passes a private handler, the request and an error message built from the RPC's
 * name to the service executer. The private handlers convert between gRPC and internal models with
 * GrpcModelsMapper and call either primaryMigrationService or eventsSubscriber. They return an
 * already-completed ValueTask result.
 */
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using EnsureThat;
using Grpc.Core;

namespace MelveVia.Grpc.Services.Services;

public partial class MigrationServiceImplementation : MigrationService.MigrationServiceBase
{
    /// <summary>
    /// Ok is returned as soon as StartMigrationReadinessScan returns without throwing; nothing from
    /// the scan itself goes into the response.
    /// </summary>
    private async Task<ResponseStatus> StartMigrationReadinessScanAsync(MigrationReadinessScanRequest request)
    {
        var internalRequest = GrpcModelsMapper.FromGrpcModel(request);
        primaryMigrationService.StartMigrationReadinessScan(internalRequest);

        return await new ValueTask<ResponseStatus>(new ResponseStatus()
        {
            Status = Proto.Enums.Status.Ok
        });
    }

    /// <inheritdoc/>
    public override async Task<ResponseStatus> EnvironmentScan(EnvironmentScanRequest request, ServerCallContext context)
    {
        // These checks run before the executer is invoked, so a null argument throws here rather
        // than inside ExecuteAsync.
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        // StartEnvironmentScanAsync receives the unmodified request; the error message carries the
        // name "EnvironmentScan".
        return await GetServiceExecuter().ExecuteAsync(StartEnvironmentScanAsync, request, BuildErrorMessage(nameof(EnvironmentScan)));
    }

    /// <inheritdoc/>
    public override async Task<ResponseStatus> ProvideItemToMigrate(ItemToMigrateRequest request, ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        // This RPC follows the same pattern with MigrateItemAsync as the handler.
        return await GetServiceExecuter().ExecuteAsync(MigrateItemAsync, request, BuildErrorMessage(nameof(ProvideItemToMigrate)));
    }

    /// <inheritdoc/>
    public override async Task<ResponseStatus> GenerateReportProcessingMigration(GenerateReportProcessingMigrationRequest request, ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        // GenerateReportForMigrationAsync is the handler, and the error message is labelled with
        // this RPC's name.
        return await GetServiceExecuter().ExecuteAsync(GenerateReportForMigrationAsync, request, BuildErrorMessage(nameof(GenerateReportProcessingMigration)));
    }

    /// <summary>
    /// The empty request is never read; the connected-server list from the primary service is
    /// mapped straight into the response.
    /// </summary>
    private async Task<ActiveSecondaryServersDataResponse> GetActiveSecondaryServersDataAsync(EmptyRequest request)
    {
        return await new ValueTask<ActiveSecondaryServersDataResponse>(GrpcModelsMapper.ToGrpcModel(primaryMigrationService.GetConnectedServers()));
    }

    /// <inheritdoc/>
    public override async Task<ResponseStatus> OnSecondaryMigrationServiceError(OnSecondaryMigrationServiceErrorRequest request, ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        // Errors reported by a secondary service are routed to OnSecondaryServiceErrorAsync
        // through the same executer path.
        return await GetServiceExecuter().ExecuteAsync(OnSecondaryServiceErrorAsync, request, BuildErrorMessage(nameof(OnSecondaryMigrationServiceError)));
    }

    /// <summary>
    /// ScheduleType is passed through as-is, while MigrationId is converted by the mapper before
    /// the cancel call.
    /// </summary>
    private async Task<ResponseStatus> CancelScheduledMigrationAsync(CancelScheduleMigrationRequest request)
    {
        primaryMigrationService.CancelScheduleMigration(request.ScheduleType, GrpcModelsMapper.FromGrpcModel(request.MigrationId));

        return await new ValueTask<ResponseStatus>(new ResponseStatus()
        {
            Status = Proto.Enums.Status.Ok
        });
    }

    /// <summary>
    /// Heartbeats are forwarded to the events subscriber rather than the primary service, then
    /// acknowledged with Ok.
    /// </summary>
    private async Task<ResponseStatus> PublishSecondaryHeartbeatAsync(PublishSecondaryMigrationServiceHeartbeatRequest request)
    {
        var internalRequest = GrpcModelsMapper.FromGrpcModel(request);
        eventsSubscriber.OnSecondaryMigrationServiceHeartbeat(internalRequest);

        return await new ValueTask<ResponseStatus>(new ResponseStatus()
        {
            Status = Proto.Enums.Status.Ok
        });
    }

    /// <summary>
    /// The state is looked up by the request's ServiceId, used unconverted, and the result is
    /// mapped to the gRPC response.
    /// </summary>
    private async Task<GetSecondaryServiceStateResponse> GetSecondaryServiceStateAsync(GetSecondaryServiceStateRequest request)
    {
        return await new ValueTask<GetSecondaryServiceStateResponse>(GrpcModelsMapper.ToGrpcModel(primaryMigrationService.GetSecondaryServiceState(request.ServiceId)));
    }

    /// <inheritdoc/>
    public override async Task<GetPrimaryServiceSettingsDefaultsResponse> GetPrimaryServiceSettingsDefaults(EmptyRequest request, ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        // The request here is an EmptyRequest but is still null-checked and passed to the handler.
        return await GetServiceExecuter().ExecuteAsync(GetPrimaryServiceSettingsDefaultsAsync, request, BuildErrorMessage(nameof(GetPrimaryServiceSettingsDefaults)));
    }

    /// <summary>
    /// The request is mapped to its internal form, the coexistence process is stopped
    /// synchronously, and Ok is returned if no exception was thrown.
    /// </summary>
    private async Task<ResponseStatus> StopOfficeCoExistenceAsync(StopOfficeCoExistenceRequest request)
    {
        var internalRequest = GrpcModelsMapper.FromGrpcModel(request);
        primaryMigrationService.StopOfficeCoExistenceProcess(internalRequest);

        return await new ValueTask<ResponseStatus>(new ResponseStatus()
        {
            Status = Proto.Enums.Status.Ok
        });
    }
}
