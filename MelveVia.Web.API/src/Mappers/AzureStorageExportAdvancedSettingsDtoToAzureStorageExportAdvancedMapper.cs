using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps AzureStorageExportAdvancedSettingsDto to AzureStorageExportAdvanced configuration model.
///     Transforms API DTO to Domain configuration model for storing Azure Storage export advanced settings in JSON.
/// </summary>
public class AzureStorageExportAdvancedSettingsDtoToAzureStorageExportAdvancedMapper 
    : IMappingService<AzureStorageExportAdvancedSettingsDto, AzureStorageExportAdvanced>
{
    /// <summary>
    ///     Maps AzureStorageExportAdvancedSettingsDto to AzureStorageExportAdvanced configuration model.
    ///     Transforms API DTO to Domain configuration model for storing in JSON.
    /// </summary>
    /// <param name="source">Source AzureStorageExportAdvancedSettingsDto</param>
    /// <returns>Mapped AzureStorageExportAdvanced configuration model</returns>
    public AzureStorageExportAdvanced Map(AzureStorageExportAdvancedSettingsDto source)
    {
        // The ClientSecret and the decryption key path are copied into the stored model as sent,
        // with no check. Any property added to the DTO must also be listed here and in the reverse
        // mapper, or it will not survive saving and loading.
        return new AzureStorageExportAdvanced
        {
            PageSize = source.PageSize,
            KeyUrl = source.KeyUrl,
            ClientId = source.ClientId,
            ClientSecret = source.ClientSecret,
            AzureStorageTenantIdExport = source.AzureStorageTenantIdExport,
            DecryptionKeyFilePath = source.DecryptionKeyFilePath
        };
    }
}
