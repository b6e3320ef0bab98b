using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service for managing primary migration flows
    /// </summary>
    public interface IPrimaryMigrationService
    {
        /// <summary>
        /// Init migration processing providers, list of other migration secondary services
        /// </summary>
        void Initialize();

        /// <summary>
        /// Dispose migration processing providers, migration process
        /// </summary>
        /// <param name="isShutdown">App is closing</param>
        void Dispose(bool isShutdown);


        /// <summary>
        /// Starts the migration that is currently running for given customer's project
        /// </summary>
        /// <param name="request">Migration details to start up the migration</param>
        /// <exception cref="InvalidSettingsException">If any of the necessary settings for migration are incorrect or missing</exception>
        bool Start(StartMigrationRequest request);

        /// <summary>
        /// Restart item migration
        /// </summary>
        /// <param name="item">Item</param>
        /// <returns>True if migration has scheduled migration item restart.</returns>
        void RestartMigrateItem(ItemToMigrate item);

        /// <summary>
        /// Bulk restart item migrations
        /// </summary>
        /// <param name="items">Item</param>
        /// <returns>True if migration has scheduled migration items restart.</returns>
        void BulkRestartMigrationItems(BulkRestartMigrationItems items);

        /// <summary>
        /// Stops migration item
        /// </summary>
        /// <param name="item"></param>
        void StopMigrateItem(ItemToMigrate item);

        /// <summary>
        /// Stops the migration that is currently running for given customer's project
        /// </summary>
        /// <exception cref="InvalidSettingsException">If any of the necessary settings for migration are incorrect or missing</exception>
        void Stop(string migrationId);

        /// <summary>
        /// Gets OverallState of the instance.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        MigrationProcessState GetMigrationProcessState(string applicationName);

        /// <summary>
        /// Gets the list of all Primary service overall states.
        /// </summary>
        /// <returns>
        /// Dictionary in that format {"ConfigId":MigrationProcess.OverallState}
        /// </returns>
        MigrationStateInfo GetMigrationProcessStateInfo(string applicationName);

        /// <summary>
        /// Gets list of all connected migration secondary servers for specific primary migration service.
        /// </summary>
        /// <returns></returns>
        List<ActiveSecondaryServiceData> GetConnectedServers();

        /// <summary>
        /// Gets the specific secondary service migration state - Running or Stopped
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        SecondaryServiceStateResult GetSecondaryServiceState(string serviceId);

        /// <summary>
        /// Get overall state for all processes
        /// </summary>
        /// <returns></returns>
        Dictionary<string, MigrationProcessState> GetRunningOverallMigrations();

        /// <summary>
        /// Create target mailbox in office 365 tenant with admin rights
        /// </summary>
        /// <param name="configurationId">Configuration ID</param>
        /// <param name="customerId">Customer ID</param>
        /// <param name="isRequestForDesktop">Create database for the desktop</param>
        void CreateDatabase(Guid configurationId, Guid customerId, bool isRequestForDesktop = false);

        /// <summary>
        /// OAuth2 save
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="configurationId"></param>
        /// <param name="adminEmail"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        void OAuth2Save(Guid customerId, Guid configurationId, string adminEmail, string json);

        /// <summary>
        /// Microsoft graph device token code
        /// </summary>
        /// <param name="configurationId"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        void MicrosoftGraphDeviceFlowDataSave(Guid configurationId, string json);

        /// <summary>
        /// Schedule migration
        /// </summary>
        /// <param name="configurationId">Configuration id</param>
        void ScheduleMigration(Guid configurationId);

        /// <summary>
        /// Cancel Schedule migration
        /// </summary>
        /// <param name="scheduleType">Schedule type</param>
        /// <param name="configurationId">Configuration id</param>
        void CancelScheduleMigration(ScheduleType scheduleType, Guid configurationId);

        /// <summary>
        /// Generates migration report with symmary report, failures and skipped items.
        /// Send the report to the configuration recipients
        /// </summary>
        /// <param name="configurationId">Configuration id</param>
        /// <param name="migrationItemId">Migration item id</param>
        void GenerateReportProcessingMigration(Guid configurationId, string migrationItemId);

        /// <summary>
        /// Generates failure items csv report
        /// </summary>
        /// <param name="configurationId">Configuration id</param>
        /// <param name="migrationItemId">Migration item id for failed items.</param>
        void GenerateFailureItemsReport(Guid configurationId, string migrationItemId);

        /// <summary>
        /// Export migration history from redis to sqlite
        /// </summary>
        /// <param name="command">Automatic restart</param>
        void ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryRequest command);

        /// <summary>
        /// Gets the export migration history from redis to sqlite process state
        /// </summary>
        /// <returns>The export migration history from redis to sqlite process state info async.</returns>
        ExportMigrationHistoryFromRedisToSqliteState CheckExportMigrationHistoryState();

        /// <summary>
        /// Gets the migration process state info
        /// </summary>
        /// <returns>The migration process state info async.</returns>
        /// <param name="applicationName">Application name.</param>
        MigrationStateInfoExtended GetMigrationProcessStateInfoExtended(string applicationName);

        /// <summary>
        /// GetEnvironmentScan
        /// Fetch migration configuration from the configuration repository,
        /// create provider based on the migrator type (Exchange, Libraries, Sharepoint, One Drive, IMAP, etc.)
        /// </summary>
        /// <param name="request">Configuration id</param>
        void StartEnvironmentScan(EnvironmentScanRequest request);

        /// <summary>
        /// Stop EnvironmentScan
        /// </summary>
        /// <param name="configurationId">Configuration id</param>
        void StopEnvironmentScan(Guid configurationId);

        /// <summary>
        /// Gets environment scan status
        /// </summary>
        /// <returns></returns>
        EnvironmentMigrationScanStatusModel GetEnvironmentScanStatus();

        /// <summary>
        /// Starts the migration readiness scan.
        /// </summary>
        /// <param name="request">The scan details</param>
        void StartMigrationReadinessScan(MigrationReadinessScanRequest request);

        /// <summary>
        /// Stops the migration readiness scan.
        /// </summary>
        /// <param name="request">The scan details</param>
        void StopMigrationReadinessScan(MigrationReadinessScanRequest request);

        /// <summary>
        /// Starts the Office Co-Existence migration to extract default email addresses on the destination tenant
        /// </summary>
        /// <param name="request"></param>
        void StartOfficeCoExistenceProcess(StartOfficeCoExistence request);

        /// <summary>
        /// Stops the Office Co-Existence migration to extract default email addresses on the destination tenant
        /// </summary>
        /// <param name="request"></param>
        void StopOfficeCoExistenceProcess(StopOfficeCoExistence request);

        /// <summary>
        /// OAuth2 save
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="configurationId"></param>
        /// <param name="tokenIdentifier"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        void MicrosoftGraphTokenOAuth2Save(Guid customerId, Guid configurationId, string tokenIdentifier, string json);

        /// <summary>
        /// Upload large file
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        UploadLargeFileStatus UploadLargeFile(UploadLargeFileRequest request);

        /// <summary>
        /// The primary service log level and port.
        /// </summary>
        /// <returns></returns>
        PrimaryServiceSettingsDefaults GetPrimaryServiceSettingsDefaults();

        /// <summary>
        /// The secondary service log level and port.
        /// </summary>
        /// <returns></returns>
        SecondaryServiceSettingsDefaults GetSecondaryServiceSettingsDefaults(string secondaryId);
    }
}
