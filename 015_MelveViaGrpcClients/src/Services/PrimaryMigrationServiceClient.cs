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
using Empty = MelveVia.Grpc.Proto.Common.EmptyRequest;
using ScheduleRequest = MelveVia.Grpc.Proto.Services.ScheduleRequest;

namespace MelveVia.Grpc.Clients.Services
{
    public partial class PrimaryMigrationServiceClient : BaseServiceClient, IPrimaryMigrationServiceClient
    {
        private static readonly Logger logger = LogManager.GetLogger("PrimaryMigrationServiceClient");
        private readonly MigrationService.MigrationServiceClient migrationServiceClient;

        /// <summary>
        /// The second argument to the base constructor is passed as true for the primary client.
        /// </summary>
        public PrimaryMigrationServiceClient(IGrpcServiceConfig serviceConfig) : base(serviceConfig, true)
        {
            // The channel is built once from the configured primary host and port and reused for
            // every call; changing the host afterwards has no effect on this instance.
            migrationServiceClient = new MigrationService.MigrationServiceClient(BuildChannelCallInvoker(_serviceConfig.GetPrimaryServiceHost(), _serviceConfig.Port));
            logger.Trace("Primary Migration Service Client is now connected to {host}:{port}", _serviceConfig.GetPrimaryServiceHost(), _serviceConfig.Port);
        }

        #region -= public Members =-

        /// <summary>
        /// Public members below are thin wrappers that forward to base-class helpers, which send
        /// the remote call.
        /// </summary>
        public async Task<bool> Start(StartMigrationRequest request)
        {
            return await StartMigrationCore(request);
        }

        public async Task RestartMigrateItem(ItemToMigrate request)
        {
            await RestartMigrateItemCore(request);
        }

        public async Task BulkRestartMigrationItems(BulkRestartMigrationItems request)
        {
            await BulkRestartCore(request);
        }

        public async Task StopMigrationItem(ItemToMigrate request)
        {
            await StopMigrationItemCore(request);
        }

        public async Task Stop(string migrationId)
        {
            await StopMigrationCore(migrationId);
        }

        public async Task<List<ActiveSecondaryServiceData>> GetConnectedServers()
        {
            return await GetConnectedServersCore(new Empty());
        }

        public async Task<Dictionary<string, MigrationProcessState>> GetRunningOverallMigrations()
        {
            return await GetRunningOverallMigrationsCore(new Empty());
        }

        public async Task CreateDatabase(string migrationId, string customerId, bool isRequestForDesktop = false)
        {
            await CreateDatabaseCore(new CreateDatabaseRequest
                {
                    MigrationId = migrationId,
                    CustomerId = customerId,
                    IsRequestForDesktop = isRequestForDesktop
                });
        }

        public async Task<MigrationProcessState> GetMigrationProcessState(string migrationId)
        {
            return await GetMigrationProcessStateCore(new MigrationRequest
            {
                MigrationId = migrationId,
            });
        }

        public async Task<MigrationStateInfo> GetMigrationProcessStateInfo(string migrationId)
        {
            return await GetMigrationProcessStateInfoCore(new MigrationRequest
                {
                    MigrationId = migrationId,
                });
        }

        public async Task OAuth2Save(string customerId, string migrationId, string adminEmail, string json)
        {
            await SaveOAuth2(new OAuth2SaveRequest
            {
                CustomerId = customerId,
                MigrationId = migrationId,
                AdminEmailAddress = adminEmail,
                Json = json,
            });
        }

        public async Task ScheduleMigration(string migrationId)
        {
            // Scheduling from this client always uses the Service schedule type; cancelling takes
            // the type as a parameter so other schedule types can be cancelled too.
            await ScheduleMigrationInternal(new ScheduleRequest
            {
                Type = ScheduleType.Service,
                MigrationId = migrationId,
            });
        }

        public async Task CancelScheduleMigration(ScheduleType scheduleType, string migrationId)
        {
            await CancelScheduledMigration(new CancelScheduleMigrationRequest
            {
                Type = scheduleType,
                MigrationId = migrationId
            });
        }

        public async Task GenerateReportProcessingMigration(string migrationId, string migrationItemId)
        {
            await GenerateReportProcessingMigration2(new GenerateReportProcessingMigrationRequest
            {
                MigrationId = migrationId,
                MigrationItemId = migrationItemId,
            });
        }

