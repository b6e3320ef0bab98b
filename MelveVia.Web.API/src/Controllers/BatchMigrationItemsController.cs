/*
 * Exposes HTTP endpoints under api/BatchMigrationItems that add, update, delete, list, import,
 * preview, export and flag the migration items of a configuration, and that serve UI init data and
 * column preferences. Each action is a thin pass-through: model binding builds the request object
 * from the JSON body or the query string, and the action hands that object, or just its
 * ConfigurationId, to the single injected IBatchMigrationItemsHelper. The action then wraps the
 * helper's result in a 200 response. The controller holds no state besides that helper reference,
 * and it enforces no order between calls. Every action carries the same AuthorizationTypeFilter
 * check, most also carry an AuditTypeFilter with an action and error key pair, and the later
 * actions add ExtractParameterToUserInfoProviderFilter for the ConfigurationId.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace MelveVia.Web.API.Controllers;

/// <summary>
/// With [ApiController], ASP.NET Core answers a model that fails validation with a 400
/// ProblemDetails before any action body runs. The class-level [Authorize] applies to all actions,
/// since none opts out. The [controller] token is the class name without its Controller suffix, so
/// for example the add action is reached at POST api/BatchMigrationItems/add-migration-item.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class BatchMigrationItemsController : ControllerBase
{
    /// <summary>
    /// The only dependency: all work behind each endpoint is delegated to it, and being readonly it
    /// is set once per controller instance.
    /// </summary>
    private readonly IBatchMigrationItemsHelper _batchItemsHelper;
    
    public BatchMigrationItemsController(IBatchMigrationItemsHelper batchMigrationItemsHelper)
    {
        // A null helper fails construction, so every action below can use the field without its
        // own null check.
        _batchItemsHelper = batchMigrationItemsHelper ?? throw new ArgumentNullException(Translator.Translation(SysMsg.MsgBatchHelper));
    }

    /// <summary>
    /// Adds a new migration item (user, group, or resource) to the connection batch
    /// </summary>
    [HttpPost("add-migration-item")]
    [EndpointSummary("Add migration item")]
    [EndpointDescription("Adds a new migration item (user, group, or resource) to the connection batch")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_Add_New_User_Action", "Audit_Add_New_Migration_Item_Error")]
    public ActionResult AddMigrationItem(
        [FromBody][AuthorizationMap(ParameterMap.ComplexObject)] AddMigrationItemRequest request)
    {
        // The ProducesResponseType attributes above only describe possible outcomes in the API
        // metadata. This body itself produces nothing but 200, and if the helper throws, the
        // exception leaves the action before Ok is reached.
        _batchItemsHelper.AddMigrationItem(request);
        // Ok() gives an empty 200 with no body, so this endpoint hands back nothing that
        // identifies the new item.
        return Ok();
    }

    /// <summary>
    /// Updates the details of an existing migration item in the connection batch
    /// </summary>
    [HttpPut("update-migration-item")]
    [EndpointSummary("Update migration item")]
    [EndpointDescription("Updates the details of an existing migration item in the connection batch")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_Update_User_Action", "Audit_Update_Migration_Item_Error")]
    public ActionResult UpdateMigrationItem(
        [FromBody][AuthorizationMap(ParameterMap.ComplexObject)] UpdateMigrationItemRequest request)
    {
        // Same pass-through as the add action: the whole request object goes to the helper, which
        // has to find the existing item from what the request carries.
        _batchItemsHelper.UpdateMigrationItem(request);
        return Ok();
    }

    /// <summary>
    /// Deletes one or more migration items from the connection batch
    /// </summary>
    [HttpPost("delete-migration-items")]
    [EndpointSummary("Delete migration items")]
    [EndpointDescription("Deletes one or more migration items from the connection batch")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_Delete_Users_Action", "Audit_Delete_Users_Error")]
    public ActionResult DeleteMigrationItems(
        [FromBody][AuthorizationMap(ParameterMap.ComplexObject)] DeleteMigrationItemRequest request)
    {

        // Deletion uses POST with a JSON body rather than DELETE, so the items to remove travel in
        // the body; the request is forwarded unchanged.
        _batchItemsHelper.DeleteMigrationItems(request);
        return Ok();
    }

    /// <summary>
    /// Gets a paginated list of migration items (users, groups, resources) in the connection batch with filtering and sorting options
    /// </summary>
    [HttpGet("migration-items")]
    [EndpointSummary("Get migration items")]
    [EndpointDescription("Gets a paginated list of migration items (users, groups, resources) in the connection batch with filtering and sorting options")]
    [ProducesResponseType(typeof(GetMigrationItemsResponse), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    public ActionResult<GetMigrationItemsResponse> GetMigrationItems(
        [FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] GetMigrationItemsRequest request)
    {
        // The query string is bound into a complex object: each query key is matched
        // case-insensitively to a property name, so filter, sort and paging values arrive as
        // separate query parameters.
        var response = _batchItemsHelper.GetMigrationItems(request);
        return Ok(response);
    }

    /// <summary>
    /// Imports migration items from a CSV or Excel file into the connection batch
    /// </summary>
    [HttpPost("import-users-from-file")]
    [EndpointSummary("Import users from file")]
    [EndpointDescription("Imports migration items from a CSV or Excel file into the connection batch")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_Import_Users_File_Action", "Audit_Import_Migration_Items_From_File_Error")]
    public ActionResult ImportUsersFromFile([FromBody][AuthorizationMap(ParameterMap.ComplexObject)] ImportUsersFromFileRequest request) 
    {
        // [FromBody] reads the request through the JSON input formatters, not as multipart form
        // data, so the file content has to be carried inside ImportUsersFromFileRequest itself.
        _batchItemsHelper.ImportUsersFromFile(request);
        return Ok();
    }

    /// <summary>
    /// Previews migration items from a file after applying filters, before actual import
    /// </summary>
    [HttpPost("preview-filtered-users-from-file")]
    [EndpointSummary("Preview filtered users from file")]
    [EndpointDescription("Previews migration items from a file after applying filters, before actual import")]
    [ProducesResponseType(typeof(PreviewFilteredUsersFromFileResponse), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_Preview_Filtered_Users_From_File", "Audit_Preview_Filtered_Users_From_File_Error")]
    public ActionResult<PreviewFilteredUsersFromFileResponse> PreviewFilteredUsersFromFile(
        [FromBody][AuthorizationMap(ParameterMap.ComplexObject)] PreviewFilteredUsersFromFileRequest request)
    {
        // Preview takes its own request type and returns the helper's result rather than an empty
        // 200, so a client can show the filtered rows before it calls import-users-from-file.
        var response = _batchItemsHelper.PreviewFilteredUsersFromFile(request);

        return Ok(response);
    }

    /// <summary>
    /// Returns the initialization data required by the UI to render the migration items page for a specific configuration.
    /// </summary>
    [HttpGet("get-batch-items-init-data")]
    [EndpointSummary("Get configuration items initialize data")]
    [EndpointDescription("Returns the initialization data required by the UI to render the migration items page for a specific configuration.")]
    [ProducesResponseType(typeof(GetBatchItemsInitDataResponse), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]

    public ActionResult<GetBatchItemsInitDataResponse> GetBatchItemsInitData(
        [FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] GetBatchItemsInitDataRequest request)
    {
        // Only ConfigurationId is read from the bound request and passed on; any other query
        // values are ignored by this action.
        var response = _batchItemsHelper.GetBatchItemsInitData(request.ConfigurationId);

        return Ok(response);
    }

    /// <summary>
    /// Updates column visibility preferences in the batch migration items UI table
    /// </summary>
    [HttpPut("update-columns-visibility-preference")]
    [EndpointSummary("Update columns visibility preference")]
    [EndpointDescription("Updates column visibility preferences in the batch migration items UI table")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_Update_Columns_Visibility_Preference_Action", "Audit_Update_Columns_Visibility_Preference_Error")]
    public ActionResult UpdateColumnsVisibilityPreference(
        [FromBody][AuthorizationMap(ParameterMap.ComplexObject)] UpdateColumnVisibilityPreferenceRequest request)
    {
        // Forwarded unchanged, and audited like the data-changing actions even though it concerns
        // the columns shown in the UI table.
        _batchItemsHelper.UpdateColumnsVisibilityPreference(request);
        return Ok();
    }

    /// <summary>
    /// Changes the import type of the items whose Ids are in the request. From this action on,
    /// ExtractParameterToUserInfoProviderFilter with ConfigurationId is also applied, which the
    /// earlier actions do not have.
    /// </summary>
    [HttpPut("migration-type-change")]
    [EndpointSummary("Migration-type-change")]
    [EndpointDescription("Updates the import type for all users whose Ids have been passed in the request.")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_Change_User_Migration_Type_Action", "Audit_Migration_Item_Type_Change_Error")]
    [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
    public ActionResult MigrationTypeChange(
        [FromBody][AuthorizationMap(ParameterMap.ComplexObject)] ImportTypeChangeRequest request)
    {
        _batchItemsHelper.MigrationTypeChange(request);
        return Ok();
    }

    /// <summary>
    /// Unlike the other change actions, this one returns a value. The int from
    /// MigrateItemPropertyChange, described as the configuration's migration count, becomes the 200
    /// body, and the parameter is named parameters rather than request.
    /// </summary>
    [HttpPut("item-property-change")]
    [EndpointSummary("Change migration items property")]
    [EndpointDescription("Updates the migration property to the set boolean value for all users whose Ids have been passed in the request. Returns the migration count for the configuration")]
    [ProducesResponseType(typeof(int), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_User_Flag_Change_Action", "Audit_Change_Migrate_Flag_Error")]
    [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
    public ActionResult<int> ItemPropertyChange(
        [FromBody][AuthorizationMap(ParameterMap.ComplexObject)] ItemPropertyChangeRequest parameters)
    {
        var response = _batchItemsHelper.MigrateItemPropertyChange(parameters);
        return Ok(response);
    }

    /// <summary>
    /// Imports users from the source for the configuration in the request. The action waits for the
    /// helper call to return and then replies with an empty 200, and the progress of the import can
    /// be queried through check-import-users for the same ConfigurationId.
    /// </summary>
    [HttpPost("import-users-from-source")]
    [EndpointSummary("Import-users-from-source")]
    [EndpointDescription("Imports users from source for the import request.")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_Import_Users_Source_Action", "Audit_Run_Import_Migration_Items_From_Source_Error")]
    [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
    public ActionResult ImportUsersFromSource(
        [FromBody][AuthorizationMap(ParameterMap.ComplexObject)] ImportUsersFromSourceRequest request)
    {
        _batchItemsHelper.ImportUsersFromSource(request);
        return Ok();
    }

    /// <summary>
    /// Status query for the source import. Only ConfigurationId goes to the helper, and its bool is
    /// sent as a bare JSON true or false. Per the description, false covers both a finished import
    /// and one that was never started, so a client cannot tell those two apart from this value.
    /// </summary>
    [HttpGet("check-import-users")]
    [EndpointSummary("Check import users from source status")]
    [EndpointDescription("Checks whether an import users from source operation is currently in progress for the specified configuration. Returns true if the import is still running, false if it has completed or no import has been started.")]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_Check_State_Import_Users_Action", "Audit_Check_State_Import_Users_Error")]
    [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
    public ActionResult<bool> CheckIfImportUsersFromSourceAreInProgress([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] CheckIfImportUsersFromSourceAreInProgressRequest request)
    {
        bool response = _batchItemsHelper.CheckIfImportUsersFromSourceAreInProcess(request.ConfigurationId);
        return Ok(response);
    }

    /// <summary>
    /// Returns the ActionResult the helper builds without wrapping it in Ok, so the helper decides
    /// the status code, content type and body. This is also why the declared 200 response carries
    /// no body type.
    /// </summary>
    [HttpGet("export-users")]
    [EndpointSummary("Export-users")]
    [EndpointDescription("Exports a CSV with a list of all users(migration items) for specified configuration.")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_Exported_Users_Action", "Audit_Export_Migration_Items_Error")]
    [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
    public ActionResult ExportUsers([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] ExportBatchItemsRequest request)
    {
        return _batchItemsHelper.Export(request);
    }

    /// <summary>
    /// Returns the id of every item in one configuration as a JSON array of ints, with no
    /// filtering; only ConfigurationId is forwarded. Like the other read-only queries, it has no
    /// AuditTypeFilter.
    /// </summary>
    [HttpGet("get-user-ids")]
    [EndpointSummary("Get-user-ids")]
    [EndpointDescription("Returns all user ids for the specified configuration.")]
    [ProducesResponseType(typeof(List<int>), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
    public ActionResult<List<int>> GetAllUserIds([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] GetAllUserIdsRequest request)
    {
        var response = _batchItemsHelper.GetAllUserIds(request.ConfigurationId);
        return Ok(response);
    }

    /// <summary>
    /// Binds the same GetMigrationItemsRequest type as GetMigrationItems, so one query string can
    /// drive both the list and this id list. Unlike most actions here, it declares only 400, 401
    /// and 403 as error responses in its metadata.
    /// </summary>
    [HttpGet("get-filtered-user-ids")]
    [EndpointSummary("Get filtered user IDs")]
    [EndpointDescription(@"Returns a list of migration item IDs for the specified configuration that match the provided filter criteria. Supports filtering by search text (matches against item names), source/destination types, migrate flag, and priority flag. ")]
    [ProducesResponseType(typeof(List<int>), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
    public ActionResult<List<int>> GetAllUserIdsFromFilters([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] GetMigrationItemsRequest userFilters)
    {
        // Whether the paging values in the shared request narrow this id list is up to
        // GetAllFilteredUserIds; the action passes the whole filter object along.
        var response = _batchItemsHelper.GetAllFilteredUserIds(userFilters);
        return Ok(response);
    }

    /// <summary>
    /// Clears the migration history for the specified migration items within a configuration,
    /// removing their delta tracking data. This resets the items' migration state,
    /// allowing them to be fully re-migrated from scratch rather than performing a delta sync.
    /// </summary>
    [HttpPost("clear-migration-items-history")]
    [EndpointSummary("Clear migration items history")]
    [EndpointDescription("Clears the migration history for the specified migration items within a configuration, removing their delta tracking data. This resets the items' migration state, allowing them to be fully re-migrated from scratch rather than performing a delta sync.")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_Clear_Migration_History_Action", "Audit_Clear_Migration_History_Error")]
    [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
    public ActionResult ClearMigrationItemsHistory([FromBody][AuthorizationMap(ParameterMap.ComplexObject)] ClearMigrationItemsHistoryRequest request)
    {
        // The request goes to the helper unchanged. Per the summary, cleared items lose their
        // delta tracking, so the next run migrates them in full, and no action in this controller
        // restores that history.
        _batchItemsHelper.ClearMigrationItemsHistory(request);
        return Ok();
    }
}
