using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The source settings of a batch that its settings page shows (BoxExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class BoxExportAdvancedSettings
{
    [Localization("Configuration.BoxExportAdvancedSettings_SharingType", "Configuration.BoxExportAdvancedSettings_SharingType_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("BoxDocumentSharingType")]
    public DocumentEmailSharingType? SharingType { get; set; }

    [Localization("Configuration.BoxExportAdvancedSettings_RetryCount", "Configuration.BoxExportAdvancedSettings_RetryCount_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("BoxRetryCountExport")]
    public int? RetryCount { get; set; }

    [Localization("Configuration.BoxExportAdvancedSettings_Timeout", "Configuration.BoxExportAdvancedSettings_Timeout_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("BoxTimeoutExport")]
    public int? Timeout { get; set; }
}
