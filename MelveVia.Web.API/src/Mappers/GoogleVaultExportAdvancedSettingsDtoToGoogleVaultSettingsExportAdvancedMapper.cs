/*
 * Converts the Google Vault export advanced settings DTO into the domain model. Every property but
 * one is copied unchanged. GoogleVaultSpecialFolderNames is converted by
 * MappingUtils.NameValuePairValueToSpecialFolderNames, and only when the DTO supplies it.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using MelveVia.Web.API.Mappers.Utils;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers
{
    public class GoogleVaultExportAdvancedSettingsDtoToGoogleVaultSettingsExportAdvancedMapper : IMappingService<GoogleVaultExportAdvancedSettingsDto, GoogleVaultSettingsExportAdvanced>
    {
        /// <summary>
        /// source must not be null, because its properties are read inside the initializer.
        /// </summary>
        public GoogleVaultSettingsExportAdvanced Map(GoogleVaultExportAdvancedSettingsDto source)
        {
            // Polling interval, search terms and concurrency limits are copied without checks. For
            // GoogleVaultSpecialFolderNames the null test comes first, so a missing DTO value
            // yields null in the model and the converter is never called with null.
            return new GoogleVaultSettingsExportAdvanced ()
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
                GoogleVaultSpecialFolderNames = source.GoogleVaultSpecialFolderNames != null ? MappingUtils.NameValuePairValueToSpecialFolderNames(source.GoogleVaultSpecialFolderNames) : null,
                GoogleVaultAutoMessageIds = source.GoogleVaultAutoMessageIds,
                GoogleVaultDestinationFolderType = source.GoogleVaultDestinationFolderType,
                GoogleVaultArchiveLabel = source.GoogleVaultArchiveLabel,
                GoogleVaultMigrateSpam = source.GoogleVaultMigrateSpam
            };
        }
    }
}
