/*
 * Turns the Google Vault export advanced settings from the domain model into the API DTO. Each
 * property passes across under the same name, except the special folder names. Those go through
 * MappingUtils together with the Google Vault special folder table, which turns them into
 * name/value pair form.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using MelveVia.Web.API.Mappers.Utils;
using ObbeNo.Domain.ConfigurationModels.Domain;


namespace MelveVia.Web.API.Mappers
{
    public class GoogleVaultSettingsExportAdvancedToSettingsDtoMapper : IMappingService<GoogleVaultSettingsExportAdvanced, GoogleVaultExportAdvancedSettingsDto>
    {
        public GoogleVaultExportAdvancedSettingsDto Map(GoogleVaultSettingsExportAdvanced source)
        {
            // A null GoogleVaultSpecialFolderNames stays null and never reaches MappingUtils.
            // Every other value, including search terms, concurrency limits, labels and flags, is
            // assigned with no check or default. A property left out of this initializer keeps the
            // value the new DTO starts with.
            var result = new GoogleVaultExportAdvancedSettingsDto
            {
                MigrateChats = source.MigrateChats,
                ChatsLabel = source.ChatsLabel,
                GoogleVaultPollingInterval = source.GoogleVaultPollingInterval,
                GoogleVaultMailSearchTerm = source.GoogleVaultMailSearchTerm,
                GoogleVaultChatSearchTerm = source.GoogleVaultChatSearchTerm,
                GoogleVaultDriveSearchTerm = source.GoogleVaultDriveSearchTerm,
                GoogleVaultConcurrentExportLimit = source.GoogleVaultConcurrentExportLimit,
                GoogleVaultConcurrentDownloadLimit = source.GoogleVaultConcurrentDownloadLimit,
                GoogleVaultExportTimeZone = source.GoogleVaultExportTimeZone,
                GoogleVaultPreserveMattersOnCompletion = source.GoogleVaultPreserveMattersOnCompletion,
                GoogleVaultSpecialFolderNames = source.GoogleVaultSpecialFolderNames != null ? MappingUtils.SpecialFolderNamesToNameValuePairValue(source.GoogleVaultSpecialFolderNames, MappingUtils.GoogleVaultSpecialFolders) : null,
                GoogleVaultAutoMessageIds = source.GoogleVaultAutoMessageIds,
                GoogleVaultDestinationFolderType = source.GoogleVaultDestinationFolderType,
                GoogleVaultArchiveLabel = source.GoogleVaultArchiveLabel,
                GoogleVaultMigrateSpam = source.GoogleVaultMigrateSpam,
            };

            return result;
        }
    }
}
