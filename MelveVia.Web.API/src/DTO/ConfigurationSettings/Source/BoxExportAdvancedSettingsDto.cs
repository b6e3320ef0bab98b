/*
 * Holds advanced Box export settings, mapping each nullable property by attribute to the
 * same-named member of BoxExportAdvancedSettings.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(BoxExportAdvancedSettings))]
public class BoxExportAdvancedSettingsDto
{
    /// <summary>
    /// The converter reads and writes SharingType as the enum member's name instead of its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(BoxExportAdvancedSettings.SharingType))]
    public DocumentEmailSharingType? SharingType { get; set; }

    [DomainSettingsMap(nameof(BoxExportAdvancedSettings.RetryCount))]
    public int? RetryCount { get; set; }

    [DomainSettingsMap(nameof(BoxExportAdvancedSettings.Timeout))]
    public int? Timeout { get; set; }
}
