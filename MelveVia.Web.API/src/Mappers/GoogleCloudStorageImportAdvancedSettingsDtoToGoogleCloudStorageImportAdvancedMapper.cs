/*
 * Builds Google Cloud Storage import advanced settings from the DTO by creating an empty model and
 * assigning four properties to it.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers
{
    public class GoogleCloudStorageImportAdvancedSettingsDtoToGoogleCloudStorageImportAdvancedMapper : IMappingService<GoogleCloudStorageImportAdvancedSettingsDto, GoogleCloudStorageImportAdvanced>
    {
        public GoogleCloudStorageImportAdvanced Map(GoogleCloudStorageImportAdvancedSettingsDto source)
        {
            var google = new GoogleCloudStorageImportAdvanced();
            // Each conditional yields null when the DTO value is null and the value itself
            // otherwise, so the result matches a direct copy. A MaxFileSize of 500 stays 500, and
            // a missing one stays null rather than becoming zero.
            google.MaxFileSize = source.MaxFileSize == null ? default(long?) : source.MaxFileSize;
            google.CompressObjects = source.CompressObjects == null ? default(bool?) : source.CompressObjects;
            // The KMS key name and encryption key path follow the same pattern: a null stays null
            // and any other string passes through unchanged.
            google.KMSKeyFullName = source.KMSKeyFullName == null ? null : source.KMSKeyFullName;
            google.EncryptionKeyFilePath = source.EncryptionKeyFilePath == null ? null : source.EncryptionKeyFilePath;

            return google;
        }
    }
}
