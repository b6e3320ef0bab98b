using System;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Domain.Connections.Helpers;

namespace MelveVia.Web.API.Controllers;

/// <summary>
/// API endpoints related to connections.
/// </summary>
[Route("api/[controller]")]
[Authorize]
[ApiController]
public class ConnectionsController : ControllerBase
{
    /// <summary>
    /// Reads, listing and delete go through the helper. The name uniqueness check uses a separate
    /// validator.
    /// </summary>
    private readonly IConnectionsHelper _connectionsHelper;
    private readonly IConnectionNameValidator _connectionNameValidator;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectionsController"/> class.
    /// </summary>
    /// <param name="connectionsHelper">An instance of <see cref="IConnectionsHelper"/> to handle connections-related operations.</param>
    /// <param name="connectionNameValidator">An instance of <see cref="IConnectionNameValidator"/> to validate connection name uniqueness.</param>
    public ConnectionsController(
        IConnectionsHelper connectionsHelper,
        IConnectionNameValidator connectionNameValidator)
    {
        // Both dependencies are required. Failing here at construction gives a clear error when
        // the service is not registered, instead of a NullReferenceException on the first request.
        _connectionsHelper = connectionsHelper ?? throw new ArgumentNullException(nameof(connectionsHelper));
        _connectionNameValidator = connectionNameValidator ?? throw new ArgumentNullException(nameof(connectionNameValidator));
    }

