/*
 * Wraps the migration operations of a gRPC service client as async methods. Most public methods
 * check their argument with EnsureArg and then pass a core delegate, the request and a
 * BuildActionInfo built from their own name to GrpcServiceExecuter.ExecuteAsync. The private core
 * methods convert domain models with ToGrpcModel, call migrationServiceClient using the shared
 * CallOptions, and map the replies back with FromGrpcModel.
 * GetMigrationProcessStateInfoExtendedAsync calls the gRPC client directly instead of going
 * through the executer.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Proto.Services;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Proto.Common;
using EnsureThat;
using Grpc.Core;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Clients.Services
{
        public partial class PrimaryMigrationServiceClient : BaseServiceClient, IPrimaryMigrationServiceClient
        {
            public async Task<bool> StartMigrationAsync(StartMigrationRequest parameters)
            {
                // The null check throws before the executer or any remote call runs.
                EnsureArg.IsNotNull(parameters, nameof(parameters));
                // The bool that StartMigrationCore produces from the reply is returned through the
                // executer.
                return await GrpcServiceExecuter.ExecuteAsync<StartMigrationRequest, bool>(StartMigrationCore, parameters,
                    BuildActionInfo(nameof(StartMigrationAsync)));
            }

            private async Task<bool> StartMigrationCore(StartMigrationRequest parameters)
            {
                var request = parameters.ToGrpcModel();
                // CallOptions is shared by every remote call in this class.
                var response = await migrationServiceClient.StartMigrationAsync(request, CallOptions);
                return response.FromGrpcModel();
            }

            private async Task<MigrationProcessState> GetMigrationProcessStateCore(MigrationRequest request)
            {
                var response = await migrationServiceClient.GetMigrationProcessStateAsync(request, CallOptions);
                // Only the State field is kept, and the rest of the reply is dropped.
                return response.State;
            }
            /// <summary>
            /// There is no argument check and no executer wrapping here, so the request goes to the
            /// gRPC client as given.
            /// </summary>
            public async Task<MigrationStateInfoExtended> GetMigrationProcessStateInfoExtendedAsync(MigrationRequest request)
            {
                var response = await migrationServiceClient.GetMigrationProcessStateInfoExtendedAsync(request, CallOptions);
                return response.FromGrpcModel();
            }

            private async Task StopMigrationItemCore(ItemToMigrate item)
            {
                var request = item.ToGrpcModel();
                // Nothing is returned, so completing without an exception is the only signal that
                // the stop succeeded.
                await migrationServiceClient.StopMigrateItemAsync(request, CallOptions);
            }

            public async Task PublishHeartbeatAsync(HeartbeatEventArgs eventArgs)
            {
                EnsureArg.IsNotNull(eventArgs, nameof(eventArgs));
                // The lambda ignores its argument and captures eventArgs, so the new EmptyRequest
                // only fills the executer's request parameter.
                await GrpcServiceExecuter.ExecuteAsync(async _ =>
                    {
                        await migrationServiceClient.PublishHeartbeatAsync(eventArgs.ToGrpcModel(), CallOptions);
                    }, new EmptyRequest(),
                    BuildActionInfo(nameof(PublishHeartbeatAsync)));
            }

            public async Task StopMigrationReadinessScanAsync(MigrationReadinessScanRequest parameters)
            {
                EnsureArg.IsNotNull(parameters, nameof(parameters));
                await GrpcServiceExecuter.ExecuteAsync(StopMigrationReadinessScan2, parameters,
                    BuildActionInfo(nameof(StopMigrationReadinessScanAsync)));
            }

            public async Task RunMigrationReadinessScanAsync(MigrationReadinessScanRequest parameters)
            {
                EnsureArg.IsNotNull(parameters, nameof(parameters));
                await GrpcServiceExecuter.ExecuteAsync(RunMigrationReadinessScan, parameters,
                    BuildActionInfo(nameof(RunMigrationReadinessScanAsync)));
            }

            public async Task GenerateReportProcessingMigrationAsync(string migrationId, string migrationItemId)
            {
                // This rejects both null and "", while migrationItemId may be either.
                EnsureArg.IsNotNullOrEmpty(migrationId, nameof(migrationId));
                // Protobuf string setters reject null, so a null item id becomes "". For example,
                // ("m1", null) sends MigrationId "m1" and MigrationItemId "".
                var request = new GenerateReportProcessingMigrationRequest
                {
                    MigrationId = migrationId,
                    MigrationItemId = migrationItemId ?? string.Empty
                };
                await GrpcServiceExecuter.ExecuteAsync(GenerateReportProcessingMigration2, request,
                    BuildActionInfo(nameof(GenerateReportProcessingMigrationAsync)));
            }

            public async Task<Dictionary<string, MigrationProcessState>> GetMigrationProcessStatesAsync()
            {
                // The type arguments are explicit, and the executer returns the dictionary that
                // the core delegate builds, keyed by string.
                return await GrpcServiceExecuter.ExecuteAsync<EmptyRequest, Dictionary<string, MigrationProcessState>>(
                    GetRunningOverallMigrationsCore, new EmptyRequest(), BuildActionInfo(nameof(GetMigrationProcessStatesAsync)));
            }

            private async Task ExportMigrationHistory(ExportMigrationHistoryRequest parameters)
            {
                var request = parameters.ToGrpcModel();
                // The awaited call returns nothing, so failure shows only as an exception.
                await migrationServiceClient.ExportMigrationHistoryFromRedisToSqliteAsync(request, CallOptions);
            }
        }
}
