/*
 * Stores and reads a customer's connections to on-premises Exchange servers through the shared
 * connection service base, which this class fills in with Exchange specifics. ToDetails copies the
 * request's settings into the stored details model, and GetDomain hands back the domain name from
 * those details. SelectPlatform turns the chosen Exchange version into the numeric source or
 * destination platform value. It reads both platform lists by position, so the two lists and its
 * switch must keep the same version order.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Common.EncryptionManager;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections.Exceptions;
using ObbeNo.Domain.Connections.Helpers;
using ObbeNo.Domain.Connections.ParameterModels;

namespace ObbeNo.Domain.Connections;

/// <summary>
/// Keeps the customer's connections to an Exchange server.
/// </summary>
public class ExchangeConnectionService : PlatformConnectionServiceBase<ExchangeSettingsParams, ConnectionDetailsExchangeModel>
{
    public ExchangeConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// Ordered oldest to newest. SelectPlatform reads this list by position (index 0 is 2007, index
    /// 4 is 2019), so adding or reordering an entry here also means changing that switch.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.Exchange2007, MigrationPlatformExport.Exchange2010, MigrationPlatformExport.Exchange2013, MigrationPlatformExport.Exchange2016, MigrationPlatformExport.Exchange2019];

    /// <summary>
    /// Keeps the same order as SourcePlatforms, because SelectPlatform uses one position to index
    /// either list.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformImport> DestinationPlatforms { get; } = [MigrationPlatformImport.Exchange2007, MigrationPlatformImport.Exchange2010, MigrationPlatformImport.Exchange2013, MigrationPlatformImport.Exchange2016, MigrationPlatformImport.Exchange2019];

    protected override string? GetDomain(ConnectionDetailsExchangeModel details) => details.DomainName;

    /// <summary>
    /// The Exchange platform of the selected version.
    /// </summary>
    protected override int SelectPlatform(PlatformConnectionType connectionType, ConnectionDetailsExchangeModel details)
    {
        // Turns the version into a list position. Any value outside the five listed versions
        // throws UnsupportedConnectionTypeException before either list is read.
        var version = details.SelectedExchangeVersion switch
        {
            ExchangeVersion.MicrosoftExchange2007 => 0,
            ExchangeVersion.MicrosoftExchange2010 => 1,
            ExchangeVersion.MicrosoftExchange2013 => 2,
            ExchangeVersion.MicrosoftExchange2016 => 3,
            ExchangeVersion.MicrosoftExchange2019 => 4,
            _ => throw new UnsupportedConnectionTypeException($"Exchange version {details.SelectedExchangeVersion} is not supported.")
        };

        // Only Destination reads the import list; every other connection type falls through to the
        // export list. Example: Exchange2016 gives position 3, so a destination resolves to
        // (int)MigrationPlatformImport.Exchange2016 and a source to
        // (int)MigrationPlatformExport.Exchange2016.
        return connectionType == PlatformConnectionType.Destination
            ? (int)DestinationPlatforms.ElementAt(version)
            : (int)SourcePlatforms.ElementAt(version);
    }

    protected override ConnectionDetailsExchangeModel ToDetails(ExchangeSettingsParams settings)
    {
        // A null settings object throws ArgumentNullException here, rather than failing partway
        // through building the model.
        ArgumentNullException.ThrowIfNull(settings);

        // Null autodiscovery and EWS URLs are stored as empty strings, and every other value is
        // copied as given. UseWorkstationCredentials arrives under a different name on the details
        // model, as UseLoggedInCredentials.
        return new ConnectionDetailsExchangeModel
        {
            SelectedExchangeVersion = settings.SelectedExchangeVersion,
            AutoDiscoveryUrl = settings.AutoDiscoveryServiceUrl ?? string.Empty,
            DirectEwsUrl = settings.DirectExchangeEwsUrl ?? string.Empty,
            AdminName = settings.AdminUsername,
            AdminPassword = settings.AdminPassword,
            DomainName = settings.DomainName,
            TestUserName = settings.TestUsername,
            AuthenticationMethod = settings.AuthenticationMethod,
            CredentialMethod = settings.CredentialMethod,
            UseLoggedInCredentials = settings.UseWorkstationCredentials
        };
    }
}
