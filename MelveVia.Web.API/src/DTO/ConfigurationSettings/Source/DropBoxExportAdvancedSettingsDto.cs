/*
 * Holds advanced Dropbox export settings, mapping each nullable property by attribute to the
 * same-named member of DropBoxExportAdvancedSettings. It has the same SharingType, RetryCount and
 * Timeout settings as the Box DTO, plus a Dropbox results-per-request setting.
 */
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;
using System.Text.Json.Serialization;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(DropBoxExportAdvancedSettings))]
public class DropBoxExportAdvancedSettingsDto
{
    /// <summary>
    /// JsonStringEnumConverter makes JSON carry SharingType as the member name rather than its
    /// number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(DropBoxExportAdvancedSettings.SharingType))]
    public DocumentEmailSharingType? SharingType { get; set; }
	
    /// <summary>
    /// This property is nullable like the rest of the class, so it can carry no value.
    /// </summary>
    [DomainSettingsMap(nameof(DropBoxExportAdvancedSettings.DropboxMaximumResultsPerRequest))]
    public int? DropboxMaximumResultsPerRequest { get; set; }

    [DomainSettingsMap(nameof(DropBoxExportAdvancedSettings.RetryCount))]
    public int? RetryCount { get; set; }

    [DomainSettingsMap(nameof(DropBoxExportAdvancedSettings.Timeout))]
    public int? Timeout { get; set; }
}
