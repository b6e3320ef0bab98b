/*
 * Exposes read-only settings for a SharePoint connection: admin, personal-site and site URLs, the
 * admin account, migration direction, authentication settings (method, modern-auth flag, domain,
 * client id, certificate, credentials), timeout and retry count, and the Azure account and
 * environment used on the SharePoint Migration API path.
 */
using System.Net;

using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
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
        /// Typed as System.Net.ICredentials, so it can go straight to web requests that accept
        /// network credentials.
        /// </summary>
        ICredentials Credentials { get; }
        int RetryCount { get; }
        string SharePointMyUrl { get; }
        string SharePointUrl { get; }
        bool IsSharePointMigrationApi { get; }
        bool CheckIsSharePointTestShouldRun { get; }
        string AzureAccountKey { get; }
        string AzureAccountName { get; }
        Common.SharePointMigrationApiStorage MigrationApiAzureStorage { get; }
        AzureEnvironment AzureEnvironment { get; }
        
    }
}
