/*
 * Client methods for migration settings, tokens, databases and item requeueing. Each method checks
 * its arguments, builds a gRPC request message, and sends it through migrationServiceClient with
 * the shared CallOptions. Most calls go through GrpcServiceExecuter.ExecuteAsync along with an
 * action info built from the calling method's name. A few call the client directly and convert
 * models with ToGrpcModel and FromGrpcModel. The using aliases make MigrationReadinessScanRequest
 * and UploadLargeFileRequest resolve to the Common.Models types rather than to any proto message
 * of the same name.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Proto.Services;
using EnsureThat;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MigrationReadinessScanRequest = MelveVia.Grpc.Common.Models.MigrationReadinessScanRequest;
using UploadLargeFileRequest = MelveVia.Grpc.Common.Models.UploadLargeFileRequest;

namespace MelveVia.Grpc.Clients.Services
{
    public partial class PrimaryMigrationServiceClient : BaseServiceClient, IPrimaryMigrationServiceClient
    {
        /// <summary>
        /// The lambda ignores its parameter r and builds the device-flow request from the captured
        /// arguments, so the EmptyRequest passed to the executer carries no data.
        /// </summary>
        public async Task SaveMicrosoftGraphSettingsDeviceFlow(string customerId, string configurationId, string json)
        {
            // EnsureThat throws ArgumentException on an empty string and ArgumentNullException on
            // null. Any missing value stops the method before a remote call is made.
            EnsureArg.IsNotNullOrEmpty(customerId);
            EnsureArg.IsNotNullOrEmpty(configurationId);
            EnsureArg.IsNotNullOrEmpty(json);
            await GrpcServiceExecuter.ExecuteAsync<EmptyRequest>(
                async r =>
                {
                    var request = new MicrosoftGraphDeviceFlowSaveRequest
                    {
                        CustomerId = customerId,
                        ConfigurationId = configurationId,
                        Json = json
                    };
                    await migrationServiceClient.MicrosoftGraphDeviceFlowSaveAsync(request, CallOptions);
                },
                new EmptyRequest(),
                BuildActionInfo(nameof(SaveMicrosoftGraphSettingsDeviceFlow)));
        }

        /// <summary>
        /// Reuses GetMigrationProcessStateInfoCore with a MigrationRequest that holds only the
        /// migration id. The action info records this method's name, not the core method's.
        /// </summary>
        public async Task<MigrationStateInfo> GetRateLimitBackoffState(string migrationId)
        {
            EnsureArg.IsNotNullOrEmpty(migrationId);
            return await GrpcServiceExecuter.ExecuteAsync<MigrationRequest, MigrationStateInfo>(
                GetMigrationProcessStateInfoCore,
                new MigrationRequest
                {
                    MigrationId = migrationId
                },
                BuildActionInfo(nameof(GetRateLimitBackoffState)));
        }

        /// <summary>
        /// The new modifier hides an inherited CreateDatabase, so a call made through a
        /// BaseServiceClient reference reaches the base member instead of this one.
        /// </summary>
        public new async Task CreateDatabase(
            string migrationId,
            string customerId,
            bool isRequiredForDesktop = false)
        {
            EnsureArg.IsNotNullOrEmpty(migrationId);
            EnsureArg.IsNotNullOrEmpty(customerId);
            await GrpcServiceExecuter.ExecuteAsync<CreateDatabaseRequest>(
                CreateDatabaseCore,
                new CreateDatabaseRequest
                {
                    MigrationId = migrationId,
                    CustomerId = customerId,
                    IsRequiredForDesktop = isRequiredForDesktop
                },
                BuildActionInfo(nameof(CreateDatabase)));
        }

        public async Task AddOauthConfiguration(
            string migrationId,
            string customerId,
            string adminEmail,
            string json)
        {
            EnsureArg.IsNotNullOrEmpty(migrationId);
            EnsureArg.IsNotNullOrEmpty(customerId);
            EnsureArg.IsNotNullOrEmpty(adminEmail);
            EnsureArg.IsNotNullOrEmpty(json);
            // All four values are checked as non-empty before the OAuth2 save request is built and
            // handed to SaveOAuth2.
            var request = new OAuth2SaveRequest
            {
                MigrationId = migrationId,
                CustomerId = customerId,
                AdminEmail = adminEmail,
                Json = json
            };
            await GrpcServiceExecuter.ExecuteAsync<OAuth2SaveRequest>(
                SaveOAuth2,
                request,
                BuildActionInfo(nameof(AddOauthConfiguration)));
        }

        /// <summary>
        /// Calls the client directly, without argument checks or GrpcServiceExecuter. Only the
        /// Defaults part of the response is converted and returned.
        /// </summary>
        public async Task<PrimaryServiceSettingsDefaults> GetPrimaryServiceSettingsDefaults(EmptyRequest request)
        {
            var response = await migrationServiceClient.GetPrimaryServiceSettingsDefaultsAsync(request, CallOptions);
            return response.Defaults.FromGrpcModel();
        }

        /// <summary>
        /// Forwards the request to GenerateFailureItemsReportAsync unchanged, with no null check.
        /// </summary>
        public async Task GenerateReportProcessingMigrationRequest(GenerateReportProcessingMigrationRequest request)
        {
            await migrationServiceClient.GenerateFailureItemsReportAsync(request, CallOptions);
        }

        public async Task StartMigrationReadinessScan(MigrationReadinessScanRequest request)
        {
            // Converts the Common.Models scan request into its gRPC form before sending it. Unlike
            // the executer-wrapped methods, there is no argument check here.
            var gRequest = request.ToGrpcModel();

            await migrationServiceClient.StartMigrationReadinessScanAsync(gRequest, CallOptions);
        }

        public async Task StartOfficeCoExistence(StartOfficeCoExistence request)
        {
            // The null check runs before the request is passed to BeginOfficeCoExistence through
            // the executer.
            EnsureArg.IsNotNull(request);
            await GrpcServiceExecuter.ExecuteAsync<StartOfficeCoExistence>(
                BeginOfficeCoExistence,
                request,
                BuildActionInfo(nameof(StartOfficeCoExistence)));

        }

        public async Task<UploadLargeFileStatus> UploadLargeFile(UploadLargeFileRequest request)
        {
            var gRequest = request.ToGrpcModel();

            // The returned gRPC status is mapped back to the model type for the caller.
            var status = await migrationServiceClient.UploadLargeFileAsync(gRequest, CallOptions);
            return status.FromGrpcModel();
        }

        public async Task SaveItemToReQueue(ItemToMigrate item)
        {
            // Requeueing is handled by RestartMigrateItemCore. Only a null item is rejected here.
            EnsureArg.IsNotNull(item);
            await GrpcServiceExecuter.ExecuteAsync<ItemToMigrate>(
                RestartMigrateItemCore,
                item,
                BuildActionInfo(nameof(SaveItemToReQueue)));
        }

        public async Task SaveMicrosoftGraphTokenRefreshedToken(
            string customerId,
            string configurationId,
            string tokenIdentifier,
            string json)
        {
            // The checks run in a different order than the parameters. For example, if both
            // customerId and json are empty, the exception names json.
            EnsureArg.IsNotNullOrEmpty(tokenIdentifier);
            EnsureArg.IsNotNullOrEmpty(json);
            EnsureArg.IsNotNullOrEmpty(customerId);
            EnsureArg.IsNotNullOrEmpty(configurationId);

            await GrpcServiceExecuter.ExecuteAsync<EmptyRequest>(
                async r =>
                {
                    var request = new MicrosoftGraphTokenOAuth2SaveRequest
                    {
                        CustomerId = customerId,
                        ConfigurationId = configurationId,
                        TokenIdentifier = tokenIdentifier,
                        Json = json
                    };
                    await migrationServiceClient.MicrosoftGraphTokenOAuth2SaveAsync(request, CallOptions);
                },
                new EmptyRequest(),
                BuildActionInfo(nameof(SaveMicrosoftGraphTokenRefreshedToken)));
        }

        public async Task<MigrationProcessState> GetProcessorState(string customerId)
        {
            // The executer's result type is inferred from the lambda. The raw gRPC state is then
            // mapped by MigrationProcessStateConvertor. customerId is sent without any emptiness
            // check.
            return MigrationProcessStateConvertor.ConvertFromGrpc(await GrpcServiceExecuter.ExecuteAsync(
                async r => await migrationServiceClient.GetProcessorStateAsync(r, CallOptions),
                new CustomerIdRequest
                {
                    CustomerId = customerId
                },
                BuildActionInfo(nameof(GetProcessorState))));
        }
    }
}
