/*
 * Holds the settings a migration run needs: the session, the tenant and client identifiers, the
 * client secret, the redirect URI, the user and account names, the Azure environment and an
 * authentication manager. Each value sits in a private field with a plain get/set method pair and
 * no validation, so whatever is set is returned unchanged.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft;

/// <summary>
/// Nothing here checks for null, empty or conflicting values, and nothing fixes the order of setter
/// calls, so any rules about these settings must be enforced by callers.
/// </summary>
internal sealed class MigrationSettings
{
    /// <summary>
    /// Until its setter runs, each field holds the default value of its type, so a getter called
    /// first returns that default.
    /// </summary>
    private MigrationSession session;
    private string tenantId;
    private MicrosoftAuthenticationManager authManager;
    private string clientId;
    private string clientSecret;
    private string redirectUri;
    private string userName;
    private string accountName;
    private AzureEnvironment environment;

    internal MigrationSession GetSession()
    {
        return session;
    }

    internal void SetSession(MigrationSession value)
    {
        session = value;
    }

    internal string GetTenantId()
    {
        return tenantId;
    }

    internal void SetTenantId(string value)
    {
        tenantId = value;
    }

    internal MicrosoftAuthenticationManager GetAuthManager()
    {
        return authManager;
    }

    internal void SetAuthManager(MicrosoftAuthenticationManager value)
    {
        authManager = value;
    }

    internal string GetClientId()
    {
        return clientId;
    }

    internal void SetClientId(string value)
    {
        clientId = value;
    }

    internal string GetClientSecret()
    {
        return clientSecret;
    }

    internal void SetClientSecret(string value)
    {
        clientSecret = value;
    }

    internal string GetRedirectUri()
    {
        return redirectUri;
    }

    internal void SetRedirectUri(string value)
    {
        redirectUri = value;
    }

    internal string GetUserName()
    {
        return userName;
    }

    internal void SetUserName(string value)
    {
        userName = value;
    }

    internal string GetAccountName()
    {
        return accountName;
    }

    internal void SetAccountName(string value)
    {
        accountName = value;
    }

    internal AzureEnvironment GetEnvironment()
    {
        return environment;
    }

    internal void SetEnvironment(AzureEnvironment value)
    {
        environment = value;
    }
}
