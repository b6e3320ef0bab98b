/*
 * Serves part of the gRPC migration service by mapping proto messages to domain models and
 * forwarding them to primaryMigrationService or eventsSubscriber. Guarded handlers reject a null
 * request or context, then hand a private worker method, the request and an error message built
 * from the RPC name to the executer from GetServiceExecuter. Direct handlers call the service
 * synchronously and wrap the result in an already completed ValueTask, so their exceptions never
 * pass through the executer. Those direct handlers report Success whenever the call returns
 * without throwing.
 */
namespace MelveVia.Grpc.Services.Services
{
#region Namespace

using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Common;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using Ensure.That;
using global::Grpc.Core;

#endregion

/// <inheritdoc />
public partial class MigrationServiceImplementation : MigrationService.MigrationServiceBase
{
    /// <inheritdoc />
    public override async Task<ResponseStatus> Migrate(MigrationRequest request, ServerCallContext context)
    {
        // EnsureArg throws ArgumentNullException here, so a null argument fails before the
        // executer or worker is ever reached.
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        // ExecuteMigrationRequestAsync is not called directly; it is passed as a delegate for the
        // executer to run with the request, alongside a message tagged with this RPC's name.
        return await GetServiceExecuter().ExecuteAsync<MigrationRequest, ResponseStatus>(
            ExecuteMigrationRequestAsync,
            request,
            BuildErrorMessage(nameof(Migrate)));
    }

    /// <inheritdoc />
    public override async Task<EnvironmentMigrationScanStatusResponse> GetEnvironmentMigrationStatus(
        EmptyRequest request,
        ServerCallContext context) =>
        await new ValueTask<EnvironmentMigrationScanStatusResponse>(
            primaryMigrationService.GetEnvironmentScanStatus().ToGrpcModel());

    /// <inheritdoc />
    public override async Task<ResponseStatus> NotifyAboutSecondaryMigrationServiceStopped(
        SecondaryMigrationServiceStoppedEventRequest request,
        ServerCallContext context)
    {
        // The mapped event args go to the subscriber synchronously within the call, before any
        // response is built.
        var eventArgs = GrpcModelsMapper.FromGrpcModel(request);
        eventsSubscriber.OnSecondaryMigrationServiceStopped(eventArgs);

        // A ValueTask around a ready value completes at once, so the await just unwraps the
        // Success status without yielding.
        return await new ValueTask<ResponseStatus>(new ResponseStatus { Status = MelveVia.Grpc.Proto.Enums.Status.Success, });
    }

    /// <inheritdoc />
    public override async Task<ResponseStatus> PublishMigrationStopped(
        PublishMigrationStoppedRequest request,
        ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        // Follows the same guard-then-executer pattern as Migrate, with
        // PublishMigrationStoppedAsync as the worker.
        return await GetServiceExecuter().ExecuteAsync<PublishMigrationStoppedRequest, ResponseStatus>(
            PublishMigrationStoppedAsync,
            request,
            BuildErrorMessage(nameof(PublishMigrationStopped)));
    }

    /// <inheritdoc />
    public override async Task<ResponseStatus> StartOfficeCoExistence(
        StartOfficeCoExistenceRequest request,
        ServerCallContext context)
    {
        var coExistenceData = GrpcModelsMapper.FromGrpcModel(request);
        // Success only means that this start call returned; nothing here waits for the coexistence
        // process or checks its outcome.
        primaryMigrationService.StartOfficeCoExistenceProcess(coExistenceData);
        return await new ValueTask<ResponseStatus>(new ResponseStatus { Status = MelveVia.Grpc.Proto.Enums.Status.Success, });
    }

    /// <inheritdoc />
    public override async Task<ResponseStatus> MigrationReadinessScan(
        MigrationReadinessScanRequest request,
        ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        // The readiness scan runs through the executer, so its worker gets the same error message
        // handling as the other guarded RPCs.
        return await GetServiceExecuter().ExecuteAsync<MigrationReadinessScanRequest, ResponseStatus>(
            RunMigrationReadinessScanAsync,
            request,
            BuildErrorMessage(nameof(MigrationReadinessScan)));
    }

    /// <inheritdoc />
    public override async Task<ResponseStatus> GenerateReportProcessingMigration(
        GenerateReportProcessingMigrationRequest request,
        ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        // GenerateReportProcessingMigrationAsync is run by the executer with the request and an
        // error message named after this RPC.
        return await GetServiceExecuter().ExecuteAsync<GenerateReportProcessingMigrationRequest, ResponseStatus>(
            GenerateReportProcessingMigrationAsync,
            request,
            BuildErrorMessage(nameof(GenerateReportProcessingMigration)));
    }

    /// <inheritdoc />
    public override async Task<UploadLargeFileStatusResponse> UploadLargeFile(
        UploadLargeFileRequest request,
        ServerCallContext context)
    {
        // The request is mapped and the upload runs on the calling thread; the returned status
        // object is then converted back with ToGrpcModel.
        var uploadResult = primaryMigrationService.UploadLargeFile(GrpcModelsMapper.FromGrpcModel(request));

        return await new ValueTask<UploadLargeFileStatusResponse>(uploadResult.ToGrpcModel());
    }

    /// <inheritdoc />
    public override async Task<RunningMigrationsResponse> GetRunningMigrations(
        MelveVia.Grpc.Proto.Common.EmptyRequest request,
        ServerCallContext context)
    {
        // Even the EmptyRequest is checked, keeping this RPC consistent with the other
        // executer-based handlers.
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));

        return await GetServiceExecuter().ExecuteAsync<EmptyRequest, RunningMigrationsResponse>(
            GetRunningMigrationsAsync,
            request,
            BuildErrorMessage(nameof(GetRunningMigrations)));
    }

    /// <inheritdoc />
    public override async Task<CheckExportMigrationHistoryStateResponse>
        CheckExportMigrationHistoryFromRedisToSqliteState(
            EmptyRequest request,
            ServerCallContext context)
    {
        var state = primaryMigrationService.CheckExportMigrationHistoryState();
        // The state from the service is copied into the response as is, with no mapping step in
        // between.
        return await new ValueTask<CheckExportMigrationHistoryStateResponse>(new CheckExportMigrationHistoryStateResponse
        {
            State = state,
        });
    }

    /// <inheritdoc />
    public override async Task<ResponseStatus> MicrosoftGraphDeviceFlowDataSave(
        MicrosoftGraphDeviceFlowSaveRequest request,
        ServerCallContext context)
    {
        // Only ConfigurationId goes through the mapper; the Json string is passed to the service
        // unchanged.
        primaryMigrationService.MicrosoftGraphDeviceFlowDataSave(
            GrpcModelsMapper.FromGrpcModel(request.ConfigurationId),
            request.Json);
        return await new ValueTask<ResponseStatus>(new ResponseStatus { Status = MelveVia.Grpc.Proto.Enums.Status.Success, });
    }
}
}
