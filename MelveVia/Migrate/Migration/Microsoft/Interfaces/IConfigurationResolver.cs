/*
 * Read-only settings view over a migration configuration, covering SharePoint URLs, admin
 * credentials, Exchange authentication, Azure storage, timeouts and retries; every member is a
 * getter, so consumers can read these values but not change them.
 */
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public interface IConfigurationResolver
{
    string SharePointAdminUrl { get; }
    Configuration Configuration { get; }
    string AdminUserName { get; }
    string AdminPassword { get; }
    Direction Direction { get; }
    bool IsSharePointOnPremise { get; }
    ExchangeWSAuthenticationMethod AuthenticationMethod { get; }
    string Domain { get; }
    string CertificatePassword { get; }
    string CertificatePath { get; }
    string ClientId { get; }
    int Timeout { get; }
    bool IsModernAuthentication { get; }
    /// <summary>
    /// Typed as System.Net ICredentials, so it can be handed to .NET web clients that accept
    /// credentials.
    /// </summary>
    ICredentials Credentials { get; }
    int RetryCount { get; }
    string SharePointMyUrl { get; }
    string SharePointUrl { get; }
    bool IsSharePointMigrationApi { get; }
    string AzureAccountKey { get; }
    string AzureAccountName { get; }
    SharePointMigrationApiStorage MigrationApiAzureStorage { get; }
    AzureEnvironment AzureEnvironment { get; }
}
