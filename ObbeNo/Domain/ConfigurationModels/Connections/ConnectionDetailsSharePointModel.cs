/*
 * Holds the settings of an on-premises SharePoint source. Every mapped property names a
 * Source-side Configuration property formed from the property name plus an Export suffix, and none
 * is mapped for a destination. SelectedSharePointVersion is the one property with no
 * ConnectionConfigMap.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.Authentication;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to an on-premises SharePoint farm; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsSharePointModel : ConnectionsDetailsBase
{
    [ConnectionConfigMap(PlatformConnectionType.Source, "SharePointOnPremiseAdminNameExport")]
    public string SharePointOnPremiseAdminName { get; set; } = string.Empty;

    /// <summary>
    /// The password's WriteOnlySecret carries the name AdminPassword, which differs from the
    /// property's own name.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "SharePointOnPremiseAdminPasswordExport")]
    [WriteOnlySecret("AdminPassword")]
    public string SharePointOnPremiseAdminPassword { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "SharePointOnPremiseDomainNameExport")]
    public string SharePointOnPremiseDomainName { get; set; } = string.Empty;

    /// <summary>
    /// Carries no map, and a new model holds this type's default value until it is set.
    /// </summary>
    public SharePointVersion SelectedSharePointVersion { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "SharePointOnPremiseTeamSiteUrlExport")]
    public string SharePointOnPremiseTeamSiteUrl { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "SharePointOnPremiseTestTeamSiteExport")]
    public string SharePointOnPremiseTestTeamSite { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "SharePointOnPremiseMySiteUrlExport")]
    public string SharePointOnPremiseMySiteUrl { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "SharePointOnPremiseTestUserNameExport")]
    public string SharePointOnPremiseTestUserName { get; set; } = string.Empty;

    /// <summary>
    /// The central administration URL is a plain string like the other URLs, and its format is not
    /// checked here.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "SharePointOnPremiseCentralAdministrationUrlExport")]
    public string SharePointOnPremiseCentralAdministrationUrl { get; set; } = string.Empty;
}
