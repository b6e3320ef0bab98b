/*
 * Holds advanced Amazon storage export settings, each property mapped by attribute to the
 * same-named member of AmazonStorageExportAdvanced.
 */
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels;
using MelveVia.Migrate.Common;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(AmazonStorageExportAdvanced))]
public class AmazonStorageExportAdvancedSettingsDto
{
    [DomainSettingsMap(nameof(AmazonStorageExportAdvanced.PageSize))]
    public int? PageSize { get; set; }

    /// <summary>
    /// Key is the only property here marked WriteOnlySecret.
    /// </summary>
    [WriteOnlySecret]
    [DomainSettingsMap(nameof(AmazonStorageExportAdvanced.Key))]
    public string Key { get; set; }
}
