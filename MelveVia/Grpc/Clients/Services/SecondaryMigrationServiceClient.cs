/*
 * Wraps the generated secondary migration gRPC client behind ISecondaryMigrationServiceClient, so
 * callers pass domain values instead of proto messages. Each public method checks its arguments
 * with EnsureThat, builds or converts the proto request, and hands an async delegate to
 * GrpcServiceExecuter along with an action description. The private Internal methods are those
 * delegates. They convert ItemToMigrate with ToGrpcModel where needed and make the call on the
 * single generated client created in the constructor.
 */
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using EnsureThat;
using NLog;

namespace MelveVia.Grpc.Clients.Services
{
    public class SecondaryMigrationServiceClient : BaseServiceClient, ISecondaryMigrationServiceClient
    {
        /// <summary>
        /// Static NLog logger shared by every instance; here it only traces construction.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Generated stub built once per instance; every remote call in this class goes through it.
        /// </summary>
        private readonly Proto.Services.SecondaryMigrationService.SecondaryMigrationServiceClient _grpcSecondaryMigrationServiceClient;

        public SecondaryMigrationServiceClient(IGrpcServiceConfig serviceConfig) : base(serviceConfig, true)
        {
            // Runs after the base constructor, so _serviceConfig is already set and supplies the
            // channel's host and port.
            _grpcSecondaryMigrationServiceClient = new Proto.Services.SecondaryMigrationService.SecondaryMigrationServiceClient(BuildChannelCallInvoker(_serviceConfig.Host, _serviceConfig.Port));
            _logger.Trace("SecondaryMigrationServiceClient created at host:{0} & port:{1}", serviceConfig.Host, serviceConfig.Port);
        }

        /// <summary>
        /// When the caller omits stopReason, StopReason.Default is sent.
        /// </summary>
        public async Task Stop(string migrationId, StopReason stopReason = StopReason.Default)
        {
            EnsureArg.IsNotNullOrEmpty(migrationId, nameof(migrationId));

            var migrationStopRequest = new Proto.Services.MigrationStopRequest
            {
                MigrationId = migrationId,
                StopReason = (MelveVia.Grpc.Proto.Enums.StopReason)stopReason
            };

            // This is passed to the executer only as its request argument. The lambda below
            // ignores it and sends the captured migrationStopRequest instead.
            var migrationRequest = new Proto.Services.MigrationRequest
            {
                MigrationId = migrationId
            };

            await GrpcServiceExecuter.ExecuteAsync(async (Proto.Services.MigrationRequest request) =>
            {
                await _grpcSecondaryMigrationServiceClient.StopAsync(migrationStopRequest, CallOptions);
            }, migrationRequest, BuildActionInfo("Making grpc call to stop migration"));
        }

        /// <summary>
        /// Returns the ResponseStatus that the executer yields from InternalStartItemMigration.
        /// </summary>
        public async Task<ResponseStatus> StartItemMigration(ItemToMigrate request)
        {
            EnsureArg.IsNotNull(request, nameof(request));

            // The item Id goes into the action description so that each item's call can be told
            // apart.
            var result = await GrpcServiceExecuter.ExecuteAsync(InternalStartItemMigration, request, BuildActionInfo($"Making grpc call to start item migration {request.Id}"));

            return result;
        }

        public async Task StopMigrateItem(ItemToMigrate request)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            await GrpcServiceExecuter.ExecuteAsync(InternalStopMigrateItem, request, BuildActionInfo("Making grpc call to stop item migration"));
        }

        public async Task RestartMigrateItem(ItemToMigrate request)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            await GrpcServiceExecuter.ExecuteAsync(InternalRestartMigrateItem, request, BuildActionInfo("Making grpc call to restart item migration"));
        }

        public async Task MigrationCompleted(string migrationId)
        {
            EnsureArg.IsNotNullOrEmpty(migrationId, nameof(migrationId));

            var migrationRequest = new Proto.Services.MigrationRequest
            {
                MigrationId = migrationId
            };

            await GrpcServiceExecuter.ExecuteAsync(InternalMigrationCompleted, migrationRequest, BuildActionInfo("Making grpc call to migration completed"));
        }

        public async Task KillMigrationItemProcess(string migrationId, string id)
        {
            EnsureArg.IsNotNullOrEmpty(migrationId, nameof(migrationId));
            EnsureArg.IsNotNullOrEmpty(id, nameof(id));

            var killMigrationProcessItemRequest = new Proto.Services.KillMigrationItemProcessRequest
            {
                MigrationId = migrationId,
                Id = id
            };

            // The executer needs a request value, so an EmptyRequest fills that slot while the
            // lambda captures the real KillMigrationItemProcessRequest.
            await GrpcServiceExecuter.ExecuteAsync(async (EmptyRequest request) =>
            {
                await _grpcSecondaryMigrationServiceClient.KillMigrationItemProcessAsync(killMigrationProcessItemRequest, CallOptions);
            }, new EmptyRequest(), BuildActionInfo("Making grpc call to kill item migration process"));
        }

        public async Task<int> GetTotalActiveMigrationWorkers()
        {
            // Uses Execute rather than ExecuteAsync and labels the action with the helper's name
            // instead of a BuildActionInfo text.
            return await GrpcServiceExecuter.Execute(InternalGetTotalActiveMigrationWorkers, new EmptyRequest(), nameof(InternalGetTotalActiveMigrationWorkers));
        }

        private async Task<ResponseStatus> InternalStartItemMigration(ItemToMigrate request)
        {
            // ToGrpcModel maps the domain item to the proto message the stub expects; the stop and
            // restart helpers use the same conversion.
            var itemToMigrateRequest = request.ToGrpcModel();

            var result = await _grpcSecondaryMigrationServiceClient.StartItemMigrationAsync(itemToMigrateRequest, CallOptions);

            return result;
        }

        private async Task<int> InternalGetTotalActiveMigrationWorkers(EmptyRequest request)
        {
            var response = await _grpcSecondaryMigrationServiceClient.GetTotalActiveMigrationWorkersAsync(request);

            // Unwraps the worker count from the response message so callers get a plain int.
            return response.TotalActiveMigrationWorkers;
        }

        private async Task InternalStopMigrateItem(ItemToMigrate request)
        {
            var itemToMigrateRequest = request.ToGrpcModel();
            await _grpcSecondaryMigrationServiceClient.StopMigrateItemAsync(itemToMigrateRequest, CallOptions);
        }

        private async Task InternalRestartMigrateItem(ItemToMigrate request)
        {
            var itemToMigrateRequest = request.ToGrpcModel();
            await _grpcSecondaryMigrationServiceClient.RestartMigrateItemAsync(itemToMigrateRequest, CallOptions);
        }

        /// <summary>
        /// The request goes out unchanged, because MigrationCompleted has already built it from the
        /// migration id.
        /// </summary>
        private async Task InternalMigrationCompleted(Proto.Services.MigrationRequest request)
        {
            await _grpcSecondaryMigrationServiceClient.MigrationCompletedAsync(request, CallOptions);
        }
    }
}
