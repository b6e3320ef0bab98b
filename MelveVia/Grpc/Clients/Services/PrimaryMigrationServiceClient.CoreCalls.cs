/*
 * Wraps a generated gRPC migration service stub held in migrationServiceClient, with each core
 * method forwarding one request to one remote procedure and passing the shared CallOptions.
 * Application models are converted to protobuf messages with ToGrpcModel before sending, and
 * responses are converted back with ToModel or GrpcModelsMapper. The public methods
 * GetActiveSecondaryServiceDataAsync and StopCoExistenceAsync hand their work to
 * GrpcServiceExecuter.ExecuteAsync together with the result of BuildActionInfo.
 * SecondaryServiceStoppedAsync instead calls its publishing helper directly.
 */
using MelveVia.Grpc.Proto.Services;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Proto.Common;

using Google.Protobuf.WellKnownTypes;
using Microsoft.Extensions.Options;
using MigrationStateInfoResponse = MelveVia.Grpc.Proto.Services.MigrationStateInfoResponse;
using ActiveSecondaryServicesResponse = MelveVia.Grpc.Proto.Services.ActiveSecondaryServicesResponse;
using MelveVia.Migrate.Common.ApplicationSettings;
using EnsureThat;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Utils;
using Grpc.Core;
using MelveVia.Grpc.Common.Models.Constants;

namespace MelveVia.Grpc.Clients.Services
{
    public partial class PrimaryMigrationServiceClient : BaseServiceClient, IPrimaryMigrationServiceClient
    {
        private async Task CreateDatabaseCore(CreateDatabaseRequest createDatabaseRequest)
        {
            // No response value is kept, so a successful await is the only outcome the caller
            // sees, and a failed call surfaces as the exception thrown by the awaited stub method.
            await migrationServiceClient.CreateDatabaseAsync(createDatabaseRequest, CallOptions);
        }

        private async Task ScheduleMigration2(MigrationRequest migrationRequest)
        {
            await migrationServiceClient.ScheduleMigrationAsync(migrationRequest, CallOptions);
        }

        private async Task CancelScheduledMigration(CancelScheduleMigrationRequest cancelScheduleMigrationRequest)
        {
            await migrationServiceClient.CancelScheduleMigrationAsync(cancelScheduleMigrationRequest, CallOptions);
        }

        private async Task GenerateReportProcessingMigration2(GenerateReportProcessingMigrationRequest reportRequest)
        {
            await migrationServiceClient.GenerateReportProcessingMigrationAsync(reportRequest, CallOptions);
        }

        private async Task QueueReportProcessingMigration(GenerateReportProcessingMigrationRequest reportRequest)
        {
            // Takes the same request message as GenerateReportProcessingMigration2 but invokes a
            // different remote procedure, so the method chosen, not the request contents, decides
            // which server operation runs.
            await migrationServiceClient.GenerateReportProcessingMigrationReportTypeAsync(reportRequest, CallOptions);
        }

        private async Task ExportMigrationHistory(Common.Models.ExportMigrationHistoryRequest exportRequest)
        {
            // The application-level request is converted to its protobuf form here, which keeps
            // callers free of generated types.
            await migrationServiceClient.ExportMigrationHistoryAsync(exportRequest.ToGrpcModel(), CallOptions);
        }

        private async Task<ExportMigrationHistoryFromRedisToSqliteState> GetExportMigrationHistoryState(EmptyRequest emptyRequest)
        {
            var grpcResponse = await migrationServiceClient.GetExportMigrationHistoryFromRedisToSqliteStateAsync(emptyRequest, CallOptions);
            // The protobuf state response is mapped to the application model before returning, so
            // callers never see the wire type.
            return grpcResponse.ToModel();
        }

        private async Task<MigrationStateInfoExtended> GetMigrationStateExtended(MigrationRequest migrationRequest)
        {
            var grpcResponse = await migrationServiceClient.GetMigrationIssuesInfoExtendedAsync(migrationRequest, CallOptions);
            return grpcResponse.ToModel();
        }

        private async Task ProcessMigrationRequest(MigrationRequest migrationRequest)
        {
            await migrationServiceClient.TriggerMigrationReportFileToBeSentAsync(migrationRequest, CallOptions);
        }

        private async Task<Common.Models.MigrationStateInfo> GetMigrationProcessStateCore(MigrationRequest migrationRequest)
        {
            var grpcResponse = await migrationServiceClient.GetMigrationProcessStateInfoAsync(migrationRequest, CallOptions);
            // Mapping goes through the static GrpcModelsMapper.FromGrpcModel rather than a ToModel
            // extension, unlike the neighbouring methods.
            return GrpcModelsMapper.FromGrpcModel(grpcResponse);
        }

        private async Task<EnvironmentMigrationScanStatusModel> GetEnvironmentScanStatus(EmptyRequest emptyRequest)
        {
            var grpcResponse = await migrationServiceClient.GetMigrationReadinessStatusAsync(emptyRequest, CallOptions);
            return grpcResponse.ToModel();
        }

