/*
 * Describes Zimbra server connections to the shared connection base class: Zimbra is the only
 * source platform, the Zimbra domain serves as the connection's domain, and request settings map
 * onto the stored Zimbra details model.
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
/// Keeps the customer's connections to a Zimbra server.
/// </summary>
public class ZimbraConnectionService : PlatformConnectionServiceBase<ZimbraSettingsParams, ConnectionDetailsZimbaModel>
{
    public ZimbraConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.Zimbra];

    /// <summary>
    /// ToDetails turns a null domain name into an empty string, so for details built there this
    /// returns an empty string rather than null.
    /// </summary>
    protected override string? GetDomain(ConnectionDetailsZimbaModel details) => details.Domain;

    protected override ConnectionDetailsZimbaModel ToDetails(ZimbraSettingsParams settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // REST and SOAP keep separate protocols and ports. Only the domain name is defaulted; the
        // admin credentials, test user and server address pass through as given.
        return new ConnectionDetailsZimbaModel
        {
            Domain = settings.DomainName ?? string.Empty,
            AdminName = settings.AdminUsername,
            AdminPassword = settings.AdminPassword,
            TestUserName = settings.TestUsername,
            ServerAddress = settings.ServerAddress,
            ZimbraConnectionProtocol = settings.RestConnectionProtocol,
            ZimbraSoapConnectionProtocol = settings.SoapConnectionProtocol,
            RestPort = settings.RestPort,
            SoapPort = settings.SoapPort
        };
    }
}
