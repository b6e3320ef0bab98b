/*
 * Exposes archived migration records under api/Archive: listing them for a configuration, editing
 * a label, deleting one, downloading its report, and reading report info and archived statistics.
 * Each action is a thin pass-through to the injected archive helper, which does all lookup and
 * persistence, while the controller only binds the request and wraps the result. Access rules are
 * declared by attributes. Every action carries the configuration-data check, every action except
 * the listing also carries the archive-data check, and only the two mutating actions carry audit
 * attributes. The controller keeps no state beyond the helper reference.
 */
using System;
using System.Collections.Generic;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// Authorize at class level makes every action require an authenticated user. The [controller]
    /// token resolves to "Archive", so each action's template is appended to api/Archive.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class ArchiveController : ControllerBase
    {
        /// <summary>
        /// Assigned once in the constructor and shared by all six actions.
        /// </summary>
        private readonly IArchiveHelper _archiveHelper;

        /// <summary>
        /// Throws on a null helper so a misconfigured container fails at construction rather than
        /// inside an action.
        /// </summary>
        public ArchiveController(IArchiveHelper archiveHelper)
        {
            _archiveHelper =
                archiveHelper ?? throw new ArgumentNullException(Messages.ArchiveControllerNullMessage);
        }

        /// <summary>
        /// Unlike every other action here, this one has no archive-level check. Only the
        /// ConfigurationId of the query-bound request reaches the helper, and any other properties
        /// the request has are ignored by this method.
        /// </summary>
        [HttpGet("get-archive-items")]
        [EndpointSummary("Get archive items")]
        [EndpointDescription("Returns all archived migration records for the specified configuration, sorted by start date (newest first).")]
        [ProducesResponseType(typeof(List<ArchiveDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public ActionResult<List<ArchiveDto>> GetArchiveItems([AuthorizationMap(ParameterMap.ComplexObject), FromQuery]GetArchiveItemsRequest request)
        {
            // The controller does not sort or filter. The list, including its newest-first order,
            // comes from the helper unchanged.
            var response = _archiveHelper.GetArchiveItems(request.ConfigurationId);

            return Ok(response);
        }

        /// <summary>
        /// The body is bound from JSON and passed whole to the helper. Whether a null or empty
        /// label clears the value is therefore decided there, not here. This action and
        /// DeleteArchive are the only ones in the controller with an audit attribute.
        /// </summary>
        [HttpPost("edit-label")]
        [EndpointSummary("Edit label")]
        [EndpointDescription("Updates the user-defined label for the specified archive. Passing an empty or null LabelValue clears the existing label.")]
        [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ArchiveDataAccess)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [AuditTypeFilter("Audit_Edit_Archive_Label_Action", "Audit_Edit_Archive_Label_Error")]
        public ActionResult<bool> EditLabel([AuthorizationMap(ParameterMap.ComplexObject), FromBody]EditArchiveLabelRequest request)
        {
            // The helper's boolean is sent in a 200 even when it is false. A caller must read the
            // body, not the status code, to know whether the edit took effect.
            var result = _archiveHelper.EditLabel(request);

            return Ok(result);
        }

        /// <summary>
        /// A DELETE whose identifiers come from the query string rather than a body. It carries the
        /// same two authorization checks and the same kind of audit attribute pair as EditLabel.
        /// </summary>
        [HttpDelete("delete-archive")]
        [EndpointSummary("Delete archive")]
        [EndpointDescription("Permanently deletes an archived migration record and its associated report for the specified configuration.")]
        [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ArchiveDataAccess)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [AuditTypeFilter("Audit_Delete_Archive_Action", "Audit_Delete_Archive_Error")]
        public ActionResult<bool> DeleteArchive([AuthorizationMap(ParameterMap.ComplexObject), FromQuery]DeleteArchiveRequest request)
        {
            // As with EditLabel, a false result still produces status 200.
            var result = _archiveHelper.DeleteArchive(request);

            return Ok(result);
        }

        /// <summary>
        /// The 200 response declares no type because the body is whatever file result the helper
        /// produces.
        /// </summary>
        [HttpGet("download-report")]
        [EndpointSummary("Download report")]
        [EndpointDescription("Downloads the migration report for a completed migration as a ZIP file. The report must have been previously generated and archived for the specified configuration and archive ID.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ArchiveDataAccess)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public ActionResult DownloadReport([AuthorizationMap(ParameterMap.ComplexObject), FromQuery] ArchiveRequest request)
        {
            // The helper's ActionResult is returned directly, not wrapped in Ok. The helper alone
            // therefore chooses the status code and body, including the 404 this action documents.
            return _archiveHelper.DownloadReport(request);
        }

        /// <summary>
        /// Read-only and carries no audit attribute. It has the same pair of authorization checks
        /// as the other archive-specific actions.
        /// </summary>
        [HttpGet("get-archive-report-info")]
        [EndpointSummary("Get archive report info")]
        [EndpointDescription("Returns detailed information about the archive report ZIP file.")]
        [ProducesResponseType(typeof(GetArchiveReportInfoResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ArchiveDataAccess)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public ActionResult<GetArchiveReportInfoResponse> GetArchiveReportInfo([AuthorizationMap(ParameterMap.ComplexObject), FromQuery] GetArchiveReportInfoRequest request)
        {
            // The helper's response object is wrapped in a 200 without inspection.
            var response = _archiveHelper.GetArchiveReportInfo(request);
            return Ok(response);
        }

        /// <summary>
        /// This is the only action in this controller marked to extract the ConfigurationId for the
        /// user-info provider. Filtering, paging, sorting and search terms all arrive in the
        /// query-bound request.
        /// </summary>
        [HttpGet("archive-statistics")]
        [EndpointSummary("Get archived statistics")]
        [EndpointDescription("Returns statistics from a previously archived migration for the specified configuration and archive ID. Supports filtering by migration item states, pagination, sorting, and text search. The response includes the source and destination platforms, aggregate migration totals, and per-user migration item statistics.")]
        [ProducesResponseType(typeof(GetArchivedStatisticsResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ArchiveDataAccess)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
        public ActionResult<GetArchivedStatisticsResponse> GetArchivedStatistics([AuthorizationMap(ParameterMap.ComplexObject), FromQuery] GetArchivedStatisticsRequest request)
        {
            // The whole request, not just its identifiers, goes to the helper, so the paging, sort
            // and filter fields are applied there.
            var response = _archiveHelper.GetArchivedStatistics(request);
            return Ok(response);
        }
    }
}