    /// <summary>
    /// HTTP DELETE request to delete a connection.
    /// </summary>
    /// <remarks>
    /// Deletes the connection with the specified ID. Returns 409 Conflict if the connection is currently
    /// in use by one or more projects.
    /// </remarks>
    /// <param name="request">
    /// A <see cref="DeleteConnectionRequest"/> encapsulating the connectionId to delete.
    /// </param>
    /// <returns>
    /// An ActionResult indicating the result of the request:
    /// - 200 OK if the connection was successfully deleted.
    /// - 400 Bad Request if the request parameters are invalid.
    /// - 401 Unauthorized if the request is not authenticated.
    /// - 403 Forbidden if the user does not have access to the connection.
    /// - 404 Not Found if the connection or current customer cannot be found.
    /// - 409 Conflict if the connection is linked to one or more projects.
    /// </returns>
    [EndpointSummary("Delete connection")]
    [EndpointDescription("Deletes the connection with the specified ID. Returns 409 Conflict if the connection is currently in use by one or more projects.")]
    [HttpDelete]
    [ProducesResponseType(typeof(void), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [AuditTypeFilter("Audit_Delete_Connection_Action", "Audit_Delete_Connection_Error")]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
    public ActionResult DeleteConnection([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] DeleteConnectionRequest request)
    {
        // Access to the connection is checked by the ConnectionDataAccess authorization filter
        // before this runs, using the request object mapped as a complex parameter. This line
        // therefore deletes without checking ownership again. If that attribute or the
        // AuthorizationMap is removed, any signed-in caller could delete another customer's
        // connection by ID. The 409 for connections still used by projects comes from the helper,
        // not from this action.
        _connectionsHelper.DeleteConnection(request);
        return Ok();
    }

    /// <summary>
    /// Gets the list of available platforms for a specific connection type.
    /// </summary>
    /// <remarks>
    /// Returns the list of available migration platforms for the specified connection type (Source, Destination, or CentralisedLogging),
    /// ordered by group name and platform name.
    /// </remarks>
    /// <param name="request">
    /// A <see cref="GetPlatformsRequest"/> object that contains the platform type parameters.
    /// </param>
    /// <returns>
    /// An ActionResult containing the response with available platforms.
    /// </returns>
    /// <response code="200">Returns the list of platforms.</response>
    /// <response code="400">If the parameters are invalid.</response>
    /// <response code="401">If the user is not authenticated.</response>
    [EndpointSummary("Get connection platforms")]
    [EndpointDescription("Returns the list of available migration platforms for the specified connection type (Source, Destination, or CentralisedLogging), ordered by group name and platform name.")]
    [HttpGet("platforms")]
    [ProducesResponseType(typeof(GetPlatformsResponse), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    public ActionResult<GetPlatformsResponse> GetPlatforms([FromQuery] GetPlatformsRequest request)
    {
        // Platforms are not tied to a customer, so no data-access filter applies. The ordering by
        // group name and platform name described in the endpoint text is done by the helper.
        var response = _connectionsHelper.GetPlatforms(request);
        return Ok(response);
    }

    /// <summary>
    /// Gets the existing connections for the current customer filtered by connection type.
    /// </summary>
    /// <remarks>
    /// Returns all connections for the current customer filtered by the specified connection type (Source or Destination).
    /// </remarks>
    /// <param name="request">
    /// A <see cref="GetConnectionsRequest"/> object that contains the connection type filter.
    /// </param>
    /// <returns>
    /// An ActionResult containing the response with the list of connections.
    /// </returns>
    /// <response code="200">Returns the list of connections.</response>
    /// <response code="400">If the parameters are invalid.</response>
    /// <response code="401">If the user is not authenticated.</response>
    [EndpointSummary("Get existing connections")]
    [EndpointDescription("Returns all connections for the current customer filtered by the specified connection type (Source or Destination).")]
    [HttpGet("existing-connections")]
    [ProducesResponseType(typeof(GetConnectionsResponse), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    public ActionResult<GetConnectionsResponse> GetConnections([FromQuery] GetConnectionsRequest request)
    {
        // This action has no data-access authorization filter because it takes no connection ID.
        // Limiting the list to the current customer's connections depends entirely on the helper.
        // Any filter by another customer's identifier added to the request must be checked there.
        var response = _connectionsHelper.GetConnections(request);
        return Ok(response);
    }

    /// <summary>
    /// Gets connection details by ID.
    /// </summary>
    /// <remarks>
    /// Returns the details of a connection by its ID, including platform information and test status.
    /// </remarks>
    /// <param name="request">
    /// A <see cref="GetConnectionDetailsRequest"/> object that contains the connection ID.
    /// </param>
    /// <returns>
    /// An ActionResult containing the connection details.
    /// </returns>
    /// <response code="200">Returns the connection details.</response>
    /// <response code="401">If the user is not authenticated.</response>
    /// <response code="403">If the user does not have access to the connection.</response>
    /// <response code="404">If the connection cannot be found.</response>
    [HttpGet]
    [EndpointSummary("Get connection details")]
    [EndpointDescription("Returns the details of a connection by its ID, including platform information and test status.")]
    [ProducesResponseType(typeof(ConnectionDetailsDto), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
    public ActionResult<ConnectionDetailsDto> GetConnectionDetails(
        [FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] GetConnectionDetailsRequest request)
    {
        // Only the ID is passed on, so anything else added to the request type is ignored here.
        // Ownership is enforced by the ConnectionDataAccess filter on this action, not by the
        // helper call. The filter reads the whole request object through the ComplexObject map, so
        // changing the request type can affect the check as well as this call.
        var connection = _connectionsHelper.GetConnectionDetails(request.ConnectionId);
        return Ok(connection);
    }

    /// <summary>
    /// Checks if a connection name already exists for the current customer and platform type.
    /// </summary>
    /// <remarks>
    /// Checks whether a connection with the specified name already exists for the authenticated customer and the given
    /// connection type. The comparison is case-insensitive.
    /// </remarks>
    /// <param name="request">
    /// A <see cref="CheckIfConnectionNameExistsRequest"/> object that contains the connection name and connection type to check.
    /// </param>
    /// <returns>
    /// An ActionResult containing a boolean indicating whether the connection name exists.
    /// </returns>
    /// <response code="200">Returns a boolean indicating whether the connection name exists.</response>
    /// <response code="401">If the user is not authenticated.</response>
    [HttpGet("check-if-connection-name-exists")]
    [EndpointSummary("Check if connection name exists")]
    [EndpointDescription("Checks whether a connection with the specified name already exists for the authenticated customer and the given connection type. The comparison is case-insensitive.")]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [AuthorizationTypeFilter(AuthorizationCheckType.None)]
    public ActionResult<bool> CheckIfConnectionNameExists([FromQuery] CheckIfConnectionNameExistsRequest request)
    {
        // AuthorizationTypeFilter is set to None because the name and type in the request identify
        // no existing resource to check access against. The customer scope comes from the
        // validator for the signed-in user, not from the request. The endpoint returns only a
        // boolean, never the matching connection. Lists a 400 response on the other query
        // endpoints but not here, so validation failures on this request are not described in the
        // OpenAPI output.
        var nameExists = _connectionNameValidator.ConnectionNameExistsForCustomerAndPlatformType(request.ConnectionName, request.ConnectionType);
        return Ok(nameExists);
    }

    /// <summary>
    /// HTTP GET request to get all connections with their project count.
    /// </summary>
    /// <remarks>
    /// Returns all connections for the authenticated customer along with the number of projects using each connection.
    /// Optionally filter by connection type (Source or Destination); if no type is provided, all connections are returned.
    /// </remarks>
    /// <param name="request">
    /// A <see cref="GetConnectionsWithProjectCountRequest"/> object containing optional ConnectionType to filter.
    /// </param>
    /// <returns>
    /// An ActionResult containing the GetConnectionsWithProjectCountResponse with all connections and their project counts:
    /// - 200 OK with the response containing list of connections with project counts.
    /// - 400 Bad Request if the request parameters are invalid.
    /// - 401 Unauthorized if the request is not authenticated.
    /// </returns>
    [EndpointSummary("Get connections and their project count")]
    [EndpointDescription("Returns all connections for the authenticated customer along with the number of projects using each connection. Optionally filter by connection type (Source or Destination); if no type is provided, all connections are returned.")]
    [HttpGet("connections-with-projects")]
    [ProducesResponseType(typeof(GetConnectionsWithProjectCountResponse), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    public ActionResult<GetConnectionsWithProjectCountResponse> GetConnectionsWithProjectCount([FromQuery] GetConnectionsWithProjectCountRequest request)
    {
        // Like GetConnections, this relies on the helper to limit results to the authenticated
        // customer. A null ConnectionType means no type filter, so every connection the customer
        // owns is returned.
        var response = _connectionsHelper.GetConnectionsWithProjectCount(request);
        return Ok(response);
    }
}
