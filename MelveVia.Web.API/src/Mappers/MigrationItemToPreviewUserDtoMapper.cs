/*
 * Builds the PreviewUserDto for a migration item. Unlike the MigrationItemDto mapping, it leaves
 * out the Id, the password flag and LinksParser, but it adds both object references.
 */
using MelveVia.Migrate.Common.Mappers;
using ObbeNo.DataAccess.Models;
using MelveVia.Web.API.DTO;

namespace MelveVia.Web.API.Mappers;

public class MigrationItemToPreviewUserDtoMapper : IMappingService<MigrationItem, PreviewUserDto>
{
    public PreviewUserDto Map(MigrationItem source)
    {
        return new PreviewUserDto
        {
            Migrate = source.Migrate,
            IsPriority = source.Priority,
            ExportType = source.ExportType.ToString(),
            ExportName = source.ExportName,
            ImportObjectType = source.ImportType.ToString(),
            ImportName = source.ImportName,
            ItemName = source.Name,
            ArchivePath = source.ArchivePath,
            DocumentsPath = source.DocumentsPath,
            DocumentsDestinationPath = source.DocumentsDestinationPath,
            Mail = source.Mail,
            Contacts = source.Contacts,
            Calendar = source.Calendar,
            Drive = source.Drive,
            Sites = source.Sites,
            Tasks = source.Tasks,
            Conversations = source.Channels,
            Notes = source.Notes,
            ExportObjectRef = source.ObjectRef,
            ImportObjectRef = source.ImportObjectRef,
            Description = source.Description,
        };
    }
}
