/*
 * Supplies settings for Microsoft Graph calls: admin account, direction, domain, certificate, app
 * and delegated client ids, the delegated secret, the modern-auth flag, the Azure environment, and
 * the Graph timeout, page size and retry count.
 */
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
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
        int MicrosoftGraphTimeout { get; }
        int MicrosoftGraphPageSize { get; }
        int MicrosoftGraphRetryCount { get; }
        string ClientSecretDelegated { get; }

        AzureEnvironment AzureEnvironment { get; }
    }
}
