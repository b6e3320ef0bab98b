/*
 * Holds the advanced destination options for a Google import batch as nullable values. Each value
 * is tagged with a pair of localization keys, the Destination settings section and, for some, an
 * explicit Configuration entry name. The class runs no logic of its own: the attributes are the
 * whole contract that the settings page and the Configuration mapping read. A property without
 * ConfigurationProperty binds by its own name, so renaming it moves its value to a different
 * Configuration entry. Renaming a property that has the attribute leaves its binding on the
 * attribute's string. The localization keys are literal strings and do not follow a rename.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The destination settings of a batch that its settings page shows (GoogleAppsImportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class GoogleAppsImportAdvanced
{
    /// <summary>
    /// Binds to the Configuration entry GMailTimeout, not Timeout. The int? allows the value to be
    /// absent, which is a different state from an explicit 0.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_Timeout", "Configuration.GoogleAppsImportAdvanced_Timeout_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GMailTimeout")]
    public int? Timeout { get; set; }

    /// <summary>
    /// Binds to GMailMaxBatchCount. MaximumEmailBatchCount further down has no attribute, so it
    /// binds to an entry named MaximumEmailBatchCount; the two are separate values and setting one
    /// leaves the other as it was.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_MaximumBatchCount", "Configuration.GoogleAppsImportAdvanced_MaximumBatchCount_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GMailMaxBatchCount")]
    public int? MaximumBatchCount { get; set; }

    /// <summary>
    /// Binds to GMailRetryCount. LockRetryCount below binds to a separate entry,
    /// GMailLockRetryCount, so the two retry counts are set independently.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_RetryCount", "Configuration.GoogleAppsImportAdvanced_RetryCount_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GMailRetryCount")]
    public int? RetryCount { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_LockRetryCount", "Configuration.GoogleAppsImportAdvanced_LockRetryCount_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GMailLockRetryCount")]
    public int? LockRetryCount { get; set; }

    /// <summary>
    /// Has no ConfigurationProperty attribute, so it binds by its own name, ForceBusyStatus. As a
    /// bool?, null is a third state beside true and false.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_ForceBusyStatus", "Configuration.GoogleAppsImportAdvanced_ForceBusyStatus_Description")]
    [SettingsSection("Destination")]
    public bool? ForceBusyStatus { get; set; }

    /// <summary>
    /// Bound by its own name, like ForceBusyStatus above; the two force flags are separate entries.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_ForceAppointmentAcceptance", "Configuration.GoogleAppsImportAdvanced_ForceAppointmentAcceptance_Description")]
    [SettingsSection("Destination")]
    public bool? ForceAppointmentAcceptance { get; set; }

    /// <summary>
    /// The property shares its name with its enum type AppointmentPrivacy. With no attribute, it
    /// binds to the Configuration entry of that same name.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_AppointmentPrivacy", "Configuration.GoogleAppsImportAdvanced_AppointmentPrivacy_Description")]
    [SettingsSection("Destination")]
    public AppointmentPrivacy? AppointmentPrivacy { get; set; }

    /// <summary>
    /// Binds to MaxAppointmentAttendees, which does not follow the GMail prefix of the entries
    /// above. The attribute string, not the property name, is what must match the Configuration
    /// model.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_MaximumAttendees", "Configuration.GoogleAppsImportAdvanced_MaximumAttendees_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("MaxAppointmentAttendees")]
    public int? MaximumAttendees { get; set; }

    /// <summary>
    /// Binds to GoogleImportDefaultTimezone and holds free text. Nothing here checks that the
    /// string names a real time zone.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_DefaultCalendarTimezone", "Configuration.GoogleAppsImportAdvanced_DefaultCalendarTimezone_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("GoogleImportDefaultTimezone")]
    public string? DefaultCalendarTimezone { get; set; }

    /// <summary>
    /// Binds to UseMyContacts; on the Configuration side, this value is known only by that name.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_MigrateToMyContacts", "Configuration.GoogleAppsImportAdvanced_MigrateToMyContacts_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("UseMyContacts")]
    public bool? MigrateToMyContacts { get; set; }

    /// <summary>
    /// Binds to DocumentsCollectionType and takes a DocumentCollectionType value. This property and
    /// CollectionLabel below both map to entries with the Documents prefix.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_CollectionNamingScheme", "Configuration.GoogleAppsImportAdvanced_CollectionNamingScheme_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("DocumentsCollectionType")]
    public DocumentCollectionType? CollectionNamingScheme { get; set; }

    /// <summary>
    /// Binds to DocumentsCollectionName. The property is called Label while the entry is called
    /// Name, and only the attribute string ties them together.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_CollectionLabel", "Configuration.GoogleAppsImportAdvanced_CollectionLabel_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("DocumentsCollectionName")]
    public string? CollectionLabel { get; set; }

    /// <summary>
    /// Binds to ImportGooglePreserveDocumentDate. The property says modified date and the entry
    /// says document date; the attribute is the only link between them.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_PreserveModifiedDate", "Configuration.GoogleAppsImportAdvanced_PreserveModifiedDate_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ImportGooglePreserveDocumentDate")]
    public bool? PreserveModifiedDate { get; set; }

    /// <summary>
    /// Binds to ImportGoogleAllowNonAccountSharing.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_AllowNonAccountSharing", "Configuration.GoogleAppsImportAdvanced_AllowNonAccountSharing_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ImportGoogleAllowNonAccountSharing")]
    public bool? AllowNonAccountSharing { get; set; }

    /// <summary>
    /// The only property here whose own name carries the ImportGoogle prefix. With no attribute, it
    /// binds to an entry called ImportGoogleAllowAlternateUser.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_ImportGoogleAllowAlternateUser", "Configuration.GoogleAppsImportAdvanced_ImportGoogleAllowAlternateUser_Description")]
    [SettingsSection("Destination")]
    public bool? ImportGoogleAllowAlternateUser { get; set; }

    /// <summary>
    /// Binds to ImportGoogleDriveMaxItems. Being int?, an unset value stays null rather than
    /// becoming 0.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_MaximumResultsPerRequest", "Configuration.GoogleAppsImportAdvanced_MaximumResultsPerRequest_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ImportGoogleDriveMaxItems")]
    public int? MaximumResultsPerRequest { get; set; }

    /// <summary>
    /// Binds to ImportGoogleBatchPermissions.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_GoogleBatchPermissions", "Configuration.GoogleAppsImportAdvanced_GoogleBatchPermissions_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ImportGoogleBatchPermissions")]
    public bool? GoogleBatchPermissions { get; set; }

    /// <summary>
    /// Binds to ImportGoogleDriveTrashDuplicateItems.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_GoogleDriveTrashDuplicateItems", "Configuration.GoogleAppsImportAdvanced_GoogleDriveTrashDuplicateItems_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ImportGoogleDriveTrashDuplicateItems")]
    public bool? GoogleDriveTrashDuplicateItems { get; set; }

    /// <summary>
    /// The five Convert flags from here to ConvertOcr each bind to their own DocumentsConvert
    /// entry. Spreadsheet, Presentation and Drawing are singular on the Configuration side; for
    /// example, ConvertSpreadsheets binds to DocumentsConvertSpreadsheet.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_ConvertText", "Configuration.GoogleAppsImportAdvanced_ConvertText_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("DocumentsConvertText")]
    public bool? ConvertText { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_ConvertSpreadsheets", "Configuration.GoogleAppsImportAdvanced_ConvertSpreadsheets_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("DocumentsConvertSpreadsheet")]
    public bool? ConvertSpreadsheets { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_ConvertPresentations", "Configuration.GoogleAppsImportAdvanced_ConvertPresentations_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("DocumentsConvertPresentation")]
    public bool? ConvertPresentations { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_ConvertDrawings", "Configuration.GoogleAppsImportAdvanced_ConvertDrawings_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("DocumentsConvertDrawing")]
    public bool? ConvertDrawings { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_ConvertOcr", "Configuration.GoogleAppsImportAdvanced_ConvertOcr_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("DocumentsConvertOcr")]
    public bool? ConvertOcr { get; set; }

    /// <summary>
    /// From here through MaximumEmailBatchCount, none of the four properties has a
    /// ConfigurationProperty attribute, so each binds by its own property name.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_ArchiveInboxEmail", "Configuration.GoogleAppsImportAdvanced_ArchiveInboxEmail_Description")]
    [SettingsSection("Destination")]
    public bool? ArchiveInboxEmail { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_ApplyInboxLabelToSubFolders", "Configuration.GoogleAppsImportAdvanced_ApplyInboxLabelToSubFolders_Description")]
    [SettingsSection("Destination")]
    public bool? ApplyInboxLabelToSubFolders { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_ModifySentAddress", "Configuration.GoogleAppsImportAdvanced_ModifySentAddress_Description")]
    [SettingsSection("Destination")]
    public bool? ModifySentAddress { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_MaximumEmailBatchCount", "Configuration.GoogleAppsImportAdvanced_MaximumEmailBatchCount_Description")]
    [SettingsSection("Destination")]
    public int? MaximumEmailBatchCount { get; set; }

    /// <summary>
    /// Binds to ExplodeLabels. CreateSubLabels right after it has no attribute and binds by its own
    /// name.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_ExplodeMessageLabels", "Configuration.GoogleAppsImportAdvanced_ExplodeMessageLabels_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExplodeLabels")]
    public bool? ExplodeMessageLabels { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_CreateSubLabels", "Configuration.GoogleAppsImportAdvanced_CreateSubLabels_Description")]
    [SettingsSection("Destination")]
    public bool? CreateSubLabels { get; set; }

    /// <summary>
    /// Binds by its own name, DocumentsUserListLockUsers. Unlike CollectionLabel or ConvertText, it
    /// keeps the Documents prefix in the property name itself.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_DocumentsUserListLockUsers", "Configuration.GoogleAppsImportAdvanced_DocumentsUserListLockUsers_Description")]
    [SettingsSection("Destination")]
    public bool? DocumentsUserListLockUsers { get; set; }

    /// <summary>
    /// CheckResourcesExist, CheckServicesEnabled and CreateResourcesGroups carry no attribute, and
    /// each binds to the Configuration entry of the same name.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_CheckResourcesExist", "Configuration.GoogleAppsImportAdvanced_CheckResourcesExist_Description")]
    [SettingsSection("Destination")]
    public bool? CheckResourcesExist { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_CheckServicesEnabled", "Configuration.GoogleAppsImportAdvanced_CheckServicesEnabled_Description")]
    [SettingsSection("Destination")]
    public bool? CheckServicesEnabled { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_CreateResourcesGroups", "Configuration.GoogleAppsImportAdvanced_CreateResourcesGroups_Description")]
    [SettingsSection("Destination")]
    public bool? CreateResourcesGroups { get; set; }

    /// <summary>
    /// Binds to ChangePasswordFirstLogin. This is the last property in the class with a
    /// ConfigurationProperty attribute, so every property below binds by its own name.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_ChangePasswordOnLogin", "Configuration.GoogleAppsImportAdvanced_ChangePasswordOnLogin_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ChangePasswordFirstLogin")]
    public bool? ChangePasswordOnLogin { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_UseAlternateCalendarImport", "Configuration.GoogleAppsImportAdvanced_UseAlternateCalendarImport_Description")]
    [SettingsSection("Destination")]
    public bool? UseAlternateCalendarImport { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_GoogleColoredCategories", "Configuration.GoogleAppsImportAdvanced_GoogleColoredCategories_Description")]
    [SettingsSection("Destination")]
    public bool? GoogleColoredCategories { get; set; }

    /// <summary>
    /// An int? bound by name. No unit or range is enforced on it here.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_GoogleEmailMigrationDelay", "Configuration.GoogleAppsImportAdvanced_GoogleEmailMigrationDelay_Description")]
    [SettingsSection("Destination")]
    public int? GoogleEmailMigrationDelay { get; set; }

    /// <summary>
    /// Bound by name with the spelling Apointment, as is GoogleApointmentAttachmentSharing below.
    /// The folder property in between spells Appointment, so renaming any of the three to another
    /// spelling moves it to a different Configuration entry.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_MigrateGoogleApointmentAttachments", "Configuration.GoogleAppsImportAdvanced_MigrateGoogleApointmentAttachments_Description")]
    [SettingsSection("Destination")]
    public bool? MigrateGoogleApointmentAttachments { get; set; }

    /// <summary>
    /// A free-text folder name bound by name. Nothing here checks its form.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_MigrateGoogleAppointmentAttachmentsFolder", "Configuration.GoogleAppsImportAdvanced_MigrateGoogleAppointmentAttachmentsFolder_Description")]
    [SettingsSection("Destination")]
    public string? MigrateGoogleAppointmentAttachmentsFolder { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_GoogleApointmentAttachmentSharing", "Configuration.GoogleAppsImportAdvanced_GoogleApointmentAttachmentSharing_Description")]
    [SettingsSection("Destination")]
    public bool? GoogleApointmentAttachmentSharing { get; set; }

    /// <summary>
    /// An int? bound by name. No lower or upper limit on the thread count is enforced here, so 0 or
    /// a negative number is accepted by the property as given.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_GoogleEmailImportThreadCount", "Configuration.GoogleAppsImportAdvanced_GoogleEmailImportThreadCount_Description")]
    [SettingsSection("Destination")]
    public int? GoogleEmailImportThreadCount { get; set; }

    /// <summary>
    /// UseCachedItemMappings and SkipPostProcessingOfExistingItems are independent flags, each
    /// stored under its own name.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_UseCachedItemMappings", "Configuration.GoogleAppsImportAdvanced_UseCachedItemMappings_Description")]
    [SettingsSection("Destination")]
    public bool? UseCachedItemMappings { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_SkipPostProcessingOfExistingItems", "Configuration.GoogleAppsImportAdvanced_SkipPostProcessingOfExistingItems_Description")]
    [SettingsSection("Destination")]
    public bool? SkipPostProcessingOfExistingItems { get; set; }

    /// <summary>
    /// Unlike the scalar options, this holds a GoogleSharedDriveFilePermissionsModel object.
    /// TeamDriveFolderPermissions below uses a separate folder model, so file and folder
    /// permissions are set independently.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_TeamDriveFilePermissions", "Configuration.GoogleAppsImportAdvanced_TeamDriveFilePermissions_Description")]
    [SettingsSection("Destination")]
    public GoogleSharedDriveFilePermissionsModel? TeamDriveFilePermissions { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_TeamDriveFolderPermissions", "Configuration.GoogleAppsImportAdvanced_TeamDriveFolderPermissions_Description")]
    [SettingsSection("Destination")]
    public GoogleSharedDriveFolderPermissionsModel? TeamDriveFolderPermissions { get; set; }

    /// <summary>
    /// A list of strings bound by name. For a List&lt;string&gt;?, null and an empty list are
    /// different states.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_TeamDriveDefaultOrganizers", "Configuration.GoogleAppsImportAdvanced_TeamDriveDefaultOrganizers_Description")]
    [SettingsSection("Destination")]
    public List<string>? TeamDriveDefaultOrganizers { get; set; }

    /// <summary>
    /// Bound by name; this is a separate flag from the TeamDriveDefaultOrganizers list above, and
    /// setting one does not change the other.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_RemoveTeamDriveDefaultOrganizers", "Configuration.GoogleAppsImportAdvanced_RemoveTeamDriveDefaultOrganizers_Description")]
    [SettingsSection("Destination")]
    public bool? RemoveTeamDriveDefaultOrganizers { get; set; }

    /// <summary>
    /// RePatchSharedDrivePermissions, MigrateLibraryPermissionsToSharedDriveRoot and
    /// NotifySharingLinkMembers are independent bool? flags, each bound by its own name.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_RePatchSharedDrivePermissions", "Configuration.GoogleAppsImportAdvanced_RePatchSharedDrivePermissions_Description")]
    [SettingsSection("Destination")]
    public bool? RePatchSharedDrivePermissions { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_MigrateLibraryPermissionsToSharedDriveRoot", "Configuration.GoogleAppsImportAdvanced_MigrateLibraryPermissionsToSharedDriveRoot_Description")]
    [SettingsSection("Destination")]
    public bool? MigrateLibraryPermissionsToSharedDriveRoot { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_NotifySharingLinkMembers", "Configuration.GoogleAppsImportAdvanced_NotifySharingLinkMembers_Description")]
    [SettingsSection("Destination")]
    public bool? NotifySharingLinkMembers { get; set; }

    /// <summary>
    /// Holds a GoogleSharedDriveDomainMigrationOperation enum value, or null when it is not set.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_TeamDriveDomainMigrationOperation", "Configuration.GoogleAppsImportAdvanced_TeamDriveDomainMigrationOperation_Description")]
    [SettingsSection("Destination")]
    public GoogleSharedDriveDomainMigrationOperation? TeamDriveDomainMigrationOperation { get; set; }

    /// <summary>
    /// MigrateTeamDriveMembers and MigrateExternalSharedDriveMembers are independent flags. The
    /// first uses TeamDrive wording and the second SharedDrive, and each binds by its exact name.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_MigrateTeamDriveMembers", "Configuration.GoogleAppsImportAdvanced_MigrateTeamDriveMembers_Description")]
    [SettingsSection("Destination")]
    public bool? MigrateTeamDriveMembers { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_MigrateExternalSharedDriveMembers", "Configuration.GoogleAppsImportAdvanced_MigrateExternalSharedDriveMembers_Description")]
    [SettingsSection("Destination")]
    public bool? MigrateExternalSharedDriveMembers { get; set; }

    /// <summary>
    /// A list of extension strings bound by name. The form of each entry is not checked here.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_ExcludeAppointmentAttachmentExtensions", "Configuration.GoogleAppsImportAdvanced_ExcludeAppointmentAttachmentExtensions_Description")]
    [SettingsSection("Destination")]
    public List<string>? ExcludeAppointmentAttachmentExtensions { get; set; }

    /// <summary>
    /// GoogleImportReplaceCommentMentionsWithDisplayName and GoogleImportIgnoreFailedFolderMoves
    /// bind by their full names, GoogleImport prefix included.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_GoogleImportReplaceCommentMentionsWithDisplayName", "Configuration.GoogleAppsImportAdvanced_GoogleImportReplaceCommentMentionsWithDisplayName_Description")]
    [SettingsSection("Destination")]
    public bool? GoogleImportReplaceCommentMentionsWithDisplayName { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_GoogleImportIgnoreFailedFolderMoves", "Configuration.GoogleAppsImportAdvanced_GoogleImportIgnoreFailedFolderMoves_Description")]
    [SettingsSection("Destination")]
    public bool? GoogleImportIgnoreFailedFolderMoves { get; set; }

    [Localization("Configuration.GoogleAppsImportAdvanced_GoogleSpacesFinalizeImportModeMigration", "Configuration.GoogleAppsImportAdvanced_GoogleSpacesFinalizeImportModeMigration_Description")]
    [SettingsSection("Destination")]
    public bool? GoogleSpacesFinalizeImportModeMigration { get; set; }

    /// <summary>
    /// The last option in the class; like every property after ChangePasswordOnLogin, it binds by
    /// its own name.
    /// </summary>
    [Localization("Configuration.GoogleAppsImportAdvanced_GoogleDomainWideTransferImport", "Configuration.GoogleAppsImportAdvanced_GoogleDomainWideTransferImport_Description")]
    [SettingsSection("Destination")]
    public bool? GoogleDomainWideTransferImport { get; set; }
}
