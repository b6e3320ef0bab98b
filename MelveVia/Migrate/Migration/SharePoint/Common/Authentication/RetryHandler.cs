using MelveVia.Migrate.Migration.Core;
using Microsoft.SharePoint.Client;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Authentication;

/// <summary>
/// How the context whose requests are retried signed in.
/// </summary>
public enum RetryAuthenticationType
{
    AppOnlyCertificate,
}

/// <summary>
/// What a retried request needs to sign in again: the site, the manager that signed in and the
/// application's identity.
/// </summary>
public class RetryContext
{
    public RetryAuthenticationType AuthenticationType { get; set; }

    public string SiteUrl { get; set; }

    public MicrosoftAuthenticationManager AuthenticationManager { get; set; }

    public string ClientId { get; set; }

    public string Tenant { get; set; }

    public AzureEnvironment Environment { get; set; }
}

/// <summary>
/// Ties a retry context to a client context, so that the requests of that context are retried
/// with exponential back-off and can sign in again.
/// </summary>
public static class RetryHandler
{
    public const string RetryContextKey = nameof(RetryContext);

    public static void SetupRetryContextWithExponentialBackOff(ClientContext context, RetryContext retryContext)
    {
        context.StaticObjects[RetryContextKey] = retryContext;
    }
}
