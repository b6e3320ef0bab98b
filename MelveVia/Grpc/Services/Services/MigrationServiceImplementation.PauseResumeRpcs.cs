/*
 * Handles gRPC calls for controlling migrations: starting, pausing and resuming them, reading
 * running migrations, state and settings defaults, stopping readiness scans, exporting history,
 * building failure reports, receiving secondary-service errors and saving OAuth2 credentials. The
 * handlers follow two patterns. Some map the proto request with GrpcModelsMapper, call
 * primaryMigrationService or eventsSubscriber directly, and build the ResponseStatus themselves.
 * Others reject a null request or context with EnsureArg, then pass a worker method, the request
 * and an error message from BuildErrorMessage to the executor returned by GetServiceExecuter().
 */
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Services;
using EnsureThat;
using Grpc.Core;

namespace MelveVia.Grpc.Services.Services
{
    public partial class MigrationServiceImplementation : MigrationService.MigrationServiceBase
    {
        /// <summary>
        /// The running migrations from primaryMigrationService are converted into the proto
        /// response by GrpcModelsMapper.ToGrpcModel.
        /// </summary>
        public override async Task<RunningMigrationsResponse> GetRunningMigrations(Google.Protobuf.WellKnownTypes.Empty request,
            ServerCallContext context)
        => GrpcModelsMapper.ToGrpcModel(primaryMigrationService.GetRunningOverallMigrations());

        /// <summary>
        /// The boolean returned by Start becomes Success when true and Error when false. Any
        /// exception thrown by Start is not caught here.
        /// </summary>
        public override async Task<Proto.Common.ResponseStatus> StartMigration(MigrationRequest request,
            ServerCallContext context)
        {
            // Only MigrationId is copied into the common model; no other request field is carried
            // over.
            var messageBase = new MelveVia.Grpc.Common.Models.StartMigrationRequest
            {
                MigrationId = request.MigrationId
            };

            var migrationStarted = primaryMigrationService.Start(messageBase);

            return new Proto.Common.ResponseStatus()
            {
                Status = migrationStarted
                    ? Proto.Enums.Status.Success
                    : Proto.Enums.Status.Error
            };
        }

        /// <summary>
        /// If request or context is null, EnsureArg.IsNotNull throws before the executor is
        /// reached. Otherwise the executor gets PauseMigrationAsync and an error message built from
        /// a cached string.
        /// </summary>
        public override async Task<Proto.Common.ResponseStatus> PauseMigration(MigrationRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, StringCache.gi(-1159024934));
            EnsureArg.IsNotNull(context, StringCache.gi(-1159024948));

            return await GetServiceExecuter().ExecuteAsync(PauseMigrationAsync, request,
                BuildErrorMessage(StringCache.gi(-1159026775)));
        }

        /// <summary>
        /// Success is reported as soon as StopMigrationReadinessScan returns, because this handler
        /// has no result to inspect.
        /// </summary>
        public override async Task<Proto.Common.ResponseStatus> StopMigrationReadinessScan(
            MigrationReadinessScanRequest request,
            ServerCallContext context)
        {
            var job = GrpcModelsMapper.FromGrpcModel(request);

            primaryMigrationService.StopMigrationReadinessScan(job);

            return new Proto.Common.ResponseStatus()
            {
                Status = Proto.Enums.Status.Success
            };
        }

        /// <summary>
        /// Follows the same guard-then-executor sequence as PauseMigration, with
        /// GetMigrationStateInfoExtendedAsync as the worker.
        /// </summary>
        public override async Task<MigrationStateInfoExtendedResponse> GetMigrationState(MigrationRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, StringCache.gi(-1159024934));
            EnsureArg.IsNotNull(context, StringCache.gi(-1159024948));

            return await GetServiceExecuter().ExecuteAsync(GetMigrationStateInfoExtendedAsync, request,
                BuildErrorMessage(StringCache.gi(-1159026221)));
        }


        /// <summary>
        /// Request and context are guarded the same way, then ExportMigrationHistoryAsync runs
        /// through the executor with its own error message.
        /// </summary>
        public override async Task<Proto.Common.ResponseStatus> ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryFromRedisToSqliteRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, StringCache.gi(-1159024934));
            EnsureArg.IsNotNull(context, StringCache.gi(-1159024948));

            return await GetServiceExecuter().ExecuteAsync(ExportMigrationHistoryAsync, request,
                BuildErrorMessage(StringCache.gi(-1159025949)));
        }

        /// <summary>
        /// MigrationId is mapped through GrpcModelsMapper, while MigrationItemId is passed to the
        /// report call unchanged.
        /// </summary>
        public override async Task<Proto.Common.ResponseStatus> GenerateReportProcessingMigration(GenerateReportProcessingMigrationRequest request, ServerCallContext context)
        {
            primaryMigrationService.GenerateFailureItemsReport(
                GrpcModelsMapper.FromGrpcModel(request.MigrationId),
                request.MigrationItemId
            );

            return new Proto.Common.ResponseStatus
            {
                Status = Proto.Enums.Status.Success
            };
        }

        /// <summary>
        /// The mapped error is forwarded to eventsSubscriber rather than to
        /// primaryMigrationService. Success is returned once that call returns.
        /// </summary>
        public override async Task<Proto.Common.ResponseStatus> OnMigrationSecondaryServiceError(OnSecondaryMigrationServiceErrorRequest request, ServerCallContext context)
        {
            var eventArgs = GrpcModelsMapper.FromGrpcModel(request);

            eventsSubscriber.OnSecondaryMigrationServiceError(eventArgs);

            return new Proto.Common.ResponseStatus
            {
                Status = Proto.Enums.Status.Success
            };
        }

        /// <summary>
        /// Credentials are saved only through the executor path, after both null guards pass.
        /// </summary>
        public override async Task<Proto.Common.ResponseStatus> SaveOAuth2Credentials(
            OAuth2SaveRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, StringCache.gi(-1159024934));
            EnsureArg.IsNotNull(context, StringCache.gi(-1159024948));

            return await GetServiceExecuter().ExecuteAsync(SaveOAuth2TokenAsync, request,
                BuildErrorMessage(StringCache.gi(-1159026484)));
        }

        /// <summary>
        /// Mirrors PauseMigration, but hands ResumeMigrationAsync to the executor with a separate
        /// error message.
        /// </summary>
        public override async Task<Proto.Common.ResponseStatus> ResumeMigration(MigrationRequest request,
            ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, StringCache.gi(-1159024934));
            EnsureArg.IsNotNull(context, StringCache.gi(-1159024948));

            return await GetServiceExecuter().ExecuteAsync(ResumeMigrationAsync, request,
                BuildErrorMessage(StringCache.gi(-1159026866)));
        }

        /// <summary>
        /// The defaults object is mapped and wrapped in the Defaults field. This handler does not
        /// read the request.
        /// </summary>
        public override async Task<GetPrimaryServiceSettingsDefaultsResponse> GetPrimaryServiceSettingsDefaults(GetPrimaryServiceSettingsDefaultsRequest request, ServerCallContext context)
        {
            var settingsDefaults = primaryMigrationService.GetPrimaryServiceSettingsDefaults();
            return new GetPrimaryServiceSettingsDefaultsResponse
            {
                Defaults = GrpcModelsMapper.ToGrpcModel(settingsDefaults)
            };
        }
    }
}
