/*
 * Builds the MigrationItemDto from a stored MigrationItem, copying its identity, export and import
 * types, paths and per-workload flags field by field.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Mappers;

public class MigrationItemToMigrationItemDtoMapper : IMappingService<MigrationItem, MigrationItemDto>
{
    public MigrationItemDto Map(MigrationItem source)
    {
        return new MigrationItemDto
        {
            Id = source.Id,
            ImportType = source.ImportType,
            ExportType = source.ExportType,
            Migrate = source.Migrate,
            IsPriority = source.Priority,
            ExportName = source.ExportName,
            ImportName = source.ImportName,
            Name = source.Name,
            Description = source.Description,
            DocumentsPath = source.DocumentsPath,
            DocumentsDestinationPath = source.DocumentsDestinationPath,
            ArchivePath = source.ArchivePath,
            IsPasswordSet = !string.IsNullOrEmpty(source.Password),
            Mail = source.Mail,
            Contacts = source.Contacts,
            Tasks = source.Tasks,
            Drive = source.Drive,
            Calendar = source.Calendar,
            Sites = source.Sites,
            Notes = source.Notes,
            Channels = source.Channels,
            LinksParser = source.LinksParser,
        };
    }
}