        public async Task GenerateFailureItemsReport(string migrationId, string migrationItemId)
        {
            // Sends the same request shape as GenerateReportProcessingMigration but through the
            // queue call, so the two differ only in which remote operation handles it.
            await QueueReportProcessingMigration(new GenerateReportProcessingMigrationRequest
            {
                MigrationId = migrationId,
                MigrationItemId = migrationItemId,
            });
        }

        public async Task ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryRequest request)
        {
            // Only the migration id and the include-all flag are copied into the proto request.
            await ExportMigrationHistory(new Proto.Services.ExportMigrationHistoryRequest
            {
                IncludeAllSuccessfulItems = request.IncludeAllSuccessfulItems,
                MigrationId = request.MigrationId
            });
        }

        public async Task<ExportMigrationHistoryFromRedisToSqliteState> CheckExportMigrationHistoryStateAsync()
        {
            return await CheckExportMigrationHistoryStateAsyncInternal(new Empty());
        }

        public async Task<MigrationStateInfoExtended> GetMigrationProcessStateInfoExtended(string migrationId)
        {
            return await ProcessMigrationRequest(new MigrationRequest
            {
                MigrationId = migrationId,
            });
        }


        public async Task StartEnvironmentScan(EnvironmentScanRequest request)
        {
            await StartEnvironmentScanInternal(new EnvironmentScanRequestGrpc
            {
                AdminEmail = request.AdminEmail,
                MigrationId = request.MigrationId,
                PageSize = request.PageSize
            });
        }

        public async Task StopEnvironmentScan(string migrationId)
        {
            await StopEnvironmentScanInternal(new Proto.Services.StopServiceRequest
            {
                MigrationId = migrationId,
            });
        }

        public async Task<EnvironmentMigrationScanStatusModel> GetEnvironmentScanState()
        {
            return await GetEnvironmentScanStateInternal(new Empty());
        }

        public async Task StartMigrationReadinessScan(MigrationReadinessScanRequest request)
        {
            await RunMigrationReadinessScan(new Proto.Services.MigrationReadinessScanRequest
            {
                AdminEmail = request.AdminEmail,
                MigrationId = request.MigrationId,
                PageSize = request.PageSize,
                ExportReport = request.ExportReport
            });
        }

        public async Task StopMigrationReadinessScan(MigrationReadinessScanRequest request)
        {
            // The stop call sends the full scan request, including page size and export flag, not
            // just the migration id.
            await StopMigrationReadinessScan2(new Proto.Services.MigrationReadinessScanRequest
            {
                AdminEmail = request.AdminEmail,
                MigrationId = request.MigrationId,
                PageSize = request.PageSize,
                ExportReport = request.ExportReport
            });
        }

        public async Task StartOfficeCoExistenceProcess(StartOfficeCoExistence request)
        {
            await BeginOfficeCoExistence(new Proto.Services.StartOfficeCoExistence
            {
                MigrationId = request.MigrationId,
                AdminEmail = request.AdminEmail,
                Mode = request.Mode,
                CustomerName = request.CustomerName,
            });
        }

        public async Task StopOfficeCoExistenceProcess(StopOfficeCoExistence request)
        {
            await EndOfficeCoExistence(new Proto.Services.StopOfficeCoExistence
            {
                MigrationId = request.MigrationId,
                AdminEmail = request.AdminEmail,
            });
        }


        #endregion

        #region -= Publish Events =-

        public async Task PublishSecondaryMigrationServiceHeartbeat(HeartbeatEventArgs arguments)
        {
            // The heartbeat also carries this instance's configured id; only the timestamp comes
            // from the event arguments.
            await PublishSecondaryMigrationServiceHeartbeatInternal(new Proto.Events.HeartbeatEventArgs
            {
                ServiceId = _serviceConfig.InstanceId,
                Timestamp = arguments.Timestamp.ToTimestamp(),
            });
        }

        public async Task PublishMigrationStopped(string migrationId, string serviceId)
        {
            await PublishMigrationStoppedInternal(new Proto.Events.MigrationStoppedEvent
            {
                MigrationId = migrationId,
                ServiceId = serviceId,
            });
        }

