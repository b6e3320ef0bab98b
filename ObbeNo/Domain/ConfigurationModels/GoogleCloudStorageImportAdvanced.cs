/*
 * Describes Google Cloud Storage import options: a maximum file size, a compression flag, and two
 * encryption inputs, a KMS key name and a key file path. Every property names a stored key ending
 * in "Import", so the property names can change without moving stored values.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels;

/// <summary>
/// The destination settings of a batch that its settings page shows (GoogleCloudStorageImportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class GoogleCloudStorageImportAdvanced
{
    /// <summary>
    /// A long, so it can hold sizes beyond int's limit of 2,147,483,647; this class does not fix
    /// the unit.
    /// </summary>
    [Localization("Configuration.GoogleCloudStorageImportAdvanced_MaxFileSize", "Configuration.GoogleCloudStorageImportAdvanced_MaxFileSize_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GoogleCloudStorageMaxFileSizeImport")]
    public long? MaxFileSize { get; set; }

    [Localization("Configuration.GoogleCloudStorageImportAdvanced_CompressObjects", "Configuration.GoogleCloudStorageImportAdvanced_CompressObjects_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GoogleCloudStorageCompressObjectsImport")]
    public bool? CompressObjects { get; set; }

    /// <summary>
    /// KMSKeyFullName and EncryptionKeyFilePath are independent nullable strings, and this class
    /// does not stop both from being set.
    /// </summary>
    [Localization("Configuration.GoogleCloudStorageImportAdvanced_KMSKeyFullName", "Configuration.GoogleCloudStorageImportAdvanced_KMSKeyFullName_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GoogleCloudStorageKMSKeyFullNameImport")]
    public string? KMSKeyFullName { get; set; }

    [Localization("Configuration.GoogleCloudStorageImportAdvanced_EncryptionKeyFilePath", "Configuration.GoogleCloudStorageImportAdvanced_EncryptionKeyFilePath_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GoogleCloudStorageEncryptionKeyPathImport")]
    public string? EncryptionKeyFilePath { get; set; }
}
