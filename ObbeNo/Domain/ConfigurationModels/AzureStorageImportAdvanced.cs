/*
 * Groups key file, size, compression, encryption and tenant settings for an Azure storage
 * destination. Every string here is declared nullable, unlike the export class. Five properties
 * bind to explicit names ending in Import, and the tenant id binds by its own name.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels;

/// <summary>
/// The destination settings of a batch that its settings page shows (AzureStorageImportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class AzureStorageImportAdvanced
{
    /// <summary>
    /// Uses the AzureCloudStorage prefix, like the export side's key file path, while the other
    /// mapped settings use AzureStorage.
    /// </summary>
    [Localization("Configuration.AzureStorageImportAdvanced_EncryptionKeyFilePath", "Configuration.AzureStorageImportAdvanced_EncryptionKeyFilePath_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("AzureCloudStorageEncryptionKeyPathImport")]
    public string? EncryptionKeyFilePath { get; set; }

    /// <summary>
    /// Nullable long, so an unset limit stays distinct from zero.
    /// </summary>
    [Localization("Configuration.AzureStorageImportAdvanced_MaxFileSize", "Configuration.AzureStorageImportAdvanced_MaxFileSize_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("AzureStorageMaxFileSizeImport")]
    public long? MaxFileSize { get; set; }

    /// <summary>
    /// Nullable bool, so it has three states: unset, true or false.
    /// </summary>
    [Localization("Configuration.AzureStorageImportAdvanced_CompressObjects", "Configuration.AzureStorageImportAdvanced_CompressObjects_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("AzureStorageCompressObjectsImport")]
    public bool? CompressObjects { get; set; }

    /// <summary>
    /// Bound to AzureStorageEncryptionKeyUrlImport, the import counterpart of the export side's key
    /// URL.
    /// </summary>
    [Localization("Configuration.AzureStorageImportAdvanced_KeyUrl", "Configuration.AzureStorageImportAdvanced_KeyUrl_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("AzureStorageEncryptionKeyUrlImport")]
    public string? KeyUrl { get; set; }

    /// <summary>
    /// Bound to AzureStorageEncryptionClientIdImport; it pairs with ClientSecret below.
    /// </summary>
    [Localization("Configuration.AzureStorageImportAdvanced_ClientId", "Configuration.AzureStorageImportAdvanced_ClientId_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("AzureStorageEncryptionClientIdImport")]
    public string? ClientId { get; set; }

    /// <summary>
    /// The only setting of this class marked WriteOnlySecret.
    /// </summary>
    [Localization("Configuration.AzureStorageImportAdvanced_ClientSecret", "Configuration.AzureStorageImportAdvanced_ClientSecret_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("AzureStorageEncryptionClientSecretImport")]
    [WriteOnlySecret]
    public string? ClientSecret { get; set; }

    /// <summary>
    /// Has no ConfigurationProperty, so it maps to the Configuration property named
    /// AzureStorageTenantIdImport.
    /// </summary>
    [Localization("Configuration.AzureStorageImportAdvanced_AzureStorageTenantIdImport", "Configuration.AzureStorageImportAdvanced_AzureStorageTenantIdImport_Description")]
    [SettingsSection("Destination")]
    public string? AzureStorageTenantIdImport { get; set; }
}
