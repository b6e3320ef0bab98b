using System;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Controllers;

/// <summary>
/// Every route is POST under api/ProjectMaintenance. Class-level Authorize rejects unauthenticated
/// callers before any action filter runs. Each action then adds its own authorization filter and
/// audit filter. The audit filter names an action message and an error message, which keeps success
/// and failure records apart.
/// </summary>
[Route("api/[controller]")]
[ApiController]
[Authorize]
public class ProjectMaintenanceController : ControllerBase
{
    /// <summary>
    /// All clearing logic lives behind this interface. The controller itself neither checks ids nor
    /// catches errors, so an exception thrown by the helper passes to the filters and the
    /// framework.
    /// </summary>
    private readonly IProjectMaintenanceHelper _projectMaintenanceHelper;

    /// <summary>
    /// Initializes a new instance of the <see cref="T:MelveVia.Web.API.Controllers.ProjectMaintenanceController" /> class.
    /// </summary>
    /// <param name="projectMaintenanceHelper">The project maintenance helper.</param>
    public ProjectMaintenanceController(IProjectMaintenanceHelper projectMaintenanceHelper)
    {
        // A null helper would not fail until the first request reached an action. Throwing here
        // makes the failure happen when the controller is built.
        if (projectMaintenanceHelper == null)
        {
            // The parameter name comes from e.sp rather than a literal. Keep it in that form, so
            // the exception's ParamName stays whatever e.sp returns for this key.
            throw new System.ArgumentNullException(e.sp(1650935954));
        }

        // The controller holds no other state. Every action only forwards one id to this helper
        // and returns its string wrapped in Ok.
        _projectMaintenanceHelper = projectMaintenanceHelper;
    }

