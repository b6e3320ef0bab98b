/*
 * Turns the advanced Amazon storage export settings DTO into the domain model by copying the page
 * size and key unchanged. The reverse mapper below copies the same two fields back.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers;

public class AmazonStorageExportAdvancedSettingsDtoToAmazonStorageExportAdvancedMapper : IMappingService<AmazonStorageExportAdvancedSettingsDto, AmazonStorageExportAdvanced>
{
    public AmazonStorageExportAdvanced Map(AmazonStorageExportAdvancedSettingsDto source)
    {
        return new AmazonStorageExportAdvanced
        {
            PageSize = source.PageSize,
            Key = source.Key
        };
    }
}
