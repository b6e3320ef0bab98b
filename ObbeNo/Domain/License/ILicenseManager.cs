using MelveVia.Grpc.Common.Models;

namespace ObbeNo.Domain.License;

/// <summary>
/// Reads and applies the projects' licences; the licence data comes from the licence server.
/// </summary>
public interface ILicenseManager
{
    /// <summary>
    /// The project's licence. With <paramref name="refresh"/> the licence server is asked again
    /// rather than the data it gave earlier being reused.
    /// </summary>
    ActionResult<LicenseInfo> GetLicenseInfo(Guid projectId, bool refresh = true);

    /// <summary>
    /// The licence data the licence server gives for a key; fails when it gives none.
    /// </summary>
    ActionResult<LicenseInfo> CheckLicense(string key);

    /// <summary>
    /// Applies a key to a project once the licence server has given its data.
    /// </summary>
    LicenseUpdateResult UpdateLicense(Guid projectId, string key);
}
