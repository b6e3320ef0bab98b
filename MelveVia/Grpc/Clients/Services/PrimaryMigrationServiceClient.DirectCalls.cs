/*
 * Client-side methods that forward migration operations to a remote gRPC service. Three methods
 * (report generation and office co-existence start and stop) call migrationServiceClient directly
 * with CallOptions. The rest route their call through GrpcServiceExecuter.ExecuteAsync, passing a
 * request value, a delegate and the result of BuildActionInfo. Most of them check their arguments
 * with EnsureArg first, so bad input throws before any remote call is made.
 * StartEnvironmentScanAsync makes two calls in a row: one to start the scan and one to read its
 * status back.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using Ensure.That;
using Microsoft.Extensions.Options;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Clients.Services
{
    public partial class PrimaryMigrationServiceClient : BaseServiceClient, IPrimaryMigrationServiceClient
    {
        /// <summary>
        /// The request goes to the remote call unchanged and outside GrpcServiceExecuter, so any
        /// exception from the awaited call propagates straight to the caller.
        /// </summary>
        public async Task GenerateReportProcessingMigrationAsync(GenerateReportProcessingMigrationRequest request)
        {
            await migrationServiceClient.GenerateReportProcessingMigrationAsync(request, CallOptions);
        }

        public async Task StartOfficeCoExistenceProcessAsync(StartOfficeCoExistence model)
        {
            // The model is mapped to its gRPC form by GrpcModelsMapper before sending, and the
            // same pattern is repeated for the stop call.
            var request = GrpcModelsMapper.ToGrpcModel(model);
            await migrationServiceClient.StartOfficeCoExistenceProcessAsync(request, CallOptions);
        }

        public async Task StopOfficeCoExistenceProcessAsync(StopOfficeCoExistence model)
        {
            var request = GrpcModelsMapper.ToGrpcModel(model);
            await migrationServiceClient.StopOfficeCoExistenceProcessAsync(request, CallOptions);
        }
        public async Task<EnvironmentMigrationScanStatusModel> StartEnvironmentScanAsync(MelveVia.Grpc.Common.Models.EnvironmentScanRequest request)
        {
            // The lambda ignores the EmptyRequest it receives and maps the captured request
            // itself, so the EmptyRequest is only the value handed to the executer.
            await base.GrpcServiceExecuter.ExecuteAsync(async (req) =>
            {
                await migrationServiceClient.StartEnvironmentScanAsync(GrpcModelsMapper.ToGrpcModel(request), CallOptions);
            }, new EmptyRequest(), BuildActionInfo());
            // The status is fetched in a separate call after the start call has completed, so the
            // returned model reflects the scan state at that later moment.
            return await GetEnvironmentScanStatusAsync();
        }
        public async Task<EnvironmentMigrationScanStatusModel> GetEnvironmentScanStatusAsync()
        {
            return await base.GrpcServiceExecuter.ExecuteAsync(GetEnvironmentScanStatus, new EmptyRequest(), BuildActionInfo());
        }

        #region Public Methods

        /// <summary>
        /// Sends a status update for a specific task item in a migration
        /// </summary>
        /// <param name="failedOnStart">Indicates if the operation failed during startup</param>
        /// <param name="itemId">The unique identifier of the item being reported on</param>
        /// <param name="migrationId">The unique identifier of the migration</param>
        /// <param name="resultStatus">The current status of the migration item</param>
        /// <param name="serviceId">The identifier of the service providing the update</param>
        public async Task PublishStateChangedAsync(bool failedOnStart, string itemId, string migrationId, ResultStatus resultStatus, string serviceId)
        {
            // EnsureArg throws for a null or empty value, so none of the three identifiers reaches
            // the request unchecked.
            EnsureArg.IsNotNullOrEmpty(migrationId, nameof(migrationId));
            EnsureArg.IsNotNullOrEmpty(serviceId, nameof(serviceId));
            EnsureArg.IsNotNullOrEmpty(itemId, nameof(itemId));

            await GrpcServiceExecuter.ExecuteAsync(async (req) =>
            {
                // The request is built inside the lambda from the captured parameters, not from
                // req.
                var request = new PublishStateChangedRequest
                {
                    FailedOnStart = failedOnStart,
                    ItemId = itemId,
                    MigrationId = migrationId,
                    ResultStatus = resultStatus,
                    ServiceId = serviceId
                };
                await migrationServiceClient.PublishStateChangedAsync(request, CallOptions);
            }, new EmptyRequest(), BuildActionInfo());
        }
        public async Task CancelScheduleMigrationAsync(string migrationId, ScheduleType scheduleType)
        {
            EnsureArg.IsNotNullOrEmpty(migrationId, nameof(migrationId));
            // The request is built here and given to the executer together with
            // CancelScheduledMigration, instead of being built inside a lambda.
            var request = new CancelScheduleMigrationRequest() { MigrationId = migrationId, ScheduleType = scheduleType };
            await GrpcServiceExecuter.ExecuteAsync(CancelScheduledMigration, request, BuildActionInfo());
        }
        public async Task StopMigrationAsync(string migrationId)
        {
            EnsureArg.IsNotNullOrEmpty(migrationId, nameof(migrationId));
            // The raw migrationId string itself is the request value passed along with
            // StopMigrationCore.
            await GrpcServiceExecuter.ExecuteAsync(StopMigrationCore, migrationId, BuildActionInfo());
        }
        public async Task<UploadLargeFileStatus> UploadLargeFileAsync(MelveVia.Grpc.Common.Models.UploadLargeFileRequest request)
        {
            // Only the request object is checked for null here, and its fields are not inspected.
            EnsureArg.IsNotNull(request, nameof(request));
            return await GrpcServiceExecuter.ExecuteAsync(UploadLargeFile2, request, BuildActionInfo());
        }
        public async Task<Dictionary<string, MigrationProcessState>> GetRunningOverallMigrationsAsync()
        {
            return await GrpcServiceExecuter.ExecuteAsync(async (req) =>
            {
                // Unlike the other lambdas, this one forwards the executer's req, which is the
                // EmptyRequest passed below, to the remote call.
                var response = await migrationServiceClient.GetRunningOverallMigrationsAsync(req, CallOptions);
                // The gRPC response is turned into a dictionary of MigrationProcessState values by
                // the mapper before it is returned.
                return GrpcModelsMapper.FromGrpcModel(response);
            }, new EmptyRequest(), BuildActionInfo());
        }

        /// <summary>
        /// Retrieves the current state of a secondary service
        /// </summary>
        /// <param name="serviceId">The identifier of the service to query</param>
        /// <returns>The current state information of the specified service</returns>
        public async Task<SecondaryServiceStateResult> GetSecondaryServiceStateAsync(string serviceId)
        {
            EnsureArg.IsNotEmpty(serviceId, nameof(serviceId));
            var request = new GetSecondaryServiceStateRequest { ServiceId = serviceId };

            return await GrpcServiceExecuter.ExecuteAsync(async (req) =>
            {
                // This call goes to SecondaryServiceClient rather than migrationServiceClient, and
                // its result is returned as-is without passing through GrpcModelsMapper.
                return await SecondaryServiceClient.GetSecondaryServiceStateAsync(request, CallOptions);
            }, request, BuildActionInfo());
        }

        #endregion
    }
}
