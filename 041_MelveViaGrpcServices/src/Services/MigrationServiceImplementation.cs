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
        private readonly IPrimaryMigrationService primaryMigrationService;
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
            this.eventsSubscriber = eventsSubscriber ?? throw new ArgumentNullException(nameof(eventsSubscriber));
        }

        private GrpcServiceExecuter GetServiceExecuter()
        {
            return grpcServiceExecuter;
        }

        private void SetServiceExecuter(GrpcServiceExecuter serviceExecuter)
        {
            grpcServiceExecuter = serviceExecuter;
        }

        #region Override Methods

        public override async Task<ResponseStatus> StartMigration(MigrationRequest request, ServerCallContext context)
        {
            // Only the migration id and the properties go to ExecuteAsync, not the whole request
            // object.
            var requestObj = new
            {
                request.MigrationId,
                request.Properties
            };

            return await ExecuteAsync(requestObj, async () =>
            {
                var verbose = false;
                // A missing "verbose" key falls back to "false". A value that bool.TryParse cannot
                // read turns verbose on: "yes" or "1" give true, while "False" or "TRUE" parse
                // case-insensitively to false or true.
                var messages = request.Properties.AdditionalData.ContainsKey("verbose") ? request.Properties.AdditionalData["verbose"] : "false";
                // TryParse sets verbose to false before returning false, so the true below must be
                // assigned explicitly.
                if (!Boolean.TryParse(messages, out verbose))
                {
                    verbose = true;
                }

                var result = await primaryMigrationService.StartMigration(request.MigrationId, request.Properties, verbose);

                return result.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> RestartMigrateItem(ItemToMigrateRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                await primaryMigrationService.RestartMigrateItem(request.MigrationId, request.ItemToMigrateDalId, request.SyncingMode);

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> BulkRestartMigrationItems(BulkRestartMigrationItemsRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                await primaryMigrationService.BulkRestartMigrationItems(request.MigrationId, request.ActionToRestart);

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> StopMigrateItem(ItemToMigrateRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                await primaryMigrationService.StopMigrateItem(request.MigrationId, request.ItemToMigrateDalId);

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> Stop(MigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // Properties may be absent on the wire. The service then gets a null
                // GeneralStateData and ForceReset false, so a plain stop never forces a reset.
                await primaryMigrationService.Stop(request.MigrationId, request.Properties?.GeneralStateData, request.Properties?.ForceReset ?? false);
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<MigrationProcessStateResponse> GetMigrationProcessState(MigrationRequest request, ServerCallContext context)
        {
            // This overload takes no request object, so nothing from the request is handed to the
            // executer for these read-only queries.
            return await ExecuteAsync(() =>
            {
                // GetState is synchronous, so the result is wrapped in a completed task for the
                // executer.
                var response = new MigrationProcessStateResponse();
                response.State = primaryMigrationService.GetState(request.MigrationId);
                return Task.FromResult(response);
            });
        }

        public override async Task<MigrationStateInfoResponse> GetMigrationProcessStateInfo(MigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(async () =>
            {
                var response = new MigrationStateInfoResponse();
                // The stage filter and the item range from ItemsStartFrom to ItemsEndTo all come
                // from Properties and are passed on unchanged. Any paging or range checks are left
                // to the primary service.
                var state = await primaryMigrationService.GetMigrationProcessStateInfo(request.MigrationId, request.Properties.StageOnlyStage, request.Properties.ItemsStartFrom, request.Properties.ItemsEndTo);
                response.StateInfo = state;
                return response;
            });
        }

        public override async Task<MigrationStateInfoExtendedResponse> GetMigrationProcessStateInfoExtended(MigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(async () =>
            {
                var response = new MigrationStateInfoExtendedResponse();
                var state = await primaryMigrationService.GetMigrationProcessStateExtendedInfo(request.MigrationId);
                response.StateExtendedInfo = state;
                return response;
            });
        }

        public override async Task<ActiveSecondaryServersDataResponse> GetConnectedServers(EmptyRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(async () =>
            {
                var response = new ActiveSecondaryServersDataResponse();
                var servers = await primaryMigrationService.GetSecondaryServers();
                // Protobuf repeated fields reject null elements, so a null entry in the list
                // aborts the whole response.
                response.SecondaryServers.AddRange(servers);
                return response;
            });
        }

        public override async Task<RunningMigrationsResponse> GetRunningOverallMigrations(EmptyRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(async () =>
            {
                var response = new RunningMigrationsResponse();
                var runningItems = await primaryMigrationService.GetRunningOverallMigrations();
                // Same repeated-field rule applies: a null element among the running migrations
                // makes AddRange throw.
                response.RunningMigrations.AddRange(runningItems);
                return response;
            });
        }

        public override async Task<ResponseStatus> CreateDatabase(CreateDatabaseRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                await primaryMigrationService.CreateDatabase(request.DatabaseName, request.PrimaryDesignPath, request.DatabaseId);
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> OAuth2Save(OAuth2SaveRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // The token fields are copied into the service's own data type, so the proto
                // request does not cross into the service layer.
                await primaryMigrationService.OAuth2Save(new OAuth2SaveRequestData
                {
                    AccessToken = request.AccessToken,
                    RefreshToken = request.RefreshToken,
                    Key = request.Key
                });
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> ScheduleMigration(MigrationRequest request, ServerCallContext context)
        {
            var result = await primaryMigrationService.ScheduleMigration(request.MigrationId, request.Properties);
            return result.ToResponseStatus();
        }

        public override async Task<ResponseStatus> CancelScheduleMigration(CancelScheduleMigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                await primaryMigrationService.CancelScheduleMigration(request.MigrationId);
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> GenerateReportProcessingMigration(GenerateReportProcessingMigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                var result = await primaryMigrationService.GenerateReportProcessingMigration(request.MigrationId);
                return result.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> GenerateFailureItemsReport(GenerateReportProcessingMigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                var result = await primaryMigrationService.GenerateFailureItemsReport(request.MigrationId);
                return result.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryFromRedisToSqliteRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                var result = await primaryMigrationService.ExportMigrationHistoryFromRedisToSqlite(request.UseOnDemandExport);
                return result.ToResponseStatus();
            });
        }

        public override async Task<CheckExportMigrationHistoryStateResponse> CheckExportMigrationHistoryState(EmptyRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                var response = new CheckExportMigrationHistoryStateResponse();
                var result = await primaryMigrationService.CheckExportMigrationHistoryState();
                // The export check returns both a status and a value, and both are copied into the
                // response.
                response.ExportInfoStatus = result.ToResponseStatus();
                // RetVal travels separately from the status so callers can read the export state
                // even when the status is not OK.
                response.RetVal = result.RetVal;
                return response;
            });
        }

        public override async Task<ResponseStatus> StartEnvironmentScan(EnvironmentScanRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                var result = await primaryMigrationService.StartEnvironmentScan(request.JobId, request.Properties);
                return result.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> StopEnvironmentScan(MigrationRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                await primaryMigrationService.StopEnvironmentScan(request.MigrationId);
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<EnvironmentMigrationScanStatusResponse> GetEnvironmentScanState(EmptyRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                var response = new EnvironmentMigrationScanStatusResponse();
                // GetEnvironmentScanState is called synchronously. The async lambda only serves
                // ExecuteAsync's signature.
                var state = primaryMigrationService.GetEnvironmentScanState();
                response.JobId = state.JobId;
                response.StateId = state.StateId;
                response.IsRunning = state.IsRunning;
                // Leave LastRunResult unset when no scan has produced a result yet, so clients can
                // tell "no result" from an empty one.
                if (state.LastRunResult != null)
                {
                    response.LastRunResult = state.LastRunResult;
                }

                return response;
            });
        }

        public override async Task<ResponseStatus> StartMigrationReadinessScan(MigrationReadinessScanRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                var result = await primaryMigrationService.StartMigrationReadinessScan(request.JobId, request.MigrationId);
                return result.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> StopMigrationReadinessScan(MigrationReadinessScanRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                var result = await primaryMigrationService.StopMigrationReadinessScan(request.JobId, request.MigrationId);
                return result.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> StopMigrationItem(ItemToMigrateRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // This variant returns the status reported by the service. StopMigrateItem above
                // discards it and answers OK.
                var result = await primaryMigrationService.StopMigrateItem(request.MigrationId, request.ItemToMigrateDalId);
                return result.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> StartOfficeCoExistenceProcess(StartOfficeCoExistenceRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // Every co-existence option is copied one-to-one into the model. An option added
                // to the request is ignored until it is mapped here.
                var model = new StartOfficeCoExistenceRequestModel
                {
                    GroupId = request.GroupId,
                    MigrationId = request.MigrationId,
                    JobId = request.JobId,
                    StartOnDate = request.StartOnDate,
                    UpdateZone = request.UpdateZone,
                    UpdateCustomField = request.UpdateCustomField,
                    CustomFieldName = request.CustomFieldName,
                    RetainSourceSmtpAddress = request.RetainSourceSmtpAddress,
                    RemoveSourceMailBoxAfterLicenseRemoval = request.RemoveSourceMailBoxAfterLicenseRemoval
                };
                var result = await primaryMigrationService.StartOfficeCoExistenceProcess(model);
                return result.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> StopOfficeCoExistenceProcess(StopOfficeCoExistenceRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                var result = await primaryMigrationService.StopOfficeCoExistenceProcess();
                return result.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> PublishSecondaryMigrationServiceHeartbeat(PublishSecondaryMigrationServiceHeartbeatRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // A heartbeat carries the sender's identity, state, busy flag, load and stats in
                // one message, so subscribers see a full snapshot each time.
                await eventsSubscriber.PublishSecondaryMigrationServiceHeartbeat(new Protos.SecondaryMigrationServiceHeartbeatProtoData
                {
                    RegistrationInfo = request.RegistrationInfo,
                    Type = (ServerType)request.Type,
                    ServerName = request.ServerName,
                    Port = request.Port,
                    CurrentState = (MigrationProcessState)request.CurrentState,
                    IsBusy = request.IsBusy,
                    ActiveMigrationId = request.ActiveMigrationId,
                    ProcessingLoadPercentage = request.ProcessingLoadPercentage,
                    PerformanceStats = request.PerformanceStats,
                    System = request.System
                });

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> PublishStateChanged(PublishStateChangedRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                await eventsSubscriber.PublishMigrationStateChanged(new Protos.MigrationStateProtoData
                {
                    State = (MigrationProcessState)request.State,
                    MigrationId = request.MigrationId,
                    MigrationStateInfo = request.MigrationStateInfoProtoData.FromProto()
                });

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> PublishMigrationStopped(PublishMigrationStoppedRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                await eventsSubscriber.PublishMigrationStoppedEvent(new MigrationProcessStateProtoData
                {
                    MigrationId = request.MigrationId,
                    State = (MigrationProcessState)request.State
                });

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> PublishSecondaryMigrationStoppedEvent(SecondaryMigrationServiceStoppedEventRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                await eventsSubscriber.PublishSecondaryMigrationServiceStopped(new SecondaryMigrationServiceStoppedEventProtoData
                {
                    ServerName = request.ServerName,
                    Port = request.Port,
                    State = (MigrationProcessState)request.State
                });

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> OnSecondaryMigrationServiceError(OnSecondaryMigrationServiceErrorRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // The secondary's exception text and active migration id are relayed as received.
                await eventsSubscriber.SecondaryMigrationServiceError(new Protos.OnSecondaryMigrationServiceErrorProtoData
                {
                    Exception = request.Exception,
                    ActiveMigrationId = request.ActiveMigrationId
                });

                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }
        
        public override async Task<ResponseStatus> MicrosoftGraphTokenOAuth2Save(MicrosoftGraphTokenOAuth2SaveRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // The Graph variant also carries the tenant and client ids along with the tokens
                // and key.
                await primaryMigrationService.MicrosoftGraphTokenOAuth2Save(new MicrosoftGraphTokenAuthSaveRequestData
                {
                    AccessToken = request.AccessToken,
                    RefreshToken = request.RefreshToken,
                    Key = request.Key,
                    TenantId = request.TenantId,
                    ClientId = request.ClientId,
                });
                return StatusCodeTypeEx.OK.ToResponseStatus();
            });
        }

        public override async Task<ResponseStatus> MicrosoftGraphDeviceFlowSave(MicrosoftGraphDeviceFlowSaveRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                return await primaryMigrationService.SaveDeviceFlowData(request.DeviceCode, request.UserCode, request.VerificationUri, request.ExpiresInSeconds, request.Interval);
            });
        }

        public override async Task<UploadLargeFileStatusResponse> UploadLargeFile(UploadLargeFileRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                var response = new UploadLargeFileStatusResponse();
                // UploadLargeFile returns a pair. Item1 is the status and Item2 is the bare file
                // name sent back to the client.
                var status = primaryMigrationService.UploadLargeFile(request.FileName, request.FilePath);
                response.FileNameOnly = status.Item2;
                response.FileStatus = status.Item1.ToResponseStatus();
                return response;
            });
        }

        public override async Task<GetSecondaryServiceStateResponse> GetSecondaryServiceState(GetSecondaryServiceStateRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // The proto request is handed straight to the service, which builds the response
                // itself.
                var response = await primaryMigrationService.GetSecondaryServiceState(request);
                return response;
            });
        }

        public override async Task<GetPrimaryServiceSettingsDefaultsResponse> GetPrimaryServiceSettingsDefaults(EmptyRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                // Defaults are produced synchronously and returned unchanged.
                var response = primaryMigrationService.GetPrimaryServiceConfigurationDefaults(request);
                return response;
            });
        }

        public override async Task<GetSecondaryServiceSettingsDefaultsResponse> GetSecondaryServiceSettingsDefaults(GetSecondaryServiceSettingsDefaultsRequest request, ServerCallContext context)
        {
            return await ExecuteAsync(request, async () =>
            {
                var response = primaryMigrationService.GetSecondaryServiceConfigurationDefaults(request);
                return response;
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Prefixes the request description so error text reads "Request: ..." followed by that
        /// description.
        /// </summary>
        private static string BuildErrorMessage(string requestInfo) => "Request: " + requestInfo;

        private async Task<ResponseStatus> ExecuteMigrationRequestAsync(MigrationRequest request)
        {
            Ensure.That(request.MigrationId).IsGt(1);

            await primaryMigrationService.Stop(request.MigrationId);

            return StatusCodeTypeEx.OK.ToResponseStatus();
        }

        #endregion
    }
}
