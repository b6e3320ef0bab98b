using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps DropBoxExportAdvancedSettingsDto to DropBoxExportAdvancedSettings configuration model.
///     Transforms API DTO to Domain configuration model for storing DropBox export advanced settings in JSON.
/// </summary>
public class DropBoxExportAdvancedSettingsDtoToDropBoxExportAdvancedSettingsMapper 
    : IMappingService<DropBoxExportAdvancedSettingsDto, DropBoxExportAdvancedSettings>
{
    /// <summary>
    ///     Maps DropBoxExportAdvancedSettingsDto to DropBoxExportAdvancedSettings configuration model.
    ///     Transforms API DTO to Domain configuration model for storing in JSON.
    /// </summary>
    /// <param name="source">Source DropBoxExportAdvancedSettingsDto</param>
    /// <returns>Mapped DropBoxExportAdvancedSettings configuration model</returns>
    public DropBoxExportAdvancedSettings Map(DropBoxExportAdvancedSettingsDto source)
    {
        // The four fields are copied with no bounds, so a zero or negative
        // DropboxMaximumResultsPerRequest, RetryCount or Timeout is stored as sent. Any field
        // added here must also go in the reverse mapper so it survives saving and loading.
        return new DropBoxExportAdvancedSettings
        {
            SharingType = source.SharingType,
            DropboxMaximumResultsPerRequest = source.DropboxMaximumResultsPerRequest,
            RetryCount = source.RetryCount,
            Timeout = source.Timeout
        };
    }
}
