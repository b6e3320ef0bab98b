namespace ObbeNo.Common;

public static class AppConstants
{
    /// <summary>
    /// The scheme of the tokens that carry no portal user: the migration service's own (the web
    /// API's "ServiceAuth" scheme, which api/Command takes). The user-info middleware lets them
    /// through without a user.
    /// </summary>
    public const string TenantApiKeyAuthenticationScheme = "ServiceAuth";

    public const string UserAgentHeader = "User-Agent";
}
