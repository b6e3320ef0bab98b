/*
 * Converts the Google export advanced settings DTO into the domain's GoogleAppsExportAdvanced
 * model, one property at a time, under identical names on both sides. The settings cover Drive
 * items and permissions, mailbox settings such as delegates, signature, forwarding, POP, IMAP and
 * out of office, Drive comments, and the Gmail discovery throttle. No value is converted, so the
 * model receives exactly what the DTO held.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class GoogleAppsExportAdvancedSettingsDtoToGoogleAppsExportAdvancedMapper : IMappingService<GoogleAppsExportAdvancedSettingsDto,GoogleAppsExportAdvanced>
{
    /// <summary>
    /// A null source throws NullReferenceException on the first read, and no defaults are
    /// substituted for null or zero values.
    /// </summary>
    public GoogleAppsExportAdvanced Map(GoogleAppsExportAdvancedSettingsDto source)
    {
        // Limits pass through untouched. A MaximumResultsPerRequest,
        // GoogleExportDriveCommentsMaxItems or discovery request limit of 0 stays 0, and the
        // per-second and per-hundred-seconds limits are not compared with each other.
        // PerserveModifiedDate has that spelling on both sides, so renaming it on only one breaks
        // this line. A property left out of this list keeps the domain model's default.
        GoogleAppsExportAdvanced googleAppsExportAdvanced = new()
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

        // The returned model is new for each call, while reference-typed values such as
        // SharingType, if it is one, are shared with the DTO through plain assignment.
        return googleAppsExportAdvanced;
    }
}
