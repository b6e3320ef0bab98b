using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps BatchGeneralMigration configuration model to GeneralSettingsDto.
///     Used for deserializing batch general options configuration JSON to API DTO format.
///     AddressDomainReplacements carried over from domain config.
/// </summary>
public class BatchGeneralMigrationToBatchConfigGeneralSettingsDtoMappper :
    IMappingService<BatchGeneralMigration, GeneralSettingsDto>
{
    /// <summary>
    ///     Maps BatchGeneralMigration configuration model to GeneralSettingsDto.
    /// </summary>
    /// <param name="source">Source BatchGeneralMigration</param>
    /// <returns>Mapped GeneralSettingsDto</returns>
    public GeneralSettingsDto Map(BatchGeneralMigration source)
    {
        // The model names the document and chat fields DocumentsFromDate, DocumentsToDate,
        // ChatMessagesFromDate and ChatMessagesToDate, while the DTO drops the Date suffix. No
        // check is made that a From date comes before its To date. AddressDomainReplacements is
        // assigned by reference.
        return new GeneralSettingsDto
        {
            EmailFrom = source.EmailFrom,
            EmailTo = source.EmailTo,
            AppointmentsFrom = source.AppointmentsFrom,
            AppointmentsTo = source.AppointmentsTo,
            DocumentsFrom = source.DocumentsFromDate,
            DocumentsTo = source.DocumentsToDate,
            ChatMessagesFrom = source.ChatMessagesFromDate,
            ChatMessagesTo = source.ChatMessagesToDate,
            AddressDomainReplacements = source.AddressDomainReplacements
        };
    }
}
