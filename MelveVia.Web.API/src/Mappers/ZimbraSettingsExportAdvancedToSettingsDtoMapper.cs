/*
 * Maps the advanced Zimbra export settings from the domain model into the API DTO. It mirrors
 * ZimbraSettingsExportAdvancedDtoToZimbraSettingsExportAdvancedMapper property for property.
 * Because of that, both classes must change together whenever a setting is added.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class ZimbraSettingsExportAdvancedToSettingsDtoMapper : IMappingService<ZimbraSettingsExportAdvanced, ZimbraSettingsExportAdvancedDto>
{
    public ZimbraSettingsExportAdvancedDto Map(ZimbraSettingsExportAdvanced source)
    {
        // All ten properties are assigned unchanged. Any property left out here reaches the client
        // with the DTO's default value.
        return new ZimbraSettingsExportAdvancedDto()
        {
            IncomingAppointmentFolders = source.IncomingAppointmentFolders,
            IncomingTaskFolders = source.IncomingTaskFolders,
            ExportAllGroupMembers = source.ExportAllGroupMembers,
            IncomingContactFolders = source.IncomingContactFolders,
            IncomingMailFolders = source.IncomingMailFolders,
            ZimbraAllowDuplicateMessages = source.ZimbraAllowDuplicateMessages,
            Categories = source.Categories,
            UnavailableWait = source.UnavailableWait,
            UseSoapDate = source.UseSoapDate,
            ZimbraDirectMailboxConnection = source.ZimbraDirectMailboxConnection
        };
    }
}
