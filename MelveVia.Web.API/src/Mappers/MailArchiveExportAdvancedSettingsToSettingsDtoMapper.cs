/*
 * Maps the domain mail-archive export advanced settings to a new DTO holding its default values.
 * No property of the source is copied across.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class MailArchiveExportAdvancedSettingsToSettingsDtoMapper : IMappingService<MailArchiveExportAdvancedSettings, MailArchiveExportAdvancedSettingsDto>
{
    public MailArchiveExportAdvancedSettingsDto Map(MailArchiveExportAdvancedSettings source)
    {
        return new MailArchiveExportAdvancedSettingsDto();
    }
}
