namespace ObbeNo.Domain.License;

/// <summary>
/// The outcome of applying a licence key to a project.
/// </summary>
public class LicenseUpdateResult
{
    public string Message { get; set; } = string.Empty;

    public LicenseInfo? LicenseInfo { get; set; }
}
