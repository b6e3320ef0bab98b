using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps AzureStorageExportAdvanced configuration model to AzureStorageExportAdvancedSettingsDto.
///     Used for deserializing Azure Storage export configuration JSON to API DTO format.
/// </summary>
public class AzureStorageExportAdvancedToSettingsDtoMapper 
    : IMappingService<AzureStorageExportAdvanced, AzureStorageExportAdvancedSettingsDto>
{
    /// <summary>
    ///     Maps AzureStorageExportAdvanced configuration model to AzureStorageExportAdvancedSettingsDto.
    ///     Used for converting Domain configuration model to API DTO format.
    /// </summary>
    /// <param name="source">Source AzureStorageExportAdvanced</param>
    /// <returns>Mapped AzureStorageExportAdvancedSettingsDto</returns>
    public AzureStorageExportAdvancedSettingsDto Map(AzureStorageExportAdvanced source)
    {
        // This is the reverse of the DTO-to-model export mapper and copies the same six fields.
        // Keeping both lists the same lets a stored export configuration load and save again
        // without losing PageSize, the key settings or the client credentials.
        return new AzureStorageExportAdvancedSettingsDto
        {
            PageSize = source.PageSize,
            KeyUrl = source.KeyUrl,
            ClientId = source.ClientId,
            ClientSecret = source.ClientSecret,
            AzureStorageTenantIdExport = source.AzureStorageTenantIdExport,
            DecryptionKeyFilePath = source.DecryptionKeyFilePath,
        };
    }
}
