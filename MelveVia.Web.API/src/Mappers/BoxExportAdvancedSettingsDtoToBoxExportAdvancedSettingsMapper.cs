using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps BoxExportAdvancedSettingsDto to BoxExportAdvancedSettings configuration model.
///     Transforms API DTO to Domain configuration model for storing Box export advanced settings in JSON.
/// </summary>
public class BoxExportAdvancedSettingsDtoToBoxExportAdvancedSettingsMapper 
    : IMappingService<BoxExportAdvancedSettingsDto, BoxExportAdvancedSettings>
{
    /// <summary>
    ///     Maps BoxExportAdvancedSettingsDto to BoxExportAdvancedSettings configuration model.
    ///     Transforms API DTO to Domain configuration model for storing in JSON.
    /// </summary>
    /// <param name="source">Source BoxExportAdvancedSettingsDto</param>
    /// <returns>Mapped BoxExportAdvancedSettings configuration model</returns>
    public BoxExportAdvancedSettings Map(BoxExportAdvancedSettingsDto source)
    {
        // SharingType, RetryCount and Timeout are copied as sent. No lower or upper bound is put
        // on RetryCount or Timeout. The reverse mapper must keep the same list so the stored Box
        // export settings load back unchanged.
        return new BoxExportAdvancedSettings
        {
            SharingType = source.SharingType,
            RetryCount = source.RetryCount,
            Timeout = source.Timeout
        };
    }
}
