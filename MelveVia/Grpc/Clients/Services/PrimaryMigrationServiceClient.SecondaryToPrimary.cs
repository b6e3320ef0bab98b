using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using Ensure.That;
using Grpc.Core;
using SecondaryServiceSessionMetadata = MelveVia.Grpc.Common.Models.Events.SecondaryServiceSessionMetadata;

namespace MelveVia.Grpc.Clients.Services;

/// <summary>
/// Client for communication from the secondary to the primary service (e.g. sending heartbeats).
/// </summary>
public partial class PrimaryMigrationServiceClient : BaseServiceClient, IPrimaryMigrationServiceClient
{
    /// <summary>
    /// Publishes a heartbeat event containing the secondary service's session metadata to the primary service (called by secondary services).
    /// </summary>
    /// <param name="eventArgs">The heartbeat event arguments containing session metadata from the secondary service.</param>
    public async Task PublishSecondaryMigrationServiceHeartbeatAsync(HeartbeatEventArgs eventArgs)
    {
        // Timestamp is taken at send time in UTC, not from the event arguments, so it reflects
        // when the heartbeat left this service.
        var request = new PublishSecondaryMigrationServiceHeartbeatRequest
        {
            MaxUsers = eventArgs.MaxUsers,
            SessionId = eventArgs.SessionId.ToString(),
            Version = eventArgs.Version,
            HostName = eventArgs.HostName.ToGrpcString(),
            Timestamp = DateTime.UtcNow.ToGrpcModel(),
            IsPrimary = eventArgs.IsPrimary,
            WindowsDefenderInstalled = eventArgs.WindowsDefenderInstalled,
            WindowsUpdateDisabled = eventArgs.WindowsUpdateDisabled,
            Vmname = eventArgs.VmName,
            SecondaryServiceSettingsDefaults = eventArgs.SecondaryServiceSettingsDefaults.ToGrpcModel()
        };
        // PendingOperation is a protobuf message field, so it is filled in place on the request
        // rather than assigned in the initializer above.
        eventArgs.PendingOperation.ToGrpcModel(request.PendingOperation);
        // Each state key becomes one map entry holding all of that key's processing items; an
        // empty State sends a heartbeat with an empty map.
        foreach (var state in eventArgs.State)
        {
            // Protobuf repeated fields cannot be assigned directly, so items are wrapped in a list
            // message before being added to the map.
            var processingItems = new SecondaryServiceProcessingItemsList();
            state.Value.ForEach(i => processingItems.SecondaryServiceProcessingItems.Add(i.ToGrpcModel()));
            // Protobuf map Add throws on a duplicate key; keys come from a dictionary here, so
            // each is added once.
            request.State.Add(state.Key, processingItems);
        }
        // This call goes straight to the gRPC client rather than through GrpcServiceExecuter, so
        // failures surface directly to the caller and the response is not read.
        var response = await migrationServiceClient.PublishSecondaryMigrationServiceHeartbeatAsync(request, CallOptions);
    }

    /// <summary>
    /// Publishes an error message event to the primary service (called by secondary services when an error occurs).
    /// </summary>
    /// <param name="errorMessageEvent">The error message event containing error details from the secondary service.</param>
    public async Task PublishSecondaryMigrationServiceErrorMessageAsync(ErrorMessageEvent errorMessageEvent)
    {
        EnsureArg.IsNotNull(errorMessageEvent, nameof(errorMessageEvent));
        await GrpcServiceExecuter.ExecuteAsync(PublishErrorMessage, errorMessageEvent, BuildActionInfo("PublishSecondaryMigrationServiceErrorMessageAsync"));
    }

    /// <summary>
    /// Retrieves the list of connected secondary services from the primary service.
    /// </summary>
    /// <returns>List of active secondary service data objects.</returns>
    private async Task<List<ActiveSecondaryServiceData>> GetConnectedServersCore(EmptyRequest request)
    {
        var response = await migrationServiceClient.GetConnectedServersAsync(request, CallOptions);
        return response.FromGrpcModel();
    }

    /// <summary>
    /// Saves OAuth2 token credentials to the primary service database.
    /// </summary>
    /// <param name="request">The OAuth2 save request containing token data to persist.</param>
    public async Task OAuth2SaveAsync(OAuth2SaveRequest request)
    {
        // The request is passed through unchecked and not wrapped by GrpcServiceExecuter, unlike
        // the other save method.
        await migrationServiceClient.OAuth2SaveAsync(request, CallOptions);
    }

