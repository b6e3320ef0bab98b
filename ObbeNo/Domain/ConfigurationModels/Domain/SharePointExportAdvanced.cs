/*
 * Describes SharePoint on-premises export options. Four of the five properties name a stored key
 * that appends "Export" to the property name. The sharing type has no ConfigurationProperty and
 * reads the key of its own name.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The source settings of a batch that its settings page shows (SharePointExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class SharePointExportAdvanced
{
    /// <summary>
    /// Renaming this property changes its stored key, since no ConfigurationProperty pins it.
    /// </summary>
    [Localization("Configuration.SharePointExportAdvanced_SharePointOnPremiseDocumentSharingType", "Configuration.SharePointExportAdvanced_SharePointOnPremiseDocumentSharingType_Description")]
    [SettingsSection("Source")]
    public DocumentEmailSharingType? SharePointOnPremiseDocumentSharingType { get; set; }

    /// <summary>
    /// For example, a value of 100 set here is written under "SharePointOnPremiseBatchSizeExport",
    /// not under "SharePointOnPremiseBatchSize".
    /// </summary>
    [Localization("Configuration.SharePointExportAdvanced_SharePointOnPremiseBatchSize", "Configuration.SharePointExportAdvanced_SharePointOnPremiseBatchSize_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("SharePointOnPremiseBatchSizeExport")]
    public int? SharePointOnPremiseBatchSize { get; set; }

    /// <summary>
    /// The retry count and the timeout below are int? values with no range or unit fixed here.
    /// </summary>
    [Localization("Configuration.SharePointExportAdvanced_SharePointOnPremiseRetryCount", "Configuration.SharePointExportAdvanced_SharePointOnPremiseRetryCount_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("SharePointOnPremiseRetryCountExport")]
    public int? SharePointOnPremiseRetryCount { get; set; }

    [Localization("Configuration.SharePointExportAdvanced_SharePointOnPremiseTimeout", "Configuration.SharePointExportAdvanced_SharePointOnPremiseTimeout_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("SharePointOnPremiseTimeoutExport")]
    public int? SharePointOnPremiseTimeout { get; set; }

    /// <summary>
    /// Declared non-nullable but never initialised in this class, so it is null until set; the
    /// stored key again appends "Export" to the property name.
    /// </summary>
    [Localization("Configuration.SharePointExportAdvanced_SharePointOnPremiseDocumentLibraryBaseTemplate", "Configuration.SharePointExportAdvanced_SharePointOnPremiseDocumentLibraryBaseTemplate_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("SharePointOnPremiseDocumentLibraryBaseTemplateExport")]
    public List<string> SharePointOnPremiseDocumentLibraryBaseTemplate { get; set; }
}
