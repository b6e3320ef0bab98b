/*
 * Handles license lookups and changes by forwarding each request to the license helper and
 * wrapping its result in a 200 response. The two project actions use AuthorizationTypeFilter with
 * ProjectDataAccess and take the project from their request object, while the key check is not
 * tied to a project and is audited instead. The controller keeps only the helper reference, so its
 * actions share no state between requests.
 */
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
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class LicenseController : ControllerBase
    {
        private readonly ILicenseHelper _licenseHelper;

        public LicenseController(ILicenseHelper licenseHelper)
        {
            _licenseHelper = licenseHelper ?? throw new ArgumentNullException(Resources.Exception_Argument_Null___, nameof(licenseHelper));
        }

        [HttpGet("get-license-by-project")]
        [EndpointSummary("Get license by project")]
        [EndpointDescription("Returns license information for the specified project, including license status, usage counts, domain information, and platform-specific expiry details.")]

        [ProducesResponseType(typeof(LicenseInfoResponse), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
        public ActionResult<LicenseInfoResponse> GetLicenseByProject([FromQuery, AuthorizationMap(ParameterMap.ComplexObject)] GetLicenseByProjectRequest request)
        {
            var result = _licenseHelper.GetLicense(request.ProjectId);

            return Ok(result);
        }

        [HttpPost("check-license")]
        [EndpointSummary("Check license")]
        [EndpointDescription("Validates a license key against a specified domain and destination platform. Returns license status, usage counts, and platform-specific expiry details. ")]
        [ProducesResponseType(typeof(LicenseInfoResponse), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [AuditTypeFilter("Audit_Checking_License_Action", "Audit_Checking_License_Error")]
        public ActionResult<LicenseInfoResponse> CheckLicense(LicenseCheckRequest request)
        {
            var isValid = _licenseHelper.CheckLicense(request);

            return Ok(isValid);
        }

        [HttpPost("update-project-license")]
        [EndpointSummary("Update project license")]
        [EndpointDescription("Applies a new license key to the specified project and returns the updated license information.")]

        [ProducesResponseType(typeof(LicenseUpdateResponse), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
        [AuditTypeFilter("Audit_Update_License_Action", "Audit_Update_Configuration_License_Error")]
        public ActionResult<LicenseUpdateResponse> UpdateProjectLicense([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] ProjectLicenseUpdateRequest request)
        {
            // The whole request, holding both key and project, is passed on, and the helper
            // applies the key and returns the updated license data.
            var result = _licenseHelper.UpdateProjectLicense(request);

            return Ok(result);
        }
    }
}
