namespace ObbeNo.Domain.License;

/// <summary>
/// What a licence allows for a migration's domain and platforms: nothing known (no licence or no
/// licence data), valid, another domain's licence, or out (the platforms are not covered, the
/// licence has expired or its users are used up).
/// </summary>
public enum LicenseStatus
{
    Undefined,
    Valid,
    WrongDomain,
    Out
}
