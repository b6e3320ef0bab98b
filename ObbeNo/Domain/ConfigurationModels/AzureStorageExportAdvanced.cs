/*
 * Groups page size, encryption key and tenant settings for an Azure storage source. Three
 * encryption properties bind to names ending in Export, and the tenant id binds by its own name.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels;

/// <summary>
/// The source settings of a batch that its settings page shows (AzureStorageExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class AzureStorageExportAdvanced
{
    /// <summary>
    /// Nullable, so an unset page size stays distinct from zero.
    /// </summary>
    [Localization("Configuration.AzureStorageExportAdvanced_PageSize", "Configuration.AzureStorageExportAdvanced_PageSize_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("AzureStorageExportPageSize")]
    public int? PageSize { get; set; }

    /// <summary>
    /// Bound to AzureStorageEncryptionKeyUrlExport. With ClientId and ClientSecret below, it forms
    /// the AzureStorageEncryption...Export group.
    /// </summary>
    [Localization("Configuration.AzureStorageExportAdvanced_KeyUrl", "Configuration.AzureStorageExportAdvanced_KeyUrl_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("AzureStorageEncryptionKeyUrlExport")]
    public string KeyUrl { get; set; }

    /// <summary>
    /// Bound to AzureStorageEncryptionClientIdExport, the second of the three encryption settings.
    /// </summary>
    [Localization("Configuration.AzureStorageExportAdvanced_ClientId", "Configuration.AzureStorageExportAdvanced_ClientId_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("AzureStorageEncryptionClientIdExport")]
    public string ClientId { get; set; }

    /// <summary>
    /// The only setting of this class marked WriteOnlySecret.
    /// </summary>
    [Localization("Configuration.AzureStorageExportAdvanced_ClientSecret", "Configuration.AzureStorageExportAdvanced_ClientSecret_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("AzureStorageEncryptionClientSecretExport")]
    [WriteOnlySecret]
    public string ClientSecret { get; set; }

    /// <summary>
    /// Has no ConfigurationProperty, so by the class's rule it maps to the Configuration property
    /// named AzureStorageTenantIdExport.
    /// </summary>
    [Localization("Configuration.AzureStorageExportAdvanced_AzureStorageTenantIdExport", "Configuration.AzureStorageExportAdvanced_AzureStorageTenantIdExport_Description")]
    [SettingsSection("Source")]
    public string AzureStorageTenantIdExport { get; set; }

    /// <summary>
    /// Bound to a name with the AzureCloudStorage prefix, unlike the AzureStorage prefix of the
    /// other mapped settings here.
    /// </summary>
    [Localization("Configuration.AzureStorageExportAdvanced_DecryptionKeyFilePath", "Configuration.AzureStorageExportAdvanced_DecryptionKeyFilePath_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("AzureCloudStorageDecryptionKeyPathExport")]
    public string DecryptionKeyFilePath { get; set; }
}
