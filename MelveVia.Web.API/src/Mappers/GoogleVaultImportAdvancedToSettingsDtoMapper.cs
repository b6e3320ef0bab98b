/*
 * Copies the four Google Vault import tuning values (timeout, maximum batch count, retry count and
 * lock retry count) from the domain configuration model into the API settings DTO, one property to
 * one property with no conversion.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers
{
    public class GoogleVaultImportAdvancedToSettingsDtoMapper : IMappingService<GoogleVaultImportAdvanced, GoogleVaultImportAdvancedSettingsDto>
    {
        public GoogleVaultImportAdvancedSettingsDto Map(GoogleVaultImportAdvanced source)
        {
            var result = new GoogleVaultImportAdvancedSettingsDto
            {
                Timeout = source.Timeout,
                MaximumBatchCount = source.MaximumBatchCount,
                RetryCount = source.RetryCount,
                LockRetryCount = source.LockRetryCount
            };

            return result;
        }
    }
}
