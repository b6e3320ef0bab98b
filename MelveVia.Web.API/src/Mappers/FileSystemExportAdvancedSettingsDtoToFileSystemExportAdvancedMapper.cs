/*
 * Returns a freshly constructed FileSystemExportAdvanced for the given DTO. No source property is
 * read, so the result carries only the type's own defaults.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class FileSystemExportAdvancedSettingsDtoToFileSystemExportAdvancedMapper : IMappingService<FileSystemExportAdvancedSettingsDto,FileSystemExportAdvanced>
{
    public FileSystemExportAdvanced Map(FileSystemExportAdvancedSettingsDto source)
    {
        FileSystemExportAdvanced fileSystemExportAdvanced = new FileSystemExportAdvanced
        {
          
        };

        // Because the source is never dereferenced, a null argument still yields an object.
        return fileSystemExportAdvanced;
    }
}
