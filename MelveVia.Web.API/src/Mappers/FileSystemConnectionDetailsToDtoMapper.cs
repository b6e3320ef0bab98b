/*
 * Copies the file system connection details from the domain model into the connection settings
 * DTO, renaming fields on the way; for example, DocumentsTopLevelFolder becomes
 * MigrateTopLevelFolder and DocumentSharingType becomes FileSystemDocumentSharing.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers;

public class FileSystemConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsFileSystemModel, FileSystemConnectionSettingsDto>
{
    
    public FileSystemConnectionSettingsDto Map(ConnectionDetailsFileSystemModel source)
    {
        // Source and target names differ here, so a property renamed on either side has to be
        // matched by hand in this initializer.
        var dto = new  FileSystemConnectionSettingsDto
        {
            MigrateTopLevelFolder = source.DocumentsTopLevelFolder,
            SetMigratingUserAsOwner = source.DocumentsSetMigratingUserAsOwner,
            FileSystemDocumentSharing = source.DocumentSharingType,
            ExcludedAccountPermissions = source.DocumentsExcludedADAccounts,
            ResolveEmailAddresses = source.DocumentsResolveAdEmailAddresses
        };

        return dto;
    }
}
