/*
 * Fills in the shared connection service base for the online archives of a Microsoft 365 tenant,
 * on both sides of a migration. It stores the same details model as Microsoft365ConnectionService.
 * ToDetails fills only the admin, plan, cloud, EWS and Microsoft Graph fields; the SharePoint and
 * group fields are not set. GetDomain returns the tenant domain.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Common.EncryptionManager;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections.Helpers;
using ObbeNo.Domain.Connections.ParameterModels;

namespace ObbeNo.Domain.Connections;

/// <summary>
/// Keeps the customer's connections to the online archives of a Microsoft 365 tenant.
/// </summary>
public class Microsoft365OnlineArchiveConnectionService : PlatformConnectionServiceBase<Microsoft365OnlineArchiveSettingsParams, ConnectionDetailsOfficeModel>
{
    public Microsoft365OnlineArchiveConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// ExchangeOnlineArchive is the single export platform.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.ExchangeOnlineArchive];

    /// <summary>
    /// ExchangeOnlineArchive is also the single import platform.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformImport> DestinationPlatforms { get; } = [MigrationPlatformImport.ExchangeOnlineArchive];

    protected override string? GetDomain(ConnectionDetailsOfficeModel details) => details.DomainName;

    protected override ConnectionDetailsOfficeModel ToDetails(Microsoft365OnlineArchiveSettingsParams settings)
    {
        // Null settings throw ArgumentNullException.
        ArgumentNullException.ThrowIfNull(settings);

        // Null URLs, client ids, the certificate path and password, and the client secret are
        // stored as empty strings. The SharePoint fields and Office365GroupEmail keep whatever the
        // details model gives them by default.
        return new ConnectionDetailsOfficeModel
        {
            AdminName = settings.AdminUsername,
            DomainName = settings.DomainName,
            TestUserName = settings.TestUsername,
            Office365PlanOption = settings.Plan,
            AzureEnvironment = settings.CloudDeployment,
            AutoDiscoveryUrl = settings.AutodiscoveryServiceUrl ?? string.Empty,
            DirectEwsUrl = settings.DirectExchangeEwsUrl ?? string.Empty,
            MicrosoftGraphClientId = settings.ApplicationPermissionsClientId ?? string.Empty,
            MicrosoftGraphPfxCertificatePath = settings.PfxCertificatePath ?? string.Empty,
            MicrosoftGraphPfxCertificatePassword = settings.PfxCertificatePassword ?? string.Empty,
            MicrosoftGraphClientIdDelegated = settings.DelegatedPermissionsClientId ?? string.Empty,
            MicrosoftGraphClientSecret = settings.DelegatedPermissionsClientSecret ?? string.Empty
        };
    }
}
