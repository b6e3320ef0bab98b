/*
 * Exposes migration control over gRPC. Most public overrides first reject a null request or call
 * context, then hand a private one-argument handler of the same name to a shared
 * GrpcServiceExecuter, along with a label built from that name. Each handler maps or unpacks the
 * request, forwards it to the injected ISecondaryMigrationService, and replies with a fixed Ok
 * status, or with the worker count for GetTotalActiveMigrationWorkers. The service and the
 * executer are shared by all calls on an instance, and no handler keeps state of its own.
 */
using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Enums;
using MelveVia.Grpc.Proto.Services;
using Grpc.Core;
using EnsureThat;
using Status = MelveVia.Grpc.Proto.Enums.Status;

namespace MelveVia.Grpc.Services.Services
{
    public class SecondaryMigrationServiceImplementation : SecondaryMigrationService.SecondaryMigrationServiceBase
    {
        private readonly ISecondaryMigrationService _secondaryMigrationService;

        /// <summary>
        /// One executer instance serves every RPC on this object, so any settings it holds apply to
        /// all of them alike.
        /// </summary>
        private GrpcServiceExecuter _grpcServiceExecuter = new GrpcServiceExecuter(false, 3600, 5);

        public SecondaryMigrationServiceImplementation(ISecondaryMigrationService secondaryMigrationService)
        {
            // A null service is rejected here, so no handler has to check it per call.
            _secondaryMigrationService = secondaryMigrationService ?? throw new ArgumentNullException(nameof(secondaryMigrationService));
        }

        #region Public Methods

        public override async Task<ResponseStatus> RestartMigrateItem(ItemToMigrateRequest request, ServerCallContext context)
        {
            // EnsureArg throws before the executer runs, so a null argument never reaches the
            // handler or the label code.
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // The method group RestartMigrateItem here also names the private one-parameter
            // overload below, which does the mapping and the service call.
            return await _grpcServiceExecuter.ExecuteAsync(RestartMigrateItem, request, WrapWithGrpcName(nameof(RestartMigrateItem)));
        }

        public override async Task<ResponseStatus> StartItemMigration(ItemToMigrateRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            return await _grpcServiceExecuter.ExecuteAsync(StartItemMigration, request, WrapWithGrpcName(nameof(StartItemMigration)));
        }

        public override async Task<ResponseStatus> StopMigrateItem(ItemToMigrateRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            return await _grpcServiceExecuter.ExecuteAsync(StopMigrateItem, request, WrapWithGrpcName(nameof(StopMigrateItem)));
        }

        public override async Task<ResponseStatus> Stop(MigrationStopRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            return await _grpcServiceExecuter.ExecuteAsync(Stop, request, WrapWithGrpcName(nameof(Stop)));
        }

        public override async Task<ResponseStatus> KillMigrationItemProcess(
            KillMigrationItemProcessRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            return await _grpcServiceExecuter.ExecuteAsync(KillMigrationItemProcess, request, WrapWithGrpcName(nameof(KillMigrationItemProcess)));
        }

        public override async Task<ResponseStatus> MigrationCompleted(MigrationRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            return await _grpcServiceExecuter.ExecuteAsync(MigrationCompleted, request, WrapWithGrpcName(nameof(MigrationCompleted)));
        }

        public override async Task<GetTotalActiveMigrationWorkersResponse> GetTotalActiveMigrationWorkers(EmptyRequest request, ServerCallContext context)
        {
            // Unlike the other RPCs, no null check runs here, and the request goes straight to the
            // executer.
            return await _grpcServiceExecuter.ExecuteAsync(GetTotalActiveMigrationWorkers, request, WrapWithGrpcName(nameof(GetTotalActiveMigrationWorkers)));
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// For example, nameof(StopMigrateItem) becomes "Grpc_v145 - StopMigrateItem", the label
        /// passed with that call.
        /// </summary>
        private static string WrapWithGrpcName(string name) => $"Grpc_v145 - {name}";

        private async Task<ResponseStatus> RestartMigrateItem(ItemToMigrateRequest request)
        {
            // Converts the proto request into the ItemToMigrate model that the service layer
            // takes.
            ItemToMigrate itemToMigrate = GrpcModelsMapper.FromGrpcModel(request);

            // The service result is not inspected, so the Ok below is returned whenever this call
            // comes back without throwing.
            _secondaryMigrationService.RestartMigrateItem(itemToMigrate);

            // The ValueTask is already complete, so the await finishes at once without suspending.
            return await new ValueTask<ResponseStatus>(new ResponseStatus { Status = Status.Ok });
        }

        private async Task<ResponseStatus> StartItemMigration(ItemToMigrateRequest request)
        {
            ItemToMigrate itemToMigrate = GrpcModelsMapper.FromGrpcModel(request);

            _secondaryMigrationService.StartItemMigration(itemToMigrate);

            return await new ValueTask<ResponseStatus>(new ResponseStatus { Status = Status.Ok });
        }

        private async Task<ResponseStatus> StopMigrateItem(ItemToMigrateRequest request)
        {
            ItemToMigrate itemToMigrate = GrpcModelsMapper.FromGrpcModel(request);

            _secondaryMigrationService.StopMigrateItem(itemToMigrate);

            return await new ValueTask<ResponseStatus>(new ResponseStatus { Status = Status.Ok });
        }

        private async Task<ResponseStatus> Stop(MigrationStopRequest request)
        {
            // The cast keeps the numeric value of the proto enum, so both StopReason enums must
            // use the same numbers for each reason.
            _secondaryMigrationService.Stop(request.MigrationId, (Common.Models.Enums.StopReason)request.StopReason);

            return await new ValueTask<ResponseStatus>(new ResponseStatus { Status = Status.Ok });
        }

        private async Task<ResponseStatus> KillMigrationItemProcess(KillMigrationItemProcessRequest request)
        {
            // Both the migration id and the item id are passed through unchanged, with no lookup
            // or validation here.
            _secondaryMigrationService.KillMigrationItemProcess(request.MigrationId, request.Id);

            return await new ValueTask<ResponseStatus>(new ResponseStatus { Status = Status.Ok });
        }

        private async Task<ResponseStatus> MigrationCompleted(MigrationRequest request)
        {
            // Only the migration id is read from the request. The reply is Ok as long as the
            // service call returns normally.
            _secondaryMigrationService.MigrationCompleted(request.MigrationId);

            return await new ValueTask<ResponseStatus>(new ResponseStatus { Status = Status.Ok });
        }

        private async Task<GetTotalActiveMigrationWorkersResponse> GetTotalActiveMigrationWorkers(EmptyRequest request)
        {
            // The count is copied into the response as is, with no range or sign check.
            int totalActiveMigrationWorkers = _secondaryMigrationService.GetTotalActiveMigrationWorkers();

            return await new ValueTask<GetTotalActiveMigrationWorkersResponse>(new GetTotalActiveMigrationWorkersResponse
            {
                TotalActiveMigrationWorkers = totalActiveMigrationWorkers
            });
        }

        #endregion Private Methods
    }
}
