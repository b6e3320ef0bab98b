/*
 * Produces the PST export advanced settings DTO from the domain object, the reverse of the
 * DTO-to-settings mapping, copying the same six properties by name. Both directions list the
 * fields by hand, so a property added to one class has to be added to both mappers to be carried
 * each way.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers
{
    public class PstExportAdvancedSettingsToSettingsDtoMapper : IMappingService<PstExportAdvancedSettings, PstExportAdvancedSettingsDto>
    {
        public PstExportAdvancedSettingsDto Map(PstExportAdvancedSettings source)
        {
            var dto = new PstExportAdvancedSettingsDto
            {
                PstExtendedMapiProperties = source.PstExtendedMapiProperties,
                PstArchive2AnywhereType = source.PstArchive2AnywhereType,
                PstArchive2AnywhereUri = source.PstArchive2AnywhereUri,
                PstArchive2AnywhereApiKey = source.PstArchive2AnywhereApiKey,
                PstArchive2AnywhereRetry = source.PstArchive2AnywhereRetry,
                PstArchive2AnywhereTimeout = source.PstArchive2AnywhereTimeout
            };
            return dto;
        }
    }
}
