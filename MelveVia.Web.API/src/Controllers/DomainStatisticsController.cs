/*
 * Exposes seven authenticated HTTP endpoints under api/DomainStatistics that cover a project's
 * migration statistics: a time estimate, per-user and detailed per-user statistics, three file
 * downloads and an overall statistics view. Every action is a thin pass-through. It binds one
 * request object, applies a project-data-access authorization check that reads that object, and
 * forwards it to the injected IDomainStatisticsHelper. The only state the actions share is the
 * helper reference, so they can be called in any order. Failures such as a missing project come
 * from the helper, and the ProducesResponseType attributes declare them as ProblemDetails
 * responses for API documentation.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Controllers;

[Route("api/[controller]")]
[ApiController]
[Authorize]
public class DomainStatisticsController :ControllerBase
{
    private readonly IDomainStatisticsHelper _domainStatisticsHelper;

    public DomainStatisticsController(
        IDomainStatisticsHelper domainStatisticsHelper
    )
    {
        // The null guard makes a missing dependency registration fail at construction instead of
        // during a request.
        _domainStatisticsHelper =domainStatisticsHelper?? throw new ArgumentNullException(nameof(domainStatisticsHelper));
    }

    /// <summary>
    /// Unlike the other actions, this one is a POST that binds its request from the JSON body and
    /// declares a 409 response. It is also the only action with an audit filter, which is given one
    /// message key for the action and another for the error case.
    /// </summary>
    [EndpointSummary("Calculate migration time estimate")]
    [EndpointDescription("Calculates an estimated time to complete the migration based on the provided total data size and the average migration speed observed so far. Requires a migration to have been started to obtain performance statistics.")]
    [HttpPost("calculate-migration-time-estimate")]
    [ProducesResponseType<CalculateMigrationTimeEstimateResponse>(200)]
    [ProducesResponseType<ProblemDetails>(400)]
    [ProducesResponseType<ProblemDetails>(401)]
    [ProducesResponseType<ProblemDetails>(403)]
    [ProducesResponseType<ProblemDetails>(404)]
    [ProducesResponseType<ProblemDetails>(409)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    [AuditTypeFilter("Audit_Calculate_Migration_Time_Estimate_Action", "Audit_Calculate_Migration_Time_Estimate_Error")]
    public CalculateMigrationTimeEstimateResponse CalculateMigrationTimeEstimate([FromBody][AuthorizationMap(ParameterMap.ComplexObject)] CalculateMigrationTimeEstimateRequest request)
    {
        // The helper's response object is returned directly, so ASP.NET Core serializes it with a
        // 200 status and no Ok wrapper is needed.
        return _domainStatisticsHelper.CalculateMigrationTimeEstimate(request);
    }
    
    /// <summary>
    /// The request fields arrive as query-string parameters. The authorization filter is told
    /// through ParameterMap.ComplexObject to treat the whole bound request as the thing to check.
    /// </summary>
    [EndpointSummary("Get user domain statistics")]
    [EndpointDescription("Returns paginated migration statistics aggregated per user for the specified project. Supports filtering by user ID and sorting by column.")]
    [HttpGet("user-domain-statistics")]
    [ProducesResponseType<GetUserDomainStatisticsResponse>(200)]
    [ProducesResponseType<ProblemDetails>(400)]
    [ProducesResponseType<ProblemDetails>(401)]
    [ProducesResponseType<ProblemDetails>(403)]
    [ProducesResponseType<ProblemDetails>(404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    public GetUserDomainStatisticsResponse GetUserDomainStatistics([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] GetUserDomainStatisticsRequest request)
    {
        // Paging, filtering and sorting values travel inside the request object, and this action
        // applies none of them itself.
        return _domainStatisticsHelper.GetUserDomainStatistics(request);
    }

    [EndpointSummary("Get detailed user domain statistics")]
    [EndpointDescription("Returns migration statistics for a specific user within a project, broken down by item type (e.g., Mail, Document, Contact). Includes size in bytes and item count for each type. Item types with no data are included with zero values.")]
    [HttpGet("user-detailed-domain-statistics")]
    [ProducesResponseType<GetDetailedUserDomainStatisticsResponse>(200)]
    [ProducesResponseType<ProblemDetails>(400)]
    [ProducesResponseType<ProblemDetails>(401)]
    [ProducesResponseType<ProblemDetails>(403)]
    [ProducesResponseType<ProblemDetails>(404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    public GetDetailedUserDomainStatisticsResponse GetDetailedUserDomainStatistics([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] GetDetailedUserDomainStatisticsRequest request)
    {
        // The request goes to the helper untouched, so any rule about which user or project is
        // valid is enforced there or by the authorization filter.
        return _domainStatisticsHelper.GetDetailedUserDomainStatistics(request);
    }
    
    /// <summary>
    /// The return type is IResult rather than a typed response so that the helper's result can
    /// supply the file content and its metadata. The 200 response is documented as a
    /// FileContentResult.
    /// </summary>
    [EndpointSummary("Download domain statistics report")]
    [EndpointDescription("Downloads a CSV report of domain statistics for the specified project. If UserId is provided, returns detailed per-item-type statistics for that user; otherwise, returns aggregated statistics for all users in the project.")]
    [HttpGet("download-domain-statistics-report")]
    [ProducesResponseType<FileContentResult>(200)]
    [ProducesResponseType<ProblemDetails>(400)]
    [ProducesResponseType<ProblemDetails>(401)]
    [ProducesResponseType<ProblemDetails>(403)]
    [ProducesResponseType<ProblemDetails>(404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    public IResult DownloadDomainStatisticsReport([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] DownloadDomainStatisticsReportRequest request)
    {
        // The controller does not branch on the request; any choice between report shapes happens
        // inside the helper.
        return _domainStatisticsHelper.DownloadDomainStatisticsReport(request);
    }
    
    [EndpointSummary("Download statistics report")]
    [EndpointDescription("Downloads a CSV report containing migration statistics for the specified project. The report includes a migration summary (users, success rate, speed, running time), a data summary (size breakdown by item type), and an items summary (count by item type).")]
    [HttpGet("download-statistics-report")]
    [ProducesResponseType<FileContentResult>(200)]
    [ProducesResponseType<ProblemDetails>(400)]
    [ProducesResponseType<ProblemDetails>(401)]
    [ProducesResponseType<ProblemDetails>(403)]
    [ProducesResponseType<ProblemDetails>(404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    public IResult DownloadStatisticsReport([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] DownloadStatisticsReportRequest request)
    {
        // As with the other downloads, the helper's IResult is returned as is, so its status code
        // and headers reach the client unchanged.
        return _domainStatisticsHelper.DownloadStatisticsReport(request);
    }
    
    [EndpointSummary("Download project level report")]
    [EndpointDescription("Downloads a CSV report containing detailed migration statistics for all users in the specified project. The report includes batch and configuration details, source and destination platforms, migration timings, and per-item-type success/failure counts for emails, documents, contacts, appointments, tasks, and other migrated items.")]
    [HttpGet("download-project-level-report")]
    [ProducesResponseType<FileContentResult>(200)]
    [ProducesResponseType<ProblemDetails>(400)]
    [ProducesResponseType<ProblemDetails>(401)]
    [ProducesResponseType<ProblemDetails>(403)]
    [ProducesResponseType<ProblemDetails>(404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    public IResult DownloadProjectLevelReport([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] DownloadProjectLevelReportRequest request)
    {
        // A project-level report uses the same project-data-access check as the per-user actions;
        // no separate permission type is requested for it.
        return _domainStatisticsHelper.DownloadProjectLevelReport(request);
    }
    
    [EndpointSummary("Get domain statistics")]
    [EndpointDescription("Returns comprehensive migration statistics for the specified project, including total items migrated, data volume, average migration speed, item counts broken down by type (Mail, Document, etc.), cumulative and rate-based performance statistics over time, and portal statistics from the license.")]
    [HttpGet("domain-statistics")]
    [ProducesResponseType<GetDomainStatisticsResponse>(200)]
    [ProducesResponseType<ProblemDetails>(400)]
    [ProducesResponseType<ProblemDetails>(401)]
    [ProducesResponseType<ProblemDetails>(403)]
    [ProducesResponseType<ProblemDetails>(404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    public ActionResult<GetDomainStatisticsResponse> GetDomainStatistics([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] GetDomainStatisticsRequest request)
    {
        // This is the only statistics action that wraps the helper's result in Ok and returns an
        // ActionResult. The client still receives a 200 with the serialized response, the same
        // outcome as the actions that return their result directly.
        return Ok(_domainStatisticsHelper.GetDomainStatistics(request));
    }
}