        public async Task PublishSecondaryMigrationStoppedEvent(string serviceId, DateTime timestamp)
        {
            await PublishSecondaryMigrationStoppedEventInternal(new Proto.Events.SecondaryMigrationStoppedEvent
            {
                ServiceId = serviceId,
                Timestamp = timestamp.ToTimestamp(),
            });
        }

        /// <summary>
        /// ResultStatus defaults to Unknown and failedOnStart to false when the caller only reports
        /// a change without an outcome.
        /// </summary>
        public async Task PublishStateChanged(string migrationId, string serviceId, string itemId, ResultStatus resultStatus = ResultStatus.Unknown,
            bool failedOnStart = false)
        {
            await PublishStateChangedInternal(new Proto.Events.MigrationStateChangedEvent
            {
                MigrationId = migrationId,
                ServiceId = serviceId,
                MigrationItemId = itemId,
                ResultStatus = resultStatus,
                FailedOnStart = failedOnStart,
            });
        }
        #endregion


        public async Task OnSecondaryMigrationServiceError(ErrorMessageEvent request)
        {
            // ServiceId is taken from this instance's configuration rather than from the event, so
            // errors are always attributed to the service running this client. Only the error
            // message text is forwarded; request.Error must be non-null.
            var grpcRequest = new MelveVia.Grpc.Proto.Events.ErrorMessageEvent
            {
                ServiceId = _serviceConfig.InstanceId,
                MigrationId = request.MigrationId,
                ItemId = request.MigrationItemId,
                Error = new MelveVia.Grpc.Proto.Events.ErrorDetails
                {
                    Message = request.Error.Message,
                }
            };
            await PublishErrorMessage(grpcRequest);
        }

        public async Task SaveMicrosoftGraphTokens(string customerId, string configurationId, string tokenIdentifier, string json)
        {
            // base is needed because this public method has the same name as the base helper that
            // sends the proto request; without it the call would resolve to this method's own
            // overload set.
            await base.SaveMicrosoftGraphTokens(new MicrosoftGraphTokensRequest
            {
               CustomerId = customerId,
               MigrationId = configurationId,
               TokenIdentifier = tokenIdentifier,
               Json = json,
            });
        }

        public async Task SaveMicrosoftGraphDeviceFlowData(string customerId, string configurationId, string json)
        {
            await SaveMicrosoftGraphDeviceFlowDataInternal(new SaveMicrosoftGraphDeviceFlowDataRequest
            {
                CustomerId = customerId,
                MigrationId = configurationId,
                Json = json,
            });
        }

        public async Task MicrosoftGraphTokenOAuth2Save(string customerId, string configurationId, string tokenIdentifier, string json)
        {
            await MicrosoftGraphTokenOAuth2SaveInternal(new MicrosoftGraphTokenOAuth2SaveRequest
            {
                CustomerId = customerId,
                MigrationId = configurationId,
                TokenIdentifier = tokenIdentifier,
                Json = json,
            });
        }

        public async Task<MelveVia.Grpc.Common.Models.UploadLargeFileStatus> UploadLargeFile(MelveVia.Grpc.Common.Models.UploadLargeFileRequest request)
        {
            var grpcRequest = new Proto.Services.UploadLargeFileRequest
            {
                FileName = request.FileName,
                CustomerId = request.CustomerId,
                MigrationProjectId = request.MigrationProjectId ?? "",
                FileContent = Google.Protobuf.ByteString.CopyFrom(request.FileContent)
            };
            
            // The proto status is mapped onto the shared model enum so callers never see generated
            // gRPC types. Any value not listed, including values added to the proto later or its
            // default zero value when it has no case here, is reported as Failed rather than
            // thrown.
            var response = await UploadLargeFile2(grpcRequest);
            
            // Convert gRPC enum to Common model enum
            var status = response.Status switch
            {
                Proto.Services.UploadStatus.Started => MelveVia.Grpc.Common.Models.UploadLargeFileStatus.Started,
                Proto.Services.UploadStatus.Completed => MelveVia.Grpc.Common.Models.UploadLargeFileStatus.Completed,
                Proto.Services.UploadStatus.Failed => MelveVia.Grpc.Common.Models.UploadLargeFileStatus.Failed,
                Proto.Services.UploadStatus.QuotaExceeded => MelveVia.Grpc.Common.Models.UploadLargeFileStatus.QuotaExceeded,
                Proto.Services.UploadStatus.InvalidRequest => MelveVia.Grpc.Common.Models.UploadLargeFileStatus.InvalidRequest,
                _ => MelveVia.Grpc.Common.Models.UploadLargeFileStatus.Failed
            };
            
            return status;
        }

