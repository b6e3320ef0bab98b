/*
 * Four nullable whole-number destination settings for the Google Vault settings page, each mapped
 * to a Configuration property whose name begins with GMail rather than one named like itself.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels;

/// <summary>
/// The destination settings of a batch that its settings page shows (GoogleVaultImportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class GoogleVaultImportAdvanced
{
    /// <summary>
    /// The attribute's string, not the property's name, chooses the Configuration property, so
    /// renaming Timeout keeps its mapping while editing "GMailTimeout" moves it.
    /// </summary>
    [Localization("Configuration.GoogleVaultImportAdvanced_Timeout", "Configuration.GoogleVaultImportAdvanced_Timeout_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GMailTimeout")]
    public int? Timeout { get; set; }

    [Localization("Configuration.GoogleVaultImportAdvanced_MaximumBatchCount", "Configuration.GoogleVaultImportAdvanced_MaximumBatchCount_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GMailMaxBatchCount")]
    public int? MaximumBatchCount { get; set; }

    /// <summary>
    /// RetryCount and LockRetryCount fill two separate Configuration properties, GMailRetryCount
    /// and GMailLockRetryCount, so setting one leaves the other unchanged.
    /// </summary>
    [Localization("Configuration.GoogleVaultImportAdvanced_RetryCount", "Configuration.GoogleVaultImportAdvanced_RetryCount_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GMailRetryCount")]
    public int? RetryCount { get; set; }

    [Localization("Configuration.GoogleVaultImportAdvanced_LockRetryCount", "Configuration.GoogleVaultImportAdvanced_LockRetryCount_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GMailLockRetryCount")]
    public int? LockRetryCount { get; set; }
}
