/*
 * Wraps the generated MigrationService stub for the primary migration service. Each public method
 * builds a proto request, either from an initializer or through a ToGrpcModel extension, and
 * awaits the matching async stub call, mostly with the base class's CallOptions. It then maps the
 * reply back through FromGrpcModel or an enum cast. The constructor creates the stub once over the
 * invoker from BuildChannelCallInvoker, using the configured primary host and port, and every
 * method shares that stub. None of the methods here check their arguments or go through
 * GrpcServiceExecuter, so a null string fails in the generated protobuf setter and gRPC errors
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using Google.Protobuf.WellKnownTypes;
using Grpc.Net.Client;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Proto.Services;
using NLog;
using Grpc.Core;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Utils;
using Empty = MelveVia.Grpc.Proto.Common.EmptyRequest;
using EnvironmentScanRequest = MelveVia.Grpc.Common.Models.EnvironmentScanRequest;
using MigrationReadinessScanRequest = MelveVia.Grpc.Common.Models.MigrationReadinessScanRequest;

namespace MelveVia.Grpc.Clients.Services
{
    public partial class PrimaryMigrationServiceClient : BaseServiceClient, IPrimaryMigrationServiceClient
    {
        /// <summary>
        /// The logger is static and named by a fixed string, so every client instance writes to the
        /// same logger.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("PrimaryMigrationServiceClient");
        /// <summary>
        /// Set only in the constructor. Every remote call in every part of this partial class goes
        /// through this one stub.
        /// </summary>
        private readonly MigrationService.MigrationServiceClient migrationServiceClient;

        /// <summary>
        /// The second argument to the base constructor is passed as true for the primary client.
        /// </summary>
        public PrimaryMigrationServiceClient(IGrpcServiceConfig serviceConfig) : base(serviceConfig, true)
        {
            // The channel is built once from the configured primary host and port and reused for
            // every call; changing the host afterwards has no effect on this instance.
            migrationServiceClient = new MigrationService.MigrationServiceClient(BuildChannelCallInvoker(_serviceConfig.GetPrimaryServiceHost(), _serviceConfig.Port));
            // GetPrimaryServiceHost is called again here, so the logged host is whatever it
            // returns at this moment. It is logged at Trace level only.
            logger.Trace("Primary Migration Service Client is now connected to {host}:{port}", _serviceConfig.GetPrimaryServiceHost(), _serviceConfig.Port);
        }

        #region -= public Members =-

        /// <summary>
        /// Public members below are thin wrappers that forward to base-class helpers, which send
        /// the remote call.
        /// </summary>
        public async Task<bool> Start(StartMigrationRequest request)
        {
            // The boolean result comes from mapping the reply with FromGrpcModel. Nothing is
            // checked on the request before ToGrpcModel runs.
            return (await migrationServiceClient.StartMigrationAsync(request.ToGrpcModel(), CallOptions)).FromGrpcModel();
        }

        /// <summary>
        /// Calls the same remote operation as RestartMigrateItemAsync. This one converts with the
        /// ToGrpcModel extension instead of GrpcModelsMapper.
        /// </summary>
        public async Task RestartMigrateItem(ItemToMigrate request)
        {
            await migrationServiceClient.RestartMigrateItemAsync(request.ToGrpcModel(), CallOptions);
        }

        /// <summary>
        /// Calls the same remote operation as BulkRestartMigrationItemsAsync, but without its null
        /// check and without the executor wrapper.
        /// </summary>
        public async Task BulkRestartMigrationItems(BulkRestartMigrationItems request)
        {
            await migrationServiceClient.BulkRestartMigrationItemsAsync(request.ToGrpcModel(), CallOptions);
        }

        /// <summary>
        /// The item is converted with ToGrpcModel and sent to the stop-item call. No reply is read.
        /// </summary>
        public async Task StopMigrationItem(ItemToMigrate request)
        {
            await migrationServiceClient.StopMigrationItemAsync(request.ToGrpcModel(), CallOptions);
        }

        /// <summary>
        /// Unlike StopAsync, the id is not validated here. A null id throws in the MigrationId
        /// setter, and an empty one is sent to the service.
        /// </summary>
        public async Task Stop(string migrationId)
        {
            await migrationServiceClient.StopAsync(new MigrationRequest { MigrationId = migrationId }, CallOptions);
        }

        /// <summary>
        /// Sends a fresh empty request and maps the reply to the list with the same FromGrpcModel
        /// extension that GetConnectedServersCore uses.
        /// </summary>
        public async Task<List<ActiveSecondaryServiceData>> GetConnectedServers()
        {
            return (await migrationServiceClient.GetConnectedServersAsync(new Empty(), CallOptions)).FromGrpcModel();
        }

        /// <summary>
        /// The reply is mapped to a dictionary of MigrationProcessState values keyed by string.
        /// </summary>
        public async Task<Dictionary<string, MigrationProcessState>> GetRunningOverallMigrations()
        {
            return (await migrationServiceClient.GetRunningOverallMigrationsAsync(new Empty(), CallOptions)).FromGrpcModel();
        }

        /// <summary>
        /// isRequestForDesktop is false unless the caller passes true, and it is copied as is into
        /// the request.
        /// </summary>
        public async Task CreateDatabase(string migrationId, string customerId, bool isRequestForDesktop = false)
        {
            await migrationServiceClient.CreateDatabaseAsync(new CreateDatabaseRequest
                {
                    MigrationId = migrationId,
                    CustomerId = customerId,
                    IsRequestForDesktop = isRequestForDesktop
                }, CallOptions);
        }

        public async Task<MigrationProcessState> GetMigrationProcessState(string migrationId)
        {
            // The proto State is cast to MigrationProcessState by its number. A number with no
            // matching member still becomes that enum value, with no exception.
            return (MigrationProcessState)(await migrationServiceClient.GetMigrationProcessStateAsync(new MigrationRequest
            {
                MigrationId = migrationId,
            }, CallOptions)).State;
        }

        /// <summary>
        /// Uses the same remote operation as GetMigrationProcessStateCore but maps the reply with
        /// the FromGrpcModel extension rather than GrpcModelsMapper.
        /// </summary>
        public async Task<MigrationStateInfo> GetMigrationProcessStateInfo(string migrationId)
        {
            return (await migrationServiceClient.GetMigrationProcessStateInfoAsync(new MigrationRequest
                {
                    MigrationId = migrationId,
                }, CallOptions)).FromGrpcModel();
        }

        /// <summary>
        /// Sends the customer id, migration id, admin email and JSON payload as one request. No
        /// reply is read.
        /// </summary>
        public async Task OAuth2Save(string customerId, string migrationId, string adminEmail, string json)
        {
            await migrationServiceClient.OAuth2SaveAsync(new OAuth2SaveRequest
            {
                CustomerId = customerId,
                MigrationId = migrationId,
                AdminEmail = adminEmail,
                Json = json,
            }, CallOptions);
        }

        public async Task ScheduleMigration(string migrationId)
        {
            // The primary service schedules the migration by its own settings; cancelling takes
            // the type as a parameter so other schedule types can be cancelled too.
            await migrationServiceClient.ScheduleMigrationAsync(new MigrationRequest
            {
                MigrationId = migrationId,
            }, CallOptions);
        }

        public async Task CancelScheduleMigration(ScheduleType scheduleType, string migrationId)
        {
            // The domain enum is cast to the proto enum by number, so the two must keep the same
            // numbering. For example, a domain member with value 2 is sent as proto value 2.
            await migrationServiceClient.CancelScheduleMigrationAsync(new CancelScheduleMigrationRequest
            {
                ScheduleType = (Proto.Enums.ScheduleType)scheduleType,
                MigrationId = migrationId
            }, CallOptions);
        }

        /// <summary>
        /// migrationItemId goes straight into the protobuf setter, so null throws here.
        /// GenerateReportProcessingMigrationRequestAsync instead turns a missing item id into an
        /// empty string.
        /// </summary>
        public async Task GenerateReportProcessingMigration(string migrationId, string migrationItemId)
        {
            await migrationServiceClient.GenerateReportProcessingMigrationAsync(new GenerateReportProcessingMigrationRequest
            {
                MigrationId = migrationId,
                MigrationItemId = migrationItemId,
            }, CallOptions);
        }

        public async Task GenerateFailureItemsReport(string migrationId, string migrationItemId)
        {
            // Sends the same request shape as GenerateReportProcessingMigration to another remote
            // operation, so the two differ only in which report is made.
            await migrationServiceClient.GenerateFailureItemsReportAsync(new GenerateReportProcessingMigrationRequest
            {
                MigrationId = migrationId,
                MigrationItemId = migrationItemId,
            }, CallOptions);
        }

        /// <summary>
        /// The shared export request model is converted with ToGrpcModel before the call.
        /// </summary>
        public async Task ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryRequest request)
        {
            await migrationServiceClient.ExportMigrationHistoryFromRedisToSqliteAsync(request.ToGrpcModel(), CallOptions);
        }

        public async Task<ExportMigrationHistoryFromRedisToSqliteState> CheckExportMigrationHistoryStateAsync()
        {
            // Only the reply's State is kept, cast by number to the shared enum, and the rest of
            // the reply is dropped.
            return (ExportMigrationHistoryFromRedisToSqliteState)(await migrationServiceClient.CheckExportMigrationHistoryStateAsync(new Empty(), CallOptions)).State;
        }

        public async Task<MigrationStateInfoExtended> GetMigrationProcessStateInfoExtended(string migrationId)
        {
            // Calls the extended state-info operation and maps the reply to
            // MigrationStateInfoExtended with FromGrpcModel.
            return (await migrationServiceClient.GetMigrationProcessStateInfoExtendedAsync(new MigrationRequest
            {
                MigrationId = migrationId,
            }, CallOptions)).FromGrpcModel();
        }


        /// <summary>
        /// The scan request model is converted with ToGrpcModel. Nothing is checked before sending.
        /// </summary>
        public async Task StartEnvironmentScan(EnvironmentScanRequest request)
        {
            await migrationServiceClient.StartEnvironmentScanAsync(request.ToGrpcModel(), CallOptions);
        }

        public async Task StopEnvironmentScan(string migrationId)
        {
            // Only the migration id is sent to stop the environment scan.
            await migrationServiceClient.StopEnvironmentScanAsync(new MigrationRequest
            {
                MigrationId = migrationId,
            }, CallOptions);
        }

        public async Task<EnvironmentMigrationScanStatusModel> GetEnvironmentScanState()
        {
            // A fresh empty request is sent each time, and the reply is mapped with FromGrpcModel.
            return (await migrationServiceClient.GetEnvironmentScanStateAsync(new Empty(), CallOptions)).FromGrpcModel();
        }

        public async Task StartMigrationReadinessScan(MigrationReadinessScanRequest request)
        {
            // The readiness scan request is converted and sent to the start operation.
            await migrationServiceClient.StartMigrationReadinessScanAsync(request.ToGrpcModel(), CallOptions);
        }

        public async Task StopMigrationReadinessScan(MigrationReadinessScanRequest request)
        {
            // The stop call sends the full scan request, not just the migration id.
            await migrationServiceClient.StopMigrationReadinessScanAsync(request.ToGrpcModel(), CallOptions);
        }

        public async Task StartOfficeCoExistenceProcess(StartOfficeCoExistence request)
        {
            // The start request is converted with ToGrpcModel. No reply is read.
            await migrationServiceClient.StartOfficeCoExistenceProcessAsync(request.ToGrpcModel(), CallOptions);
        }

        public async Task StopOfficeCoExistenceProcess(StopOfficeCoExistence request)
        {
            // The stop request goes through the same kind of conversion as the start request.
            await migrationServiceClient.StopOfficeCoExistenceProcessAsync(request.ToGrpcModel(), CallOptions);
        }


        #endregion

        #region -= Publish Events =-

        public async Task PublishSecondaryMigrationServiceHeartbeat(HeartbeatEventArgs arguments)
        {
            // The whole arguments object is converted by ToGrpcModel.
            // PublishSecondaryMigrationServiceHeartbeatAsync instead builds the request field by
            // field and stamps its own UTC time.
            await migrationServiceClient.PublishSecondaryMigrationServiceHeartbeatAsync(arguments.ToGrpcModel(), CallOptions);
        }

        public async Task PublishMigrationStopped(string migrationId, string serviceId)
        {
            // Reports which service stopped which migration. Both ids are sent as given.
            await migrationServiceClient.PublishMigrationStoppedAsync(new PublishMigrationStoppedRequest
            {
                MigrationId = migrationId,
                ServiceId = serviceId,
            }, CallOptions);
        }

        public async Task PublishSecondaryMigrationStoppedEvent(string serviceId, DateTime timestamp)
        {
            // ToTimestamp from Google.Protobuf throws for a DateTime whose Kind is not Utc, so
            // callers must pass UTC times. PublishSecondaryMigrationStoppedEventAsync converts
            // with ToGrpcModel instead.
            await migrationServiceClient.PublishSecondaryMigrationStoppedEventAsync(new SecondaryMigrationServiceStoppedEventRequest
            {
                ServiceId = serviceId,
                Timestamp = timestamp.ToTimestamp(),
            }, CallOptions);
        }

        /// <summary>
        /// ResultStatus defaults to Unknown and failedOnStart to false when the caller only reports
        /// a change without an outcome.
        /// </summary>
        public async Task PublishStateChanged(string migrationId, string serviceId, string itemId, ResultStatus resultStatus = ResultStatus.Unknown,
            bool failedOnStart = false)
        {
            // The domain ResultStatus is cast by number to the proto enum, so the default Unknown
            // is sent as whatever proto member shares its number.
            await migrationServiceClient.PublishStateChangedAsync(new PublishStateChangedRequest
            {
                MigrationId = migrationId,
                ServiceId = serviceId,
                ItemId = itemId,
                ResultStatus = (Proto.Enums.ResultStatus)resultStatus,
                FailedOnStart = failedOnStart,
            }, CallOptions);
        }
        #endregion


        public async Task OnSecondaryMigrationServiceError(ErrorMessageEvent request)
        {
            // The error event is converted with the ToGrpcModel extension. Nothing is checked for
            // null first.
            var grpcRequest = request.ToGrpcModel();
            await migrationServiceClient.OnSecondaryMigrationServiceErrorAsync(grpcRequest, CallOptions);
        }

        public async Task SaveMicrosoftGraphTokens(string customerId, string configurationId, string tokenIdentifier, string json)
        {
            // The tokens go through the same remote call as MicrosoftGraphTokenOAuth2Save.
            await migrationServiceClient.MicrosoftGraphTokenOAuth2SaveAsync(new MicrosoftGraphTokenOAuth2SaveRequest
            {
               CustomerId = customerId,
               ConfigurationId = configurationId,
               TokenIdentifier = tokenIdentifier,
               Json = json,
            }, CallOptions);
        }

        /// <summary>
        /// Device flow data carries no token identifier. It goes to its own remote save operation.
        /// </summary>
        public async Task SaveMicrosoftGraphDeviceFlowData(string customerId, string configurationId, string json)
        {
            await migrationServiceClient.MicrosoftGraphDeviceFlowSaveAsync(new MicrosoftGraphDeviceFlowSaveRequest
            {
                CustomerId = customerId,
                ConfigurationId = configurationId,
                Json = json,
            }, CallOptions);
        }

        public async Task MicrosoftGraphTokenOAuth2Save(string customerId, string configurationId, string tokenIdentifier, string json)
        {
            // Sends exactly the same request as SaveMicrosoftGraphTokens. Neither method checks
            // for empty values, unlike MicrosoftGraphTokenOAuth2SaveAsync.
            await migrationServiceClient.MicrosoftGraphTokenOAuth2SaveAsync(new MicrosoftGraphTokenOAuth2SaveRequest
            {
                CustomerId = customerId,
                ConfigurationId = configurationId,
                TokenIdentifier = tokenIdentifier,
                Json = json,
            }, CallOptions);
        }

        public async Task<MelveVia.Grpc.Common.Models.UploadLargeFileStatus> UploadLargeFile(MelveVia.Grpc.Common.Models.UploadLargeFileRequest request)
        {
            // The shared upload model is converted before the call. Unlike UploadLargeFile2, the
            // whole reply is mapped rather than just the Id and Status fields.
            var grpcRequest = request.ToGrpcModel();
            
            // The proto status is mapped onto the shared model, so callers never see generated
            // gRPC types.
            var response = await migrationServiceClient.UploadLargeFileAsync(grpcRequest, CallOptions);
            
            return response.FromGrpcModel();
        }

        public async Task<SecondaryServiceStateResult> GetSecondaryServiceState(string serviceId)
        {
            // This overload fills only ServiceId. The other GetSecondaryServiceState sends
            // MigrationId and ServiceUrl instead.
            var grpcRequest = new Proto.Services.GetSecondaryServiceStateRequest
            {
                ServiceId = serviceId
            };
            
            var response = await migrationServiceClient.GetSecondaryServiceStateAsync(grpcRequest, CallOptions);
            
            // The reply is mapped with the FromGrpcModel extension, not with GrpcModelsMapper as
            // the nullable overload does.
            return response.FromGrpcModel();
        }

        public async Task<PrimaryServiceSettingsDefaults> GetPrimaryServiceSettingsDefaults()
        {
            // Unlike most members, this calls the generated stub without CallOptions, so no
            // deadline applies and RpcException reaches the caller.
            var response = await migrationServiceClient.GetPrimaryServiceSettingsDefaultsAsync(new Empty());
            
            // Only the reply's Defaults sub-message is mapped, and any other reply fields are not
            // read.
            return response.Defaults.FromGrpcModel();
        }

        public async Task<SecondaryServiceSettingsDefaults> GetSecondaryServiceSettingsDefaults(string secondaryId)
        {
            // The secondary id is sent as given. A null id throws in the protobuf setter before
            // any call.
            var grpcRequest = new Proto.Services.GetSecondaryServiceSettingsDefaultsRequest
            {
                SecondaryId = secondaryId
            };
            
            // Same direct stub call as above: failures surface to the caller unwrapped. Defaults
            // stay unset, and so null, when none are stored for this secondary.
            var response = await migrationServiceClient.GetSecondaryServiceSettingsDefaultsAsync(grpcRequest);
            
            return response.Defaults.FromGrpcModel();
        }
    }
}
