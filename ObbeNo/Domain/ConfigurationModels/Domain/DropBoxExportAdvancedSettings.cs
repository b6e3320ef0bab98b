/*
 * Holds a batch's Dropbox source settings in the Source section. Every property maps through
 * ConfigurationProperty to a key starting with Dropbox, and the three numeric keys end in Export.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The source settings of a batch that its settings page shows (DropBoxExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class DropBoxExportAdvancedSettings
{
    /// <summary>
    /// Keyed as DropboxDocumentSharingType, the only key in this class without the Export suffix.
    /// </summary>
    [Localization("Configuration.DropBoxExportAdvancedSettings_SharingType", "Configuration.DropBoxExportAdvancedSettings_SharingType_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("DropboxDocumentSharingType")]
    public DocumentEmailSharingType? SharingType { get; set; }

    /// <summary>
    /// Keyed as DropboxMaximumResultsPerRequestExport. It is an int? with no bounds set here, so 0
    /// or a negative value passes through unchanged.
    /// </summary>
    [Localization("Configuration.DropBoxExportAdvancedSettings_DropboxMaximumResultsPerRequest", "Configuration.DropBoxExportAdvancedSettings_DropboxMaximumResultsPerRequest_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("DropboxMaximumResultsPerRequestExport")]
    public int? DropboxMaximumResultsPerRequest { get; set; }

    /// <summary>
    /// RetryCount and Timeout map to Dropbox-specific keys, so they do not clash with the
    /// same-named properties of the other settings classes.
    /// </summary>
    [Localization("Configuration.DropBoxExportAdvancedSettings_RetryCount", "Configuration.DropBoxExportAdvancedSettings_RetryCount_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("DropboxRetryCountExport")]
    public int? RetryCount { get; set; }

    [Localization("Configuration.DropBoxExportAdvancedSettings_Timeout", "Configuration.DropBoxExportAdvancedSettings_Timeout_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("DropboxTimeoutExport")]
    public int? Timeout { get; set; }
}
