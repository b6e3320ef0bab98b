/*
 * Maps the advanced Zimbra export settings from the API DTO into the domain model. It is the
 * reverse of ZimbraSettingsExportAdvancedToSettingsDtoMapper, and both copy the same ten
 * properties under the same names. A property added to only one direction will not survive a round
 * trip through the API.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class ZimbraSettingsExportAdvancedDtoToZimbraSettingsExportAdvancedMapper : IMappingService<ZimbraSettingsExportAdvancedDto, ZimbraSettingsExportAdvanced>
{
    public ZimbraSettingsExportAdvanced Map(ZimbraSettingsExportAdvancedDto source)
    {
        // Folder lists and categories are assigned straight from the DTO, with no filtering,
        // defaulting or validation at this step.
        return new ZimbraSettingsExportAdvanced()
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
