/*
 * Turns the stored Google Apps source-side advanced configuration into the settings DTO that the
 * web API returns. Each property is copied across under the same name, with no conversion,
 * defaulting or checks.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers
{
    /// <summary>
    /// Implements IMappingService from the domain type to the DTO. It has no fields, so calls don't
    /// affect each other and one instance can serve any number of them.
    /// </summary>
    public class GoogleAppsExportAdvancedToSettingsDtoMapper : IMappingService<GoogleAppsExportAdvanced, GoogleAppsExportAdvancedSettingsDto>
    {
        /// <summary>
        /// source must not be null. The DTO is constructed first, then the initializer reads
        /// source, so a null argument throws NullReferenceException and no DTO is returned.
        /// </summary>
        public GoogleAppsExportAdvancedSettingsDto Map(GoogleAppsExportAdvanced source)
        {
            // Flags such as MigrateAllDriveItems and limits such as MaximumResultsPerRequest and
            // the Gmail discovery request limits pass through unchanged. No range is checked here,
            // so a zero or negative limit reaches the DTO exactly as stored. A DTO property not
            // listed keeps the value its constructor gives, so a property added to either type is
            // not carried over until it is listed here.
            return new GoogleAppsExportAdvancedSettingsDto ()
            {
                MigrateAllDriveItems = source.MigrateAllDriveItems,
                ExcludeExternalPermissions = source.ExcludeExternalPermissions,
                ExcludeExplicitDomainPermissions = source.ExcludeExplicitDomainPermissions,
                CheckDomainSharing = source.CheckDomainSharing,
                MigrateItemsFromListedUsers = source.MigrateItemsFromListedUsers,
                PerserveModifiedDate = source.PerserveModifiedDate,
                MaximumResultsPerRequest = source.MaximumResultsPerRequest,
                AllowMissingSpecialFolders = source.AllowMissingSpecialFolders,
                MigrateAccountDelegates = source.MigrateAccountDelegates,
                MigrateSignature = source.MigrateSignature,
                MigrateForwardingSettings = source.MigrateForwardingSettings,
                MigratePopSettings = source.MigratePopSettings,
                MigrateImapSettings = source.MigrateImapSettings,
                MigrateNicknames = source.MigrateNicknames,
                OutOfOffice = source.OutOfOffice,
                GmailApiFilter = source.GmailApiFilter,
                GoogleExportMigrateHangoutLinks = source.GoogleExportMigrateHangoutLinks,
                GoogleMigrateOrphanedFolders = source.GoogleMigrateOrphanedFolders,
                GoogleMigrateNonOwnedFolderContents = source.GoogleMigrateNonOwnedFolderContents,
                GoogleExportDriveFileComments = source.GoogleExportDriveFileComments,
                GoogleExportDriveCommentsMaxItems = source.GoogleExportDriveCommentsMaxItems,
                GoogleExportStripTestDomain = source.GoogleExportStripTestDomain,
                GoogleIgnoreSharedDriveFileAcls = source.GoogleIgnoreSharedDriveFileAcls,
                ExportDocumentsPathFolder = source.ExportDocumentsPathFolder,
                GoogleExportDriveMigrateSuspiciousFiles = source.GoogleExportDriveMigrateSuspiciousFiles,
                GmailDiscoveryThrottleEnabled = source.GmailDiscoveryThrottleEnabled,
                GmailDiscoveryRequestPerSecondLimit = source.GmailDiscoveryRequestPerSecondLimit,
                GmailDiscoveryRequestPerHundredSecondsLimit = source.GmailDiscoveryRequestPerHundredSecondsLimit,
                SharingType = source.SharingType
            };
        }
    }
}
