/*
 * Describes a Google Workspace connection. Like the other two Google models shown, it implements
 * IConnectionDetailsGoogleModel. Every setting maps to both sides, but the two sides use unrelated
 * name families: GoogleExport or Export names for a source batch, GMail or Import names for a
 * destination one.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to a Google Workspace domain; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsGoogleAppsModel : ConnectionsDetailsBase, IConnectionDetailsGoogleModel
{
    /// <summary>
    /// A destination connection writes DomainName into GMailDomain; a source one writes it into
    /// GoogleExportDomain.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "GoogleExportDomain")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "GMailDomain")]
    public string DomainName { get; set; } = string.Empty;

    /// <summary>
    /// Follows the same split: GoogleExportAdminName for a source, GMailAdminName for a
    /// destination.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "GoogleExportAdminName")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "GMailAdminName")]
    public string AdminUsername { get; set; } = string.Empty;

    /// <summary>
    /// An enum with no initializer, so it keeps its zero value when the stored JSON lacks it.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "GoogleExportAuthenticationMethod")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "GoogleImportAuthenticationMethod")]
    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "ExportGoogleServiceAccountEmail")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ImportGoogleServiceAccountEmail")]
    public string ServiceAccountEmailAddress { get; set; } = string.Empty;

    /// <summary>
    /// Both key paths, this one and JsonKeyPath, are kept and copied; nothing in this class picks
    /// one.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExportGoogleCertificatePath")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ImportGoogleCertificatePath")]
    public string PrivateKeyPath { get; set; } = string.Empty;

    /// <summary>
    /// Maps to ExportGoogleJsonPath or ImportGoogleJsonPath by side.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ExportGoogleJsonPath")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "ImportGoogleJsonPath")]
    public string JsonKeyPath { get; set; } = string.Empty;

    /// <summary>
    /// A bool, so it is false when absent.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "GoogleExportMailLimitedScopes")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "GoogleImportMailLimitedScopes")]
    public bool GoogleMailLimitedScopes { get; set; }
}
