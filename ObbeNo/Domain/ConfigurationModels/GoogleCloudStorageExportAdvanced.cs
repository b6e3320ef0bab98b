using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels;

/// <summary>
/// The source settings of a batch that its settings page shows (GoogleCloudStorageExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class GoogleCloudStorageExportAdvanced
{
    [Localization("Configuration.GoogleCloudStorageExportAdvanced_PageSize", "Configuration.GoogleCloudStorageExportAdvanced_PageSize_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleCloudStorageExportPageSize")]
    public int? PageSize { get; set; }

    [Localization("Configuration.GoogleCloudStorageExportAdvanced_DecryptionKeyFilePath", "Configuration.GoogleCloudStorageExportAdvanced_DecryptionKeyFilePath_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleCloudStorageDecryptionKeyPathExport")]
    public string DecryptionKeyFilePath { get; set; }
}
