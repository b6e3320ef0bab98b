using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps DropBoxExportAdvancedSettings configuration model to DropBoxExportAdvancedSettingsDto.
///     Used for deserializing DropBox export configuration JSON to API DTO format.
/// </summary>
public class DropBoxExportAdvancedSettingsToSettingsDtoMapper 
    : IMappingService<DropBoxExportAdvancedSettings, DropBoxExportAdvancedSettingsDto>
{
    /// <summary>
    ///     Maps DropBoxExportAdvancedSettings configuration model to DropBoxExportAdvancedSettingsDto.
    ///     Used for converting Domain configuration model to API DTO format.
    /// </summary>
    /// <param name="source">Source DropBoxExportAdvancedSettings</param>
    /// <returns>Mapped DropBoxExportAdvancedSettingsDto</returns>
    public DropBoxExportAdvancedSettingsDto Map(DropBoxExportAdvancedSettings source)
    {
        // This mirrors the DTO-to-model DropBox export mapper and copies the same four fields. A
        // mismatch between the two lists loses a value when the stored configuration loads and
        // saves again.
        return new DropBoxExportAdvancedSettingsDto
        {
            SharingType = source.SharingType,
            DropboxMaximumResultsPerRequest = source.DropboxMaximumResultsPerRequest,
            RetryCount = source.RetryCount,
            Timeout = source.Timeout
        };
    }
}
