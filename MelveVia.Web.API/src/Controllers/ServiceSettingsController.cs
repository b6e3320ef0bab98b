using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Common.User;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// Service settings controller
    /// </summary>
    /// <param name="serviceSettingsHelper"></param>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class ServiceSettingsController(IServiceSettingsHelper serviceSettingsHelper) : ControllerBase
    {

        /// <summary>
        /// Fails at construction rather than on the first request if dependency injection supplies
        /// no helper, so every action below can call the helper without a null check.
        /// </summary>
        private readonly IServiceSettingsHelper _serviceSettingsHelper = serviceSettingsHelper ?? throw new ArgumentNullException(nameof(serviceSettingsHelper));

        /// <summary>
        /// Gets primary service settings.
        /// </summary>
        /// <remarks>
        /// Returns configuration settings for the primary migration service,
        /// such as maximum concurrent batches, migration process limits,
        /// Redis location, and auto-upgrade behavior for secondary services.
        /// </remarks>
        /// <returns>Primary service settings.</returns>
        /// <response code="200">Primary service settings retrieved successfully.</response>
        /// <response code="401">The client is not authenticated.</response>
        /// <response code="403">The authenticated user is not an administrator.</response>
        [HttpGet("get-primary-settings")]
        [EndpointSummary("Get primary service settings")]
        [EndpointDescription("Returns configuration settings for the primary migration service, such as maximum concurrent batches, migration process limits, Redis location, and auto-upgrade behavior for secondary services.")]
        [ProducesResponseType(typeof(PrimaryServiceSettingsDto), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.Admin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult<PrimaryServiceSettingsDto> GetPrimaryServiceSettings()
        {
            // Returns the helper's object as it is. This endpoint neither maps nor filters it, so
            // any field added to PrimaryServiceSettingsDto reaches the client.
            PrimaryServiceSettingsDto result = _serviceSettingsHelper.GetPrimaryServiceSettings();
            // Ok wraps the value in a 200 response. An exception thrown by the helper skips this
            // line and goes to the pipeline's exception handling instead.
            return Ok(result);
        }

        /// <summary>
        /// Gets default secondary service settings.
        /// </summary>
        /// <remarks>
        /// Returns the default settings applied to all secondary (slave) migration services.
        /// </remarks>
        /// <returns>Default secondary service settings.</returns>
        /// <response code="200">Default secondary service settings retrieved successfully.</response>
        /// <response code="401">The client is not authenticated.</response>
        /// <response code="403">The authenticated user is not an administrator.</response>
        [HttpGet("get-default-secondary-settings")]
        [EndpointSummary("Get default secondary service settings")]
        [EndpointDescription("Returns the default settings applied to all secondary (slave) migration services. ")]
        [ProducesResponseType(typeof(SecondaryServiceSettingsDto), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.Admin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult<SecondaryServiceSettingsDto> GetDefaultSecondaryServiceSettings()
        {
            // Takes no input. These defaults are the values that per-machine settings override,
            // and that the reset endpoint falls back to.
            SecondaryServiceSettingsDto result = _serviceSettingsHelper.GetDefaultSecondaryServiceSettings();
            // Always 200 with the helper's result. No 404 path exists here, so an empty set of
            // defaults still comes back as a 200.
            return Ok(result);
        }

        /// <summary>
        /// Gets secondary service settings for a specific machine.
        /// </summary>
        /// <remarks>
        /// Returns the service settings for a specific secondary server identified by its machine name.
        /// If no individual settings exist for the specified server, returns the default secondary service settings.
        /// </remarks>
        /// <param name="request">Request containing the secondary server machine name.</param>
        /// <returns>Secondary service settings for the specified machine.</returns>
        /// <response code="200">Secondary service settings retrieved successfully.</response>
        /// <response code="400">The request is invalid or required values are missing.</response>
        /// <response code="401">The client is not authenticated.</response>
        /// <response code="403">The authenticated user is not an administrator.</response>
        [HttpGet("get-secondary-settings")]
        [EndpointSummary("Get secondary service settings")]
        [EndpointDescription("Returns the service settings for a specific secondary server identified by its machine name. If no individual settings exist for the specified server, returns the default secondary service settings.")]
        [ProducesResponseType(typeof(SecondaryServiceSettingsDto), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.Admin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult<SecondaryServiceSettingsDto> GetSecondaryServiceSettings([FromQuery] GetSecondaryServiceSettingsRequest request)
        {
            // Query-string binding always builds the request object, so request itself is not null
            // here. MachineName can still be missing unless the request type validates it. With
            // [ApiController], a failed validation returns 400 before this method runs. Per the
            // endpoint description, a machine with no individual settings gets the defaults. A 200
            // therefore does not prove an override exists.
            SecondaryServiceSettingsDto result = _serviceSettingsHelper.GetSecondaryServiceSettings(request.MachineName);
            // A 200 here cannot tell per-machine settings apart from the defaults.
            return Ok(result);
        }

        /// <summary>
        /// Updates primary service settings.
        /// </summary>
        /// <remarks>
        /// Updates the configuration settings for the primary migration service.
        /// These settings control migration execution parameters such as concurrent batch limits, Redis location,
        /// SSL certificate validation, and automatic secondary service upgrades.
        /// </remarks>
        /// <param name="request">Primary service settings to update.</param>
        /// <returns>An empty OK result.</returns>
        /// <response code="200">Primary service settings updated successfully.</response>
        /// <response code="400">The request is invalid or required values are missing.</response>
        /// <response code="401">The client is not authenticated.</response>
        /// <response code="403">The authenticated user is not an administrator.</response>
        [HttpPost("update-primary-service-settings")]
        [EndpointSummary("Update primary service settings")]
        [EndpointDescription("Updates the configuration settings for the primary migration service. These settings control migration execution parameters such as concurrent batch limits, Redis location, SSL certificate validation, and automatic secondary service upgrades.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.Admin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult UpdatePrimaryServiceSettings([FromBody] PrimaryServiceSettingsRequest request)
        {
            // With [ApiController], a missing or invalid JSON body is rejected with 400 before
            // this point, so request is non-null here. Whatever values pass binding are handed to
            // the helper unchanged. Any range checks on them are not made in this action.
            _serviceSettingsHelper.UpdatePrimaryServiceSettings(request);
            // Returns an empty 200 rather than the stored settings. A client that needs the saved
            // state must call get-primary-settings again.
            return Ok();
        }

        /// <summary>
        /// Updates default secondary service settings.
        /// </summary>
        /// <remarks>
        /// Updates the default settings applied to all secondary (slave) migration services.
        /// These settings are used by secondary services that do not have individual custom settings configured.
        /// </remarks>
        /// <param name="request">Default secondary service settings to update.</param>
        /// <returns>An empty OK result.</returns>
        /// <response code="200">Default secondary service settings updated successfully.</response>
        /// <response code="400">The request is invalid or required values are missing.</response>
        /// <response code="401">The client is not authenticated.</response>
        /// <response code="403">The authenticated user is not an administrator.</response>
        [HttpPost("update-default-secondary-service-settings")]
        [EndpointSummary("Update default secondary service settings")]
        [EndpointDescription("Updates the default settings applied to all secondary (slave) migration services. These settings are used by secondary services that do not have individual custom settings configured.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.Admin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult UpdateDefaultSecondaryServiceSettings([FromBody] DefaultSecondaryServiceSettingsRequest request)
        {
            // Changes the defaults for every secondary service that has no individual settings.
            // Machines with their own overrides keep those.
            _serviceSettingsHelper.UpdateDefaultSecondaryServiceSettings(request);
            // Empty 200. Clients re-read get-default-secondary-settings to see the result.
            return Ok();
        }

        /// <summary>
        /// Updates service settings for a specific secondary service.
        /// </summary>
        /// <remarks>
        /// Updates the settings for a specific secondary service (slave server) identified by machine name.
        /// These individual settings override the default secondary service settings for that particular machine.
        /// </remarks>
        /// <param name="request">Secondary service settings to update.</param>
        /// <returns>An empty OK result.</returns>
        /// <response code="200">Secondary service settings updated successfully.</response>
        /// <response code="400">The request is invalid or required values are missing.</response>
        /// <response code="401">The client is not authenticated.</response>
        /// <response code="403">The authenticated user is not an administrator.</response>
        [HttpPost("update-secondary-service-settings")]
        [EndpointSummary("Update secondary service settings")]
        [EndpointDescription("Updates the settings for a specific secondary service (slave server) identified by machine name. These individual settings override the default secondary service settings for that particular machine.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.Admin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult UpdateSecondaryServiceSettings([FromBody] IndividualSecondaryServiceSettingsRequest request)
        {
            // The target machine is identified inside the request body, not in the route. Which
            // machine gets updated depends entirely on what the helper reads from the request.
            _serviceSettingsHelper.UpdateSecondaryServiceSettings(request);
            // Empty 200. Clients re-read get-secondary-settings for that machine to confirm.
            return Ok();
        }

        /// <summary>
        /// Resets all individual secondary service settings.
        /// </summary>
        /// <remarks>
        /// Deletes all machine-specific secondary service settings, causing all secondary services
        /// to revert to using the default secondary settings.
        /// </remarks>
        /// <returns>An empty OK result.</returns>
        /// <response code="200">Secondary service settings reset successfully.</response>
        /// <response code="401">The client is not authenticated.</response>
        /// <response code="403">The authenticated user is not an administrator.</response>
        [HttpDelete("reset-secondary-service-settings")]
        [EndpointSummary("Reset secondary service settings")]
        [EndpointDescription("Deletes all machine-specific secondary service settings, causing all secondary services to revert to using the default secondary settings.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.Admin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult ResetIndividualSecondaryServiceSettings()
        {
            // Removes every machine's overrides at once. It takes no machine name, so a single
            // machine cannot be reset through this endpoint. Running it again is harmless in
            // effect, because after the first call only defaults remain.
            _serviceSettingsHelper.ResetIndividualSecondaryServiceSettings();
            // The response is 200 whether or not any overrides existed before the call.
            return Ok();
        }
    }
}
