using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps BoxExportAdvancedSettings configuration model to BoxExportAdvancedSettingsDto.
///     Used for deserializing Box export configuration JSON to API DTO format.
/// </summary>
public class BoxExportAdvancedSettingsToSettingsDtoMapper 
    : IMappingService<BoxExportAdvancedSettings, BoxExportAdvancedSettingsDto>
{
    /// <summary>
    ///     Maps BoxExportAdvancedSettings configuration model to BoxExportAdvancedSettingsDto.
    ///     Used for converting Domain configuration model to API DTO format.
    /// </summary>
    /// <param name="source">Source BoxExportAdvancedSettings</param>
    /// <returns>Mapped BoxExportAdvancedSettingsDto</returns>
    public BoxExportAdvancedSettingsDto Map(BoxExportAdvancedSettings source)
    {
        // This is the reverse of the DTO-to-model Box export mapper. The three fields must match
        // that mapper, or a value is lost when the configuration is saved and loaded again.
        return new BoxExportAdvancedSettingsDto
        {
            SharingType = source.SharingType,
            RetryCount = source.RetryCount,
            Timeout = source.Timeout
        };
    }
}