    /// <summary>
    /// Saves Microsoft Graph token OAuth2 credentials.
    /// </summary>
    public async Task MicrosoftGraphTokenOAuth2SaveAsync(string customerId, string configurationId, string tokenIdentifier, string json)
    {
        // All four values must be non-empty before any call is made; a failed check throws before
        // anything is sent.
        EnsureArg.IsNotNullOrEmpty(customerId, nameof(customerId));
        EnsureArg.IsNotNullOrEmpty(configurationId, nameof(configurationId));
        EnsureArg.IsNotNullOrEmpty(tokenIdentifier, nameof(tokenIdentifier));
        EnsureArg.IsNotNullOrEmpty(json, nameof(json));

        // The executor is given a placeholder EmptyRequest because the real request is built
        // inside the lambda from the validated arguments.
        await GrpcServiceExecuter.ExecuteAsync(async _ => await migrationServiceClient.MicrosoftGraphTokenOAuth2SaveAsync(new MicrosoftGraphTokenOAuth2SaveRequest
        {
            CustomerId = customerId,
            ConfigurationId = configurationId,
            TokenIdentifier = tokenIdentifier,
            Json = json
        }, CallOptions), new EmptyRequest(), BuildActionInfo("MicrosoftGraphTokenOAuth2SaveAsync"));
    }

    /// <summary>
    /// Sends a stop request for a migration by its unique identifier to the primary service.
    /// </summary>
    /// <param name="migrationId">The unique identifier of the migration to stop.</param>
    private async Task StopMigrationCore(string migrationId)
    {
        var response = await migrationServiceClient.StopAsync(new MigrationRequest
        {
            MigrationId = migrationId,
        }, CallOptions);
    }

    /// <summary>
    /// Stops a currently executing migration by its unique identifier (called by secondary services).
    /// </summary>
    /// <param name="migrationId">The unique identifier of the migration to stop.</param>
    public async Task StopAsync(string migrationId)
    {
        EnsureArg.IsNotNullOrEmpty(migrationId, nameof(migrationId));
        // The migration id is validated here, so a null or empty id never reaches the primary
        // service.
        await GrpcServiceExecuter.ExecuteAsync(StopMigrationCore, migrationId, BuildActionInfo("StopAsync"));
    }

    /// <summary>
    /// Requests a secondary service's default settings from the primary service.
    /// </summary>
    /// <param name="secondaryId">The secondary service identifier to get settings for.</param>
    public async Task<SecondaryServiceSettingsDefaults?> GetSecondarySettingsDefaultsAsync(string secondaryId)
    {
        EnsureArg.IsNotNullOrEmpty(secondaryId, nameof(secondaryId));

        var request = new GetSecondaryServiceSettingsDefaultsRequest
        {
            SecondaryId = secondaryId
        };

        // Returns null when the executor produces no settings, so callers must handle a missing
        // result.
        return await GrpcServiceExecuter.ExecuteAsync(
            async r => await migrationServiceClient.GetSecondarySettingsDefaultsAsync(r, CallOptions),
            request,
            BuildActionInfo("GetSecondarySettingsDefaultsAsync")
        );
    }

    /// <summary>
    /// Sends a migration history export request to the primary service; a null request is rejected
    /// before any call.
    /// </summary>
    public async Task ExportMigrationHistoryAsync(ExportMigrationHistoryRequest exportMigrationHistoryRequest)
    {
        EnsureArg.IsNotNull(exportMigrationHistoryRequest, nameof(exportMigrationHistoryRequest));
        await GrpcServiceExecuter.ExecuteAsync(ExportMigrationHistory, exportMigrationHistoryRequest, BuildActionInfo("ExportMigrationHistoryAsync"));
    }

    /// <summary>
    /// Bulk restart migration items.
    /// </summary>
    /// <param name="bulkRestartMigrationItems">The bulk restart migration items request.</param>
    public async Task BulkRestartMigrationItemsAsync(BulkRestartMigrationItems bulkRestartMigrationItems)
    {
        EnsureArg.IsNotNull(bulkRestartMigrationItems, nameof(bulkRestartMigrationItems));
        // The domain request is converted to its gRPC form inside BulkRestartCore, so conversion
        // runs within the executor call.
        await GrpcServiceExecuter.ExecuteAsync(BulkRestartCore, bulkRestartMigrationItems, BuildActionInfo("BulkRestartMigrationItemsAsync"));
    }

    private async Task BulkRestartCore(BulkRestartMigrationItems bulkRestartMigrationItems)
    {
        var request = bulkRestartMigrationItems.ToGrpcModel();
        await migrationServiceClient.BulkRestartMigrationItemsAsync(request, CallOptions);
    }
}
