/*
 * Describes PST export source options: a list of extended MAPI property names plus settings for
 * the stub archive type, URI, API key, retry count and timeout. No property names a
 * ConfigurationProperty key, so each one reads and writes the configuration value of its own name.
 * Renaming a property therefore moves it to a different key.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The source settings of a batch that its settings page shows (PstExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class PstExportAdvancedSettings
{
    /// <summary>
    /// Declared without "?", unlike the int? and enum settings here, and nothing in this class
    /// initialises it, so it is null until something assigns it.
    /// </summary>
    [Localization("Configuration.PstExportAdvancedSettings_PstExtendedMapiProperties", "Configuration.PstExportAdvancedSettings_PstExtendedMapiProperties_Description")]
    [SettingsSection("Source")]
    public List<ExtendedMapiPropertyName> PstExtendedMapiProperties { get; set; }

    [Localization("Configuration.PstExportAdvancedSettings_PstArchive2AnywhereType", "Configuration.PstExportAdvancedSettings_PstArchive2AnywhereType_Description")]
    [SettingsSection("Source")]
    public StubArchiveType? PstArchive2AnywhereType { get; set; }

    [Localization("Configuration.PstExportAdvancedSettings_PstArchive2AnywhereUri", "Configuration.PstExportAdvancedSettings_PstArchive2AnywhereUri_Description")]
    [SettingsSection("Source")]
    public string PstArchive2AnywhereUri { get; set; }

    /// <summary>
    /// The only property in this class that carries WriteOnlySecret in addition to the localization
    /// and section attributes.
    /// </summary>
    [Localization("Configuration.PstExportAdvancedSettings_PstArchive2AnywhereApiKey", "Configuration.PstExportAdvancedSettings_PstArchive2AnywhereApiKey_Description")]
    [SettingsSection("Source")]
    [WriteOnlySecret]
    public string PstArchive2AnywhereApiKey { get; set; }

    /// <summary>
    /// Retry and Timeout are int? values with no range or unit fixed in this class.
    /// </summary>
    [Localization("Configuration.PstExportAdvancedSettings_PstArchive2AnywhereRetry", "Configuration.PstExportAdvancedSettings_PstArchive2AnywhereRetry_Description")]
    [SettingsSection("Source")]
    public int? PstArchive2AnywhereRetry { get; set; }

    [Localization("Configuration.PstExportAdvancedSettings_PstArchive2AnywhereTimeout", "Configuration.PstExportAdvancedSettings_PstArchive2AnywhereTimeout_Description")]
    [SettingsSection("Source")]
    public int? PstArchive2AnywhereTimeout { get; set; }
}
