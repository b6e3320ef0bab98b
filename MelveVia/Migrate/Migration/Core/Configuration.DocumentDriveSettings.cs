/*
 * Declares part of the Configuration class: the document, drive, email-attachment, chat and
 * calendar migration settings, each as a plain public auto-property with no logic of its own. Each
 * property is tagged with attributes. MigrationReadiness takes a key and, in most cases, a prefix
 * string. GlobalSetting appears on every property. Platform markers such as GoogleApps,
 * FileSystem, Box, DropboxAttribute and GoogleVaultArchive appear on some. ReportingLayout takes a
 * label, a section name and a float weight. Other code reads and writes these values directly, so
 * any assignment is visible to every holder of the same Configuration instance.
 */
using MelveVia.Migrate.Common.MigrationReadiness;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// The four conversion flags share the "Settings_Prefix_Document_Conversion" prefix and the
        /// GoogleApps marker. Their weights do not follow declaration order: spreadsheets 215,
        /// presentations 216, drawings 217, OCR 218. The weights alone therefore decide their
        /// sequence within the section.
        /// </summary>
        [MigrationReadiness("Settings_DocumentsConvertDrawing", "Settings_Prefix_Document_Conversion")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Convert Drawings", "Destination Platform Migration Settings", 217.0f)]
        public bool DocumentsConvertDrawing { get; set; }

        [MigrationReadiness("Settings_DocumentsConvertOcr", "Settings_Prefix_Document_Conversion")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Convert OCR", "Destination Platform Migration Settings", 218.0f)]
        public bool DocumentsConvertOcr { get; set; }

        [MigrationReadiness("Settings_DocumentsConvertPresentation", "Settings_Prefix_Document_Conversion")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Convert Presentations", "Destination Platform Migration Settings", 216.0f)]
        public bool DocumentsConvertPresentation { get; set; }

        [MigrationReadiness("Settings_DocumentsConvertSpreadsheet", "Settings_Prefix_Document_Conversion")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Convert Spreadsheets", "Destination Platform Migration Settings", 215.0f)]
        public bool DocumentsConvertSpreadsheet { get; set; }

        /// <summary>
        /// Include list for extensions or MIME types. It has no initializer, so it is null until
        /// assigned. A reader must tell null apart from an empty list, since the two are separate
        /// states.
        /// </summary>
        [MigrationReadiness("Settings_DocumentsFolderExtensions", "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("File Extensions/MimeType Include", "Document Options", 136.0f)]
        public List<string> DocumentsFolderExtensions { get; set; }

        /// <summary>
        /// Exclude counterpart of the list above, at weight 137.0, just after the include list at
        /// 136.0. It is likewise null until assigned.
        /// </summary>
        [MigrationReadiness("Settings_DocumentsFolderExtensionsExclude", "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("File Extensions/MimeType Exclude", "Document Options", 137.0f)]
        public List<string> DocumentsFolderExtensionsExclude { get; set; }

        /// <summary>
        /// Name pattern lists sit at weights 137.5 and 138.5. The include list shares 137.5 with
        /// the delta-migration and force-remigration settings further down, so the weight alone
        /// gives no order among those three.
        /// </summary>
        [MigrationReadiness("Settings_DocumentNameIncludePatterns", "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("File names include", "Document Options", 137.5f)]
        public List<string> DocumentNameIncludePatterns { get; set; }

        [MigrationReadiness("Settings_DocumentNameExcludePatterns", "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("File names exclude", "Document Options", 138.5f)]
        public List<string> DocumentNameExcludePatterns { get; set; }

        /// <summary>
        /// As an enum auto-property with no initializer, this starts as whichever
        /// DocumentFilterDateType member has the value zero.
        /// </summary>
        [MigrationReadiness("Settings_DocumentFilterDate", "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("Filter Date Type", "Document Options", 650.0f)]
        public DocumentFilterDateType DocumentFilterDate { get; set; }

        /// <summary>
        /// The three FileSystem settings here carry no MigrationReadiness attribute. Their weights
        /// run 180 (resolve addresses), 181 (owner), 182 (excluded accounts). 182 is also used by
        /// DocumentFileSystemSharingType in the same section.
        /// </summary>
        [GlobalSetting]
        [FileSystem]
        [ReportingLayout("Excluded Active Directory Accounts", "Source Platform Migration Settings", 182.0f)]
        public List<string> DocumentsExcludedActiveDirectoryAccounts { get; set; }

        /// <summary>
        /// Defaults to false like every bool here, so this behavior is off unless set.
        /// </summary>
        [GlobalSetting]
        [FileSystem]
        [ReportingLayout("Set Migrating User as Owner", "Source Platform Migration Settings", 181.0f)]
        public bool DocumentsSetMigratingUserAsOwner { get; set; }

        [GlobalSetting]
        [FileSystem]
        [ReportingLayout("Resolve Email Addresses", "Source Platform Migration Settings", 180.0f)]
        public bool DocumentsResolveAdEmailAddresses { get; set; }

        /// <summary>
        /// Carries neither a MigrationReadiness attribute nor any platform marker, only
        /// GlobalSetting and ReportingLayout.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Documents Top Level Folder", "Document Options", 651.0f)]
        public bool DocumentsTopLevelFolder { get; set; }

        /// <summary>
        /// This and the settings from DocumentsMigrationType through OversizedAttachmentsFolder
        /// share the "Settings_Prefix_Email_Attachments_To_Drive" prefix. By weight, the section
        /// reads: migration type 114, sharing 115, links 116, drop attachments 117, this extension
        /// list 118.
        /// </summary>
        [MigrationReadiness("Settings_DocumentsEmailExtensions", "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("File Extensions (Email Attachments)", "Document Options - Email Attachments", 118.0f)]
        public List<string> DocumentsEmailExtensions { get; set; }

        /// <summary>
        /// The collection scheme and label have no MigrationReadiness attribute. The scheme starts
        /// as the zero member of DocumentCollectionType, and the label string starts null.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Collection Naming Scheme", "Destination Platform Migration Settings", 212.0f)]
        public DocumentCollectionType DocumentsCollectionType { get; set; }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Collection Label", "Destination Platform Migration Settings", 213.0f)]
        public string DocumentsCollectionName { get; set; }

        /// <summary>
        /// Three properties use weight 213.0f in the Destination section: the collection label,
        /// this flag and SkipPostProcessingOfExistingItems.
        /// </summary>
        [MigrationReadiness("Settings_UseCachedItemMappings", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Used Cached Item Mappings", "Destination Platform Migration Settings", 213.0f)]
        public bool UseCachedItemMappings { get; set; }

        /// <summary>
        /// Unlike the flag above it, this one carries no MigrationReadiness attribute.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Skip Post Processing of Existing Items", "Destination Platform Migration Settings", 213.0f)]
        public bool SkipPostProcessingOfExistingItems { get; set; }

        /// <summary>
        /// Starts as the zero member of DocumentMigrationType. That member is the effective choice
        /// until something assigns this.
        /// </summary>
        [MigrationReadiness("Settings_DocumentsMigrationType", "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("Email Attachment Document Migration", "Document Options - Email Attachments", 114.0f)]
        public DocumentMigrationType DocumentsMigrationType { get; set; }

        [MigrationReadiness("Settings_DocumentsModifyMessages", "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("Add Document Links", "Document Options - Email Attachments", 116.0f)]
        public bool DocumentsModifyMessages { get; set; }

        [MigrationReadiness("Settings_DocumentsDropAttachments", "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("Drop Migrated Attachments", "Document Options - Email Attachments", 117.0f)]
        public bool DocumentsDropAttachments { get; set; }

        [MigrationReadiness("Settings_DocumentEmailSharingType", "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("Email Attachment Document Sharing", "Document Options - Email Attachments", 115.0f)]
        public DocumentEmailSharingType DocumentEmailSharingType { get; set; }

        /// <summary>
        /// The file system, Box, Dropbox and Google sharing settings all reuse the
        /// DocumentEmailSharingType enum, each tagged with its own platform marker. Only the Box
        /// and Dropbox ones carry MigrationReadiness.
        /// </summary>
        [GlobalSetting]
        [FileSystem]
        [ReportingLayout("File System Document Sharing", "Source Platform Migration Settings", 182.0f)]
        public DocumentEmailSharingType DocumentFileSystemSharingType { get; set; }

        [MigrationReadiness("Settings_BoxDocumentSharingType", "Settings_Prefix_Document")]
        [GlobalSetting]
        [Box]
        [ReportingLayout("Box Document Sharing", "Source Platform Migration Settings", 185.0f)]
        public DocumentEmailSharingType BoxDocumentSharingType { get; set; }

        /// <summary>
        /// Dropbox and Google sharing both use weight 183.0f in the Source section.
        /// </summary>
        [MigrationReadiness("Settings_DropboxDocumentSharingType", "Settings_Prefix_Document")]
        [GlobalSetting]
        [DropboxAttribute]
        [ReportingLayout("Dropbox Document Sharing", "Source Platform Migration Settings", 183.0f)]
        public DocumentEmailSharingType DropboxDocumentSharingType { get; set; }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Document Sharing", "Source Platform Migration Settings", 183.0f)]
        public DocumentEmailSharingType GoogleDocumentSharingType { get; set; }

        /// <summary>
        /// An int that defaults to 0; its unit is not fixed here. It shares weight 585.0f with
        /// OversizedAttachmentsFolder, which is a string that starts null.
        /// </summary>
        [MigrationReadiness("Settings_DocumentsAttachmentsOverSize", "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("Documents Attachments OverSize", "Document Options - Email Attachments", 585.0f)]
        public int DocumentsAttachmentsOverSize { get; set; }

        [MigrationReadiness("Settings_OversizedAttachmentsFolder", "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("Oversized Attachments Folder", "Document Options - Email Attachments", 585.0f)]
        public string OversizedAttachmentsFolder { get; set; }

        /// <summary>
        /// The export and import date flags use the same label, "Google Preserve Document Date".
        /// They are told apart only by section (Source versus Destination) and weight (586 versus
        /// 587).
        /// </summary>
        [MigrationReadiness("Settings_ExportGooglePreserveDocumentDate", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Google Preserve Document Date", "Source Platform Migration Settings", 586.0f)]
        public bool ExportGooglePreserveDocumentDate { get; set; }

        [MigrationReadiness("Settings_ImportGooglePreserveDocumentDate", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Google Preserve Document Date", "Destination Platform Migration Settings", 587.0f)]
        public bool ImportGooglePreserveDocumentDate { get; set; }

        /// <summary>
        /// MigrationReadiness is given just the key here, with no prefix argument. The same
        /// one-argument form appears on the alternate ownership, force remigration, batch
        /// permissions and trash duplicates settings.
        /// </summary>
        [MigrationReadiness("Settings_ImportGoogleAllowNonAccountSharing")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Allow Non-Google Sharing", "Destination Platform Migration Settings", 587.1f)]
        public bool ImportGoogleAllowNonAccountSharing { get; set; }

        /// <summary>
        /// The readiness key begins "Setting_" rather than "Settings_" and names alternate
        /// ownership rather than this property's name. Any lookup by key must use the string
        /// exactly as written. The layout places it under the Source section.
        /// </summary>
        [MigrationReadiness("Setting_ImportAllowAlternateOwnership")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Allow Alternate Item Ownership", "Source Platform Migration Settings", 587.2f)]
        public bool ImportGoogleAllowAlternateUser { get; set; }

        /// <summary>
        /// Also keyed with the "Setting_" spelling, as are the listed-users and non-owned-folder
        /// settings below.
        /// </summary>
        [MigrationReadiness("Setting_GoogleMigrateAllDriveItems", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate All Drive Items", "Source Platform Migration Settings", 588.0f)]
        public bool GoogleMigrateAllDriveItems { get; set; }

        [MigrationReadiness("Settings_GoogleExcludeExternalPermissions", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Exclude External Permissions", "Source Platform Migration Settings", 588.0f)]
        public bool GoogleExcludeExternalPermissions { get; set; }

        /// <summary>
        /// A string list that is null until assigned. Its weight, 588.01, sits between 588.0 and
        /// 588.09.
        /// </summary>
        [MigrationReadiness("Settings_GoogleExcludeExplicitDomainPermissions", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Exclude Explicit Domain Permissions", "Source Platform Migration Settings", 588.01f)]
        public List<string> GoogleExcludeExplicitDomainPermissions { get; set; }

        [MigrationReadiness("Settings_GoogleCheckDomainSharing", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Check External Drive Sharing", "Source Platform Migration Settings", 588.09f)]
        public bool GoogleCheckDomainSharing { get; set; }

        [MigrationReadiness("Setting_GoogleMigrateItemsFromListedUsers", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Items Only From Listed Users", "Source Platform Migration Settings", 588.1f)]
        public bool GoogleMigrateItemsFromListedUsers { get; set; }

        [MigrationReadiness("Setting_GoogleMigrateNonOwnedFolderContents", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Non-Owned Folder Contents", "Source Platform Migration Settings", 588.2f)]
        public bool GoogleMigrateNonOwnedFolderContents { get; set; }

        /// <summary>
        /// Weight 588.1f is shared here with the listed-users setting, the shared-drive ACL flag
        /// and ExportDocumentsPathFolder.
        /// </summary>
        [MigrationReadiness("Settings_GoogleMigrateOrphanedFolders", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Orphaned Folders", "Source Platform Migration Settings", 588.1f)]
        public bool GoogleMigrateOrphanedFolders { get; set; }

        [MigrationReadiness("Settings_GoogleIgnoreSharedDriveFileAcls", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Ignore Shared Drive file ACLs", "Source Platform Migration Settings", 588.1f)]
        public bool GoogleIgnoreSharedDriveFileAcls { get; set; }

        /// <summary>
        /// Has no MigrationReadiness attribute, unlike the Google export flags around it.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Export Documents Path Folder", "Source Platform Migration Settings", 588.1f)]
        public bool ExportDocumentsPathFolder { get; set; }

        [MigrationReadiness("Settings_GoogleExportDriveMigrateSuspiciousFiles", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Allow Migration of Suspicious Files", "Source Platform Migration Settings", 588.3f)]
        public bool GoogleExportDriveMigrateSuspiciousFiles { get; set; }

        /// <summary>
        /// Delta migration and the force-remigration threshold both sit in Document Options at
        /// weight 137.5.
        /// </summary>
        [MigrationReadiness("Settings_DocumentsEnableDeltaDriveMigration", "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("Enable Drive Delta Migrations", "Document Options", 137.5f)]
        public bool DocumentsEnableDeltaDriveMigration { get; set; }

        /// <summary>
        /// This threshold is a long, while the other size and count settings in this class are int.
        /// It defaults to 0.
        /// </summary>
        [MigrationReadiness("Settings_DocumentsForceRemigrationOver")]
        [GlobalSetting]
        [ReportingLayout("Force Drive Remigrations Over Size", "Document Options", 137.5f)]
        public long DocumentsForceRemigrationOver { get; set; }

        /// <summary>
        /// The chat settings carry GoogleVaultArchive as well as GoogleApps and use the
        /// "Settings_Prefix_Chat" prefix. The hangout-links flag between them has only GoogleApps
        /// and uses the calendar prefix.
        /// </summary>
        [MigrationReadiness("Settings_GoogleExportMigrateChats", "Settings_Prefix_Chat")]
        [GlobalSetting]
        [GoogleApps]
        [GoogleVaultArchive]
        [ReportingLayout("Google Migrate Chats", "Source Platform Migration Settings", 590.0f)]
        public bool GoogleExportMigrateChats { get; set; }

        [MigrationReadiness("Settings_GoogleExportMigrateHangoutLinks", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Google Migrate Hangout Links", "Source Platform Migration Settings", 590.1f)]
        public bool GoogleExportMigrateHangoutLinks { get; set; }

        /// <summary>
        /// The chat label string starts null until assigned.
        /// </summary>
        [MigrationReadiness("Settings_GoogleExportChatsLabel", "Settings_Prefix_Chat")]
        [GlobalSetting]
        [GoogleApps]
        [GoogleVaultArchive]
        [ReportingLayout("Google Chats Label", "Source Platform Migration Settings", 591.0f)]
        public string GoogleExportChatsLabel { get; set; }

        /// <summary>
        /// Export and import page sizes share the label "Maximum Results Per Request" and differ
        /// only by section and weight (592 versus 593). Both default to 0.
        /// </summary>
        [MigrationReadiness("Settings_ExportGoogleDriveMaxItems", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Maximum Results Per Request", "Source Platform Migration Settings", 592.0f)]
        public int ExportGoogleDriveMaxItems { get; set; }

        [MigrationReadiness("Settings_ImportGoogleDriveMaxItems", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Maximum Results Per Request", "Destination Platform Migration Settings", 593.0f)]
        public int ImportGoogleDriveMaxItems { get; set; }

        [MigrationReadiness("Settings_GoogleExportDriveFileComments", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Export Drive File Comments", "Source Platform Migration Settings", 592.0f)]
        public bool GoogleExportDriveFileComments { get; set; }

        /// <summary>
        /// The comment page size uses weight 592.0f, the same as the export page size and the
        /// comment export flag.
        /// </summary>
        [MigrationReadiness("Settings_GoogleExportDriveCommentsMaxItems", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Comments Maximum Results Per Request", "Source Platform Migration Settings", 592.0f)]
        public int GoogleExportDriveCommentsMaxItems { get; set; }

        [MigrationReadiness("Settings_ImportGoogleBatchPermissions")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Send Batch Permissions", "Destination Platform Migration Settings", 593.1f)]
        public bool ImportGoogleBatchPermissions { get; set; }

        [MigrationReadiness("Settings_ImportGoogleDriveTrashDuplicateItems")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Trash Duplicate Items", "Destination Platform Migration Settings", 593.2f)]
        public bool ImportGoogleDriveTrashDuplicateItems { get; set; }

        /// <summary>
        /// The calendar settings use the "Settings_Prefix_Calendar" prefix and sit in the
        /// Destination section from weight 594.0.
        /// </summary>
        [MigrationReadiness("Settings_GoogleColoredCategories", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Color Categorized Appointments", "Destination Platform Migration Settings", 594.0f)]
        public bool GoogleColoredCategories { get; set; }

        [MigrationReadiness("Settings_MigrateGoogleApointmentAttachments", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Attachments", "Destination Platform Migration Settings", 594.1f)]
        public bool MigrateGoogleApointmentAttachments { get; set; }

        /// <summary>
        /// The attachment folder string has no MigrationReadiness attribute and starts null.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Attachments Folder", "Destination Platform Migration Settings", 594.1f)]
        public string MigrateGoogleAppointmentAttachmentsFolder { get; set; }

        /// <summary>
        /// This has only GlobalSetting and ReportingLayout, with no platform marker. The list is
        /// null until assigned.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Migrate Attachments extension filter", "Destination Platform Migration Settings", 594.1f)]
        public List<string> ExcludeAppointmentAttachmentExtensions { get; set; }

        /// <summary>
        /// Uses the "Settings_Prefix_Migration" prefix, which no other property in this part
        /// shares.
        /// </summary>
        [MigrationReadiness("Settings_GoogleExportStripTestDomain", "Settings_Prefix_Migration")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Google Export Strip Test Domain", "Source Platform Migration Settings", 594.2f)]
        public bool GoogleExportStripTestDomain { get; set; }

        /// <summary>
        /// Shares weight 594.2f with the strip-test-domain flag but sits in the Destination rather
        /// than the Source section.
        /// </summary>
        [MigrationReadiness("Settings_GoogleImportReplaceCommentMentionsWithDisplayName", "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Replace Comment Mentions with Display Name", "Destination Platform Migration Settings", 594.2f)]
        public bool GoogleImportReplaceCommentMentionsWithDisplayName { get; set; }
    }
}
