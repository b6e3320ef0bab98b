/*
 * Serves gRPC calls of the migration service. Each public override first rejects a null request or
 * context, then gives the shared service executer a private handler, the request and an error
 * message from BuildErrorMessage. The handlers shown here map the gRPC message to a common model
 * with GrpcModelsMapper, call primaryMigrationService and answer Ok.
 */
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Enums;
using MelveVia.Grpc.Proto.Services;
using EnsureThat;
using Grpc.Core;
using Status = MelveVia.Grpc.Proto.Enums.Status;

namespace MelveVia.Grpc.Services.Services
{
    public partial class MigrationServiceImplementation : MigrationService.MigrationServiceBase
    {
        #region Methods

        /// <summary>
        /// Builds the common EnvironmentScanRequest from the gRPC one and starts the scan. The Ok
        /// status means only that StartEnvironmentScan returned without throwing.
        /// </summary>
        private async Task<ResponseStatus> StartEnvironmentScanAsync(MelveVia.Grpc.Proto.Services.EnvironmentScanRequest request)
        {
            MelveVia.Grpc.Common.Models.EnvironmentScanRequest _Request = GrpcModelsMapper.FromGrpcModel(request);
            this.primaryMigrationService.StartEnvironmentScan(_Request);
            return new ResponseStatus() { Status = Status.Ok };
        }

        public override async Task<ResponseStatus> StopMigrateItem(ItemToMigrateRequest request, ServerCallContext context)
        {
            // EnsureArg throws ArgumentNullException here, before the executer runs, so null
            // arguments do not get the executer's error message.
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            // The executer runs StopMigrateItemAsync and uses the given message for any failure.
            return await this.GetServiceExecuter().ExecuteAsync<ItemToMigrateRequest, ResponseStatus>(this.StopMigrateItemAsync, request, MigrationServiceImplementation.BuildErrorMessage(StringCache.gi(-1159026816)));
        }

        /// <summary>
        /// StopMigrateItem passes this handler to the executer. It converts the request to an
        /// ItemToMigrate, asks primaryMigrationService to stop that item and answers Ok once the
        /// call returns.
        /// </summary>
        private async Task<ResponseStatus> StopMigrateItemAsync(ItemToMigrateRequest request)
        {
            ItemToMigrate _Item = GrpcModelsMapper.FromGrpcModel(request);
            this.primaryMigrationService.StopMigrateItem(_Item);
            return new ResponseStatus() { Status = Status.Ok };
        }

        public override async Task<MigrationStateInfoResponse> GetMigrationInfo(MigrationRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            // The executer runs GetMigrationStateInfoAsync, and its result becomes the response to
            // the RPC.
            return await this.GetServiceExecuter().ExecuteAsync<MigrationRequest, MigrationStateInfoResponse>(this.GetMigrationStateInfoAsync, request, MigrationServiceImplementation.BuildErrorMessage(StringCache.gi(-1159026252)));
        }

        public override async Task<ResponseStatus> CreateDatabase(CreateDatabaseRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            // CreateDatabaseAsync does the work, with a StringCache message that differs from
            // those of the other calls.
            return await this.GetServiceExecuter().ExecuteAsync<CreateDatabaseRequest, ResponseStatus>(this.CreateDatabaseAsync, request, MigrationServiceImplementation.BuildErrorMessage(StringCache.gi(-1159025930)));
        }

        public override async Task<ResponseStatus> SaveMicrosoftGraphTokenOAuth2(MicrosoftGraphTokenOAuth2SaveRequest request, ServerCallContext context)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsNotNull(context, nameof(context));
            // The token request goes unchanged to SaveMicrosoftGraphTokenAsync.
            return await this.GetServiceExecuter().ExecuteAsync<MicrosoftGraphTokenOAuth2SaveRequest, ResponseStatus>(this.SaveMicrosoftGraphTokenAsync, request, MigrationServiceImplementation.BuildErrorMessage(StringCache.gi(-1159026512)));
        }
        #endregion
    }
}
