/*
 * Copies the Google Takeout export advanced settings from the DTO into the domain model: the
 * temporary storage location, the included mbox files and the quarantine mbox flag.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.Mappers
{
    public class GoogleTakeoutExportAdvancedSettingsDtoToGoogleTakeoutExportAdvancedSettingsMapper : IMappingService<GoogleTakeoutExportAdvancedSettingsDto, GoogleTakeoutExportAdvancedSettings>
    {
        public GoogleTakeoutExportAdvancedSettings Map(GoogleTakeoutExportAdvancedSettingsDto source)
        {
            // Nothing is checked or defaulted, so IncludedMboxFiles arrives exactly as the DTO
            // holds it.
            return new GoogleTakeoutExportAdvancedSettings ()
            {
                TemporaryLocalStorage = source.TemporaryLocalStorage,
                IncludedMboxFiles = source.IncludedMboxFiles,
                AlwaysProcessQuarantineMbox = source.AlwaysProcessQuarantineMbox
            };
        }
    }
}
