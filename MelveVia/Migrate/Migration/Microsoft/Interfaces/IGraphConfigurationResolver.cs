/*
 * A Graph-focused settings view that shares the admin, certificate, client id and authentication
 * members of IConfigurationResolver, and adds a delegated client id and secret plus a
 * Graph-specific timeout, page size and retry count.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

/// <summary>
/// Interface for resolving Microsoft Graph specific configuration from the central Configuration class
/// </summary>
public interface IGraphConfigurationResolver
{
    Configuration Configuration { get; }

    string AdminUserName { get; }
    Direction Direction { get; }
    string Domain { get; }
    string CertificatePassword { get; }
    string CertificatePath { get; }
    string ClientId { get; }
    string ClientIdDelegated { get; }
    bool IsModernAuthentication { get; }
    /// <summary>
    /// Kept apart from IConfigurationResolver.Timeout and RetryCount.
    /// </summary>
    int MicrosoftGraphTimeout { get; }
    int MicrosoftGraphPageSize { get; }
    int MicrosoftGraphRetryCount { get; }
    string ClientSecretDelegated { get; }
    AzureEnvironment AzureEnvironment { get; }
    ExchangeWSAuthenticationMethod AuthenticationMethod { get; }
}
