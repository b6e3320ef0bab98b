/*
 * Builds a FileSystemExportAdvancedSettingsDto for a domain FileSystemExportAdvanced. The
 * initializer assigns nothing, so the DTO holds its own defaults.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class FileSystemExportAdvancedToSettingsDtoMapper : IMappingService<
    FileSystemExportAdvanced, FileSystemExportAdvancedSettingsDto>
{
    public FileSystemExportAdvancedSettingsDto
        Map(FileSystemExportAdvanced source)
    {
        // The source is not read here, so a null argument does not throw and each call returns a
        // new, default DTO.
        FileSystemExportAdvancedSettingsDto fileSystemExportAdvanced = new FileSystemExportAdvancedSettingsDto
        {
        };

        return fileSystemExportAdvanced;
    }
}
