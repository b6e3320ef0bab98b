/*
 * Fills in the shared connection service base for IMAP servers, on the source side only. ToDetails
 * copies the server address, port, TLS flag and test account into the stored details model.
 * GetDomain returns the server address, since IMAP details carry no domain name.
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
/// Keeps the customer's connections to an IMAP server.
/// </summary>
public class ImapConnectionService : PlatformConnectionServiceBase<ImapSettingsParams, ConnectionDetailsImapModel>
{
    public ImapConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// Imap is the only platform listed, and only on the export side.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.Imap];

    /// <summary>
    /// The server address stands in as the domain for IMAP connections.
    /// </summary>
    protected override string? GetDomain(ConnectionDetailsImapModel details) => details.ServerAddress;

    protected override ConnectionDetailsImapModel ToDetails(ImapSettingsParams settings)
    {
        // Null settings throw ArgumentNullException.
        ArgumentNullException.ThrowIfNull(settings);

        // Values are copied as given, with no null-coalescing: ServerPort is stored as Port, and
        // the test user and password as TestName and TestPassword.
        return new ConnectionDetailsImapModel
        {
            ServerAddress = settings.ServerAddress,
            Port = settings.ServerPort,
            StartTls = settings.StartTls,
            TestName = settings.TestUsername,
            TestPassword = settings.TestPassword
        };
    }
}
