/*
 * Maps Amazon storage import options onto AmazonStorageImportAdvanced by checked member name, and
 * omitted JSON fields stay null.
 */
namespace MelveVia.Web.API.DTO.ConfigurationSettings.Destination;

using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels;

[DomainSettingsMap(typeof(AmazonStorageImportAdvanced))]
public class AmazonStorageImportAdvancedSettingsDto
{
    /// <summary>
    /// A long size accepts values above the int range, such as 3000000000.
    /// </summary>
    [DomainSettingsMap(nameof(AmazonStorageImportAdvanced.MaxFileSize))]
    public long? MaxFileSize { get; set; }

    [DomainSettingsMap(nameof(AmazonStorageImportAdvanced.CompressObjects))]
    public bool? CompressObjects { get; set; }

    [WriteOnlySecret]
    [DomainSettingsMap(nameof(AmazonStorageImportAdvanced.Key))]
    public string? Key { get; set; }
}
