/*
 * Converts the PST export advanced settings DTO into the domain settings object by copying six
 * properties under identical names. These are the extended MAPI property setting and the five
 * PstArchive2Anywhere values for type, address, key, retry and timeout. Nothing is validated or
 * defaulted, so retry and timeout values arrive exactly as the caller sent them.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers
{
    public class PstExportAdvancedSettingsDtoToPstExportAdvancedSettingsMapper : IMappingService<PstExportAdvancedSettingsDto, PstExportAdvancedSettings>
    {
        public PstExportAdvancedSettings Map(PstExportAdvancedSettingsDto source)
        {
            var entity = new PstExportAdvancedSettings
            {
                PstExtendedMapiProperties = source.PstExtendedMapiProperties,
                PstArchive2AnywhereType = source.PstArchive2AnywhereType,
                PstArchive2AnywhereUri = source.PstArchive2AnywhereUri,
                PstArchive2AnywhereApiKey = source.PstArchive2AnywhereApiKey,
                PstArchive2AnywhereRetry = source.PstArchive2AnywhereRetry,
                PstArchive2AnywhereTimeout = source.PstArchive2AnywhereTimeout
            };

            return entity;
        }
    }
}
