/*
 * Reverse of the Takeout DTO-to-model mapper. It copies the same three export settings from the
 * stored model into the DTO unchanged.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers
{
    public class GoogleTakeoutExportAdvancedSettingsToSettingsDtoMapper : IMappingService<GoogleTakeoutExportAdvancedSettings, GoogleTakeoutExportAdvancedSettingsDto>
    {
        public GoogleTakeoutExportAdvancedSettingsDto Map(GoogleTakeoutExportAdvancedSettings source)
        {
            // A null source throws NullReferenceException at the first read in the initializer.
            return new GoogleTakeoutExportAdvancedSettingsDto ()
            {
                TemporaryLocalStorage = source.TemporaryLocalStorage,
                IncludedMboxFiles = source.IncludedMboxFiles,
                AlwaysProcessQuarantineMbox = source.AlwaysProcessQuarantineMbox
            };
        }
    }
}
