/*
 * Fills in the shared connection service base for Oracle Communications servers, on the source
 * side only. ToDetails copies the server address, port, admin and test credentials, TLS flag and
 * authentication type into the stored details model. GetDomain returns the server address in place
 * of a domain name.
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
/// Keeps the customer's connections to an Oracle Communications server.
/// </summary>
public class OracleCommunicationsConnectionService : PlatformConnectionServiceBase<OracleCommunicationsSettingsParams, ConnectionDetailsOracleCommunicationsModel>
{
    public OracleCommunicationsConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// OracleCommunications is listed only as an export platform.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.OracleCommunications];

    /// <summary>
    /// The server address serves as the domain for this platform.
    /// </summary>
    protected override string? GetDomain(ConnectionDetailsOracleCommunicationsModel details) => details.ServerAddress;

    protected override ConnectionDetailsOracleCommunicationsModel ToDetails(OracleCommunicationsSettingsParams settings)
    {
        // Null settings throw ArgumentNullException.
        ArgumentNullException.ThrowIfNull(settings);

        // Every value is copied as given, with no null-coalescing. ServerPort is stored as Port,
        // and the test user as TestName.
        return new ConnectionDetailsOracleCommunicationsModel
        {
            ServerAddress = settings.ServerAddress,
            Port = settings.ServerPort,
            AdminName = settings.AdminUsername,
            AdminPassword = settings.AdminPassword,
            TestName = settings.TestUsername,
            TestPassword = settings.TestPassword,
            StartTls = settings.StartTls,
            AuthenticationType = settings.AuthenticationType
        };
    }
}
