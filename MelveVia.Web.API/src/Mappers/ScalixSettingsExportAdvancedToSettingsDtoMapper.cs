/*
 * Builds the advanced Scalix export settings DTO from the domain model, the mirror of the
 * DTO-to-domain mapper.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class ScalixSettingsExportAdvancedToSettingsDtoMapper : IMappingService<ScalixSettingsExportAdvanced,
    ScalixSettingsExportAdvancedDto>
{
    public ScalixSettingsExportAdvancedToSettingsDtoMapper()
    {
    }

    public ScalixSettingsExportAdvancedDto Map(ScalixSettingsExportAdvanced source)
    {
        // The same two flags are copied back, so mapping the DTO to the domain model and back
        // returns the same values.
        return new ScalixSettingsExportAdvancedDto
        {
            ExportAllGroupMembers = source.ExportAllGroupMembers,
            TraceScalixFolderRequests = source.TraceScalixFolderRequests
        };
    }
}
