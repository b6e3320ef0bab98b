using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Models.System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// System controller
    /// </summary>
    /// <param name="systemHelper"></param>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    [AllowAnonymous]
    public class SystemController(ISystemHelper systemHelper) : ControllerBase
    {
        /// <summary>
        /// Fails at construction if no ISystemHelper is registered. [AllowAnonymous] on the class
        /// bypasses authorization for both actions, so they are reachable without sign-in.
        /// IgnoreApi keeps them out of the generated OpenAPI document.
        /// </summary>
        private readonly ISystemHelper _systemHelper = systemHelper ?? throw new ArgumentNullException(nameof(systemHelper));

        /// <summary>
        /// Gets product settings.
        /// </summary>
        /// <remarks>
        /// Returns application configuration details including version,
        /// environment mode, SignalR hub URL, and feature flags such as hosted mode and O365-only mode.
        /// </remarks>
        /// <returns>Product settings.</returns>
        /// <response code="200">Product settings returned successfully.</response>
        /// <response code="500">An unexpected server error occurred.</response>
        [EndpointSummary("Get product settings")]
        [EndpointDescription("Returns application configuration details including version, environment mode, SignalR hub URL, and feature flags such as hosted mode and O365-only mode.")]
        [HttpGet("product-settings")]
        [ProducesResponseType(typeof(ProductSettingsModel), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ProductSettingsModel>> GetProductSettings()
        {
            // Passes the scheme and host exactly as this server received them. This lets the
            // helper build URLs, such as the SignalR hub URL, that match how the client reached
            // the API. Host.ToString() includes the port when one is present, for example "https"
            // with "api.example.com:8443". Behind a proxy, these are the values the proxy forwards
            // unless forwarded-header handling rewrites them. HttpContext is always set while an
            // action runs, so the null-forgiving operator only silences the compiler.
            ProductSettingsModel result = await _systemHelper.GetProductSettings(HttpContext!.Request.Scheme, HttpContext!.Request.Host.ToString());
            // No caching is applied here, so each call asks the helper again.
            return Ok(result);
        }

        /// <summary>
        /// Gets help article links.
        /// </summary>
        /// <remarks>
        /// Fetches knowledge base help article links from an external source and returns them for use in the application UI.
        /// </remarks>
        /// <returns>Help article links.</returns>
        /// <response code="200">Help links returned successfully.</response>
        /// <response code="500">An unexpected server error occurred.</response>
        [EndpointSummary("Get help articles")]
        [EndpointDescription("Fetches knowledge base help article links from an external source and returns them for use in the application UI.")]
        [HttpGet("help-links")]
        [ProducesResponseType(typeof(GetHelpLinksResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<GetHelpLinksResponse>> GetHelpLinks()
        {
            // Per the description, the links come from an external source. A failure there
            // surfaces as the documented 500 unless the helper handles it.
            GetHelpLinksResponse result = await _systemHelper.GetHelpLinks();
            // Passes the helper's response through unchanged with status 200.
            return Ok(result);
        }
    }
}
