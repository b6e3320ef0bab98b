/*
 * Fills in the shared connection service base for Microsoft 365 tenants, which are listed as both
 * source and destination. ToDetails copies the admin, plan, cloud deployment, EWS, Microsoft Graph
 * and SharePoint settings into the stored details model. GetDomain returns the tenant's domain
 * name. The online-archive service builds the same details model with the SharePoint and group
 * fields left out.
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
/// Keeps the customer's connections to a Microsoft 365 tenant.
/// </summary>
public class Microsoft365ConnectionService : PlatformConnectionServiceBase<Microsoft365SettingsParams, ConnectionDetailsOfficeModel>
{
    public Microsoft365ConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// Office365 is the single export platform.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.Office365];

    /// <summary>
    /// Office365 is also the single import platform.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformImport> DestinationPlatforms { get; } = [MigrationPlatformImport.Office365];

    protected override string? GetDomain(ConnectionDetailsOfficeModel details) => details.DomainName;

    protected override ConnectionDetailsOfficeModel ToDetails(Microsoft365SettingsParams settings)
    {
        // Null settings throw ArgumentNullException before any mapping.
        ArgumentNullException.ThrowIfNull(settings);

        // Every optional URL, client id, certificate value and client secret that arrives null is
        // stored as an empty string. Plan and CloudDeployment are stored as Office365PlanOption
        // and AzureEnvironment.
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
            MicrosoftGraphClientSecret = settings.DelegatedPermissionsClientSecret ?? string.Empty,
            SharePointAdminUrl = settings.SharePointAdminUrl,
            SharePointHybrid = settings.HybridEnvironment,
            SharePointTeamSiteUrl = settings.TeamSitesUrl ?? string.Empty,
            SharePointMySitesUrl = settings.MySitesUrl ?? string.Empty,
            Office365GroupEmail = settings.TestMicrosoft365GroupEmail
        };
    }
}
