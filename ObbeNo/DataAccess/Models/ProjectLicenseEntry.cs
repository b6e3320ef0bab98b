namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The licence key a project is migrated under.
/// </summary>
public class ProjectLicenseEntry
{
    public Guid ProjectId { get; set; }

    public string LicenseKey { get; set; }
}
