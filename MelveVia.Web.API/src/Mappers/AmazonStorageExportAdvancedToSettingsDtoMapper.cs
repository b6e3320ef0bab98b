/*
 * Turns the domain model back into the advanced export settings DTO, copying only the page size
 * and the key.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers;

public class AmazonStorageExportAdvancedToSettingsDtoMapper : IMappingService<AmazonStorageExportAdvanced, AmazonStorageExportAdvancedSettingsDto>
{
    public AmazonStorageExportAdvancedSettingsDto Map(AmazonStorageExportAdvanced source)
    {
        return new AmazonStorageExportAdvancedSettingsDto
        {
            PageSize = source.PageSize,
            Key = source.Key
        };
    }
}
