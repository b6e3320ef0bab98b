/*
 * Exposes the primary migration service over gRPC: each private handler turns protobuf request
 * fields into domain values with FromGrpcModel, passes them to the shared primaryMigrationService
 * field, and builds the protobuf reply from the outcome. Command handlers reply with a
 * ResponseStatus of Ok once the service call returns, and query handlers convert the service
 * result with ToGrpcModel or copy its fields by hand. Except MigrateItemAsync, every handler calls
 * the service synchronously and wraps the reply in an already completed task. No handler catches
 * exceptions, so a throwing service call reaches the caller instead of an Ok status.
 */
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Services.Services;

public partial class MigrationServiceImplementation : MigrationService.MigrationServiceBase
{
    /// <summary>
    /// The only handler that awaits the service. The result of ItemToMigrate is discarded, but
    /// awaiting it means a failure surfaces before Ok is built. Customer id comes first in the
    /// argument list here, unlike Migrate and CreateDatabase, which take the migration id first.
    /// </summary>
    private async Task<ResponseStatus> MigrateItemAsync(ItemToMigrateRequest request)
    {
        _ = await primaryMigrationService.ItemToMigrate(request.CustomerId.FromGrpcModel(), request.MigrationId.FromGrpcModel(), request.UserEmail, request.ItemId, request.ItemType.FromGrpcModel(), request.DelegatedBy);
        // Task.FromResult yields a completed task, so this await finishes at once and adds no
        // asynchrony; the same pattern ends every handler below.
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    /// <summary>
    /// Ok only means Migrate returned; nothing here waits for the migration itself or reports its
    /// progress.
    /// </summary>
    private async Task<ResponseStatus> StartMigrationAsync(MigrationRequest request)
    {
        primaryMigrationService.Migrate(request.MigrationId.FromGrpcModel(), request.CustomerId.FromGrpcModel());
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    /// <summary>
    /// Reads only CustomerId; the MigrationId carried by the same request type is ignored, so state
    /// is looked up per customer, not per migration.
    /// </summary>
    private async Task<MigrationProcessStateResponse> GetMigrationProcessStateAsync(MigrationRequest request)
    {
        var result = primaryMigrationService.GetMigrationProcessState(request.CustomerId.FromGrpcModel());
        return await Task.FromResult(result.ToGrpcModel());
    }

    /// <summary>
    /// Same customer-only lookup as the process state query, converted to a different reply type.
    /// </summary>
    private async Task<MigrationStateInfoResponse> GetMigrationStateInfoAsync(MigrationRequest request)
    {
        var result = primaryMigrationService.GetMigrationStateInfo(request.CustomerId.FromGrpcModel());
        return await Task.FromResult(result.ToGrpcModel());
    }

    /// <summary>
    /// Customer-only lookup like the two queries above, mapped into the extended reply.
    /// </summary>
    private async Task<MigrationStateInfoExtendedResponse> GetMigrationStateInfoExtendedAsync(MigrationRequest request)
    {
        var result = primaryMigrationService.GetMigrationStateInfoExtended(request.CustomerId.FromGrpcModel());
        return await Task.FromResult(result.ToGrpcModel());
    }

    /// <summary>
    /// The empty request is not read; the running list is not filtered by customer.
    /// </summary>
    private async Task<RunningMigrationsResponse> GetRunningMigrationsAsync(EmptyRequest request)
    {
        var result = primaryMigrationService.GetRunningMigrations();
        return await Task.FromResult(result.ToGrpcModel());
    }

    /// <summary>
    /// IsRequiredForDesktop is forwarded unchanged after the migration and customer ids.
    /// </summary>
    private async Task<ResponseStatus> CreateDatabaseAsync(CreateDatabaseRequest request)
    {
        primaryMigrationService.CreateDatabase(request.MigrationId.FromGrpcModel(), request.CustomerId.FromGrpcModel(), request.IsRequiredForDesktop);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<ResponseStatus> SaveOAuth2TokenAsync(OAuth2SaveRequest request)
    {
        // All twenty-one values are passed by position and many are strings, so the compiler will
        // not catch two same-typed arguments swapped here; keep this order in step with
        // OAuth2Save's parameter list.
        primaryMigrationService.OAuth2Save(request.CustomerId.FromGrpcModel(), request.ConfigurationId.FromGrpcModel(), request.ApplicationId, request.TenantId, request.TokenEndpoint, request.AuthorizationEndpoint, request.ClientSecret, request.Scopes, request.RedirectUri, request.ConsentDisplayName, request.VerificationUri, request.UserCode, request.DeviceCode, request.UsesPublicClientDeviceFlow, request.UserMode, request.UserNamePrefix, request.UserNameSuffix, request.UsePreCreatedUsers, request.TenantsMappingFile, request.Username, request.Password);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<ResponseStatus> CancelScheduledMigrationAsync(CancelScheduleMigrationRequest request)
    {
        // Migration id comes first, matching Migrate and CreateDatabase.
        primaryMigrationService.CancelScheduleMigration(request.MigrationId.FromGrpcModel(), request.CustomerId.FromGrpcModel());
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<ResponseStatus> GenerateReportProcessingMigrationAsync(GenerateReportProcessingMigrationRequest request)
    {
        // The flag is forwarded as received; what it changes is decided inside
        // GenerateReportProcessing.
        primaryMigrationService.GenerateReportProcessing(request.CustomerId.FromGrpcModel(), request.RunReportEvenIfRunningFromTheSameHour);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<ResponseStatus> ExportMigrationHistoryAsync(ExportMigrationHistoryFromRedisToSqliteRequest request)
    {
        // Ok means only that the export call returned; progress is read through
        // GetExportMigrationHistoryStateAsync.
        primaryMigrationService.ExportMigrationHistoryFromRedisToSqlite(request.CustomerId.FromGrpcModel());
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    /// <summary>
    /// The check takes no customer id, so the flag is not tied to the customer passed to
    /// ExportMigrationHistoryAsync; true means the service reports an export in progress.
    /// </summary>
    private async Task<CheckExportMigrationHistoryStateResponse> GetExportMigrationHistoryStateAsync(EmptyRequest request)
    {
        bool result = primaryMigrationService.CheckExportMigrationHistoryState();
        return await Task.FromResult(new CheckExportMigrationHistoryStateResponse { HasInProgressProcess = result });
    }

    private async Task<ResponseStatus> StartEnvironmentScanAsync(EnvironmentScanRequest request)
    {
        // JsonContent and SchemaVersion are passed through without being parsed or checked here.
        primaryMigrationService.EnvironmentScan(request.CustomerId.FromGrpcModel(), request.JsonContent, request.SchemaVersion);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<EnvironmentMigrationScanStatusResponse> GetEnvironmentMigrationScanStatusAsync(EmptyRequest request)
    {
        // Takes no customer id, so the returned status is not scoped to the customer of a scan
        // started above.
        var result = primaryMigrationService.GetEnvironmentMigrationScanStatus();
        return await Task.FromResult(result.ToGrpcModel());
    }

    private async Task<ResponseStatus> StartMigrationReadinessScanAsync(MigrationReadinessScanRequest request)
    {
        // Same flag as report generation, forwarded unchanged.
        primaryMigrationService.MigrationReadinessScan(request.CustomerId.FromGrpcModel(), request.RunReportEvenIfRunningFromTheSameHour);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<ResponseStatus> StartOfficeCoExistenceAsync(StartOfficeCoExistenceRequest request)
    {
        // Settings goes to the service without the FromGrpcModel step applied to the customer id.
        primaryMigrationService.StartOfficeCoExistence(request.CustomerId.FromGrpcModel(), request.Settings);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<ResponseStatus> StopOfficeCoExistenceAsync(StopOfficeCoExistenceRequest request)
    {
        // CredentialsSettings is forwarded as received, like Settings when starting.
        primaryMigrationService.StopOfficeCoExistence(request.CustomerId.FromGrpcModel(), request.CredentialsSettings);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    /// <summary>
    /// The handlers from here through OnSecondaryServiceErrorAsync pass events keyed by a primary
    /// instance id and, except state changes, a secondary instance id.
    /// </summary>
    private async Task<ResponseStatus> PublishSecondaryHeartbeatAsync(PublishSecondaryMigrationServiceHeartbeatRequest request)
    {
        // Timestamp.ToDateTime from Google.Protobuf returns a DateTime of kind Utc.
        primaryMigrationService.PublishSecondaryMigrationServiceHeartbeat(request.PrimaryInstanceId.FromGrpcModel(), request.SecondaryInstanceId.FromGrpcModel(), request.CenterCode, request.HostName, request.HeartbeatTimestamp.ToDateTime(), request.ApplicationVersion);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<ResponseStatus> PublishStateChangedAsync(PublishStateChangedRequest request)
    {
        // New state is passed before previous state; swapping the two would still compile if they
        // share a type.
        primaryMigrationService.PublishStateChanged(request.PrimaryInstanceId.FromGrpcModel(), request.NewState.FromGrpcModel(), request.PreviousState.FromGrpcModel());
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<ResponseStatus> PublishMigrationStoppedAsync(PublishMigrationStoppedRequest request)
    {
        // The item collection is converted with FromGrpcModel; the three trailing booleans are
        // positional and must keep their order.
        primaryMigrationService.PublishMigrationStopped(request.PrimaryInstanceId.FromGrpcModel(), request.CustomerId.FromGrpcModel(), request.MigrationItems.FromGrpcModel(), request.IsProcessFinished, request.IsStoppingProcess, request.DisableOperationsWhenStopWasCalled);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<ResponseStatus> PublishSecondaryServiceStoppedAsync(SecondaryMigrationServiceStoppedEventRequest request)
    {
        primaryMigrationService.SecondaryMigrationServiceStoppedEvent(request.PrimaryInstanceId.FromGrpcModel(), request.SecondaryInstanceId.FromGrpcModel(), request.HostName, request.CenterCode);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<ResponseStatus> OnSecondaryServiceErrorAsync(OnSecondaryMigrationServiceErrorRequest request)
    {
        // ErrorMessage is passed as received, after host name and center code.
        primaryMigrationService.OnSecondaryMigrationServiceError(request.PrimaryInstanceId.FromGrpcModel(), request.SecondaryInstanceId.FromGrpcModel(), request.HostName, request.CenterCode, request.ErrorMessage);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<ResponseStatus> SaveMicrosoftGraphTokenAsync(MicrosoftGraphTokenOAuth2SaveRequest request)
    {
        // TokenIdentifier and Json are passed as received; only the ids are converted.
        primaryMigrationService.MicrosoftGraphTokenOAuth2Save(request.CustomerId.FromGrpcModel(), request.ConfigurationId.FromGrpcModel(), request.TokenIdentifier, request.Json);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<ResponseStatus> SaveMicrosoftGraphDeviceFlowAsync(MicrosoftGraphDeviceFlowSaveRequest request)
    {
        // Scopes is a protobuf repeated field; LINQ ToArray copies it into a new array for the
        // service call.
        primaryMigrationService.MicrosoftGraphDeviceFlowSave(request.CustomerId.FromGrpcModel(), request.ConfigurationId.FromGrpcModel(), request.TokenIdentifier, request.Json, request.ApplicationId, request.Scopes.ToArray(), request.VerificationUri, request.UserCode, request.DeviceCode, request.UsesPublicClientDeviceFlow);
        return await Task.FromResult(new ResponseStatus { Status = Proto.Enums.Status.Ok });
    }

    private async Task<GetSecondaryServiceStateResponse> GetSecondaryServiceStateAsync(GetSecondaryServiceStateRequest request)
    {
        // Keyed by both instance ids, so one primary can hold state for several secondaries.
        var result = primaryMigrationService.GetSecondaryServiceState(request.PrimaryInstanceId.FromGrpcModel(), request.SecondaryInstanceId.FromGrpcModel());
        return await Task.FromResult(result.ToGrpcModel());
    }

    private async Task<GetPrimaryServiceSettingsDefaultsResponse> GetPrimaryServiceSettingsDefaultsAsync(EmptyRequest request)
    {
        // Copies only LocalInstanceIdentifier and CurrentInstanceIdentifier by hand instead of
        // going through ToGrpcModel.
        var item = primaryMigrationService.GetPrimaryServiceSettingsDefaults();
        return await Task.FromResult(new GetPrimaryServiceSettingsDefaultsResponse { LocalInstanceIdentifier = item.LocalInstanceIdentifier, CurrentInstanceIdentifier = item.CurrentInstanceIdentifier });
    }

    private async Task<GetSecondaryServiceSettingsDefaultsResponse> GetSecondaryServiceSettingsDefaultsAsync(GetSecondaryServiceSettingsDefaultsRequest request)
    {
        // Defaults are looked up by primary instance id alone.
        var result = primaryMigrationService.GetSecondaryServiceSettingsDefaults(request.PrimaryInstanceId.FromGrpcModel());
        return await Task.FromResult(result.ToGrpcModel());
    }
}
