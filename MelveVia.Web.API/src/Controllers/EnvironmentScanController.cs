using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// Provides endpoints for managing environment scan processes, including starting, monitoring, and retrieving
    /// scan results.
    /// </summary>
    /// <remarks>The EnvironmentScanController exposes API endpoints for initiating environment scans, checking scan
    /// status, retrieving scan data, and downloading scan reports. All endpoints require authorization. Responses
    /// conform to standard HTTP status codes and problem details for error handling.</remarks>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class EnvironmentScanController : ControllerBase
    {
        /// <summary>
        /// Every endpoint delegates to this helper. The controller itself only binds requests and
        /// applies the authorization filters, which resolve IDs from the request objects marked
        /// with AuthorizationMap.
        /// </summary>
        private readonly IEnvironmentScanHelper _envScanHelper;
        public EnvironmentScanController(IEnvironmentScanHelper envScanHelper)
        {
            // Fails fast at construction when no helper is registered, instead of throwing a
            // NullReferenceException on the first request.
            _envScanHelper = envScanHelper ?? throw new ArgumentNullException(nameof(envScanHelper));
        }

        /// <summary>
        /// Initiates an environment scan for a specified configuration.
        /// </summary>
        /// <remarks>The actual scanning process may take some time to complete; use the scan data endpoint
        /// to monitor progress and results.</remarks>
        /// <param name="request">An object containing the details of the environment scan, including the configuration ID to be scanned.
        /// Cannot be null.</param>
        [HttpPost("start-scan")]
        [Microsoft.AspNetCore.Http.EndpointSummary("Start scan")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Initiates an environment scan for the specified configuration to analyze the source platform's data volume and structure.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public async Task<IActionResult> StartScan([AuthorizationMap(ParameterMap.ComplexObject)] StartEnvironmentScanRequest request)
        {
            // The helper is awaited only until it accepts the start request, so a 200 here means
            // the scan was started, not that it finished. Callers poll get-scan-data for state and
            // results.
            await _envScanHelper.StartScan(request);
            return Ok();
        }

        /// <summary>
        /// Initiates an asynchronous request to stop an environment scan for the specified configuration.
        /// </summary>
        /// <param name="request">The request containing the configuration ID of the environment scan to stop. Cannot be null.</param>
        [HttpPost("stop-scan")]
        [Microsoft.AspNetCore.Http.EndpointSummary("Stop scan")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Stops an environment scan process.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public async Task<IActionResult> StopScan([FromBody,AuthorizationMap(ParameterMap.ComplexObject)] StopEnvironmentScanRequest request)
        {
            // Only the configuration ID is handed on, so any other member added to
            // StopEnvironmentScanRequest is ignored unless this call changes. The request is bound
            // from the body explicitly, while StartScan relies on the ApiController default
            // binding for its complex parameter.
            await _envScanHelper.StopScan(request.ConfigurationId);
            return Ok();
        }

        /// <summary>
        /// Initializes a domain-level environment scan for the specified project and connection pair.
        /// </summary>
        /// <param name="request">The request containing the project and connection identifiers for which to retrieve scan data. Cannot be null.</param>
        /// <returns>An ActionResult containing an EnvironmentScanResponse with the scan data for the specified environments.</returns>
        [HttpPost("initialize-domain-level-scan")]
        [Microsoft.AspNetCore.Http.EndpointSummary("Initialize domain level scan")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Initializes a domain-level environment scan for the specified project and connection pair. If a domain scan configuration already exists for this project and source connection, returns its scan data; otherwise, creates it. Returns comprehensive scan initialization data including scan state, supported entity types, platform details, and license information.")]
        [ProducesResponseType(typeof(Web.API.DTO.Response.EnvironmentScanResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
        public async Task<ActionResult<Web.API.DTO.Response.EnvironmentScanResponse>> InitializeDomainLevelScan([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] InitDomainEnvironmentScanRequest request)
        {
            // Both the ProjectDataAccess and ConnectionDataAccess filters must pass before this
            // runs, because the request names a project and a connection rather than a
            // configuration. The helper either returns the existing domain scan data for that pair
            // or creates it, so repeated calls are expected.
            var result = await _envScanHelper.InitializeDomainLevelScan(request);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves historical environment scan data for the specified configuration.
        /// </summary>
        /// <param name="request">The request containing the configuration ID for which to retrieve scan history data.</param>
        /// <returns>An ActionResult containing an EnvironmentScanHistoryResponse with the scan history data.</returns>
        [HttpGet("get-scan-history-data")]
        [Microsoft.AspNetCore.Http.EndpointSummary("Get scan history data")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Returns a history data of the 10 previously generated environment scans. Each history item contains the report file name, full file path location, and creation date. Reports are returned in chronological order by file creation date. ")]
        [ProducesResponseType(typeof(Web.API.DTO.Response.EnvironmentScanHistoryResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public ActionResult<Web.API.DTO.Response.EnvironmentScanHistoryResponse> GetScanHistoryData([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] GetScanHistoryDataRequest request)
        {
            // This call is synchronous, unlike most of the helper calls, so the action returns
            // ActionResult directly without awaiting. The ordering and the limit on history items
            // come from the helper, not from this controller.
            var result = _envScanHelper.GetScanHistoryData(request.ConfigurationId);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves the environment scan for a specified configuration.
        /// </summary>
        /// <param name="request">The request parameters containing the configuration ID for which to retrieve scan data. Must not be null.</param>
        /// <returns>An ActionResult containing an EnvironmentScanResponse with the scan data for the specified configuration.</returns>
        [HttpGet("get-scan-data")]
        [Microsoft.AspNetCore.Http.EndpointSummary("Get scan data")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Returns comprehensive environment scan data for the specified configuration. Includes current scan state (None, InProgress, Complete, Error, Stopped), file and mail scan reports with statistics, supported entity types and scan source options, platform details, license information, and migration items summary. ")]
        [ProducesResponseType(typeof(Web.API.DTO.Response.EnvironmentScanResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public async Task<ActionResult<Web.API.DTO.Response.EnvironmentScanResponse>> GetScanData([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] GetScanDataRequest request)
        {
            // BatchLevelScanInitialization is passed through unchanged. Its effect on the returned
            // scan data is decided entirely by the helper, so this endpoint adds no defaults of
            // its own.
            var result = await _envScanHelper.GetScanData(request.ConfigurationId, request.BatchLevelScanInitialization);
            return Ok(result);
        }

        /// <summary>
        /// Gets whether users have been selected for the scan of the specified configuration.
        /// </summary>
        [HttpGet("are-users-selected")]
        [Microsoft.AspNetCore.Http.EndpointSummary("Are users selected")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Gets a boolean value describing if users have been selected for scan. ")]
        [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public ActionResult<bool> AreUsersSelected([FromQuery, AuthorizationMap(ParameterMap.ComplexObject) ]AreUsersSelectedRequest request)
        {
            // The result is returned as a bare boolean body. Both the configuration and the scan
            // type feed the answer, so the same configuration can report different values for
            // different scan types.
            var result = _envScanHelper.AreUsersSelected(request.ConfigurationId, request.ScanType);
            return Ok(result);
        }

        /// <summary>
        /// Downloads the most recent environment scan report associated with the specified configuration.
        /// </summary>
        /// <param name="request">The request containing the configuration ID used to identify the report to download. Cannot be
        /// null.</param>
        /// <returns>An ActionResult containing the environment scan report file.</returns>
        [HttpGet("download-report")]
        [Microsoft.AspNetCore.Http.EndpointSummary("Download report")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Downloads the most recent environment scan report as a zip file for the specified configuration.")]
        [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public async Task<ActionResult> DownloadReport([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] DownloadEnvironmentScanReportRequest request)
        {
            // Passing null as the report path makes the helper serve the most recent report for
            // the configuration; download-report-by-path shares this call and passes a
            // caller-supplied path instead, so the two endpoints differ only in this argument.
            var result = await _envScanHelper.DownloadReport(request.ConfigurationId, null);
            // The helper builds the file result itself, including content type and file name, and
            // it is returned unwrapped. Wrapping it in Ok would serialize the result object
            // instead of streaming the file.
            return result;
        }

        /// <summary>
        /// Downloads a report file from the specified report path.
        /// </summary>
        /// <param name="request">The request containing the report path and configuration ID for the report to download. Must specify a valid
        /// previous report path.</param>
        /// <returns>An ActionResult containing the requested report file stream.</returns>
        [HttpGet("download-report-by-path")]
        [Microsoft.AspNetCore.Http.EndpointSummary("Download report by path")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Downloads a specific historical environment scan report using the provided file path. ")]
        [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public async Task<ActionResult> DownloadReportByPath([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] DownloadReportByPathRequest request)
        {
            // The report path comes straight from the query string. Only the configuration is
            // checked by the ConfigurationDataAccess filter here; whatever ties the path to that
            // configuration has to be done inside the helper.
            return await _envScanHelper.DownloadReport(request.ConfigurationId, request.ReportPath);
        }

        /// <summary>
        /// Retrieves detailed information about an environment scan report for the specified configuration.
        /// </summary>
        /// <param name="request">The request containing the configuration ID or report path used to identify the environment scan report.
        /// Cannot be null.</param>
        /// <returns>An ActionResult containing details about the specified environment scan report.</returns>
        [HttpGet("get-scan-info")]
        [Microsoft.AspNetCore.Http.EndpointSummary("Get environment scan report info")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Returns detailed information about an environment scan report if the report path is provided, or about the most recent report if the report path is not provided. ")]
        [ProducesResponseType(typeof(Web.API.DTO.Response.GetScanReportInfoResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public async Task<ActionResult<Web.API.DTO.Response.GetScanReportInfoResponse>> GetScanReportInfo([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] GetScanReportInfoRequest request)
        {
            // The whole request object is passed on, because the helper picks between the given
            // report path and the most recent report. That is why a 404 is possible here but not
            // on get-scan-data.
            var result = await _envScanHelper.GetScanReportInfo(request);
            return Ok(result);
        }
    }
}
