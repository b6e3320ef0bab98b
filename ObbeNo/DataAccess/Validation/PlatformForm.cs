namespace ObbeNo.DataAccess.Validation;

/// <summary>
/// Patterns of the platform connection forms' fields.
/// </summary>
public static class PlatformForm
{
    /// <summary>
    /// A host name (labels of letters, digits and hyphens) or a dotted IPv4 address.
    /// </summary>
    public const string HostOrIpv4AddressRegex =
        @"^((25[0-5]|2[0-4]\d|1?\d?\d)(\.(25[0-5]|2[0-4]\d|1?\d?\d)){3}|[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*)$";

    /// <summary>
    /// A user name, or an address in the form user@domain, without spaces.
    /// </summary>
    public const string AdminOrTestUsernamePattern = @"^[A-Za-z0-9._%+\-]+(@[A-Za-z0-9.\-]+)?$";
}
