/*
 * Exposes HTTP endpoints under api/RemoteConnection for inspecting secondary migration servers,
 * downloading their logs and RDP files, and reading or changing the customer's centralised logging
 * connection. Each action binds one request object from the query string or body (or takes
 * nothing), passes selected fields to the single injected helper, and either wraps the helper's
 * result in a 200 OK or returns the helper's ActionResult unchanged. The class-level Authorize
 * attribute applies to every action, and each action that carries an AuthorizationTypeFilter names
 * its own access-check kind on top of that. The controller keeps no state besides the helper
 * reference, so requests need no particular order.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Http;
using Request = MelveVia.Web.API.DTO.Request;
using Response = MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// Manage remote communication between primary and secondary services.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class RemoteConnectionController : ControllerBase
    {
        /// <summary>
        /// The controller's only dependency; every action delegates all data access, file building
        /// and business rules to it, so behaviour changes belong in the helper rather than here.
        /// </summary>
        private readonly IRemoteConnectionHelper remoteConnectionHelper;

        /// <summary>
        /// Initializes a new instance of the RemoteConnectionController.
        /// </summary>
        /// <param name="remoteConnectionHelper">Helper class providing helper methods for the controller.</param>
        public RemoteConnectionController(IRemoteConnectionHelper remoteConnectionHelper)
        {
            // Failing at construction makes a missing registration surface as soon as the
            // controller is created, instead of as a NullReferenceException inside whichever
            // action runs first.
            this.remoteConnectionHelper = remoteConnectionHelper ?? throw new ArgumentNullException(nameof(remoteConnectionHelper));
        }

        /// <summary>
        /// Retrieves a paginated list of secondary migration servers with their connection status.
        /// </summary>
        [HttpGet("get-remote-connections")]
        [EndpointSummary("Get remote connections")]
        [EndpointDescription("Returns a paginated list of secondary migration servers currently connected to the primary service. Supports filtering by machine name, sorting by any column, and pagination.")]
        [ProducesResponseType(typeof(Response.GetRemoteConnectionsResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public async Task<ActionResult<Response.GetRemoteConnectionsResponse>> GetRemoteConnections([FromQuery] Request.GetRemoteConnectionsRequest request)
        {
            // The bound request carries the filter, sort and paging values, and the controller
            // forwards it whole without checking them; beyond the automatic model validation that
            // ApiController performs, range checks are left to the helper.
            Response.GetRemoteConnectionsResponse response = await remoteConnectionHelper.GetRemoteConnections(request);
            // Ok turns the helper's object into the 200 body described by the ProducesResponseType
            // for GetRemoteConnectionsResponse.
            return Ok(response);
        }

        /// <summary>
        /// Retrieves project and configuration batch dropdown data for the current user's customer.
        /// </summary>
        [HttpGet("get-project-batches")]
        [EndpointSummary("Get project batches")]
        [EndpointDescription("Returns all non-archived projects for the current user's customer, along with configuration batches for the first project. Used to populate project and configuration batch dropdown menus in the UI.")]
        [ProducesResponseType(typeof(Response.ProjectBatchesResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult<Response.ProjectBatchesResponse> GetProjectBatches()
        {
            // No user, customer or project value is passed in, so which projects and batches come
            // back is decided entirely inside the helper.
            Response.ProjectBatchesResponse responseData = remoteConnectionHelper.GetProjectBatches();

            // The helper's ProjectBatchesResponse is returned as the 200 body without further
            // shaping.
            return Ok(responseData);
        }

        /// <summary>
        /// Retrieves configuration batches for a specific project.
        /// </summary>
        [HttpGet("get-config-batches")]
        [EndpointSummary("Get config batches")]
        [EndpointDescription("Returns all configuration batches belonging to the specified project, formatted as dropdown items for UI selection.")]
        [ProducesResponseType(typeof(List<DropdownItemDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
        public ActionResult<List<DropdownItemDto>> GetConfigBatches([FromQuery][AuthorizationMap(Attributes.ParameterMap.ComplexObject)] Request.GetConfigBatchesRequest request)
        {
            // Only ProjectId is forwarded, while the whole request object is tagged with
            // AuthorizationMap as a ComplexObject for the ProjectDataAccess check declared on this
            // action; adding fields that matter for access means keeping both in step.
            List<DropdownItemDto> responseData = remoteConnectionHelper.GetConfigBatches(request.ProjectId);

            // The dropdown list from the helper becomes the 200 body as a JSON array of
            // DropdownItemDto.
            return Ok(responseData);
        }

        /// <summary>
        /// Downloads service logs from a specified secondary migration server.
        /// </summary>
        [HttpGet("download-service-logs")]
        [EndpointSummary("Download service logs")]
        [EndpointDescription("Downloads service logs from the specified secondary migration server. Returns a ZIP file containing logs based on the requested type: Service (application logs), ServiceTrace (detailed trace logs), or All (both). The UserTrace type is not supported by this endpoint; use the download-users-logs endpoint instead.")]
        [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        public async Task<ActionResult> DownloadServiceLogs([FromQuery] Request.DownloadServiceLogsRequest request)
        {
            // The same helper method also serves DownloadUserLogs; passing null as the
            // configuration id is what distinguishes this service-wide request from the
            // per-configuration one. The helper's ActionResult is returned as is, so the file
            // stream and any 409 response come from the helper and not from this controller.
            return await remoteConnectionHelper.DownloadLogs(request.Type, request.MachineName, null);
        }

        /// <summary>
        /// Downloads migration user logs from a specified secondary server machine.
        /// </summary>
        [HttpGet("download-users-logs")]
        [EndpointSummary("Download migration user logs")]
        [EndpointDescription("Downloads migration user logs from the specified secondary server machine for the given configuration. Returns a ZIP file containing the requested log type (UserTrace, Service, ServiceTrace, or All).")]
        [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public async Task<ActionResult> DownloadUserLogs([FromQuery][AuthorizationMap(Attributes.ParameterMap.ComplexObject)] Request.DownloadUserLogsRequest request)
        {
            // Identical to the service-log download except that ConfigurationId is forwarded,
            // which is the value the ConfigurationDataAccess check on this action relates to; the
            // helper's result, file or error, passes straight through.
            return await remoteConnectionHelper.DownloadLogs(request.Type, request.MachineName, request.ConfigurationId);
        }

        /// <summary>
        /// Downloads trace logs for a specific migration user.
        /// </summary>
        [HttpGet("download-user-trace-logs")]
        [EndpointSummary("Download user trace logs")]
        [EndpointDescription("Downloads trace logs for a specific migration user from the specified secondary server. Returns a ZIP file containing the user's trace logs. When parallelMigrationMode is true, the parallelMigrationType parameter filters logs by migration type (All, Documents, or AllExceptDocuments).")]
        [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public async Task<ActionResult> DownloadUserTraceLogs([FromQuery][AuthorizationMap(Attributes.ParameterMap.ComplexObject)] Request.DownloadUserTraceLogsRequest request)
        {
            // All five values go to the helper unchanged, including ParallelMigrationType when
            // ParallelMigrationMode is false, so whether the type is applied or ignored is decided
            // inside the helper.
            return await remoteConnectionHelper.DownloadUserTraceLogs(request.MachineName, request.ExportUserId, request.ConfigurationId, request.ParallelMigrationMode, request.ParallelMigrationType);
        }

        /// <summary>
        /// Downloads an RDP file for connecting to a secondary server machine.
        /// </summary>
        [HttpGet("download-rdc")]
        [EndpointSummary("Download RDP file")]
        [EndpointDescription("Downloads a Remote Desktop Protocol (.rdp) file for the specified secondary server machine. The file can be used to establish a remote desktop connection to the server.")]
        [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult DownloadRdc([FromQuery] Request.DownloadRdcRequest request)
        {
            // The only synchronous file download here; the helper builds and returns the complete
            // ActionResult from the machine name alone.
            return remoteConnectionHelper.DownloadRdc(request.MachineName);
        }

        /// <summary>
        /// Gets the centralised logging connection details.
        /// </summary>
        /// <returns>Centralised logging connection.</returns>
        [HttpGet("get-centralised-logging-connection")]
        [EndpointSummary("Gets the details of the centralised logging connection")]
        [EndpointDescription("Returns the centralised logging connection configuration for the current customer, including whether cloud logging is enabled and the associated logging URL.")]
        [ProducesResponseType(typeof(Response.CloudLoggingConnectionResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult<Response.CloudLoggingConnectionResponse> GetCentralisedLoggingConnection()
        {
            // Takes no arguments, so the connection returned is whatever the helper resolves for
            // the current context.
            var response = remoteConnectionHelper.GetCentralisedLoggingConnection();
            // The helper's CloudLoggingConnectionResponse becomes the 200 body.
            return Ok(response);
        }

        /// <summary>
        /// Deletes the centralised logging connection.
        /// </summary>
        [HttpPost("delete-centralised-logging-connection")]
        [EndpointSummary("Deletes the centralised logging connection")]
        [EndpointDescription("Deletes the centralised logging connection for the current customer. The connection must exist and must be of type CentralisedLogging; otherwise, the request will fail.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult DeleteCentralisedLoggingConnection([FromBody] Request.DeleteCentralisedLoggingConnectionRequest request)
        {
            // The helper returns nothing, so a missing connection or one of the wrong type can
            // only stop this action by throwing; if the call returns normally, the action reports
            // success.
            remoteConnectionHelper.DeleteCentralisedLoggingConnection(request.ConnectionId);
            // Ok without a value gives a 200 with an empty body, matching the untyped 200 declared
            // for this action.
            return Ok();
        }

        /// <summary>
        /// Enables or disables customer's centralised logging storage.
        /// </summary>
        [HttpPost("enable-centralised-logging")]
        [EndpointSummary("Allows support to view logs")]
        [EndpointDescription("Enables or disables customer's centralised logging storage.")]
        [ProducesResponseType(typeof(Response.CloudLoggingConnectionResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult<Response.CloudLoggingConnectionResponse> EnableCentralisedLogging([FromBody] Request.EnableCentralisedLoggingApiRequest request)
        {
            // A single boolean drives both enabling and disabling, and the response describes the
            // connection after the change, so callers can refresh their view from this result
            // without a separate get-centralised-logging-connection call.
            Response.CloudLoggingConnectionResponse response = remoteConnectionHelper.EnableCentralisedLogging(request.Enabled);

            // The updated connection details are returned as the 200 body.
            return Ok(response);
        }

        /// <summary>
        /// Retrieves the current state of a secondary migration server, including all configuration batches
        /// being processed and their active migration items.
        /// </summary>
        [HttpGet("get-service-state")]
        [EndpointSummary("Get secondary service detailed state")]
        [EndpointDescription("Returns the current state of a secondary migration server, including all configuration batches being processed and their active migration items with worker counts.")]
        [ProducesResponseType(typeof(Response.SecondaryServiceStateResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public async Task<ActionResult<Response.SecondaryServiceStateResponse>> GetServiceState([FromQuery] Request.GetServiceStateRequest request)
        {
            // The state is looked up by MachineName only, and this is the one awaited call in the
            // class that takes nothing but a machine name.
            Response.SecondaryServiceStateResponse state = await remoteConnectionHelper.GetSecondaryServiceState(request.MachineName);
            // The helper's SecondaryServiceStateResponse, with its configuration batches and
            // active items, is returned as the 200 body without further changes.
            return Ok(state);
        }
    }
}
