/*
 * Holds a batch's Google source settings as nullable properties with no methods, and every
 * property is tagged with the Source section of its settings page. Many properties carry a
 * ConfigurationProperty because the engine keys add a Google or ExportGoogle prefix; for example,
 * MigrateSignature binds to GoogleSignatures. The rest bind by their own C# names. Localization
 * keys are Configuration.GoogleAppsExportAdvanced_ followed by the property name, plus
 * _Description for the help text.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The source settings of a batch that its settings page shows (GoogleAppsExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class GoogleAppsExportAdvanced
{
    /// <summary>
    /// Stored as GoogleMigrateAllDriveItems. Because the attribute names the key, renaming this
    /// property moves only its Localization keys, not the stored value.
    /// </summary>
    [Localization("Configuration.GoogleAppsExportAdvanced_MigrateAllDriveItems", "Configuration.GoogleAppsExportAdvanced_MigrateAllDriveItems_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleMigrateAllDriveItems")]
    public bool? MigrateAllDriveItems { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_ExcludeExternalPermissions", "Configuration.GoogleAppsExportAdvanced_ExcludeExternalPermissions_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleExcludeExternalPermissions")]
    public bool? ExcludeExternalPermissions { get; set; }

    /// <summary>
    /// Stored as GoogleExcludeExplicitDomainPermissions, as a list of strings whose entries this
    /// class does not check.
    /// </summary>
    [Localization("Configuration.GoogleAppsExportAdvanced_ExcludeExplicitDomainPermissions", "Configuration.GoogleAppsExportAdvanced_ExcludeExplicitDomainPermissions_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleExcludeExplicitDomainPermissions")]
    public List<string> ExcludeExplicitDomainPermissions { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_CheckDomainSharing", "Configuration.GoogleAppsExportAdvanced_CheckDomainSharing_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleCheckDomainSharing")]
    public bool? CheckDomainSharing { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_MigrateItemsFromListedUsers", "Configuration.GoogleAppsExportAdvanced_MigrateItemsFromListedUsers_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleMigrateItemsFromListedUsers")]
    public bool? MigrateItemsFromListedUsers { get; set; }

    /// <summary>
    /// Stored as ExportGooglePreserveDocumentDate. The Localization keys repeat the C# name
    /// PerserveModifiedDate exactly, so the resource entries must use that same spelling.
    /// </summary>
    [Localization("Configuration.GoogleAppsExportAdvanced_PerserveModifiedDate", "Configuration.GoogleAppsExportAdvanced_PerserveModifiedDate_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ExportGooglePreserveDocumentDate")]
    public bool? PerserveModifiedDate { get; set; }

    /// <summary>
    /// Stored as ExportGoogleDriveMaxItems. No Range attribute limits the value.
    /// </summary>
    [Localization("Configuration.GoogleAppsExportAdvanced_MaximumResultsPerRequest", "Configuration.GoogleAppsExportAdvanced_MaximumResultsPerRequest_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ExportGoogleDriveMaxItems")]
    public int? MaximumResultsPerRequest { get; set; }

    /// <summary>
    /// With no ConfigurationProperty, AllowMissingSpecialFolders is itself the engine key.
    /// </summary>
    [Localization("Configuration.GoogleAppsExportAdvanced_AllowMissingSpecialFolders", "Configuration.GoogleAppsExportAdvanced_AllowMissingSpecialFolders_Description")]
    [SettingsSection("Source")]
    public bool? AllowMissingSpecialFolders { get; set; }

    /// <summary>
    /// Starts a run of account-level flags that each bind to Google plus a short noun.
    /// MigrateAccountDelegates writes GoogleDelegates, MigrateForwardingSettings writes
    /// GoogleForwarding, and MigrateNicknames writes GoogleNicknames.
    /// </summary>
    [Localization("Configuration.GoogleAppsExportAdvanced_MigrateAccountDelegates", "Configuration.GoogleAppsExportAdvanced_MigrateAccountDelegates_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleDelegates")]
    public bool? MigrateAccountDelegates { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_MigrateSignature", "Configuration.GoogleAppsExportAdvanced_MigrateSignature_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleSignatures")]
    public bool? MigrateSignature { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_MigrateForwardingSettings", "Configuration.GoogleAppsExportAdvanced_MigrateForwardingSettings_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleForwarding")]
    public bool? MigrateForwardingSettings { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_MigratePopSettings", "Configuration.GoogleAppsExportAdvanced_MigratePopSettings_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GooglePopSettings")]
    public bool? MigratePopSettings { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_MigrateImapSettings", "Configuration.GoogleAppsExportAdvanced_MigrateImapSettings_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleImapSettings")]
    public bool? MigrateImapSettings { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_MigrateNicknames", "Configuration.GoogleAppsExportAdvanced_MigrateNicknames_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleNicknames")]
    public bool? MigrateNicknames { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_OutOfOffice", "Configuration.GoogleAppsExportAdvanced_OutOfOffice_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleOutOfOffice")]
    public bool? OutOfOffice { get; set; }

    /// <summary>
    /// Stored as GoogleExportGmailApiFilter.
    /// </summary>
    [Localization("Configuration.GoogleAppsExportAdvanced_GmailApiFilter", "Configuration.GoogleAppsExportAdvanced_GmailApiFilter_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleExportGmailApiFilter")]
    public string GmailApiFilter { get; set; }

    /// <summary>
    /// From here to the throttle limits, no property has a ConfigurationProperty. Each C# name,
    /// such as GoogleExportMigrateHangoutLinks, is therefore the engine key, and renaming one
    /// changes what it binds to.
    /// </summary>
    [Localization("Configuration.GoogleAppsExportAdvanced_GoogleExportMigrateHangoutLinks", "Configuration.GoogleAppsExportAdvanced_GoogleExportMigrateHangoutLinks_Description")]
    [SettingsSection("Source")]
    public bool? GoogleExportMigrateHangoutLinks { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_GoogleMigrateOrphanedFolders", "Configuration.GoogleAppsExportAdvanced_GoogleMigrateOrphanedFolders_Description")]
    [SettingsSection("Source")]
    public bool? GoogleMigrateOrphanedFolders { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_GoogleMigrateNonOwnedFolderContents", "Configuration.GoogleAppsExportAdvanced_GoogleMigrateNonOwnedFolderContents_Description")]
    [SettingsSection("Source")]
    public bool? GoogleMigrateNonOwnedFolderContents { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_GoogleExportDriveFileComments", "Configuration.GoogleAppsExportAdvanced_GoogleExportDriveFileComments_Description")]
    [SettingsSection("Source")]
    public bool? GoogleExportDriveFileComments { get; set; }

    /// <summary>
    /// A separate count from MaximumResultsPerRequest, bound to its own key, with no Range
    /// attribute.
    /// </summary>
    [Localization("Configuration.GoogleAppsExportAdvanced_GoogleExportDriveCommentsMaxItems", "Configuration.GoogleAppsExportAdvanced_GoogleExportDriveCommentsMaxItems_Description")]
    [SettingsSection("Source")]
    public int? GoogleExportDriveCommentsMaxItems { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_GoogleExportStripTestDomain", "Configuration.GoogleAppsExportAdvanced_GoogleExportStripTestDomain_Description")]
    [SettingsSection("Source")]
    public bool? GoogleExportStripTestDomain { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_GoogleIgnoreSharedDriveFileAcls", "Configuration.GoogleAppsExportAdvanced_GoogleIgnoreSharedDriveFileAcls_Description")]
    [SettingsSection("Source")]
    public bool? GoogleIgnoreSharedDriveFileAcls { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_ExportDocumentsPathFolder", "Configuration.GoogleAppsExportAdvanced_ExportDocumentsPathFolder_Description")]
    [SettingsSection("Source")]
    public bool? ExportDocumentsPathFolder { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_GoogleExportDriveMigrateSuspiciousFiles", "Configuration.GoogleAppsExportAdvanced_GoogleExportDriveMigrateSuspiciousFiles_Description")]
    [SettingsSection("Source")]
    public bool? GoogleExportDriveMigrateSuspiciousFiles { get; set; }

    /// <summary>
    /// The throttle flag and the two request limits below are independent ints and booleans in this
    /// class. Setting a limit does not turn the flag on.
    /// </summary>
    [Localization("Configuration.GoogleAppsExportAdvanced_GmailDiscoveryThrottleEnabled", "Configuration.GoogleAppsExportAdvanced_GmailDiscoveryThrottleEnabled_Description")]
    [SettingsSection("Source")]
    public bool? GmailDiscoveryThrottleEnabled { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_GmailDiscoveryRequestPerSecondLimit", "Configuration.GoogleAppsExportAdvanced_GmailDiscoveryRequestPerSecondLimit_Description")]
    [SettingsSection("Source")]
    public int? GmailDiscoveryRequestPerSecondLimit { get; set; }

    [Localization("Configuration.GoogleAppsExportAdvanced_GmailDiscoveryRequestPerHundredSecondsLimit", "Configuration.GoogleAppsExportAdvanced_GmailDiscoveryRequestPerHundredSecondsLimit_Description")]
    [SettingsSection("Source")]
    public int? GmailDiscoveryRequestPerHundredSecondsLimit { get; set; }

    /// <summary>
    /// Stored as GoogleDocumentSharingType. It uses the same DocumentEmailSharingType enum as the
    /// general settings, so both offer the same choices but write different keys.
    /// </summary>
    [Localization("Configuration.GoogleAppsExportAdvanced_SharingType", "Configuration.GoogleAppsExportAdvanced_SharingType_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleDocumentSharingType")]
    public DocumentEmailSharingType? SharingType { get; set; }
}
