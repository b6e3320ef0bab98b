/*
 * Fetches migration process state and export-history state, and saves a token JSON payload. Each
 * method checks its arguments, then hands the call to GrpcServiceExecuter.ExecuteAsync with a core
 * delegate, a request object and action info built from its own name.
 */
using System;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common;
using MelveVia.Grpc.Common.Config;
using MelveVia.Grpc.Common.Enums;
using MelveVia.Grpc.Common.Extensions;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using Ensure.That;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Clients.Services
{
    /// <summary>
    /// Client for the <c>PrimaryMigrationService</c>.
    /// </summary>
    public partial class PrimaryMigrationServiceClient : BaseServiceClient, IPrimaryMigrationServiceClient
    {
        public async Task<MigrationProcessState> GetMigrationProcessStateAsync(string migrationId)
        {
            // Throws before any gRPC call when migrationId is null or empty, so a request never
            // goes out with a blank id.
            EnsureArg.IsNotNullOrEmpty(migrationId, nameof(migrationId));

            return await GrpcServiceExecuter.ExecuteAsync<MigrationRequest, MigrationProcessState>(
                GetMigrationProcessStateCore,
                new MigrationRequest { MigrationId = migrationId },
                BuildActionInfo(nameof(GetMigrationProcessStateAsync)));
        }

        public async Task<ExportMigrationHistoryFromRedisToSqliteState> GetExportMigrationHistoryStateAsync()
        {
            // Takes no input, so an EmptyRequest fills the executer's request-type slot.
            return await GrpcServiceExecuter.ExecuteAsync<EmptyRequest, ExportMigrationHistoryFromRedisToSqliteState>(
                GetExportMigrationHistoryState,
                new EmptyRequest(),
                BuildActionInfo(nameof(GetExportMigrationHistoryStateAsync)));
        }

        public async Task SaveMicrosoftGraphTokenAsync(string customerId, string configurationId, string tokenIdentifier, string json)
        {
            // All four strings must be non-null and non-empty, and the first failing check throws.
            EnsureArg.IsNotNullOrEmpty(customerId, nameof(customerId));
            EnsureArg.IsNotNullOrEmpty(configurationId, nameof(configurationId));
            EnsureArg.IsNotNullOrEmpty(tokenIdentifier, nameof(tokenIdentifier));
            EnsureArg.IsNotNullOrEmpty(json, nameof(json));

            // The lambda ignores its EmptyRequest and passes the captured arguments to the core
            // method instead.
            await GrpcServiceExecuter.ExecuteAsync<EmptyRequest>(
                async request => await SaveMicrosoftGraphTokenCore(customerId, configurationId, tokenIdentifier, json),
                new EmptyRequest(),
                BuildActionInfo(nameof(SaveMicrosoftGraphTokenAsync)));
        }
    }
}
