/*
 * Builds the Google Vault import advanced model from the DTO, copying only the timeout, batch
 * count, retry count and lock retry count.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers
{
    public class GoogleVaultImportAdvancedSettingsDtoToGoogleVaultImportAdvancedMapper : IMappingService<GoogleVaultImportAdvancedSettingsDto, GoogleVaultImportAdvanced>
    {
        public GoogleVaultImportAdvanced Map(GoogleVaultImportAdvancedSettingsDto source)
        {
            // Other model properties keep their constructor values. The four numbers are copied
            // without range checks.
            var googleVaultImportAdvanced= new GoogleVaultImportAdvanced();
            googleVaultImportAdvanced.Timeout = source.Timeout;
            googleVaultImportAdvanced.MaximumBatchCount = source.MaximumBatchCount;
            googleVaultImportAdvanced.RetryCount = source.RetryCount;
            googleVaultImportAdvanced.LockRetryCount = source.LockRetryCount;

            return googleVaultImportAdvanced;
        }
    }
}
