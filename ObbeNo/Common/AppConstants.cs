namespace ObbeNo.Common;

public static class AppConstants
{
    /// <summary>
    /// A scheme for tenant API keys; the web API registers no handler under it, so no request
    /// is authenticated with it.
    /// </summary>
    public const string TenantApiKeyAuthenticationScheme = "TenantApiKey";

    public const string UserAgentHeader = "User-Agent";
}
