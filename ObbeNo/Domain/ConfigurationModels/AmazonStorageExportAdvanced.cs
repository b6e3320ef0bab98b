using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels;

/// <summary>
/// The source settings of a batch that its settings page shows (AmazonStorageExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class AmazonStorageExportAdvanced
{
    [Localization("Configuration.AmazonStorageExportAdvanced_PageSize", "Configuration.AmazonStorageExportAdvanced_PageSize_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("AmazonStorageExportPageSize")]
    public int? PageSize { get; set; }

    [Localization("Configuration.AmazonStorageExportAdvanced_Key", "Configuration.AmazonStorageExportAdvanced_Key_Description")]
    [SettingsSection("Source")]
    [WriteOnlySecret]
    public string Key { get; set; }
}
