/*
 * License reads, checks and project license updates.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using System;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface ILicenseHelper
    {
        LicenseInfoResponse GetLicense(Guid projectId);
        LicenseInfoResponse CheckLicense(LicenseCheckRequest request);
        LicenseUpdateResponse UpdateProjectLicense(ProjectLicenseUpdateRequest request);
        /// <summary>
        /// Returns a bool and, through the out parameter, reports whether the license is a trial.
        /// </summary>
        bool EnvironmentScanLicenseCheck(Guid projectId, Guid configurationId, out bool isTrial);
    }
}
