/*
 * Maps a mail-archive export advanced-settings DTO to its domain settings object by returning a
 * new MailArchiveExportAdvancedSettings with its default values. No property of the source is
 * copied.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using MelveVia.Web.API.Mappers.Utils;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class MailArchiveExportAdvancedSettingsDtoToMailArchiveExportAdvancedSettingsMapper : IMappingService<MailArchiveExportAdvancedSettingsDto, MailArchiveExportAdvancedSettings>
{
    public MailArchiveExportAdvancedSettings Map(MailArchiveExportAdvancedSettingsDto source)
    {
        return new MailArchiveExportAdvancedSettings();
    }
}
