/*
 * Fills in the shared connection service base for Exchange run by a hosting company, on the source
 * side only. ToDetails copies the version, provider, hosting platform, credentials and URLs into
 * the stored details model. GetDomain returns the domain name from those details. Unlike
 * on-premises Exchange, no version-to-platform mapping is done: HostedExchange is the only
 * platform listed.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Common.EncryptionManager;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections.Helpers;

namespace ObbeNo.Domain.Connections;

/// <summary>
/// Keeps the customer's connections to Exchange run by a hosting company.
/// </summary>
public class HostedMicrosoftExchangeConnectionService : PlatformConnectionServiceBase<HostedMicrosoftExchangeSettingsParams, ConnectionDetailsHostedExchangeModel>
{
    public HostedMicrosoftExchangeConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
        : base(platformConnectionRepository, connectionEncryption, connectionNameValidator, userInfoProvider)
    {
    }

    /// <summary>
    /// HostedExchange is the only platform listed, and only for export.
    /// </summary>
    protected override IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; } = [MigrationPlatformExport.HostedExchange];

    protected override string? GetDomain(ConnectionDetailsHostedExchangeModel details) => details.DomainName;

    protected override ConnectionDetailsHostedExchangeModel ToDetails(HostedMicrosoftExchangeSettingsParams settings)
    {
        // Null settings throw ArgumentNullException.
        ArgumentNullException.ThrowIfNull(settings);

        // The version, provider and hosting platform are copied into the details unchanged. Only
        // DirectExchangeEwsUrl is null-coalesced to an empty string; ExchangeUrl is copied as
        // given.
        return new ConnectionDetailsHostedExchangeModel
        {
            SelectedExchangeVersion = settings.ExchangeVersion,
            SelectedProvider = settings.SelectedProvider,
            SelectedPlatform = settings.SelectedPlatform,
            AdminName = settings.AdminUsername,
            AdminPassword = settings.AdminPassword,
            DomainName = settings.DomainName,
            TestUserName = settings.TestUsername,
            ExchangeUrl = settings.ExchangeUrl,
            DirectEwsUrl = settings.DirectExchangeEwsUrl ?? string.Empty,
            AuthenticationMethod = settings.AuthenticationMethod,
            CredentialMethod = settings.CredentialMethod
        };
    }
}
