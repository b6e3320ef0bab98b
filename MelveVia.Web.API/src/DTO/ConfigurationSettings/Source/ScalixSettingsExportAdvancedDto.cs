/*
 * Holds two optional Scalix export switches, each mapped by nameof to
 * ScalixSettingsExportAdvanced, where null means the client left that switch out of the request.
 */
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(ScalixSettingsExportAdvanced))]
public class ScalixSettingsExportAdvancedDto
{
    [DomainSettingsMap(nameof(ScalixSettingsExportAdvanced.ExportAllGroupMembers))]
    public bool? ExportAllGroupMembers { get; set; }

    [DomainSettingsMap(nameof(ScalixSettingsExportAdvanced.TraceScalixFolderRequests))]
    public bool? TraceScalixFolderRequests { get; set; }
}
