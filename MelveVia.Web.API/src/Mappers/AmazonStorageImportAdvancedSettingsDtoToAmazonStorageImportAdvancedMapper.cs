using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps AmazonStorageImportAdvancedSettingsDto to AmazonStorageImportAdvanced configuration model.
///     Transforms API DTO to Domain configuration model for storing Amazon S3 import advanced settings in JSON.
/// </summary>
public class AmazonStorageImportAdvancedSettingsDtoToAmazonStorageImportAdvancedMapper 
    : IMappingService<AmazonStorageImportAdvancedSettingsDto, AmazonStorageImportAdvanced>
{
    /// <summary>
    ///     Maps AmazonStorageImportAdvancedSettingsDto to AmazonStorageImportAdvanced configuration model.
    ///     Transforms API DTO to Domain configuration model for storing in JSON.
    /// </summary>
    /// <param name="source">Source AmazonStorageImportAdvancedSettingsDto</param>
    /// <returns>Mapped AmazonStorageImportAdvanced configuration model</returns>
    public AmazonStorageImportAdvanced Map(AmazonStorageImportAdvancedSettingsDto source)
    {
        // Every field is copied one to one with no check or default, so a null or out-of-range
        // MaxFileSize or Key from the client is stored as sent. A new property on the DTO must be
        // added here and in the reverse mapper, or it is dropped on save and comes back empty on
        // load.
        return new AmazonStorageImportAdvanced
        {
            MaxFileSize = source.MaxFileSize,
            CompressObjects = source.CompressObjects,
            Key = source.Key
        };
    }
}
