/*
 * Adapts the connection base class to the dummy platform as a source only. Like Box and Dropbox,
 * it overrides neither DestinationPlatforms nor GetDomain, and its constructor only forwards its
 * four dependencies.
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
/// Keeps the customer's connections to the test platform, which makes up its data.
/// </summary>
public class DummyPlatformConnectionService : PlatformConnectionServiceBase<DummySettingsParams, ConnectionDetailsDummyPlatformModel>
{
    public DummyPlatformConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.DummyPlatform];

    /// <summary>
    /// Reads no field from settings and returns an empty details model, yet still throws
    /// ArgumentNullException on null, so callers must pass an instance even though its contents are
    /// ignored.
    /// </summary>
    protected override ConnectionDetailsDummyPlatformModel ToDetails(DummySettingsParams settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        return new ConnectionDetailsDummyPlatformModel();
    }
}
