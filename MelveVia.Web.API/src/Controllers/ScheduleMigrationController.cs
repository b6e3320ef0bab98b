using MelveVia.Web.API.Constants;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Controllers;

/// <summary>
/// The class-level Authorize is combined with the per-action AuthorizationTypeFilter checks. Both
/// must pass before an action runs.
/// </summary>
[Route("api/[controller]")]
[ApiController]
[Authorize]
public class ScheduleMigrationController(IScheduleMigrationHelper scheduleMigrationHelper) : ControllerBase
{
    /// <summary>
    /// The null check fails at construction with a localized message rather than later on first
    /// use. Lang.Translate runs only when the helper is missing.
    /// </summary>
    private readonly IScheduleMigrationHelper _scheduleMigrationHelper = scheduleMigrationHelper ?? throw new ArgumentNullException(Lang.Translate("VALIDATION_ERROR_MESSAGES_PROPERTY_CANNOT_BE_NULL"));

    /// <summary>
    /// Get schedule migration summary response.
    /// </summary>
    /// <param name="request"> GetScheduleMigrationRequest is a request to get the schedule migration response. </param>
    /// <returns> ScheduleMigrationResponse is a response to the request to get the schedule migration response. </returns>
    [HttpGet("{configurationId}")]
    [EndpointSummary("Get schedule migration summary")]
    [EndpointDescription(
            "Returns configuration details for the schedule migration page UI. Includes migration item count, source/destination platforms, date range filters, license status, volume cap progress, and Office co-existence status. Validates the configuration and returns any errors that would prevent scheduling. The ReadyForScheduling flag indicates whether the configuration can be scheduled.")]
    [ProducesResponseType(typeof(ScheduleMigrationResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    public async Task<ActionResult<ScheduleMigrationResponse>> GetScheduleMigration([AuthorizationMap(ParameterMap.ComplexObject)] GetScheduleMigrationRequest request)
    {
        // Both ConfigurationId and ProjectId are read from the bound request, so both
        // authorization filters above must pass before this runs. The route supplies
        // configurationId; ProjectId has to come from elsewhere in the request.
        var response = await _scheduleMigrationHelper.GetScheduleMigrationResponse(request.ConfigurationId, request.ProjectId);
        return Ok(response);
    }

    /// <summary>
    /// Schedule migration.
    /// </summary>
    /// <param name="request"> ScheduleMigrationRequest is a request to schedule migration. </param>
    /// <returns> ActionResult is a response to the request to schedule migration. </returns>
    [HttpPost("schedule-migration")]
    [EndpointSummary("Schedule migration")]
    [EndpointDescription(
            "Schedules a future migration for the specified configuration ID. Supports three scheduling modes: by specific date/time (must be 10 minutes to 31 days in the future), when another configuration's migration completes, or when another configuration reaches a specified completion percentage. ")]
    [ProducesResponseType(typeof(ActionResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [AuditTypeFilter("Audit_Schedule_Migration_Action", "Audit_Schedule_Migration_Error")]
    public async Task<ActionResult> ScheduleMigration([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] ScheduleMigrationRequest request)
    {
        // The whole request is passed to the helper, which handles the scheduling mode and time
        // window. The audit filter logs this action under the action key on success and under the
        // error key if it fails, so exceptions should be left to propagate rather than caught
        // here.
        await _scheduleMigrationHelper.ScheduleMigration(request);
        // The body is empty; success is signalled by the 200 status alone.
        return Ok();
    }

    /// <summary>
    /// Cancel scheduled migration.
    /// </summary>
    /// <param name="request"> CancelScheduleMigrationRequest is a request to cancel scheduled migration. </param>
    /// <returns> ActionResult is a response to the request to cancel scheduled migration. </returns>
    [HttpPost("cancel-schedule-migration")]
    [EndpointSummary("Cancel scheduled migration")]
    [EndpointDescription(
            "Cancels a scheduled migration for the specified configuration ID. Also cancels any dependent scheduled migrations that were configured to start when this migration completes or reaches a certain percentage.")]
    [ProducesResponseType(typeof(ActionResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    public async Task<ActionResult> CancelScheduleMigration([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] CancelScheduleMigrationRequest request)
    {
        // Only ConfigurationId is passed on. The endpoint description says dependent schedules
        // triggered by this configuration are cancelled too, so a single call can affect other
        // configurations. Unlike scheduling, this action has no audit filter.
        await _scheduleMigrationHelper.CancelScheduledMigration(request.ConfigurationId);
        return Ok();
    }
        
    /// <summary>
    /// Get project configurations for scheduled migration.
    /// </summary>
    /// <param name="request"> GetProjectConfigurationsForScheduleMigrationRequest is a request to get project configurations for scheduled migration. </param>
    /// <returns> ProjectConfigurationForScheduledMigrationResponse is a response to the request to get project configurations for scheduled migration. </returns>
    [HttpPost("get-project-configurations-for-schedule-migration")]
    [EndpointSummary("Get project configurations for schedule migration")]
    [EndpointDescription("Returns all project configurations available for use as migration schedule triggers. ")]
    [ProducesResponseType(typeof(ProjectConfigurationForScheduledMigrationResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    public ActionResult<ProjectConfigurationForScheduledMigrationResponse> GetProjectConfigurationsForScheduleMigration([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] GetProjectConfigurationsForScheduleMigrationRequest request)
    {
        // This call is synchronous, unlike the other helper calls, so this action is not async. If
        // the helper method becomes Task-returning, add async and await here.
        var response = _scheduleMigrationHelper.GetProjectConfigurationsForScheduleMigration(request.ConfigurationId);
        // The response is returned as produced by the helper, with no filtering here.
        return Ok(response);
    }
}
