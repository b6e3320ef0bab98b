/*
 * Carries PST export advanced settings: a list of extended MAPI property names, plus the type,
 * address, key, retry count and timeout for an archive stub service. The stub type travels as an
 * enum member name in JSON, and each property maps by nameof to PstExportAdvancedSettings.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(PstExportAdvancedSettings))]
public class PstExportAdvancedSettingsDto
{
    [DomainSettingsMap(nameof(PstExportAdvancedSettings.PstExtendedMapiProperties))]
    public List<ExtendedMapiPropertyName> PstExtendedMapiProperties { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(PstExportAdvancedSettings.PstArchive2AnywhereType))]
    public StubArchiveType? PstArchive2AnywhereType { get; set; }

    [DomainSettingsMap(nameof(PstExportAdvancedSettings.PstArchive2AnywhereUri))]
    public string PstArchive2AnywhereUri { get; set; }

    [WriteOnlySecret]
    [DomainSettingsMap(nameof(PstExportAdvancedSettings.PstArchive2AnywhereApiKey))]
    public string PstArchive2AnywhereApiKey { get; set; }

    /// <summary>
    /// Retry and timeout are nullable ints with no unit or range set in this class.
    /// </summary>
    [DomainSettingsMap(nameof(PstExportAdvancedSettings.PstArchive2AnywhereRetry))]
    public int? PstArchive2AnywhereRetry { get; set; }

    [DomainSettingsMap(nameof(PstExportAdvancedSettings.PstArchive2AnywhereTimeout))]
    public int? PstArchive2AnywhereTimeout { get; set; }
}