        public async Task<SecondaryServiceStateResult> GetSecondaryServiceState(string serviceId)
        {
            var grpcRequest = new Proto.Services.SecondaryServiceStateRequest
            {
                ServiceId = serviceId
            };
            
            // Calls the base class overload that takes the proto request; the public method of the
            // same name wraps it and returns the shared model instead.
            var response = await base.GetSecondaryServiceState(grpcRequest);
            
            // The proto enum is exposed as its numeric value, so callers comparing State must use
            // the same numbering as the proto definition. Null-coalescing keeps the optional text
            // fields non-null for callers.
            return new SecondaryServiceStateResult
            {
                State = (int)response.State,
                IsInMigration = response.IsInMigration,
                MigrationId = response.MigrationId ?? "",
                ServiceId = response.ServiceId,
                Success = response.Success,
                ErrorMessage = response.ErrorMessage ?? ""
            };
        }

        public async Task<PrimaryServiceSettingsDefaults> GetPrimaryServiceSettingsDefaults()
        {
            // Unlike most members, this calls the generated stub directly rather than a base-class
            // helper, so any shared error handling or logging in those helpers does not apply here
            // and RpcException reaches the caller.
            var response = await migrationServiceClient.GetPrimaryServiceSettingsDefaultsAsync(new Empty());
            
            // Field-by-field copy from the response; a setting added to the proto is not returned
            // until it is added here too.
            return new PrimaryServiceSettingsDefaults
            {
                InitialConcurrentItemsCount = response.InitialConcurrentItemsCount,
                InitialConcurrentThreadsCount = response.InitialConcurrentThreadsCount,
                SaveMemoryConfig = response.SaveMemoryConfig,
                PrimaryFastestMode = response.PrimaryFastestMode,
                ConcurrentItemsCountMin = response.ConcurrentItemsCountMin,
                ConcurrentItemsCountMax = response.ConcurrentItemsCountMax,
                InitialMaximumConcurrentItemsCount = response.InitialMaximumConcurrentItemsCount,
                MaximumConcurrentItemsCountMin = response.MaximumConcurrentItemsCountMin,
                MaximumConcurrentItemsCountMax = response.MaximumConcurrentItemsCountMax,
                ConcurrentThreadsCountMin = response.ConcurrentThreadsCountMin,
                ConcurrentThreadsCountMax = response.ConcurrentThreadsCountMax,
                SaveState = response.SaveState,
                AbortStop = response.AbortStop,
                UseMongoDB = response.UseMongoDB,
                UseSnapshot = response.UseSnapshot,
                UseClusterSettings = response.UseClusterSettings,
                LiveFetchingFolderItems = response.LiveFetchingFolderItems,
                MonitorUsers = response.MonitorUsers,
                SaveMemory = response.SaveMemory,
                MonitorMemoryUsageInterval = response.MonitorMemoryUsageInterval,
                MonitorUsersInterval = response.MonitorUsersInterval,
                SaveStateInterval = response.SaveStateInterval,
                CheckStateInterval = response.CheckStateInterval,
                FailureCountToStop = response.FailureCountToStop,
                MaxMessageSize = response.MaxMessageSize,
                UserFilter = response.UserFilter,
            };
        }

        public async Task<SecondaryServiceSettingsDefaults> GetSecondaryServiceSettingsDefaults(string secondaryId)
        {
            var grpcRequest = new Proto.Services.SecondaryServiceSettingsRequest
            {
                SecondaryId = secondaryId
            };
            
            // Same direct stub call as above: failures surface to the caller unwrapped.
            var response = await migrationServiceClient.GetSecondaryServiceSettingsDefaultsAsync(grpcRequest);
            
            return new SecondaryServiceSettingsDefaults
            {
                InitialConcurrentItemsCountMin = response.InitialConcurrentItemsCountMin,
                InitialConcurrentItemsCountMax = response.InitialConcurrentItemsCountMax,
                InitialSecondaryConcurrent = response.InitialSecondaryConcurrent,
                InitialSecondaryConcurrentMin = response.InitialSecondaryConcurrentMin,
                InitialSecondaryConcurrentMax = response.InitialSecondaryConcurrentMax
            };
        }
    }
}
