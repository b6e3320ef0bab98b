/*
 * Copies the stored Google Cloud Storage import advanced settings into the DTO, the reverse of the
 * DTO-to-model mapper.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers
{
    public class GoogleCloudStorageImportAdvancedToSettingsDtoMapper : IMappingService<GoogleCloudStorageImportAdvanced, GoogleCloudStorageImportAdvancedSettingsDto>
    {
        public GoogleCloudStorageImportAdvancedSettingsDto Map(GoogleCloudStorageImportAdvanced source)
        {
            
            // Nullable values are assigned directly, so a null MaxFileSize or CompressObjects in
            // the model remains null in the DTO. A null source throws when the first property is
            // read.
            return new GoogleCloudStorageImportAdvancedSettingsDto ()
            {
                MaxFileSize = source.MaxFileSize,
                CompressObjects = source.CompressObjects,
                KMSKeyFullName = source.KMSKeyFullName,
                EncryptionKeyFilePath = source.EncryptionKeyFilePath
            };
        }
    }
}
