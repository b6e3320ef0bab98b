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
/// Every action needs a signed-in user. The per-action AuthorizationTypeFilter adds a data-access
/// check on top of that, and only Start asks for one beyond None.
/// </summary>
[Authorize]
[Route("api/[controller]")]
[ApiController]
public class TestConnectionController : ControllerBase
{
  /// <summary>
  /// Each action only forwards to this helper, so validation and errors beyond model binding come
  /// from the helper or the filters.
  /// </summary>
  private readonly ITestConnectionHelper _helper;

  public TestConnectionController(ITestConnectionHelper testConnectionHelper)
  {
    // Failing here makes a missing registration surface when the controller is built, not as a
    // null reference on the first request.
    _helper = testConnectionHelper ?? throw new ArgumentNullException(nameof(testConnectionHelper));
  }

  /// <summary>
  /// Start test connection by platform connection ID
  /// </summary>
  /// <remarks>
  /// Starts a connection test for the specified platform connection. Returns a test ID that can be used to poll for progress or stop the test.
  /// </remarks>
  [HttpPost("start")]
  [EndpointSummary("Start test connection by platform connection ID")]
  [EndpointDescription("Starts a connection test for the specified platform connection. Returns a test ID that can be used to poll for progress or stop the test.")]
  [ProducesResponseType(typeof(StartTestConnectionResponse), StatusCodes.Status200OK)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
  [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
  [AuditTypeFilter("Audit_Start_Test_Connection_Action", "Audit_Start_Test_Connection_Error_Action")]
  public async Task<ActionResult<StartTestConnectionResponse>> Start([AuthorizationMap(ParameterMap.ComplexObject)] StartTestConnectionRequest request)
  {
    // AuthorizationMap marks the whole request object as the input that ConnectionDataAccess
    // checks. Renaming or moving the connection ID inside the request can change what gets
    // authorized.
    var response = await _helper.Start(request);
    // The test ID in the response is the only handle that Stop and Get accept.
    return Ok(response);
  }

  /// <summary>
  /// Stop test connection by test Id
  /// </summary>
  /// <remarks>
  /// Stops a running connection test identified by the test ID returned from the start endpoint.
  /// </remarks>
  [HttpPost("stop")]
  [EndpointSummary("Stop test connection by test Id")]
  [EndpointDescription("Stops a running connection test identified by the test ID returned from the start endpoint.")]
  [ProducesResponseType(StatusCodes.Status200OK)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
  [AuthorizationTypeFilter(AuthorizationCheckType.None)]
  [AuditTypeFilter("Audit_Stop_Test_Connection_Action", "Audit_Stop_Test_Connection_Error_Action")]
  public async Task<IActionResult> Stop(StopTestConnectionRequest request)
  {
    // Stop does no connection-data check and returns no body, so a caller learns nothing beyond
    // success or a ProblemDetails error.
    await _helper.Stop(request);
    return Ok();
  }

  /// <summary>
  /// Get test results by test ID
  /// </summary>
  /// <remarks>
  /// Returns the current progress and results of a connection test. Poll this endpoint to track test progress until Completed is true.
  /// If TestNotFound is true, the test ID is invalid or has expired.
  /// </remarks>
  [HttpGet("{testId}")]
  [EndpointSummary("Get test results by test ID")]
  [EndpointDescription("Returns the current progress and results of a connection test. Poll this endpoint to track test progress until Completed is true. If TestNotFound is true, the test ID is invalid or has expired.")]
  [ProducesResponseType(typeof(ConnectionTestResultResponse), StatusCodes.Status200OK)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
  [AuthorizationTypeFilter(AuthorizationCheckType.None)]
  public async Task<ActionResult<ConnectionTestResultResponse>> Get(GetTestConnectionResultRequest request)
  {
    // Only TestId is passed on. An unknown or expired ID is reported through TestNotFound in a 200
    // response, not as a 404, so polling clients must check that flag.
    var response = await _helper.GetProgress(request.TestId);
    return Ok(response);
  }
}
