/*
 * Exposes HTTP endpoints that read, copy, download and export a migration configuration. Each
 * action binds one request object and hands it, or just its ConfigurationId, to the injected
 * IConfigurationHelper, which does the work. The controller holds no state besides that helper
 * reference, so the actions are independent and need no call order. All four actions carry the
 * same ConfigurationDataAccess authorization filter and map their whole request object for that
 * check. The class-level Authorize attribute applies on top of those per-action filters.
 */
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without its Controller suffix, so every
    /// action here lives under api/Configuration followed by its own template.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class ConfigurationController : ControllerBase
    {
        private readonly IConfigurationHelper _configurationHelper;

        public ConfigurationController(IConfigurationHelper configurationHelper)
        {
            // Throwing here makes a missing dependency registration fail when the controller is
            // built, rather than as a null reference inside an action.
            _configurationHelper = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));
        }

        [HttpGet("get-batch-config-info")]
        [ProducesResponseType(typeof(BatchConfigurationInfoResponse), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [Microsoft.AspNetCore.Http.EndpointSummary("Get configuration information")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Returns detailed information about a configuration, including its name, parent project, source and destination connection details, current migration state, and feature flags.")]
        public async Task<ActionResult<BatchConfigurationInfoResponse>> GetBatchConfigInfo([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] GetBatchConfigInfoRequest request)
        {
            // Only ConfigurationId reaches the helper, so other query values on the request object
            // do not change the data returned.
            var data = await _configurationHelper.GetBatchConfigInfo(request.ConfigurationId);
            return Ok(data);
        }

        [HttpPost("copy-configuration")]
        [ProducesResponseType(typeof(Guid), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [AuditTypeFilter("Audit_Copy_Configuration_Action")]
        [Microsoft.AspNetCore.Http.EndpointSummary("Copy project configuration")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Creates a copy of the specified configuration with a new name. Optionally copies migration items and applies tags to the new configuration. Configuration files associated with the original are also copied to the new configuration.")]
        public async Task<ActionResult<Guid>> CopyProjectConfiguration([FromBody][AuthorizationMap(ParameterMap.ComplexObject)] CopyConfigurationRequest request)
        {
            // The whole request object is forwarded, and the Guid the helper reports for the new
            // configuration is returned unchanged as the 200 body.
            var id = await _configurationHelper.CopyProjectConfiguration(request);
            return Ok(id);
        }

        /// <summary>
        /// IgnoreAntiforgeryToken exempts this GET from any antiforgery validation the application
        /// applies, so a plain link or browser navigation can fetch the file.
        /// </summary>
        [HttpGet("download-configuration")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [IgnoreAntiforgeryToken]
        [Microsoft.AspNetCore.Http.EndpointSummary("Download configuration")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Downloads the configuration. When WithUsers is false, returns an XML file containing the configuration settings. When WithUsers is true, returns a ZIP archive containing both the configuration XML and a CSV file with exported migration items.")]
        public ActionResult DownloadConfiguration([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] DownloadConfigurationRequest request)
        {
            // This action is synchronous and the helper builds the ActionResult itself, so the
            // status, content type and file shape all come from the helper and not from this
            // action.
            return _configurationHelper.DownloadConfiguration(request);
        }

        [HttpGet("export-items")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [Microsoft.AspNetCore.Http.EndpointSummary("Export migration items")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Exports the migration items (users and resources) for the specified configuration as a CSV file.")]
        public ActionResult ExportMigrationItems([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] ExportMigrationItemsRequest request)
        {
            // As in GetBatchConfigInfo, only ConfigurationId is forwarded; DownloadMigrationItems
            // returns the finished ActionResult, so this action adds no wrapping.
            return _configurationHelper.DownloadMigrationItems(request.ConfigurationId);
        }
    }
}
