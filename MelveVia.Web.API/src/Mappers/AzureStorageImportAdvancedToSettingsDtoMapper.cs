using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps AzureStorageImportAdvanced configuration model to AzureStorageImportAdvancedSettingsDto.
///     Used for deserializing Azure Storage import configuration JSON to API DTO format.
/// </summary>
public class AzureStorageImportAdvancedToSettingsDtoMapper 
    : IMappingService<AzureStorageImportAdvanced, AzureStorageImportAdvancedSettingsDto>
{
    /// <summary>
    ///     Maps AzureStorageImportAdvanced configuration model to AzureStorageImportAdvancedSettingsDto.
    ///     Used for converting Domain configuration model to API DTO format.
    /// </summary>
    /// <param name="source">Source AzureStorageImportAdvanced</param>
    /// <returns>Mapped AzureStorageImportAdvancedSettingsDto</returns>
    public AzureStorageImportAdvancedSettingsDto Map(AzureStorageImportAdvanced source)
    {
        // This mirrors the DTO-to-model import mapper field by field. A property left out of
        // either list is lost when a stored import configuration loads and saves again.
        return new AzureStorageImportAdvancedSettingsDto
        {
            MaxFileSize = source.MaxFileSize,
            CompressObjects = source.CompressObjects,
            KeyUrl = source.KeyUrl,
            ClientId = source.ClientId,
            ClientSecret = source.ClientSecret,
            AzureStorageTenantIdImport = source.AzureStorageTenantIdImport,
            EncryptionKeyFilePath = source.EncryptionKeyFilePath
        };
    }
}
