/*
 * Declares the calls made to the primary migration service. They cover starting, stopping,
 * scheduling and restarting migrations, items and scans; reading migration and service state;
 * relaying secondary-service heartbeats, stop events and errors; and saving OAuth2 and Microsoft
 * Graph token data. Every method returns a Task, and the GrpcServiceExecuter property exposes an
 * executer instance to callers.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Common.Models.Events;

namespace MelveVia.Grpc.Clients.Interfaces;

public interface IPrimaryMigrationServiceClient
{
    GrpcServiceExecuter GrpcServiceExecuter { get; }

    Task BulkRestartMigrationItems(BulkRestartMigrationItems request);

    Task CancelScheduleMigration(ScheduleType scheduleType, string migrationId);

    Task<ExportMigrationHistoryFromRedisToSqliteState> CheckExportMigrationHistoryStateAsync();

    /// <summary>
    /// isRequestForDesktop defaults to false, so callers that omit it make the non-desktop request.
    /// </summary>
    Task CreateDatabase(string migrationId, string customerId, bool isRequestForDesktop = false);

    Task ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryRequest request);

    Task GenerateReportProcessingMigration(string migrationId, string migrationItemId);

    Task GenerateFailureItemsReport(string migrationId, string migrationItemId);

    Task<List<ActiveSecondaryServiceData>> GetConnectedServers();

    Task<EnvironmentMigrationScanStatusModel> GetEnvironmentScanState();

    Task<MigrationProcessState> GetMigrationProcessState(string migrationId);

    Task<MigrationStateInfo> GetMigrationProcessStateInfo(string migrationId);

    Task<MigrationStateInfoExtended> GetMigrationProcessStateInfoExtended(string migrationId);

    /// <summary>
    /// Returns one MigrationProcessState per string key rather than a single state, unlike
    /// GetMigrationProcessState.
    /// </summary>
    Task<Dictionary<string, MigrationProcessState>> GetRunningOverallMigrations();

    Task OAuth2Save(string customerId, string migrationId, string adminEmail, string json);

    Task PublishSecondaryMigrationServiceHeartbeat(HeartbeatEventArgs arguments);

    Task PublishMigrationStopped(string migrationId, string serviceId);

    Task PublishSecondaryMigrationStoppedEvent(string serviceId, DateTime timestamp);

    /// <summary>
    /// Omitted arguments default to ResultStatus.Success and failedOnStart false, so a caller
    /// reporting a failed item has to set them explicitly.
    /// </summary>
    Task PublishStateChanged(
        string migrationId,
        string serviceId,
        string itemId,
        ResultStatus resultStatus = ResultStatus.Success,
        bool failedOnStart = false);

    Task RestartMigrateItem(ItemToMigrate request);

    Task ScheduleMigration(string migrationId);

    /// <summary>
    /// Unlike the other start calls, Start hands a bool result back to the caller.
    /// </summary>
    Task<bool> Start(StartMigrationRequest request);

    Task StartMigrationReadinessScan(MigrationReadinessScanRequest request);

    Task StopMigrationReadinessScan(MigrationReadinessScanRequest request);

    Task StartOfficeCoExistenceProcess(StartOfficeCoExistence request);

    Task StopOfficeCoExistenceProcess(StopOfficeCoExistence request);

    Task StartEnvironmentScan(EnvironmentScanRequest request);

    Task StopEnvironmentScan(string migrationId);
    
    Task Stop(string migrationId);

    Task StopMigrationItem(ItemToMigrate request);

    Task OnSecondaryMigrationServiceError(ErrorMessageEvent request);

    /// <summary>
    /// This has the same four string parameters as MicrosoftGraphTokenOAuth2Save, so the compiler
    /// cannot catch a call made to the wrong one of the two.
    /// </summary>
    Task SaveMicrosoftGraphTokens(string customerId, string configurationId, string tokenIdentifier, string json);

    Task SaveMicrosoftGraphDeviceFlowData(string customerId, string configurationId, string json);

    Task MicrosoftGraphTokenOAuth2Save(string customerId, string configurationId, string tokenIdentifier, string json);

    /// <summary>
    /// Returns an UploadLargeFileStatus that the caller inspects, rather than only completing.
    /// </summary>
    Task<UploadLargeFileStatus> UploadLargeFile(UploadLargeFileRequest request);

    /// <summary>
    /// Secondary services are addressed by a string id here and in
    /// GetSecondaryServiceSettingsDefaults.
    /// </summary>
    Task<SecondaryServiceStateResult> GetSecondaryServiceState(string serviceId);

    Task<PrimaryServiceSettingsDefaults> GetPrimaryServiceSettingsDefaults();
    
    Task<SecondaryServiceSettingsDefaults> GetSecondaryServiceSettingsDefaults(string secondaryId);
}
