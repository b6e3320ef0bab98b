using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels;

/// <summary>
/// The destination settings of a batch that its settings page shows (AmazonStorageImportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class AmazonStorageImportAdvanced
{
    [Localization("Configuration.AmazonStorageImportAdvanced_MaxFileSize", "Configuration.AmazonStorageImportAdvanced_MaxFileSize_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("AmazonStorageMaxFileSizeImport")]
    public long? MaxFileSize { get; set; }

    [Localization("Configuration.AmazonStorageImportAdvanced_CompressObjects", "Configuration.AmazonStorageImportAdvanced_CompressObjects_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("AmazonStorageCompressObjectsImport")]
    public bool? CompressObjects { get; set; }

    [Localization("Configuration.AmazonStorageImportAdvanced_Key", "Configuration.AmazonStorageImportAdvanced_Key_Description")]
    [SettingsSection("Destination")]
    [WriteOnlySecret]
    public string? Key { get; set; }
}
