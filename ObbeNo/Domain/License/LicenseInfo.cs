using MelveVia.Migrate.Migration.Core.LicenseV2;

namespace ObbeNo.Domain.License;

/// <summary>
/// A project's licence: its key and the domain licence data that the licence server gives for it
/// (null when the server gave none). ProjectId is empty when the project has no licence.
/// </summary>
public class LicenseInfo
{
    public Guid ProjectId { get; set; }

    public string? Key { get; set; }

    public DomainLicenseData? DomainLicense { get; set; }
}
