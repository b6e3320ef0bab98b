/*
 * Adapts the connection base class to Box as a source only, converting BoxSettingsParams into
 * ConnectionDetailsBoxModel. It overrides SourcePlatforms but neither DestinationPlatforms nor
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
/// Keeps the customer's connections to a Box enterprise.
/// </summary>
public class BoxConnectionService : PlatformConnectionServiceBase<BoxSettingsParams, ConnectionDetailsBoxModel>
{
    public BoxConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.Box];

    /// <summary>
    /// Null settings throw first. Two names change case when copied: TestUsername becomes
    /// TestUserName and JwtConfigurationFile becomes JWTConfigurationFile, and any typo in either
    /// side would leave that field unset.
    /// </summary>
    protected override ConnectionDetailsBoxModel ToDetails(BoxSettingsParams settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        return new ConnectionDetailsBoxModel
        {
            AdminEmail = settings.AdminEmail,
            TestUserName = settings.TestUsername,
            JWTConfigurationFile = settings.JwtConfigurationFile
        };
    }
}
