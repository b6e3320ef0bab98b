/*
 * Reverse of the DTO-to-model export mapper. It copies PageSize and DecryptionKeyFilePath from the
 * stored Google Cloud Storage export settings into the DTO.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers
{
    public class GoogleCloudStorageExportAdvancedToSettingsDtoMapper : IMappingService<GoogleCloudStorageExportAdvanced, GoogleCloudStorageExportAdvancedSettingsDto>
    {
        public GoogleCloudStorageExportAdvancedSettingsDto Map(GoogleCloudStorageExportAdvanced source)
        {
            // Both values pass through as stored, so the key path the model holds is handed to the
            // caller as is.
            return new GoogleCloudStorageExportAdvancedSettingsDto()
            {
                PageSize = source.PageSize,
                DecryptionKeyFilePath = source.DecryptionKeyFilePath
            };
        }
    }
}
