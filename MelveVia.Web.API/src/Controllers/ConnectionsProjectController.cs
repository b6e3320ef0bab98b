/*
 * Exposes the HTTP endpoints for a customer's projects and their source and destination
 * connections. They list, create, change, complete, archive, restore and delete projects, and
 * accept a configuration upload. Every action hands its bound request to the one injected helper
 * and then wraps the outcome in Ok or CreatedAtAction, so the controller keeps no state beyond
 * that helper. Most changing actions carry an AuditTypeFilter with a pair of action and error
 * keys. Actions that address an existing project also carry
 * AuthorizationTypeFilter(ProjectDataAccess), and their request parameter is tagged with
 * AuthorizationMap(ParameterMap.ComplexObject).
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Controllers;

/// <summary>
/// The route resolves to api/ConnectionsProject, so each action's template is appended to it, for
/// example api/ConnectionsProject/create-project. ApiController turns model-validation failures
/// into automatic 400 responses and infers binding sources for parameters that have none. Authorize
/// on the class applies to every action, and no action opts out with AllowAnonymous.
/// </summary>
[ApiController, Route("api/[controller]"), Authorize]
public class ConnectionsProjectController : ControllerBase
{
	/// <summary>
	/// This is the only dependency; all business rules, lookups and persistence behind these
	/// endpoints are reached through it.
	/// </summary>
	private readonly IConnectionsProjectHelper _connectionsProjectHelper;

	public ConnectionsProjectController(IConnectionsProjectHelper connectionsProjectHelper)
	{
		// Guarding here makes a missing registration fail when the controller is constructed,
		// instead of as a NullReferenceException inside the first action that is called.
		_connectionsProjectHelper = connectionsProjectHelper
		                            ?? throw new ArgumentNullException(nameof(connectionsProjectHelper));
	}

	[EndpointSummary("Get list of projects and their connections")]
	[EndpointDescription("Retrieves a list of projects and their connections for the currently logged in customer. The list can be filtered by incomplete and/or archived projects.")]
	[HttpGet("get-connections-projects")]
	[ProducesResponseType(typeof(ConnectionsProjectsResponse), 200)]
	[ProducesResponseType(typeof(ProblemDetails), 401)]
	public ActionResult<ConnectionsProjectsResponse> GetConnectionsProjectsListData(
		[FromQuery] GetConnectionsProjectListDataRequest request)
	{
		// Unlike the project-scoped actions, this read has neither an authorization filter nor an
		// audit filter, and its request is bound from the query string, so each request property
		// maps to a query parameter.
		var result = _connectionsProjectHelper.GetConnectionsProjectsListData(request);
		// The helper's result is returned as the 200 body without being checked, so an empty list
		// comes back as an ordinary 200.
		return Ok(result);
	}

	[EndpointSummary("Create a new project")]
	[EndpointDescription("Creates a new project for the currently logged in customer. The project can be created with or without source and destination connections. If both source and destination connections are provided, the project is marked as complete upon creation. Project names must be unique per customer.")]
	[HttpPost("create-project")]
	[ProducesResponseType(typeof(CreateProjectResponse), 201)]
	[ProducesResponseType(typeof(ProblemDetails), 400)]
	[ProducesResponseType(typeof(ProblemDetails), 401)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[AuditTypeFilter("Audit_Add_Connection_Project_Action", "Audit_Add_Connection_Project_Error")]
	public ActionResult<CreateProjectResponse> CreateProject([FromBody] CreateProjectRequest request)
	{
		// No project-access filter is applied because the request does not refer to an existing
		// project; only the audit filter wraps this call.
		var response = _connectionsProjectHelper.CreateProject(request);
		// CreatedAtAction is given this same action's name and no route values, so the 201
		// Location header is built from the create-project route itself and the helper's response
		// becomes the body.
		return CreatedAtAction(nameof(CreateProject), value: response);
	}

	[EndpointSummary("Delete a project")]
	[EndpointDescription("Permanently deletes a project. The project must be either archived or incomplete; complete active projects cannot be deleted directly.")]
	[HttpDelete("delete-permanently")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(ProblemDetails), 400)]
	[ProducesResponseType(typeof(ProblemDetails), 401)]
	[ProducesResponseType(typeof(ProblemDetails), 403)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[AuditTypeFilter("Audit_Permanently_Delete_Project_Action", "Audit_Permanently_Delete_Project_Error")]
	[AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
	public ActionResult DeleteProjectPermanently([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] DeleteProjectPermanentlyRequest request)
	{
		// The helper returns nothing, so a rejected delete can only stop this action by throwing.
		// Once the call returns, the client always gets an empty 200 rather than a 204.
		_connectionsProjectHelper.DeleteProjectPermanently(request);
		return Ok();
	}

	[EndpointSummary("Update the connections of an incomplete project")]
	[EndpointDescription("Updates the source and/or destination connections of an incomplete project. The project must exist and be in an incomplete state.")]
	[HttpPost("update-incomplete-project-connections")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(ProblemDetails), 400)]
	[ProducesResponseType(typeof(ProblemDetails), 401)]
	[ProducesResponseType(typeof(ProblemDetails), 403)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[AuditTypeFilter("Audit_Update_Incomplete_Project_Connections_Action", "Audit_Update_Incomplete_Project_Connections_Error")]
	[AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
	public ActionResult UpdateIncompleteProjectConnection([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] UpdateIncompleteProjectConnectionsRequest request)
	{
		// This update is bound from the JSON body and sent as POST, not PUT. As with the other
		// void helper calls, success is simply the absence of an exception.
		_connectionsProjectHelper.UpdateIncompleteProjectConnection(request);
		return Ok();
	}

	[EndpointSummary("Mark a project as completed")]
	[EndpointDescription("Marks an incomplete project as completed. The project must have both source and destination connections specified.")]
	[HttpPut("mark-as-completed")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(ProblemDetails), 400)]
	[ProducesResponseType(typeof(ProblemDetails), 401)]
	[ProducesResponseType(typeof(ProblemDetails), 403)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[AuditTypeFilter("Audit_Mark_Project_As_Completed_Action", "Audit_Mark_Project_As_Completed_Error")]
	[AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
	public ActionResult MarkProjectAsCompleted([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] MarkProjectAsCompleteRequest request)
	{
		// This action follows the same body-bound, void-helper pattern. The 200 carries no
		// content, so a client has to query the project again to see its new state.
		_connectionsProjectHelper.MarkProjectAsCompleted(request);
		return Ok();
	}

	[EndpointSummary("Add a new source connection to an existing project")]
	[EndpointDescription("Adds a new source connection to an existing project. The project must be complete and not archived. The source connection must not already be associated with the project.")]
	[HttpPost("add-project-source-connection")]
	[ProducesResponseType(typeof(AddProjectSourceConnectionResponse), 201)]
	[ProducesResponseType(typeof(ProblemDetails), 400)]
	[ProducesResponseType(typeof(ProblemDetails), 401)]
	[ProducesResponseType(typeof(ProblemDetails), 403)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[AuditTypeFilter("Audit_Create_Project_Connection_Action", "Audit_Create_Project_Connection_Error")]
	[AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
	public ActionResult<AddProjectSourceConnectionResponse> AddProjectSourceConnection([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] AddProjectSourceConnectionRequest request)
	{
		// The helper's response is the only thing returned about the added connection. The action
		// adds no route values or identifiers of its own.
		var response = _connectionsProjectHelper.AddProjectSourceConnection(request);
		// This produces the same kind of Location header as CreateProject, built from this
		// action's own route and not from any read endpoint.
		return CreatedAtAction(nameof(AddProjectSourceConnection), value: response);
	}

	[EndpointSummary("Remove a source connection from an existing project")]
	[EndpointDescription("Removes the specified source connection from a project. The project must have at least two source connections; removing the last source connection is not allowed.")]
	[HttpDelete("remove-project-source-connection")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(ProblemDetails), 400)]
	[ProducesResponseType(typeof(ProblemDetails), 401)]
	[ProducesResponseType(typeof(ProblemDetails), 403)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[AuditTypeFilter("Audit_RemoveProjectConnection_Action", "Audit_RemoveProjectConnection_Error")]
	[AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
	public ActionResult RemoveProjectSourceConnection([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] RemoveProjectSourceConnectionRequest request)
	{
		// DELETE with query binding means the identifiers arrive as URL parameters. Nothing in
		// this action checks the source-connection count; that check is not made here.
		_connectionsProjectHelper.RemoveProjectSourceConnection(request);
		return Ok();
	}

	[EndpointSummary("Rename a project")]
	[EndpointDescription("Renames the specified project. The new name must be unique.")]
	[HttpPut("rename-project")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(ProblemDetails), 400)]
	[ProducesResponseType(typeof(ProblemDetails), 401)]
	[ProducesResponseType(typeof(ProblemDetails), 403)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[AuditTypeFilter("Audit_Rename_Project_Action", "Audit_Rename_Project_Error")]
	[AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
	public ActionResult RenameProject([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] RenameProjectRequest request)
	{
		// Renaming returns an empty 200. The new name is not echoed back, so a caller that needs
		// it must keep the value it sent.
		_connectionsProjectHelper.RenameProject(request);
		return Ok();
	}

	[EndpointSummary("Get incomplete project")]
	[EndpointDescription("Retrieves the details of an incomplete project including its partial source and destination connection information.")]
	[HttpGet("get-incomplete-project")]
	[ProducesResponseType(typeof(IncompleteProjectConnectionsResponse), 200)]
	[ProducesResponseType(typeof(ProblemDetails), 401)]
	[ProducesResponseType(typeof(ProblemDetails), 403)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
	public ActionResult<IncompleteProjectConnectionsResponse> GetIncompleteProject([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] GetIncompleteProjectRequest request)
	{
		// Only ProjectId is passed on, not the whole request. Any other property added to
		// GetIncompleteProjectRequest would be bound and checked by the authorization filter but
		// ignored here.
		var response = _connectionsProjectHelper.GetIncompleteProjectConnections(request.ProjectId);
		// This read has no audit filter, so only the project-access check surrounds it.
		return Ok(response);
	}

	[EndpointSummary("Archive a project")]
	[EndpointDescription("Archives a project, making it inactive. The project cannot be archived if it has active, queued, or scheduled migrations, or if an environment scan is currently running.")]
	[HttpPut("archive-project")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(ProblemDetails), 400)]
	[ProducesResponseType(typeof(ProblemDetails), 401)]
	[ProducesResponseType(typeof(ProblemDetails), 403)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[AuditTypeFilter("Audit_Add_Project_To_Archive_Action", "Audit_Add_Project_To_Archive_Error")]
	[AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
	public async Task<ActionResult> ArchiveProject([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] ArchiveRestoreProjectRequest request)
	{
		// This is the only asynchronous action. Awaiting the helper means a fault in its task
		// surfaces before Ok is reached, and the request thread is not held while archiving runs.
		await _connectionsProjectHelper.ArchiveProject(request);

		return Ok();
	}

	[EndpointSummary("Restore an archived project")]
	[EndpointDescription("Restores a previously archived project, making it active again. The project cannot be restored if it has been marked for deletion.")]
	[HttpPut("restore-project")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(ProblemDetails), 400)]
	[ProducesResponseType(typeof(ProblemDetails), 401)]
	[ProducesResponseType(typeof(ProblemDetails), 403)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[AuditTypeFilter("Audit_Restore_Project_From_Archive_Action", "Audit_Restore_Project_From_Archive_Error")]
	[AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
	public ActionResult RestoreProject([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] ArchiveRestoreProjectRequest request)
	{
		// This call shares ArchiveRestoreProjectRequest with ArchiveProject but is called
		// synchronously, so any change to that request type affects both endpoints.
		_connectionsProjectHelper.RestoreProject(request);
		return Ok();
	}

	/// <summary>
	/// This action has no EndpointDescription and no project-access filter, and its 200
	/// ProducesResponseType names no body type even though a response object is returned.
	/// </summary>
	[EndpointSummary("Upload a configuration xml file")]
	[HttpPost("upload-configuration")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(ProblemDetails), 400)]
	[ProducesResponseType(typeof(ProblemDetails), 401)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[AuditTypeFilter("Audit_Upload_Configuration_Action", "Audit_Upload_Configuration_Project_Error")]
	public ActionResult<UploadConfigurationConnectionsResponse> UploadConfiguration(UploadConfigurationRequest request)
	{
		// With no binding-source attribute on the parameter, where UploadConfigurationRequest is
		// read from depends on ApiController's inference rules for its type.
		var response = _connectionsProjectHelper.UploadConfiguration(request);

		// The helper's result is returned as a 200 body.
		return Ok(response);
	}
}
