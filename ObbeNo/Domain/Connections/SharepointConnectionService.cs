/*
 * Describes on-premises SharePoint connections to the shared connection base class. Three source
 * platforms are listed, one per supported version, and SelectPlatform picks among them by the
 * version stored in the details. The SharePoint domain name serves as the connection's domain.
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
/// Keeps the customer's connections to an on-premises SharePoint farm.
/// </summary>
public class SharepointConnectionService : PlatformConnectionServiceBase<SharepointSettingsParams, ConnectionDetailsSharePointModel>
{
    public SharepointConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// Order matters here: SelectPlatform indexes this list by the numeric value of the selected
    /// version, so 2013, 2016 and 2019 must stay at positions 0, 1 and 2.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.SharePoint2013, MigrationPlatformExport.SharePoint2016, MigrationPlatformExport.SharePoint2019];

    protected override string? GetDomain(ConnectionDetailsSharePointModel details) => details.SharePointOnPremiseDomainName;

    /// <summary>
    /// The SharePoint platform of the selected version.
    /// </summary>
    protected override int SelectPlatform(PlatformConnectionType connectionType, ConnectionDetailsSharePointModel details)
    {
        // For example, a SelectedSharePointVersion whose numeric value is 1 picks element 1,
        // SharePoint2016, which is returned as its int value. A value below 0 or above 2 makes
        // ElementAt throw ArgumentOutOfRangeException. The connection type is not used.
        return (int)SourcePlatforms.ElementAt((int)details.SelectedSharePointVersion);
    }

    protected override ConnectionDetailsSharePointModel ToDetails(SharepointSettingsParams settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // The optional URLs, the test site and the test user become empty strings when null. The
        // admin name, password and domain name pass through unchanged.
        return new ConnectionDetailsSharePointModel
        {
            SharePointOnPremiseAdminName = settings.AdminDetails,
            SharePointOnPremiseAdminPassword = settings.AdminPassword,
            SharePointOnPremiseDomainName = settings.DomainName,
            SelectedSharePointVersion = settings.SharePointVersion,
            SharePointOnPremiseTeamSiteUrl = settings.SharepointUrl ?? string.Empty,
            SharePointOnPremiseTestTeamSite = settings.TestSharepointSitePathAndLibraryTitle ?? string.Empty,
            SharePointOnPremiseMySiteUrl = settings.MySitesUrl ?? string.Empty,
            SharePointOnPremiseTestUserName = settings.TestUsername ?? string.Empty,
            SharePointOnPremiseCentralAdministrationUrl = settings.CentralAdministrationUrl ?? string.Empty
        };
    }
}
