/*
 * Holds a Microsoft 365 connection's settings for either side of a batch. Each property but
 * MicrosoftGraphClientIdDelegated carries a Source map ending in Export and a Destination map with
 * the same name minus that suffix. For example, AdminName fills ExchangeWsAdminNameExport for a
 * source and ExchangeWsAdminName for a destination. The Source names for the admin, domain, test
 * user, autodiscovery URL and direct EWS URL match those of ConnectionDetailsHostedExchangeModel,
 * so both kinds of connection fill the same Configuration properties when used as a source.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to a Microsoft 365 tenant or its online archives; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsOfficeModel : ConnectionsDetailsBase
{
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsAdminNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsAdminName")]
    public string AdminName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsDomainNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsDomainName")]
    public string DomainName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsTestUserNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsTestUserName")]
    public string TestUserName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "Office365PlanOptionExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "Office365PlanOption")]
    public O365Plan Office365PlanOption { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "AzureEnvironmentExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "AzureEnvironment")]
    public AzureEnvironment AzureEnvironment { get; set; }

    /// <summary>
    /// Named AutoDiscoveryUrl here but ExchangeUrl on the hosted Exchange model; both map to
    /// ExchangeWsAutoDiscoveryUrlExport on the source side.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsAutoDiscoveryUrlExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsAutoDiscoveryUrl")]
    public string AutoDiscoveryUrl { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ExchangeWsDirectEWSUrlExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ExchangeWsDirectEWSUrl")]
    public string DirectEwsUrl { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "MicrosoftGraphClientIdExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "MicrosoftGraphClientId")]
    public string MicrosoftGraphClientId { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "MicrosoftGraphPfxCertificatePathExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "MicrosoftGraphPfxCertificatePath")]
    public string MicrosoftGraphPfxCertificatePath { get; set; } = string.Empty;

    /// <summary>
    /// The named WriteOnlySecret markers here and on MicrosoftGraphClientSecret give each secret
    /// its own name, while the Graph client id and certificate path beside them carry no marker.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "MicrosoftGraphPfxCertificatePasswordExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "MicrosoftGraphPfxCertificatePassword")]
    [WriteOnlySecret("PfxCertificatePassword")]
    public string MicrosoftGraphPfxCertificatePassword { get; set; } = string.Empty;

    /// <summary>
    /// The only property mapped for just one side, so a source connection never fills a delegated
    /// client id, while the client secret below is mapped on both sides.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Destination, "MicrosoftGraphClientIdDelegated")]
    public string MicrosoftGraphClientIdDelegated { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "MicrosoftGraphClientSecretExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "MicrosoftGraphClientSecret")]
    [WriteOnlySecret("DelegatedPermissionsClientSecret")]
    public string MicrosoftGraphClientSecret { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "SharePointAdminUrlExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "SharePointAdminUrl")]
    public string SharePointAdminUrl { get; set; } = string.Empty;

    /// <summary>
    /// SharePointHybrid is the one bool here, so a new model holds false for it, while every string
    /// property starts empty rather than null.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "SharePointHybridExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "SharePointHybrid")]
    public bool SharePointHybrid { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "SharePointTeamSiteUrlExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "SharePointTeamSiteUrl")]
    public string SharePointTeamSiteUrl { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "SharePointMySitesUrlExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "SharePointMySitesUrl")]
    public string SharePointMySitesUrl { get; set; } = string.Empty;

    /// <summary>
    /// Maps, like the URL settings above, to Office365GroupEmailExport for a source and
    /// Office365GroupEmail for a destination.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "Office365GroupEmailExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "Office365GroupEmail")]
    public string Office365GroupEmail { get; set; } = string.Empty;
}
