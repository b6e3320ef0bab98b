namespace ObbeNo.Domain.License;

/// <summary>
/// A licence's status for one migration, with the message the portal shows.
/// </summary>
public class LicenseValidationResult
{
    public LicenseStatus Status { get; set; }

    public string Message { get; set; } = string.Empty;
}
