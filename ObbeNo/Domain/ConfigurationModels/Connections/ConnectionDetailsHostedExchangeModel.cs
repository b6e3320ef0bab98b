/*
 * Holds the settings of a hosted Exchange connection. Every mapped property names only a
 * Source-side Configuration property, so this model has no destination mapping. Several of those
 * names, such as ExchangeWsAdminNameExport and ExchangeWsDirectEWSUrlExport, are the ones
 * ConnectionDetailsOfficeModel uses for its source side. BaseOfficeExchangeAdvancedExport also
 * names the authentication, credential and direct EWS URL ones.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.Common;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to Exchange run by a hosting company; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsHostedExchangeModel : ConnectionsDetailsBase
{
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsRequestVersionExport")]
    public ExchangeVersion SelectedExchangeVersion { get; set; }

    /// <summary>
    /// SelectedProvider and SelectedPlatform carry no ConnectionConfigMap, and both start as new
    /// instances, so a newly built model never holds null for them.
    /// </summary>
    public HostedExchangeProvider SelectedProvider { get; set; } = new();

    public HostedExchangePlatform SelectedPlatform { get; set; } = new();

    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsAdminNameExport")]
    public string AdminName { get; set; } = string.Empty;

    /// <summary>
    /// Marked WriteOnlySecret without a name, unlike the named markers on the secrets of
    /// ConnectionDetailsOfficeModel.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsAdminPasswordExport")]
    [WriteOnlySecret]
    public string AdminPassword { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsDomainNameExport")]
    public string DomainName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsTestUserNameExport")]
    public string TestUserName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsAutoDiscoveryUrlExport")]
    public string ExchangeUrl { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsDirectEWSUrlExport")]
    public string DirectEwsUrl { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsAuthenticationMethodExport")]
    public ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsCredentialMethodExport")]
    public ExchangeCredentialMethod CredentialMethod { get; set; }
}
