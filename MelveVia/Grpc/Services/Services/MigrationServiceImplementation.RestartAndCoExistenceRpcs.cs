/*
 * Adds gRPC handlers to the migration service for coexistence start, item restarts, large-file
 * upload, environment scans, scheduled-migration cancelling and secondary-service state. Handlers
 * follow one of two paths. Some null-check the request and context, then pass a delegate, the
 * request and an RPC-named error message to GetServiceExecuter().ExecuteAsync. Others convert or
 * read the request, call primaryMigrationService directly and wrap the result themselves, so
 * exceptions from those calls leave the RPC without passing through the executer.
 */
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using EnsureThat;
using Grpc.Core;
using Status = MelveVia.Grpc.Proto.Enums.Status;

namespace MelveVia.Grpc.Services.Services
{
    public partial class MigrationServiceImplementation : MigrationService.MigrationServiceBase
    {
        #region StartOfficeCoExistence Rpc
        public override async Task<ResponseStatus> StartOfficeCoExistence(
            StartOfficeCoExistenceRequest request, 
            ServerCallContext context)
        {
            // These checks run outside the executer, so a null request or context throws before
            // any delegate runs and is not handled by the executer.
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // The executer invokes StartOfficeCoExistenceAsync with the request, and the message
            // from BuildErrorMessage names this RPC for any failure it reports.
            return await GetServiceExecuter().ExecuteAsync(
                StartOfficeCoExistenceAsync,
                request,
                BuildErrorMessage(nameof(StartOfficeCoExistence)));
        }
        #endregion

        #region ReInitiateMigration Rpc
        public override async Task<ResponseStatus> RestartMigrateItem(
            ItemToMigrateRequest request,
            ServerCallContext context)
        {
            var itemToMigrate = request.FromGrpcModel();
            // The restart call returns nothing, so the reply below reports Success whenever this
            // call returns without throwing.
            primaryMigrationService.RestartMigrateItem(itemToMigrate);
                
            // Task.FromResult yields an already completed task, so the await finishes at once and
            // no asynchronous work happens in this handler.
            return await Task.FromResult(new ResponseStatus()
            {
                Status = Status.Success
            });
        }
        #endregion

        #region ReInitiateMigration Rpc
        public override async Task<ResponseStatus> BulkRestartMigrationItems(
            BulkRestartMigrationItemsRequest request,
            ServerCallContext context)
        {
            var bulkRestartMigrationItemsData = request.FromGrpcModel();
            // The whole converted batch goes to the service in one call, and Success is returned
            // on any normal return regardless of how many items were restarted.
            primaryMigrationService.BulkRestartMigrationItems(bulkRestartMigrationItemsData);

            return await Task.FromResult(new ResponseStatus()
                {
                    Status = Status.Success
                });
        }
        #endregion

        #region UploadLargeFile Rpc
        public override async Task<UploadLargeFileStatusResponse?> UploadLargeFile(
            UploadLargeFileRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // The lambda calls UploadLargeFile with the path and size and copies its result into a
            // new response through SerialiseTo. It then wraps that response in a completed task to
            // match the asynchronous delegate the executer expects.
            return await GetServiceExecuter().ExecuteAsync(
                (request1) => Task
                    .FromResult(
                        primaryMigrationService
                            .UploadLargeFile(
                                request1.FilePath,
                                request1.FileSize)
                            .SerialiseTo(new UploadLargeFileStatusResponse())),
                request,
                BuildErrorMessage(nameof(UploadLargeFile)));
        }
        #endregion

        #region GetMigrationProcessState Rpc
        public override async Task<MigrationStateInfoResponse?> GetMigrationProcessState(
            MigrationRequest request,
            ServerCallContext context)
        {
            // The state is looked up by the raw MigrationId and converted with ToGrpcModel;
            // ValueTask.FromResult only supplies an awaitable for the synchronous result.
            return await ValueTask.FromResult(primaryMigrationService
                .GetMigrationProcessStateInfo(request.MigrationId)
                .ToGrpcModel());
        }
        #endregion

        #region StopEnvironmentScan Rpc
        public override async Task<ResponseStatus> StopEnvironmentScan(
            MigrationRequest request,
            ServerCallContext context)
        {
            // The id is converted from its gRPC form before the service sees it, unlike
            // GetMigrationProcessState, which passes the raw id.
            var migrationId = request
                .MigrationId
                .FromGrpcModel();

            primaryMigrationService
                .StopEnvironmentScan(migrationId);

            return await Task.FromResult(new ResponseStatus()
                {
                    Status = Status.Success
                });
        }
        #endregion

        #region GetEnvironmentScanStatus Rpc
        public override async Task<EnvironmentMigrationScanStatusResponse> GetEnvironmentScanStatus(
            EmptyRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // Even an EmptyRequest is null-checked, because the executer is handed the request
            // object itself.
            return await GetServiceExecuter().ExecuteAsync(
                GetEnvironmentMigrationScanStatusAsync,
                request,
                BuildErrorMessage(nameof(GetEnvironmentScanStatus)));
        }
        #endregion

        #region CancelScheduleMigration Rpc
        public override async Task<ResponseStatus> CancelScheduleMigration(
            CancelScheduleMigrationRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // Cancelling is delegated to CancelScheduledMigrationAsync through the executer, so
            // failures are reported under this RPC's name.
            return await GetServiceExecuter().ExecuteAsync(
                CancelScheduledMigrationAsync,
                request,
                BuildErrorMessage(nameof(CancelScheduleMigration)));
        }
        #endregion

        #region SecondaryMigrationServiceStopped
        public override async Task<ResponseStatus> SecondaryMigrationServiceStoppedEvent(
            SecondaryMigrationServiceStoppedEventRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // The stop notification is forwarded to PublishSecondaryServiceStoppedAsync, and this
            // handler adds no logic of its own.
            return await GetServiceExecuter().ExecuteAsync(
                PublishSecondaryServiceStoppedAsync,
                request,
                BuildErrorMessage(nameof(SecondaryMigrationServiceStoppedEvent)));
        }
        #endregion


        #region GetSecondaryServiceState
        public override async Task<GetSecondaryServiceStateResponse> GetSecondaryServiceState(GetSecondaryServiceStateRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));

            // The state lookup runs inside the executer and returns whatever
            // GetSecondaryServiceStateAsync builds.
            return await GetServiceExecuter().ExecuteAsync(
                GetSecondaryServiceStateAsync,
                request,
                BuildErrorMessage(nameof(GetSecondaryServiceState)));
        }
        #endregion

        #region GetSecondaryServiceSettingsDefaults
        public override async Task<GetSecondaryServiceSettingsDefaultsResponse> GetSecondaryServiceSettingsDefaults(
            GetSecondaryServiceSettingsDefaultsRequest request,
            ServerCallContext context)
        {
            // The lookup can return null, for example for a secondary id with no stored defaults.
            var defaults = primaryMigrationService
                .GetSecondaryServiceSettingsDefaults(request.SecondaryId);

            // Found carries the null check into the reply, so a caller can tell "no defaults"
            // apart from an empty defaults message.
            var response = new GetSecondaryServiceSettingsDefaultsResponse
            {
                Found = defaults != null
            };

            // Defaults is assigned only when present; for an unknown id the reply has Found false
            // and Defaults left unset.
            if (defaults != null)
            {
                response.Defaults = defaults.ToGrpcModel();
            }

            return await ValueTask.FromResult(response);
        }
        #endregion
    }
}
