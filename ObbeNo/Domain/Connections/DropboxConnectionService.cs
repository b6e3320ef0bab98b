/*
 * Adapts the connection base class to Dropbox as a source only, converting DropboxSettingsParams
 * into ConnectionDetailsDropboxModel. It overrides SourcePlatforms but not DestinationPlatforms or
 * GetDomain, so those keep whatever the base class defines.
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
/// Keeps the customer's connections to a Dropbox team.
/// </summary>
public class DropboxConnectionService : PlatformConnectionServiceBase<DropboxSettingsParams, ConnectionDetailsDropboxModel>
{
    public DropboxConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.Dropbox];

    /// <summary>
    /// Throws ArgumentNullException on null settings; otherwise it copies three fields, mapping
    /// TeamAdminEmailAddress to AdminEmail, while TestUserName and AuthorisationCode keep their
    /// names.
    /// </summary>
    protected override ConnectionDetailsDropboxModel ToDetails(DropboxSettingsParams settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        return new ConnectionDetailsDropboxModel
        {
            AdminEmail = settings.TeamAdminEmailAddress,
            TestUserName = settings.TestUserName,
            AuthorisationCode = settings.AuthorisationCode
        };
    }
}
