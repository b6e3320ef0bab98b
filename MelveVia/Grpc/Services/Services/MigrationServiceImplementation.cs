/*
 * Serves the migration gRPC service by turning each incoming call into one call on the primary
 * migration coordinator or on the events subscriber. Most overrides pass a lambda to ExecuteAsync,
 * which fetches the executer through GetServiceExecuter and labels failures with the calling
 * override's name. Inside the lambda the proto request, or some of its fields, is mapped with
 * FromGrpcModel, the service is called, and either an OK status or a result mapped back with
 * ToGrpcModel is returned. The executer field is the one piece of state shared by all handlers.
 * ScheduleMigration calls the coordinator directly and does not go through the executer.
 */
using MelveVia.Grpc.Common;
using MelveVia.Grpc.Common.Enums;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using Ensure.That;
using Grpc.Core;
using NLog;
using System;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Services.Services
{
    public partial class MigrationServiceImplementation : MigrationService.MigrationServiceBase
    {
        /// <summary>
        /// Receives every command and query about migrations, scans, reports, settings and OAuth
        /// data; the handlers only translate between proto and common models around these calls.
        /// </summary>
        private readonly IPrimaryMigrationService primaryMigrationService;
        /// <summary>
        /// Receives the events that secondary services publish here (heartbeats, state changes,
        /// stops and errors), kept apart from the command path through the coordinator.
        /// </summary>
        private readonly IEventsSubscriber eventsSubscriber;
        /// <summary>
        /// One executer per service instance wraps every call below that uses ExecuteAsync.
        /// Replacing it through SetServiceExecuter changes how all of them run.
        /// </summary>
        private GrpcServiceExecuter grpcServiceExecuter = new GrpcServiceExecuter(false, 3600, 5);

        public MigrationServiceImplementation(IPrimaryMigrationService primaryMigrationService, IEventsSubscriber eventsSubscriber)
        {
            // Both dependencies are required. Construction fails at once rather than on the first
            // call.
            this.primaryMigrationService = primaryMigrationService ?? throw new ArgumentNullException(nameof(primaryMigrationService));
            // Only the handlers use these fields, so a constructed instance always has both
            // available.
            this.eventsSubscriber = eventsSubscriber ?? throw new ArgumentNullException(nameof(eventsSubscriber));
        }

        /// <summary>
        /// The field is read once per handler call, so a replacement made through
        /// SetServiceExecuter affects handlers that start afterwards, not ones already holding the
        /// old executer.
        /// </summary>
        private GrpcServiceExecuter GetServiceExecuter()
        {
            return grpcServiceExecuter;
        }

        /// <summary>
        /// Swaps the executer used by every handler that starts after the assignment; nothing here
        /// checks or disposes the executer being replaced.
        /// </summary>
        private void SetServiceExecuter(GrpcServiceExecuter serviceExecuter)
        {
            grpcServiceExecuter = serviceExecuter;
        }

        #region Override Methods

        /// <summary>
        /// ExecuteAsync's rpcName is filled in with the name of the method that calls it, here
        /// "StartMigration", so a failure is labelled "Request: StartMigration".
        /// </summary>
        public override async Task<ResponseStatus> StartMigration(MigrationRequest request, ServerCallContext context)
        {
            // Only the migration id goes to the primary service, not the whole request object. A
            // start the service declines is reported as Failed.
            return await ExecuteAsync(request, async () =>
            {
                // Start's result goes to ToResponseStatus; with the bool overload shown, true
                // becomes Status.Ok and false becomes Status.Failed.
                var result = primaryMigrationService.Start(new Common.Models.StartMigrationRequest { MigrationId = request.MigrationId });

                return result.ToResponseStatus();
            });
        }

        /// <summary>
        /// The whole request is mapped to the common item model. OK is built only after
        /// RestartMigrateItem returns, so an exception skips it and is left to the executer.
        /// </summary>
        public override async Task<ResponseStatus> RestartMigrateItem(ItemToMigrateRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.RestartMigrateItem(request.FromGrpcModel());

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// Works like RestartMigrateItem, but for the mapped bulk request, so every item it names
        /// is restarted in one coordinator call.
        /// </summary>
        public override async Task<ResponseStatus> BulkRestartMigrationItems(BulkRestartMigrationItemsRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.BulkRestartMigrationItems(request.FromGrpcModel());

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// Makes the same coordinator call as StopMigrationItem further down; the two RPC names
        /// differ, so their failures carry different labels.
        /// </summary>
        public override async Task<ResponseStatus> StopMigrateItem(ItemToMigrateRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.StopMigrateItem(request.FromGrpcModel());

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// Unlike most handlers, the migration id is passed to Stop as it arrives, without
        /// FromGrpcModel.
        /// </summary>
        public override async Task<ResponseStatus> Stop(MigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.Stop(request.MigrationId);
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<MigrationProcessStateResponse> GetMigrationProcessState(MigrationRequest request, ServerCallContext context)
        {
            // This overload takes no request object, so nothing from the request is handed to the
            // executer for these read-only queries.
            return await ExecuteAsync(() =>
            {
                // GetMigrationProcessState is synchronous, so the result is wrapped in a completed
                // task for the executer. The two enums share their numbers.
                var response = new MigrationProcessStateResponse();
                response.State = (Proto.Enums.MigrationProcessState)primaryMigrationService.GetMigrationProcessState(request.MigrationId);
                return Task.FromResult(response);
            });
        }

        /// <summary>
        /// The state info is read from the coordinator on each call; nothing in this class caches
        /// it.
        /// </summary>
        public override async Task<MigrationStateInfoResponse> GetMigrationProcessStateInfo(MigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(async () =>
            {
                var state = primaryMigrationService.GetMigrationProcessStateInfo(request.MigrationId);
                return state.ToGrpcModel();
            });
        }

        /// <summary>
        /// Same flow as GetMigrationProcessStateInfo, but it reads and maps the extended state info
        /// into its own response type.
        /// </summary>
        public override async Task<MigrationStateInfoExtendedResponse> GetMigrationProcessStateInfoExtended(MigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(async () =>
            {
                var state = primaryMigrationService.GetMigrationProcessStateInfoExtended(request.MigrationId);
                return state.ToGrpcModel();
            });
        }

        /// <summary>
        /// Uses the overload without a request, so the executer receives a fresh object rather than
        /// the EmptyRequest.
        /// </summary>
        public override async Task<ActiveSecondaryServersDataResponse> GetConnectedServers(EmptyRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(async () =>
            {
                var servers = primaryMigrationService.GetConnectedServers();
                // Protobuf repeated fields reject null elements, so a null entry in the list
                // aborts the whole response.
                return servers.ToGrpcModel();
            });
        }

        /// <summary>
        /// The coordinator's running migrations are mapped as a whole into one
        /// RunningMigrationsResponse.
        /// </summary>
        public override async Task<RunningMigrationsResponse> GetRunningOverallMigrations(EmptyRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(async () =>
            {
                var runningItems = primaryMigrationService.GetRunningOverallMigrations();
                return runningItems.ToGrpcModel();
            });
        }

        /// <summary>
        /// The argument order is migration id, then customer id, then the desktop flag. OAuth2Save
        /// below takes customer id first, so each call must follow its own coordinator signature.
        /// </summary>
        public override async Task<ResponseStatus> CreateDatabase(CreateDatabaseRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // Both ids are mapped separately; IsRequestForDesktop is a plain flag and passes
                // through unchanged.
                primaryMigrationService.CreateDatabase(request.MigrationId.FromGrpcModel(), request.CustomerId.FromGrpcModel(), request.IsRequestForDesktop);
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// The admin e-mail and the JSON payload are strings passed unchanged; only the two ids are
        /// mapped.
        /// </summary>
        public override async Task<ResponseStatus> OAuth2Save(OAuth2SaveRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // The fields are passed as plain values, so the proto request does not cross into
                // the service layer.
                primaryMigrationService.OAuth2Save(request.CustomerId.FromGrpcModel(), request.MigrationId.FromGrpcModel(), request.AdminEmail, request.Json);
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// No executer wraps this call, so an exception from ScheduleMigration goes straight to the
        /// gRPC runtime with no "Request:" label. The method awaits nothing, so it finishes
        /// synchronously before its task is returned.
        /// </summary>
        public override async Task<ResponseStatus> ScheduleMigration(MigrationRequest request, ServerCallContext context)
        {
            primaryMigrationService.ScheduleMigration(request.MigrationId.FromGrpcModel());
            return StatusCodeTypeEx.OK.ToResponseStatus();
        }

        public override async Task<ResponseStatus> CancelScheduleMigration(CancelScheduleMigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // The schedule type is cast between the proto enum and the common enum by number,
                // so both enums must keep matching numbers.
                primaryMigrationService.CancelScheduleMigration((Common.Models.Enums.ScheduleType)request.ScheduleType, request.MigrationId.FromGrpcModel());
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// GenerateReportProcessingMigration and GenerateFailureItemsReport take the same request
        /// type and differ only in the coordinator method they call; MigrationItemId passes through
        /// unmapped in both.
        /// </summary>
        public override async Task<ResponseStatus> GenerateReportProcessingMigration(GenerateReportProcessingMigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.GenerateReportProcessingMigration(request.MigrationId.FromGrpcModel(), request.MigrationItemId);
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> GenerateFailureItemsReport(GenerateReportProcessingMigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.GenerateFailureItemsReport(request.MigrationId.FromGrpcModel(), request.MigrationItemId);
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// The export is only requested here. Its progress is read separately through
        /// CheckExportMigrationHistoryState.
        /// </summary>
        public override async Task<ResponseStatus> ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryFromRedisToSqliteRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.ExportMigrationHistoryFromRedisToSqlite(request.FromGrpcModel());
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// Unlike the other queries, this one hands the EmptyRequest to the executer through the
        /// request overload.
        /// </summary>
        public override async Task<CheckExportMigrationHistoryStateResponse> CheckExportMigrationHistoryState(EmptyRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                var response = new CheckExportMigrationHistoryStateResponse();
                var result = primaryMigrationService.CheckExportMigrationHistoryState();
                // The export state is copied into the response by number.
                response.State = (Proto.Enums.ExportMigrationHistoryFromRedisToSqliteState)result;
                return response;
            });
        }

        /// <summary>
        /// The whole request is mapped into the scan model before StartEnvironmentScan is called.
        /// </summary>
        public override async Task<ResponseStatus> StartEnvironmentScan(EnvironmentScanRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.StartEnvironmentScan(request.FromGrpcModel());
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// Stopping needs only the mapped migration id, not a scan request.
        /// </summary>
        public override async Task<ResponseStatus> StopEnvironmentScan(MigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.StopEnvironmentScan(request.MigrationId.FromGrpcModel());
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<EnvironmentMigrationScanStatusResponse> GetEnvironmentScanState(EmptyRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // GetEnvironmentScanStatus is called synchronously. The async lambda only serves
                // ExecuteAsync's signature.
                var state = primaryMigrationService.GetEnvironmentScanStatus();
                return state.ToGrpcModel();
            });
        }

        /// <summary>
        /// Start and stop of the readiness scan take the same request type, and each maps the whole
        /// request.
        /// </summary>
        public override async Task<ResponseStatus> StartMigrationReadinessScan(MigrationReadinessScanRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.StartMigrationReadinessScan(request.FromGrpcModel());
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> StopMigrationReadinessScan(MigrationReadinessScanRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.StopMigrationReadinessScan(request.FromGrpcModel());
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> StopMigrationItem(ItemToMigrateRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // The stop of one item, under the name the primary client calls.
                primaryMigrationService.StopMigrateItem(request.FromGrpcModel());
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> StartOfficeCoExistenceProcess(StartOfficeCoExistenceRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // Every co-existence option is copied one-to-one into the model. An option added
                // to the request is ignored until it is mapped.
                var model = request.FromGrpcModel();
                primaryMigrationService.StartOfficeCoExistenceProcess(model);
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// The stop request is mapped as a whole; OK follows once the coordinator returns.
        /// </summary>
        public override async Task<ResponseStatus> StopOfficeCoExistenceProcess(StopOfficeCoExistenceRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.StopOfficeCoExistenceProcess(request.FromGrpcModel());
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// This and the three handlers after it send events to the subscriber, not to the
        /// coordinator, and return OK once the subscriber returns.
        /// </summary>
        public override async Task<ResponseStatus> PublishSecondaryMigrationServiceHeartbeat(PublishSecondaryMigrationServiceHeartbeatRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // A heartbeat carries the sender's identity, state, pending operations and settings
                // in one message, so subscribers see a full snapshot each time.
                eventsSubscriber.OnSecondaryMigrationServiceHeartbeat(request.FromGrpcModel());

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// The mapped state change is handed to OnStateChanged.
        /// </summary>
        public override async Task<ResponseStatus> PublishStateChanged(PublishStateChangedRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                eventsSubscriber.OnStateChanged(request.FromGrpcModel());

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// PublishMigrationStopped goes to OnSlaveMigrationStopped, while
        /// PublishSecondaryMigrationStoppedEvent below goes to OnSecondaryMigrationServiceStopped;
        /// these are separate events with different request types.
        /// </summary>
        public override async Task<ResponseStatus> PublishMigrationStopped(PublishMigrationStoppedRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                eventsSubscriber.OnSlaveMigrationStopped(request.FromGrpcModel());

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> PublishSecondaryMigrationStoppedEvent(SecondaryMigrationServiceStoppedEventRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                eventsSubscriber.OnSecondaryMigrationServiceStopped(request.FromGrpcModel());

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> OnSecondaryMigrationServiceError(OnSecondaryMigrationServiceErrorRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // The secondary's exception type, text and stack trace are relayed as received.
                eventsSubscriber.OnSecondaryMigrationServiceError(request.FromGrpcModel());

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }
        
        public override async Task<ResponseStatus> MicrosoftGraphTokenOAuth2Save(MicrosoftGraphTokenOAuth2SaveRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // The Graph tokens arrive as JSON and are stored under their token identifier.
                primaryMigrationService.MicrosoftGraphTokenOAuth2Save(request.CustomerId.FromGrpcModel(), request.ConfigurationId.FromGrpcModel(), request.TokenIdentifier, request.Json);
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        /// <summary>
        /// Device-flow data is stored with only the configuration id and JSON, with no customer id,
        /// unlike the token save above.
        /// </summary>
        public override async Task<ResponseStatus> MicrosoftGraphDeviceFlowSave(MicrosoftGraphDeviceFlowSaveRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                primaryMigrationService.MicrosoftGraphDeviceFlowDataSave(request.ConfigurationId.FromGrpcModel(), request.Json);
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<UploadLargeFileStatusResponse> UploadLargeFile(UploadLargeFileRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // The upload status carries its id, state, signed URL and file name back to the
                // client.
                var status = primaryMigrationService.UploadLargeFile(request.FromGrpcModel());
                return status.ToGrpcModel();
            });
        }

        /// <summary>
        /// ServiceId is passed unmapped, and the coordinator's state is mapped directly into the
        /// response.
        /// </summary>
        public override async Task<GetSecondaryServiceStateResponse> GetSecondaryServiceState(GetSecondaryServiceStateRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                return primaryMigrationService.GetSecondaryServiceState(request.ServiceId).ToGrpcModel();
            });
        }

        public override async Task<GetPrimaryServiceSettingsDefaultsResponse> GetPrimaryServiceSettingsDefaults(EmptyRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // Defaults are produced synchronously and returned unchanged.
                return new GetPrimaryServiceSettingsDefaultsResponse { Defaults = primaryMigrationService.GetPrimaryServiceSettingsDefaults().ToGrpcModel() };
            });
        }

        /// <summary>
        /// SecondaryId passes through unmapped to the coordinator lookup.
        /// </summary>
        public override async Task<GetSecondaryServiceSettingsDefaultsResponse> GetSecondaryServiceSettingsDefaults(GetSecondaryServiceSettingsDefaultsRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // Defaults stays unset when none are stored for this secondary.
                var defaults = primaryMigrationService.GetSecondaryServiceSettingsDefaults(request.SecondaryId);
                // Found is true exactly when the coordinator returned a non-null object, so a
                // client should read Found before trusting Defaults.
                return new GetSecondaryServiceSettingsDefaultsResponse { Found = defaults != null, Defaults = defaults.ToGrpcModel() };
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Prefixes the request description so error text reads "Request: ..." followed by that
        /// description.
        /// </summary>
        private static string BuildErrorMessage(string requestInfo) => "Request: " + requestInfo;

        /// <summary>
        /// Not called by any override shown. It validates the migration id, then stops that
        /// migration, returning OK in the shape the executer's handler delegates use.
        /// </summary>
        private async Task<ResponseStatus> ExecuteMigrationRequestAsync(MigrationRequest request)
        {
            // EnsureArg rejects a null or empty id by throwing, so Stop is never reached with such
            // a value.
            EnsureArg.IsNotNullOrEmpty(request.MigrationId, nameof(request.MigrationId));

            // Stop runs only after the check above has passed, so it always receives a non-empty
            // id.
            primaryMigrationService.Stop(request.MigrationId);

            // Reached only when Stop returns without throwing; any exception leaves the method
            // before this OK is built.
            return StatusCodeTypeEx.OK.ToResponseStatus();
        }

        #endregion
    }
}
