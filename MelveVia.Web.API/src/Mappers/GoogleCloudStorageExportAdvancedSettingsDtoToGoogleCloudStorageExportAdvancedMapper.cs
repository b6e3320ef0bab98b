/*
 * Copies the Google Cloud Storage export advanced settings from the DTO into the domain model,
 * carrying PageSize and DecryptionKeyFilePath across unchanged.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers
{
    public class GoogleCloudStorageExportAdvancedSettingsDtoToGoogleCloudStorageExportAdvancedMapper : IMappingService<GoogleCloudStorageExportAdvancedSettingsDto, GoogleCloudStorageExportAdvanced>
    {
        public GoogleCloudStorageExportAdvanced Map(GoogleCloudStorageExportAdvancedSettingsDto source)
        {
            // PageSize is not range-checked here, and a null source throws NullReferenceException
            // on the first read.
            return new GoogleCloudStorageExportAdvanced()
            {
                PageSize = source.PageSize,
                DecryptionKeyFilePath = source.DecryptionKeyFilePath
            };
        }
    }
}
