/*
 * Carries the file system connection settings DTO on to the parameter model, copying the same five
 * values under identical names. Together with the details-to-DTO mapper, this moves these settings
 * from domain model to DTO to parameters.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

public class FileSystemConnectionSettingsToParamsMapper : IMappingService<FileSystemConnectionSettingsDto,FileSystemSettingsParams>
{
   
    
    public FileSystemSettingsParams Map(FileSystemConnectionSettingsDto source)
    {
        // The local is named dto but holds the parameter model. A null source throws
        // NullReferenceException on the first read.
        var dto = new FileSystemSettingsParams
        {
            MigrateTopLevelFolder = source.MigrateTopLevelFolder,
            SetMigratingUserAsOwner = source.SetMigratingUserAsOwner,
            FileSystemDocumentSharing = source.FileSystemDocumentSharing,
            ExcludedAccountPermissions = source.ExcludedAccountPermissions,
            ResolveEmailAddresses = source.ResolveEmailAddresses
        };

        return dto;
    }
}
