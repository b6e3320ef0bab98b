/*
 * Builds the domain's BatchGeneralMigration from the general settings DTO. It carries the From and
 * To bounds for email, appointments, documents and chat messages, plus the address domain
 * replacements.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class GeneralSettingsDtoToBatchGeneralMigrationMapper : IMappingService<GeneralSettingsDto, BatchGeneralMigration>
{
    public BatchGeneralMigration Map(GeneralSettingsDto source)
    {
        // Document and chat bounds are renamed on the way; for example, DocumentsFrom becomes
        // DocumentsFromDate. Email and appointment bounds keep their names, and nothing checks
        // that a From value precedes its To value.
        BatchGeneralMigration generalMigration = new()
        {
            EmailFrom = source.EmailFrom,
            EmailTo = source.EmailTo,
            AppointmentsFrom = source.AppointmentsFrom,
            AppointmentsTo = source.AppointmentsTo,
            DocumentsFromDate = source.DocumentsFrom,
            DocumentsToDate = source.DocumentsTo,
            ChatMessagesFromDate = source.ChatMessagesFrom,
            ChatMessagesToDate = source.ChatMessagesTo,
            AddressDomainReplacements = source.AddressDomainReplacements
        };

        return generalMigration;
    }
}
