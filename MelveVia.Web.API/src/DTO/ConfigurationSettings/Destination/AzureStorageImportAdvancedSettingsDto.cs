/*
 * Maps Azure storage import options onto AzureStorageImportAdvanced through name-checked
 * attributes. Every field is nullable, so JSON that omits a setting leaves it null rather than an
 * empty string or zero.
 */
namespace MelveVia.Web.API.DTO.ConfigurationSettings.Destination;

using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels;

[DomainSettingsMap(typeof(AzureStorageImportAdvanced))]
public class AzureStorageImportAdvancedSettingsDto
{
    [DomainSettingsMap(nameof(AzureStorageImportAdvanced.EncryptionKeyFilePath))]
    public string? EncryptionKeyFilePath { get; set; }

    [DomainSettingsMap(nameof(AzureStorageImportAdvanced.MaxFileSize))]
    public long? MaxFileSize { get; set; }

    [DomainSettingsMap(nameof(AzureStorageImportAdvanced.CompressObjects))]
    public bool? CompressObjects { get; set; }

    [DomainSettingsMap(nameof(AzureStorageImportAdvanced.KeyUrl))]
    public string? KeyUrl { get; set; }

    [DomainSettingsMap(nameof(AzureStorageImportAdvanced.ClientId))]
    public string? ClientId { get; set; }

    /// <summary>
    /// Only the client secret carries WriteOnlySecret. The client ID, tenant ID, key URL and key
    /// file path around it are plain mapped strings.
    /// </summary>
    [WriteOnlySecret]
    [DomainSettingsMap(nameof(AzureStorageImportAdvanced.ClientSecret))]
    public string? ClientSecret { get; set; }

    [DomainSettingsMap(nameof(AzureStorageImportAdvanced.AzureStorageTenantIdImport))]
    public string? AzureStorageTenantIdImport { get; set; }
}
