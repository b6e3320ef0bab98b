using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps AmazonStorageImportAdvanced configuration model to AmazonStorageImportAdvancedSettingsDto.
///     Used for deserializing Amazon S3 import configuration JSON to API DTO format.
/// </summary>
public class AmazonStorageImportAdvancedToSettingsDtoMapper 
    : IMappingService<AmazonStorageImportAdvanced, AmazonStorageImportAdvancedSettingsDto>
{
    /// <summary>
    ///     Maps AmazonStorageImportAdvanced configuration model to AmazonStorageImportAdvancedSettingsDto.
    ///     Used for converting Domain configuration model to API DTO format.
    /// </summary>
    /// <param name="source">Source AmazonStorageImportAdvanced</param>
    /// <returns>Mapped AmazonStorageImportAdvancedSettingsDto</returns>
    public AmazonStorageImportAdvancedSettingsDto Map(AmazonStorageImportAdvanced source)
    {
        // This is the reverse of the DTO-to-model mapper and copies the same three fields by the
        // same names. Keeping both lists identical is what lets a stored configuration load back
        // into the DTO and save again without losing MaxFileSize, CompressObjects or Key.
        return new AmazonStorageImportAdvancedSettingsDto
        {
            MaxFileSize = source.MaxFileSize,
            CompressObjects = source.CompressObjects,
            Key = source.Key,
        };
    }
}