        private async Task RunMigrationReadinessScan(Common.Models.MigrationReadinessScanRequest request)
        {
            // The same conversion is used for starting and for stopping a scan, so both requests
            // carry identical fields.
            var scanRequest = request.ToGrpcModel();

            await migrationServiceClient.TriggerMigrationReadinessScanAsync(scanRequest, CallOptions);
        }
    
        private async Task StopMigrationReadinessScan2(Common.Models.MigrationReadinessScanRequest request)
        {
            var scanRequest = request.ToGrpcModel();
            await migrationServiceClient.StopMigrationReadinessScanAsync(scanRequest, CallOptions);
        }

        public async Task<List<ActiveSecondaryServiceData>> GetActiveSecondaryServiceDataAsync()
        {
            // The executer receives the lambda, a fresh empty request and the action info, and the
            // lambda gets that request as its parameter.
            return await GrpcServiceExecuter.ExecuteAsync(
                grpcAction: async emptyRequest => 
                { 
                    ActiveSecondaryServicesResponse activeServices = await migrationServiceClient.GetActiveSecondaryServicesAsync(emptyRequest, CallOptions);
                    // A null Services collection yields an empty list, so this lambda never
                    // returns null. For example, a response listing two services becomes a list of
                    // two mapped models in the same order.
                    return activeServices.Services?.Select(s => s.ToModel()).ToList() ?? new List<ActiveSecondaryServiceData>();
                },
            request: new(),
            actionInfo: BuildActionInfo());
        }

        /// <summary>
        /// Gets the default settings of the primary migration service.
        /// </summary>
        /// <param name="request">An empty request.</param>
        /// <returns>An instance of <see cref="PrimaryServiceSettingsDefaults"/> containing the default settings.</returns>
        private async Task<PrimaryServiceSettingsDefaults> GetPrimaryServiceSettingsDefaults2(EmptyRequest request)
        {
            var grpcResponse = await migrationServiceClient.GetSettingsDefaultsAsync(request, CallOptions);

            // The returned settings are exactly what ToModel builds from the response; no defaults
            // are filled in locally.
            PrimaryServiceSettingsDefaults settings =  grpcResponse.ToModel();

            return settings;
        }

        private async Task<UploadLargeFileStatus> UploadLargeFile2(Common.Models.UploadLargeFileRequest request)
        {
            var grpcResponse = await migrationServiceClient.UploadLargeFileAsync(request.ToGrpcModel(), CallOptions);

            // Only Id and Status are copied from the response into the returned status object.
            return new UploadLargeFileStatus(grpcResponse.Id, grpcResponse.Status);
        }

        private async Task PublishErrorMessage(ErrorMessageEvent errorMessageEvent)
        {
            // SentOn is converted with ToGrpcModel into the SentOnUtc field, while the service id
            // and message text are copied unchanged.
            var grpcErrorMessageEvent = new ErrorMessageEventRequest
                                {
                                    ServiceId = errorMessageEvent.ServiceId,
                                    ErrorMessage = errorMessageEvent.ErrorMessage,
                                    SentOnUtc = errorMessageEvent.SentOn.ToGrpcModel()
                                };

            await SendErrorMessageEvent(grpcErrorMessageEvent);
        }

        private async Task SendErrorMessageEvent(ErrorMessageEventRequest grpcErrorMessageEvent) 
            => await migrationServiceClient.ErrorMessageToBeSentAsync(grpcErrorMessageEvent, CallOptions);

        /// <summary>
        /// Validation happens inside the helper, so a null or empty serviceId throws before any
        /// remote call is made.
        /// </summary>
        public async Task SecondaryServiceStoppedAsync(string serviceId, DateTime timestamp)
            => await PublishSecondaryMigrationStoppedEventAsync(serviceId, timestamp);

        private async Task BeginOfficeCoExistence(StartOfficeCoExistence startOfficeCoExistence)
        {
        }

        public async Task StopCoExistenceAsync(StopOfficeCoExistence stopOfficeCoExistence)
        {
            // EnsureThat throws ArgumentNullException for a null argument, before the executer or
            // any remote call is reached.
            EnsureArg.IsNotNull(stopOfficeCoExistence, nameof(stopOfficeCoExistence));
            await GrpcServiceExecuter.ExecuteAsync(EndOfficeCoExistence, stopOfficeCoExistence, BuildActionInfo());
        }

        private async Task EndOfficeCoExistence(StopOfficeCoExistence stopOfficeCoexistence)
        {
        }

        private async Task PublishSecondaryMigrationStoppedEventAsync(string serviceId, DateTime timestamp)
        {
            // Null throws ArgumentNullException and an empty string throws ArgumentException; a
            // whitespace-only id passes this check.
            EnsureArg.IsNotNullOrEmpty(serviceId, nameof(serviceId));

            // The DateTime is converted with ToGrpcModel for the wire, and the service id is sent
            // as given.
            var stoppedEvent = new SecondaryMigrationServiceStoppedEventRequest
            {
                ServiceId = serviceId,
                Timestamp = timestamp.ToGrpcModel()
            };

            await migrationServiceClient.PublishSecondaryMigrationStoppedEventAsync(stoppedEvent, CallOptions);
        }
    }
}