    /// <summary>
    /// Clears item-level migration tracking data (delta storage) for a project.
    /// </summary>
    /// <remarks>
    /// The migration history contains metadata about every successfully migrated item,
    /// enabling incremental/delta migrations that skip already-migrated items.
    /// Clearing this history forces the next migration to re-migrate ALL items.
    ///
    /// WARNING: Clearing history can cause data duplication at the destination if
    /// items already exist.
    /// </remarks>
    /// <param name="request">The request containing ProjectId.</param>
    /// <returns>A success confirmation message.</returns>
    [HttpPost("clear-migration-history")]
    [EndpointSummary("Clear item-level migration tracking data")]
    [EndpointDescription("Deletes the migration history for all users in this project. Migration history stores data for each successfully migrated item (emails, files, contacts, etc.). This data enables delta/incremental migrations by allowing the system to skip previously migrated items. WARNING: Clearing this history causes the system to lose knowledge of what has already been migrated. Running a migration after clearing history will re-process all items, potentially creating DUPLICATE content at the destination (e.g., duplicate emails, files, or calendar events).")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    [AuditTypeFilter("Audit_Clear_Migration_History_Action", "Audit_Clear_Project_Migration_History_Error")]
    public ActionResult<string> ClearMigrationHistory([FromBody] [AuthorizationMap(ParameterMap.ComplexObject)] ClearMigrationHistoryRequest request)
    {
        // This deletes per-item history for every user in the project, so the next run treats
        // nothing as already migrated and can write duplicates at the destination. Nothing here
        // asks for confirmation or checks whether a run is in progress. Whatever guarding exists
        // sits in the attribute filters or in the helper.
        string result = _projectMaintenanceHelper.ClearMigrationHistory(request.ProjectId);
        // The helper's string is returned unchanged as the 200 body. Every other action follows
        // this same pattern.
        return Ok(result);
    }

    /// <summary>
    /// Clears cached Google authentication tokens for a project.
    /// </summary>
    /// <remarks>
    /// Removes cached Google authentication tokens associated with the specified project.
    /// This forces users to re-authenticate with Google on their next request.
    /// </remarks>
    /// <param name="request">The request containing ProjectId.</param>
    /// <returns>A success confirmation message.</returns>
    [HttpPost("clear-google-tokens")]
    [EndpointSummary("Clear cached Google authentication tokens for this project")]
    [EndpointDescription("Removes all stored Google authentication tokens associated with the specified project. This action forces users to re-authenticate with Google services the next time access is required.")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    [AuditTypeFilter("Audit_Clear_Cached_Google_Token_Action", "Audit_Clear_Cache_Google_Token_Error")]
    public ActionResult<string> ClearCacheGoogleTokens([FromBody] [AuthorizationMap(ParameterMap.ComplexObject)] ClearCacheGoogleTokensRequest request)
    {
        // This only removes cached Google tokens. Users must sign in again the next time access is
        // needed, and migration history is not touched.
        string result = _projectMaintenanceHelper.ClearCacheGoogleTokens(request.ProjectId);
        return Ok(result);
    }

    /// <summary>
    /// Clears cached Office 365 authentication tokens for a project.
    /// </summary>
    /// <remarks>
    /// Removes cached Office 365 authentication tokens associated with the specified project.
    /// This forces users to re-authenticate with Office 365 on their next request.
    /// </remarks>
    /// <param name="request">The request containing ProjectId.</param>
    /// <returns>A success confirmation message.</returns>
    [HttpPost("clear-office-tokens")]
    [EndpointSummary("Clear cached Office 365 authentication tokens for this project")]
    [EndpointDescription("Removes all stored Office 365 authentication tokens associated with the specified project. This action forces users to re-authenticate with Office 365 services the next time access is required.")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    [AuditTypeFilter("Audit_Clear_Cached_Office365_Token_Action", "Audit_Clear_Cache_Office365_Token_Error")]
    public ActionResult<string> ClearCacheOffice365Tokens([FromBody] [AuthorizationMap(ParameterMap.ComplexObject)] ClearCacheOffice365TokensRequest request)
    {
        // This only removes cached Office 365 tokens. Users must sign in again the next time
        // access is needed.
        string result = _projectMaintenanceHelper.ClearCacheOffice365Tokens(request.ProjectId);
        return Ok(result);
    }

    /// <summary>
    /// Clears cached Box authentication tokens for a project.
    /// </summary>
    /// <remarks>
    /// You can use this endpoint to remove cached Box authentication tokens associated
    /// with the specified project. This forces users to re-authenticate with Box on
    /// their next request.
    /// </remarks>
    /// <param name="request">The request containing ProjectId.</param>
    /// <returns>A success confirmation message.</returns>
    [HttpPost("clear-box-tokens")]
    [EndpointSummary("Clear cached Box authentication tokens for this project")]
    [EndpointDescription("Removes all stored Box authentication tokens associated with the specified project. This action forces users to re-authenticate with Box services the next time access is required.")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    [AuditTypeFilter("Audit_Clear_Cached_Box_Token_Action", "Audit_Clear_Cache_Box_Token_Error")]
    public ActionResult<string> ClearCacheBoxTokens([FromBody] [AuthorizationMap(ParameterMap.ComplexObject)] ClearCacheBoxTokensRequest request)
    {
        // This only removes cached Box tokens. Users must sign in again the next time access is
        // needed.
        string result = _projectMaintenanceHelper.ClearCacheBoxTokens(request.ProjectId);
        return Ok(result);
    }

    /// <summary>
    /// Clears cached Google Drive file and folder mappings for a project.
    /// </summary>
    /// <remarks>
    /// You can use this endpoint to remove cached Google Drive mappings associated with
    /// the specified project. This can help resolve file mapping issues or is required
    /// when resetting Google Drive migration mappings.
    /// </remarks>
    /// <param name="request">The request containing ProjectId.</param>
    /// <returns>A success confirmation message.</returns>
    [HttpPost("clear-google-drive-mappings")]
    [EndpointSummary("Clear cached Google Drive mappings")]
    [EndpointDescription("Removes all stored Google Drive file and folder mappings associated with the specified project. This action may be required to resolve mapping issues or reset Google Drive integration.")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    [AuditTypeFilter("Audit_Clear_Google_Drive_Mapping_Action", "Audit_Clear_Google_Drive_Mapping_Error")]
    public ActionResult<string> ClearGoogleDriveMappings([FromBody] [AuthorizationMap(ParameterMap.ComplexObject)] ClearGoogleDriveMappingsRequest request)
    {
        // This removes cached Google Drive file and folder mappings for the project. The request
        // is authorized against the project, the same way as the history and token actions.
        string result = _projectMaintenanceHelper.ClearGoogleDriveMappings(request.ProjectId);
        return Ok(result);
    }

    /// <summary>
    /// Clears cached Google Vault mappings for a project.
    /// </summary>
    /// <remarks>
    /// You can use this endpoint to remove cached Google Vault mappings associated with
    /// the specified project. This can help resolve Vault mapping issues or reset the
    /// Google Vault integration.
    /// </remarks>
    /// <param name="request">The request containing ProjectId.</param>
    /// <returns>A success confirmation message.</returns>
    [HttpPost("clear-google-vault-mappings")]
    [EndpointSummary("Clear cached Google Vault mappings for this project")]
    [EndpointDescription("Removes all stored Google Vault mappings associated with the specified project. This action may be required to resolve mapping issues or reset Google Vault integration.")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    [AuditTypeFilter("Audit_Clear_Google_Vault_Mapping_Action", "Audit_Clear_Google_Vault_Mapping_Error")]
    public ActionResult<string> ClearGoogleVaultMappings([FromBody] [AuthorizationMap(ParameterMap.ComplexObject)] ClearGoogleVaultMappingsRequest request)
    {
        // This removes cached Google Vault mappings for the project. It is authorized and audited
        // the same way as the Drive mappings action, but under its own audit keys.
        string result = _projectMaintenanceHelper.ClearGoogleVaultMappings(request.ProjectId);
        return Ok(result);
    }

    /// <summary>
    /// Clears cached Dropbox authentication tokens for a connection.
    /// </summary>
    /// <remarks>
    /// You can use this endpoint to remove cached Dropbox authentication tokens associated
    /// with the specified connection. This forces users to re-authenticate with Dropbox
    /// the next time access is required.
    /// </remarks>
    /// <param name="request">The request containing ConnectionId.</param>
    /// <returns>A success confirmation message.</returns>
    [HttpPost("clear-dropbox-tokens")]
    [EndpointSummary("Clear cached Dropbox authentication tokens for this connection")]
    [EndpointDescription("Removes all stored Dropbox authentication tokens associated with the specified connection. This action forces users to re-authenticate with Dropbox services the next time access is required.")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
    [AuditTypeFilter("Audit_Connection_Clear_Cached_Dropbox_Tokens_Action", "Audit_Connection_Clear_Cache_Dropbox_Tokens_Error")]
    public ActionResult<string> ClearCacheDropboxTokens([FromBody] [AuthorizationMap(ParameterMap.ComplexObject)] ClearCacheDropboxTokensRequest request)
    {
        // Unlike the other endpoints, this one is keyed by ConnectionId rather than ProjectId, and
        // its authorization filter checks connection access instead of project access. When it is
        // copied or changed, the request type, the filter's check type and the id passed here must
        // stay in step.
        string result = _projectMaintenanceHelper.ClearCacheDropboxTokens(request.ConnectionId);
        return Ok(result);
    }
}
