/*
 * Holds advanced Azure storage export settings, each property mapped by attribute to a member of
 * AzureStorageExportAdvanced. All properties except PageSize are strings, and ClientSecret is the
 * only one marked WriteOnlySecret.
 */
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels;
using MelveVia.Migrate.Common;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(AzureStorageExportAdvanced))]
public class AzureStorageExportAdvancedSettingsDto
{
    [DomainSettingsMap(nameof(AzureStorageExportAdvanced.PageSize))]
    public int? PageSize { get; set; }

    [DomainSettingsMap(nameof(AzureStorageExportAdvanced.KeyUrl))]
    public string KeyUrl { get; set; }

    [DomainSettingsMap(nameof(AzureStorageExportAdvanced.ClientId))]
    public string ClientId { get; set; }

    /// <summary>
    /// Of this class's properties, only ClientSecret carries the WriteOnlySecret attribute.
    /// </summary>
    [WriteOnlySecret]
    [DomainSettingsMap(nameof(AzureStorageExportAdvanced.ClientSecret))]
    public string ClientSecret { get; set; }

    /// <summary>
    /// The DTO keeps the domain's full member name here, so the attribute and property name match.
    /// </summary>
    [DomainSettingsMap(nameof(AzureStorageExportAdvanced.AzureStorageTenantIdExport))]
    public string AzureStorageTenantIdExport { get; set; }

    [DomainSettingsMap(nameof(AzureStorageExportAdvanced.DecryptionKeyFilePath))]
    public string DecryptionKeyFilePath { get; set; }
}
