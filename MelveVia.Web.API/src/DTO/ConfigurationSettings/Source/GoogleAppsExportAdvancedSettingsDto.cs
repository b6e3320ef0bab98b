/*
 * Carries the Google Apps export advanced settings through the API as nullable values, bound by
 * the class attribute to the GoogleAppsExportAdvanced domain model. Each property attribute passes
 * nameof of that same property, so the mapped setting name always equals the property name. The
 * values cover Drive items and permissions, mailbox settings migration, Drive comment export and
 * Gmail discovery throttling. The class holds values only and has no logic.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source
{
    [DomainSettingsMap(typeof(GoogleAppsExportAdvanced))]
    public class GoogleAppsExportAdvancedSettingsDto
    {
        [DomainSettingsMap(nameof(MigrateAllDriveItems))]
        public bool? MigrateAllDriveItems { get; set; }

        [DomainSettingsMap(nameof(ExcludeExternalPermissions))]
        public bool? ExcludeExternalPermissions { get; set; }

        /// <summary>
        /// A list of strings, unlike the switches around it. Null and an empty list stay distinct
        /// here, and entries are neither merged nor deduplicated.
        /// </summary>
        [DomainSettingsMap(nameof(ExcludeExplicitDomainPermissions))]
        public List<string> ExcludeExplicitDomainPermissions { get; set; }

        [DomainSettingsMap(nameof(CheckDomainSharing))]
        public bool? CheckDomainSharing { get; set; }

        [DomainSettingsMap(nameof(MigrateItemsFromListedUsers))]
        public bool? MigrateItemsFromListedUsers { get; set; }

        [DomainSettingsMap(nameof(PerserveModifiedDate))]
        public bool? PerserveModifiedDate { get; set; }

        /// <summary>
        /// A nullable int with no bounds applied here, so zero or a negative value is carried as
        /// given.
        /// </summary>
        [DomainSettingsMap(nameof(MaximumResultsPerRequest))]
        public int? MaximumResultsPerRequest { get; set; }

        [DomainSettingsMap(nameof(AllowMissingSpecialFolders))]
        public bool? AllowMissingSpecialFolders { get; set; }

        [DomainSettingsMap(nameof(MigrateAccountDelegates))]
        public bool? MigrateAccountDelegates { get; set; }

        [DomainSettingsMap(nameof(MigrateSignature))]
        public bool? MigrateSignature { get; set; }

        [DomainSettingsMap(nameof(MigrateForwardingSettings))]
        public bool? MigrateForwardingSettings { get; set; }

        [DomainSettingsMap(nameof(MigratePopSettings))]
        public bool? MigratePopSettings { get; set; }

        [DomainSettingsMap(nameof(MigrateImapSettings))]
        public bool? MigrateImapSettings { get; set; }

        [DomainSettingsMap(nameof(MigrateNicknames))]
        public bool? MigrateNicknames { get; set; }

        [DomainSettingsMap(nameof(OutOfOffice))]
        public bool? OutOfOffice { get; set; }

        /// <summary>
        /// A free-text filter carried as a string; this class neither parses it nor checks its
        /// syntax.
        /// </summary>
        [DomainSettingsMap(nameof(GmailApiFilter))]
        public string GmailApiFilter { get; set; }

        [DomainSettingsMap(nameof(GoogleExportMigrateHangoutLinks))]
        public bool? GoogleExportMigrateHangoutLinks { get; set; }

        [DomainSettingsMap(nameof(GoogleMigrateOrphanedFolders))]
        public bool? GoogleMigrateOrphanedFolders { get; set; }

        [DomainSettingsMap(nameof(GoogleMigrateNonOwnedFolderContents))]
        public bool? GoogleMigrateNonOwnedFolderContents { get; set; }

        [DomainSettingsMap(nameof(GoogleExportDriveFileComments))]
        public bool? GoogleExportDriveFileComments { get; set; }

        /// <summary>
        /// A count that goes with GoogleExportDriveFileComments above. The two are separate values,
        /// so either can be set without the other.
        /// </summary>
        [DomainSettingsMap(nameof(GoogleExportDriveCommentsMaxItems))]
        public int? GoogleExportDriveCommentsMaxItems { get; set; }

        [DomainSettingsMap(nameof(GoogleExportStripTestDomain))]
        public bool? GoogleExportStripTestDomain { get; set; }

        [DomainSettingsMap(nameof(GoogleIgnoreSharedDriveFileAcls))]
        public bool? GoogleIgnoreSharedDriveFileAcls { get; set; }

        [DomainSettingsMap(nameof(ExportDocumentsPathFolder))]
        public bool? ExportDocumentsPathFolder { get; set; }

        [DomainSettingsMap(nameof(GoogleExportDriveMigrateSuspiciousFiles))]
        public bool? GoogleExportDriveMigrateSuspiciousFiles { get; set; }

        /// <summary>
        /// The throttle switch is followed by two rate limits, one per second and one per hundred
        /// seconds. All three are stored independently, so a limit can be set while the switch is
        /// false or null.
        /// </summary>
        [DomainSettingsMap(nameof(GmailDiscoveryThrottleEnabled))]
        public bool? GmailDiscoveryThrottleEnabled { get; set; }

        [DomainSettingsMap(nameof(GmailDiscoveryRequestPerSecondLimit))]
        public int? GmailDiscoveryRequestPerSecondLimit { get; set; }

        [DomainSettingsMap(nameof(GmailDiscoveryRequestPerHundredSecondsLimit))]
        public int? GmailDiscoveryRequestPerHundredSecondsLimit { get; set; }

        /// <summary>
        /// The converter makes System.Text.Json read and write SharingType as the enum member's
        /// name instead of its number. It affects only that serializer, not the mapping attribute.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        [DomainSettingsMap(nameof(SharingType))]
        public DocumentEmailSharingType? SharingType { get; set; }
    }
}
