using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels;

/// <summary>
/// The source settings of a batch that its settings page shows (GoogleTakeoutExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class GoogleTakeoutExportAdvancedSettings
{
    [Localization("Configuration.GoogleTakeoutExportAdvancedSettings_TemporaryLocalStorage", "Configuration.GoogleTakeoutExportAdvancedSettings_TemporaryLocalStorage_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleTakeoutTemporaryLocalStorageExport")]
    public string TemporaryLocalStorage { get; set; }

    [Localization("Configuration.GoogleTakeoutExportAdvancedSettings_IncludedMboxFiles", "Configuration.GoogleTakeoutExportAdvancedSettings_IncludedMboxFiles_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleTakeoutIncludedMboxFiles")]
    public List<string> IncludedMboxFiles { get; set; }

    [Localization("Configuration.GoogleTakeoutExportAdvancedSettings_AlwaysProcessQuarantineMbox", "Configuration.GoogleTakeoutExportAdvancedSettings_AlwaysProcessQuarantineMbox_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleTakeoutAlwaysProcessQuarantineMbox")]
    public bool? AlwaysProcessQuarantineMbox { get; set; }
}
