/*
 * Builds the domain model for advanced Scalix export settings from its DTO by copying its two
 * flags.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class
    ScalixSettingsExportAdvancedDtoToScalixSettingsExportAdvancedMapper : IMappingService<
    ScalixSettingsExportAdvancedDto, ScalixSettingsExportAdvanced>
{
    public ScalixSettingsExportAdvancedDtoToScalixSettingsExportAdvancedMapper()
    {
    }

    public ScalixSettingsExportAdvanced Map(ScalixSettingsExportAdvancedDto source)
    {
        // Only the group-member export flag and the folder-request tracing flag exist on either
        // side, so the object maps with nothing left over.
        return new ScalixSettingsExportAdvanced
        {
            ExportAllGroupMembers = source.ExportAllGroupMembers,
            TraceScalixFolderRequests = source.TraceScalixFolderRequests
        };
    }
}
