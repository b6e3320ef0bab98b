/*
 * Describes Scalix server connections to the shared connection base class: Scalix is the single
 * source platform, the server address serves as the connection's domain, and request settings map
 * onto the stored Scalix details model.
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
/// Keeps the customer's connections to a Scalix server.
/// </summary>
public class ScalixConnectionService : PlatformConnectionServiceBase<ScalixSettingsParams, ConnectionDetailsScalixModel>
{
    public ScalixConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.Scalix];

    /// <summary>
    /// Returns the server address as the connection's domain, null included.
    /// </summary>
    protected override string? GetDomain(ConnectionDetailsScalixModel details) => details.ServerAddress;

    protected override ConnectionDetailsScalixModel ToDetails(ScalixSettingsParams settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // The admin username and password go to Username and Password, and the test username goes
        // to TestUserName. Nothing is defaulted, so null values pass through as they are.
        return new ConnectionDetailsScalixModel
        {
            ServerAddress = settings.ServerAddress,
            ServerNames = settings.ServerNames,
            Username = settings.AdminUsername,
            Password = settings.AdminPassword,
            TestUserName = settings.TestUsername
        };
    }
}
