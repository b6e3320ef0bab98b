/*
 * Drives migration readiness scans per configuration: reading a scan's state, starting and
 * stopping it, downloading its results file and checking whether another configuration's scan is
 * running. Each action passes the ConfigurationId from its request object to the readiness helper.
 * Every action is gated by a ConfigurationDataAccess check that reads that request object. State
 * is returned as the gRPC common model named by the alias at the top, and scan state itself lives
 * behind IMigrationReadinessHelper.
 */
using MigrationReadinessScanState = MelveVia.Grpc.Common.Models.MigrationReadinessScanState;

using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using ObbeNo.Localization;

using System;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// Class-level [Authorize] requires an authenticated caller for every action before the
    /// per-action filters run.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class MigrationReadinessController : ControllerBase
    {
        private readonly IMigrationReadinessHelper _migrationReadinessHelper;

        public MigrationReadinessController(IMigrationReadinessHelper migrationReadinessHelper)
        {
            _migrationReadinessHelper = migrationReadinessHelper ?? throw new ArgumentNullException(Resources.Exception_Argument_Null___, nameof(migrationReadinessHelper));
        }

        [HttpGet("get-state")]
        [EndpointSummary("Get current scan state")]
        [EndpointDescription("Returns the current migration readiness scan state for the specified configuration, including status, last run date, and whether results are available. Set includeTests to true to retrieve detailed test results.")]

        [ProducesResponseType(typeof(MigrationReadinessScanState), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public ActionResult<MigrationReadinessScanState> State([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] StateRequest request)
        {
            // The helper's state object converts implicitly to
            // ActionResult<MigrationReadinessScanState>, and IncludeTests is passed through to
            // decide whether detailed test results are included.
            return _migrationReadinessHelper.GetState(request.ConfigurationId, request.IncludeTests);
        }

        [HttpPost("start-scan")]
        [EndpointSummary("Start readiness scan")]
        [EndpointDescription("Starts a migration readiness scan for the provided configuration ID. Returns a conflict error if a scan is already running for this configuration.")]

        [ProducesResponseType(204)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [AuditTypeFilter("Audit_Migration_Readiness_Start_Action")]
        public ActionResult Start([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] StartReadinessScanRequest request)
        {
            _migrationReadinessHelper.StartScan(request.ConfigurationId);
            return NoContent();
        }

        [HttpPost("stop-scan")]
        [EndpointSummary("Stop readiness scan")]
        [EndpointDescription("Stops the currently running migration readiness scan for the provided configuration ID.")]

        [ProducesResponseType(204)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [AuditTypeFilter("Audit_Migration_Readiness_Cancel_Action")]
        public ActionResult Stop([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] StopReadinessScanRequest request)
        {
            // Stop declares no 409, so the outcome when no scan is running is left to StopScan.
            _migrationReadinessHelper.StopScan(request.ConfigurationId);
            return NoContent();
        }

        [HttpGet("get-results")]
        [EndpointSummary("Get scan results for configuration")]
        [EndpointDescription("Downloads the migration readiness scan results file for the specified configuration ID.")]

        [ProducesResponseType(typeof(FileStreamResult), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [IgnoreAntiforgeryToken]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public FileStreamResult Results([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] ResultsRequest request)
        {
            return _migrationReadinessHelper.GetResult(request.ConfigurationId);
        }

        [HttpGet("check-other-running")]
        [EndpointSummary("Check if another scan is running")]
        [EndpointDescription("Checks if any migration readiness scan is currently running for a different configuration. Used to prevent concurrent scans across multiple configurations.")]

        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [IgnoreAntiforgeryToken]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public ActionResult<bool> IsOtherRunning([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] IsOtherRunningRequest request)
        {
            // The current ConfigurationId is passed so the helper can leave it out, and true means
            // a scan is running for some other configuration, which a caller can check before
            // calling start-scan.
            var result = _migrationReadinessHelper.IsOtherScanRunning(request.ConfigurationId);
            return Ok(result);
        }
    }
}
