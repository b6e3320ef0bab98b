using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service The tools.
    /// </summary>
    public interface IToolsService
    {
        /// <summary>
        /// Clears the history and client deleted data.
        /// </summary>
        /// <returns>The history and client deleted data async.</returns>
        /// <param name="request">Clear history model.</param>
        ActionResult<DeleteMigrationHistoryResult> ClearHistory(ClearHistoryRequest request);

        /// <summary>
        /// Clears the cache from all fodlers that starts with "AcessToken" name from the Google directory.
        /// </summary>
        /// <returns>The google token async.</returns>
        /// <param name="request">Command.</param>
        ActionResult<bool> ClearCacheGoogleToken(DomainToolsRequest request);

        /// <summary>
        /// Clears the cache from all fodlers that starts with "CacheToken" name from the Google directory.
        /// </summary>
        /// <returns>The google token async.</returns>
        /// <param name="request">Command.</param>
        ActionResult<bool> ClearCacheOffice365Token(DomainToolsRequest request);

        /// <summary>
        /// Clears cache dropbox accesstoken
        /// </summary>
        /// <returns>The cache dropbox token async.</returns>
        /// <param name="request">Command.</param>
        ActionResult<bool> ClearCacheDropboxToken(DomainToolsRequest request);

        /// <summary>
        /// Clears the connection's dropbox tokens files
        /// </summary>
        /// <returns>The connection dropbox tokens files async.</returns>
        /// <param name="request">Command.</param>
        ActionResult<bool> ClearConnectionDropboxTokens(ClearConnectionDropboxTokensRequest request);

        /// <summary>
        /// Clears the cache from all fodlers that starts with "CacheToken" name from the Google directory.
        /// </summary>
        /// <returns>The google token async.</returns>
        /// <param name="request">Command.</param>
        ActionResult<bool> ClearCacheBoxToken(DomainToolsRequest request);

        /// <summary>
        /// This sets up a centralised logging on the server for a customer using the service
        /// </summary>
        /// <returns>Response object containing a result of the operation</returns>
        /// <param name="request">Command containing customerID and the destination path of the new logging</param>
        EnableCentralisedLoggingResponse EnableCentralisedLogging(EnableCentralisedLoggingRequest request);

        /// <summary>
        /// Clears the Google Drive mappings from the saved data
        /// </summary>
        /// <param name="request">Domain tools request object</param>
        /// <returns>Action result representing a true/false if the mapping files were deleted</returns>
        ActionResult<bool> ClearGoogleDriveMappings(DomainToolsRequest request);

        /// <summary>
        /// Clears the Google vault mappings.
        /// </summary>
        /// <returns>The google vault mappings async.</returns>
        /// <param name="request">Request.</param>
        ActionResult<bool> ClearGoogleVaultMappings(DomainToolsRequest request);

        /// <summary>
        /// Gets the imap folders.
        /// </summary>
        /// <param name="request">Request.</param>
        ActionResult<List<string>> GetImapFolders(BaseToolsRequest request);

        /// <summary>
        /// Runs the import migration items.
        /// </summary>
        /// <param name="request">The import migration items from source model</param>
        /// <returns>The migration items from source async.</returns>
        ActionResult<ImportMigrationItemsState> RunImportMigrationItems(ImportMigrationItemsFromSourceRequest request);

        /// <summary>
        /// Checks import migration items state for given configuration id.
        /// </summary>
        /// <param name="configurationId"></param>
        /// <returns></returns>
        ActionResult<ImportMigrationItemsState> CheckImportMigrationState(string configurationId);

        /// <summary>
        /// Cancel running import migration process.
        /// </summary>
        /// <param name="configurationId"></param>
        void CancelImportMigrationItems(string configurationId);

        /// <summary>
        /// Runs the power shell script.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        ActionResult<PowerShellReturnOutput> RunPowerShellScript(ExecutePowershellParametersDto parameters);

        /// <summary>
        /// Runs the power shell function.
        /// </summary>
        /// <param name="context">Context.</param>
        ActionResult<PowerShellReturnOutput> RunPowerShellFunction(PowerShellFunctionContext context, System.TimeSpan? timeout = default);

        /// <summary>
        /// Start a powershell function.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        ActionResult<PowerShellReturnOutput> StartPowerShellFunction(StartPowerShellFunction request);

        /// <summary>
        /// Deletes the archived project
        /// </summary>
        /// <param name="request">Model containing all necessary parameters for deleting a project.</param>
        void DeleteArchivedProject(DeleteArchivedProjectEvent request);

        /// <summary>
        /// Deletes the config batch.
        /// </summary>
        /// <param name="request">Tools report request.</param>
        void DeleteConfigBatch(DeleteConfigBatchEvent request);

        /// <summary>
        /// Deletes the migration report.
        /// </summary>
        /// <param name="request">Delete migration report request.</param>
        void DeleteMigrationReport(DeleteMigrationReportRequest request);

        /// <summary>
        /// Deletes the google spaces
        /// </summary>
        /// <returns>The google spaces.</returns>
        /// <param name="googleSpaceRequest">Google space request.</param>
        ActionResult<DeleteGoogleSpaceResult> DeleteGoogleSpaces(DeleteGoogleSpaceRequest googleSpaceRequest);
    }
}
