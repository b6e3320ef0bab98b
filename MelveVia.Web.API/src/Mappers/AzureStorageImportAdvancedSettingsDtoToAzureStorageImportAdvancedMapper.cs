using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps AzureStorageImportAdvancedSettingsDto to AzureStorageImportAdvanced configuration model.
///     Transforms API DTO to Domain configuration model for storing Azure Storage import advanced settings in JSON.
/// </summary>
public class AzureStorageImportAdvancedSettingsDtoToAzureStorageImportAdvancedMapper 
    : IMappingService<AzureStorageImportAdvancedSettingsDto, AzureStorageImportAdvanced>
{
    /// <summary>
    ///     Maps AzureStorageImportAdvancedSettingsDto to AzureStorageImportAdvanced configuration model.
    ///     Transforms API DTO to Domain configuration model for storing in JSON.
    /// </summary>
    /// <param name="source">Source AzureStorageImportAdvancedSettingsDto</param>
    /// <returns>Mapped AzureStorageImportAdvanced configuration model</returns>
    public AzureStorageImportAdvanced Map(AzureStorageImportAdvancedSettingsDto source)
    {
        // The import side uses an encryption key path and AzureStorageTenantIdImport, while export
        // uses a decryption key path and AzureStorageTenantIdExport. Keep the two sides apart when
        // editing. Every field is copied as sent, with no check.
        return new AzureStorageImportAdvanced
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
