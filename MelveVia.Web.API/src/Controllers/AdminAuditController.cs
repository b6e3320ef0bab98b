using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Common.User;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// Provides endpoints for managing and retrieving administrative audit log entries.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class AdminAuditController : ControllerBase
    {
        /// <summary>
        /// Every endpoint in this controller forwards straight to this helper, so filtering, paging
        /// and sorting are all decided there rather than here.
        /// </summary>
        private readonly IAdminAuditHelper auditHelper;

        public AdminAuditController(IAdminAuditHelper adminAuditHelper)
        {
            // A missing helper fails at construction time, so no action can run against a null
            // dependency and surface later as a null reference.
            auditHelper = adminAuditHelper ?? throw new ArgumentNullException(nameof(adminAuditHelper));
        }

        /// <summary>
        /// Retrieves paginated and filtered audit data for the admin panel
        /// </summary>
        /// <remarks>
        /// Returns a paginated list of audit log entries matching the provided filter criteria.
        /// Supports filtering by date range, customer, user, audit type, and IP address. Results
        /// can be sorted by any column and paginated using DisplayStart and DisplayLength.
        /// </remarks>
        /// <param name="parameters">The request containing filter criteria, pagination, and sort options</param>
        /// <returns>
        /// A <see cref="AuditDataTableResponse"/> containing paginated audit records and total count
        /// </returns>
        [HttpGet("get-audit-data")]
        [EndpointSummary("Get audit data")]
        [EndpointDescription("Returns a paginated list of audit log entries matching the provided filter criteria. Supports filtering by date range, customer, user, audit type, and IP address. Results can be sorted by any column and paginated using DisplayStart and DisplayLength.")]
        [ProducesResponseType(typeof(AuditDataTableResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.SystemAdmin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.CustomerDataAccess)]
        public ActionResult<AuditDataTableResponse> GetAuditData([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] AuditDataTableRequest parameters)
        {
            // The request arrives here only after PermissionFilter has required SystemAdmin and
            // the CustomerDataAccess check has looked into the parameters object through its
            // ComplexObject authorization map. Moving the query ahead of those filters would skip
            // that check.
            AuditDataTableResponse result = auditHelper.GetAuditData(parameters);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves initialization data for the audit log page
        /// </summary>
        /// <remarks>
        /// Returns initialization data for the audit log page, including dropdown options
        /// for customers, users, and audit types, as well as default date range filters
        /// (one month ago to today).
        /// </remarks>
        /// <returns>
        /// An <see cref="AdminAuditInitResponse"/> containing dropdown options and default date filters
        /// </returns>
        [HttpGet("get-init-data")]
        [EndpointSummary("Get init data")]
        [EndpointDescription("Returns initialization data for the audit log page, including dropdown options for customers, users, and audit types, as well as default date range filters (one month ago to today)."), ]
        [ProducesResponseType(typeof(AdminAuditInitResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.SystemAdmin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult<AdminAuditInitResponse> GetInitData()
        {
            // The only check on this call is the SystemAdmin role, because the authorization type
            // is None and the action takes no parameters for a data access check to inspect.
            AdminAuditInitResponse result = auditHelper.GetInitData();
            return Ok(result);
        }

        /// <summary>
        /// Retrieves detailed information about a specific audit entry
        /// </summary>
        /// <remarks>
        /// Returns extended details for a specific audit log entry.
        /// For Action-type entries, includes controller name, action name, and action parameters.
        /// For Error-type entries, includes error message, error callstack, and additional info if available.
        /// </remarks>
        /// <returns>
        /// A list of key-value pairs containing detailed information about the audit entry
        /// </returns>
        [HttpGet("get-audit-details")]
        [EndpointSummary("Get audit details")]
        [EndpointDescription("Returns extended details for a specific audit log entry. For Action-type entries, includes controller name, action name, and action parameters. For Error-type entries, includes error message, error callstack, and additional info if available."), ]
        [ProducesResponseType(typeof(List<KeyValuePair<string, string>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [PermissionFilter(UserRole.SystemAdmin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.AuditDetailsAccess)]
        public ActionResult<List<KeyValuePair<string, string>>> GetAuditDetailsData([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] GetAuditDetailsDataRequest request)
        {
            // Only AuditId is passed to the helper. It reaches this line after the
            // AuditDetailsAccess check has evaluated the whole request object, which is why the
            // action binds GetAuditDetailsDataRequest instead of taking a bare id.
            return Ok(auditHelper.GetAuditDetails(request.AuditId));
        }
    }
}
