/*
 * Describes an Exchange server connection: version, discovery and direct EWS URLs, admin
 * credentials, domain, test user and authentication choices. Every setting maps to both sides.
 * Source names end in Export and destination names have no suffix. For example, AdminName fills
 * ExchangeWsAdminNameExport for a source batch and ExchangeWsAdminName for a destination one.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to an Exchange server; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsExchangeModel : ConnectionsDetailsBase
{
    /// <summary>
    /// An enum with no initializer, so it stays at its zero value when the stored JSON lacks it.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsRequestVersionExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsRequestVersion")]
    public ExchangeVersion SelectedExchangeVersion { get; set; }

    /// <summary>
    /// Both this URL and DirectEwsUrl are stored and copied; this class does not choose between
    /// them.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsAutoDiscoveryUrlExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsAutoDiscoveryUrl")]
    public string AutoDiscoveryUrl { get; set; } = string.Empty;

    /// <summary>
    /// Note the Configuration names spell it DirectEWSUrl while the property says DirectEwsUrl.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsDirectEWSUrlExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsDirectEWSUrl")]
    public string DirectEwsUrl { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsAdminNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsAdminName")]
    public string AdminName { get; set; } = string.Empty;

    /// <summary>
    /// The only setting here marked WriteOnlySecret.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsAdminPasswordExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsAdminPassword")]
    [WriteOnlySecret]
    public string AdminPassword { get; set; } = string.Empty;

    /// <summary>
    /// The domain name goes to ExchangeWsDomainNameExport or ExchangeWsDomainName depending on the
    /// batch side.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsDomainNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsDomainName")]
    public string DomainName { get; set; } = string.Empty;

    /// <summary>
    /// Copied to the side's test user name property, like the other strings.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsTestUserNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsTestUserName")]
    public string TestUserName { get; set; } = string.Empty;

    /// <summary>
    /// An enum like the version, so it takes its zero value when absent.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsAuthenticationMethodExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsAuthenticationMethod")]
    public ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }

    /// <summary>
    /// Also an enum that stays at its zero value when absent.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsCredentialMethodExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsCredentialMethod")]
    public ExchangeCredentialMethod CredentialMethod { get; set; }

    /// <summary>
    /// A bool, so it is false when absent from the stored JSON.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsUseLoggedInCredentialsExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsUseLoggedInCredentials")]
    public bool UseLoggedInCredentials { get; set; }
}
