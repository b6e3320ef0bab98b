/*
 * Holds the Google, shared drive, Zimbra, thread-count, history and identity settings of the
 * migration configuration as backing-field properties, most of them marked as global settings with
 * readiness and reporting attributes. It also adds queries that classify the selected export
 * platform (MigrationPlatform) and import platform (MigrationPlatformImport). Several queries
 * build on each other: GetMaxMessageSize and MigrateAppointmentAttachments branch on the import
 * platform through IsExchangeWsImport and IsCloudStorageImport. InitializeLogger uses TraceLevel
 * through ApplyLoggingLevel, along with CustomerId, ApplicationName and MultiServerMigration, to
 * configure NLog, so those values should be set before it runs. Save(string) writes the
 * configuration to a file through the stream overload and keeps a temporary copy of the previous
 * file, so that copy can be put back if the write throws.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.SDK.Platform.Interfaces;
using Newtonsoft.Json;
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static MelveVia.Migrate.Common.NLogContext;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// 25 MiB, or 26,214,400 bytes. GetMaxMessageSize returns it only for group migrations
        /// while the import platform is Undefined; every other Undefined case gets 50 MiB.
        /// </summary>
        private const int LEAST_MAX_MESSAGE_SIZE = 25 * 1024 * 1024;

        #region Google Settings

        /// <summary>
        /// Gets or sets whether to ignore failed Shared drive/Team Drive Folder moves.
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_GoogleImportIgnoreFailedFolderMoves, ConfigResourceKey.Settings_Prefix_Document)]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout(displayName: "Ignore Failed Folder Moves", category: ReportingCategory.DestinationPlatform, order: 594.3f)]
        public bool GoogleImportIgnoreFailedFolderMoves
        {
            get
            {
                return _googleImportIgnoreFailedFolderMoves;
            }
            set
            {
                _googleImportIgnoreFailedFolderMoves = value;
            }
        }


        /// <summary>
        /// Gets or sets whether appointment attachments are shared as documents.
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_GoogleApointmentAttachmentSharing, ConfigResourceKey.Settings_Prefix_Calendar)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Appointment Attachment Document Sharing", category: ReportingCategory.DocumentEmailAttachment, order: 594.4f)]
        public bool GoogleApointmentAttachmentSharing
        {
            get
            {
                return _googleApointmentAttachmentSharing;
            }
            set
            {
                _googleApointmentAttachmentSharing = value;
            }
        }

        /// <summary>
        /// Gets or sets specifies that the client will migrate all attachments if the message size is greater than the configured message size threshold.
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_DocumentsStripAllWhenOversized, ConfigResourceKey.Settings_Prefix_Email_Attachments_To_Drive)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Migrate all Attachments for Oversized Messages", category: ReportingCategory.DocumentEmailAttachment, order: 119.0f)]
        public bool DocumentsStripAllWhenOversized
        {
            get
            {
                return _documentsStripAllWhenOversized;
            }
            set
            {
                _documentsStripAllWhenOversized = value;
            }
        }

        /// <summary>
        /// Gets or sets specifies that the client will migrate updates to all user who are listed
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_DocumentsUserListLockUsers, ConfigResourceKey.Settings_Prefix_Transfer)]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout(displayName: "Drive Locks from Listed Users", category: ReportingCategory.DestinationPlatform, order: 595.1f)]
        public bool DocumentsUserListLockUsers
        {
            get
            {
                return _documentsUserListLockUsers;
            }
            set
            {
                _documentsUserListLockUsers = value;
            }
        }

        /// <summary>
        ///  Gets or sets whether to finalize the import mode of migrated Spaces.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout(displayName: "Finalize Spaces Import", category: ReportingCategory.DestinationPlatform, order: 604)]
        public bool GoogleSpacesFinalizeImportModeMigration
        {
            // Unlike most neighbouring Google settings, this one has no
            // MigrationReadinessAttribute, so no readiness resource key is tied to it. The value
            // is stored exactly as assigned.
            get { return _googleSpacesFinalizeImportModeMigration; }
            set { _googleSpacesFinalizeImportModeMigration = value; }
        }

        /// <summary>
        /// A plain backing-field flag for Google imports. Like the Spaces setting above, it has no
        /// readiness attribute and uses reporting order 604.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout(displayName: "Preserve Source Attachment URLs", category: ReportingCategory.DestinationPlatform, order: 604)]
        public bool GoogleDomainWideTransferImport
        {
            get { return _googleDomainWideTransferImport; }
            set { _googleDomainWideTransferImport = value; }
        }

        #endregion Google Settings

        #region MTA

        /// <summary>
        /// Gets or sets number of requests to make at the same time.
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_DocumentsThreadCount, ConfigResourceKey.Settings_Prefix_System)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Documents Thread Count", category: ReportingCategory.OtherOptions, order: 596.0f)]
        public int DocumentsThreadCount
        {
            // Unlike GoogleExportThreadCount, neither accessor clamps this value, so zero or
            // negative counts are stored and returned as given.
            get
            {
                return _documentsThreadCount;
            }
            set
            {
                _documentsThreadCount = value;
            }
        }//End property

        /// <summary>
        /// Gets or sets number of requests to make at the same time.
        /// </summary>
        [GlobalSetting]
        [ExcludeFromChangeCapture]
        public int GoogleExportThreadCount
        {
            // Clamped on both read and write. Setting 0 or -3 stores 1, and a field never assigned
            // through the property still reads back as at least 1.
            get
            {
                return Math.Max(1, _googleExportThreadCount);
            }
            set
            {
                _googleExportThreadCount = Math.Max(1, value);
            }
        }

        /// <summary>
        /// Only the setter clamps. Assigning 0 stores 1, but the getter returns the field as it
        /// stands, so a value that never passed through the setter comes back unchanged.
        /// </summary>
        [GlobalSetting]
        [ExcludeFromChangeCapture]
        public int BackupExportThreadCount
        {
            get
            {
                return _backupExportThreadCount;
            }
            set
            {
                _backupExportThreadCount = Math.Max(1, value);
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets specifies the permission model to use when migrating shared drive file permissions.
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_TeamDriveFilePermissions, ConfigResourceKey.Settings_Prefix_Shared_Drive)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Shared Drive File Permissions", category: ReportingCategory.OtherOptions, order: 596.0f)]
        public GoogleSharedDriveFilePermissionsModel TeamDriveFilePermissions
        {
            // Stores the enum value as given. The folder-level model is held separately in
            // TeamDriveFolderPermissions, and neither setter affects the other.
            get
            {
                return _teamDriveFilePermissions;
            }
            set
            {
                _teamDriveFilePermissions = value;
            }
        }

        /// <summary>
        /// Gets or sets  specifies the permission model to use when migrating shared drive folder permissions.
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_TeamDriveFolderPermissions, ConfigResourceKey.Settings_Prefix_Shared_Drive)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Shared Drive Folder Permissions", category: ReportingCategory.OtherOptions, order: 596.0f)]
        public GoogleSharedDriveFolderPermissionsModel TeamDriveFolderPermissions
        {
            get
            {
                return _teamDriveFolderPermissions;
            }
            set
            {
                _teamDriveFolderPermissions = value;
            }
        }

        /// <summary>
        /// Gets or sets the default organizers of shared drives
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_TeamDriveDefaultOrganizers, ConfigResourceKey.Settings_Prefix_Shared_Drive)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Shared Drive Default Organizers", category: ReportingCategory.OtherOptions, order: 596.0f)]
        public List<string> TeamDriveDefaultOrganizers
        {
            // Returns the stored list instance itself rather than a copy, so callers that add or
            // remove organizers change this configuration directly. A null assignment is stored as
            // null.
            get
            {
                return _teamDriveDefaultOrganizers;
            }
            set
            {
                _teamDriveDefaultOrganizers = value;
            }
        }

        /// <summary>
        /// Describes how to migrate shared drives
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_TeamDriveDomainMigrationOperation, ConfigResourceKey.Settings_Prefix_Shared_Drive)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Shared Drive Domain Migration Operation", category: ReportingCategory.OtherOptions, order: 596.0f)]
        public GoogleSharedDriveDomainMigrationOperation TeamDriveDomainMigrationOperation
        {
            get
            {
                return _teamDriveDomainMigrationOperation;
            }
            set
            {
                _teamDriveDomainMigrationOperation = value;
            }
        }

        /// <summary>
        /// Unlike the shared drive settings around it, this one has no readiness attribute. It is
        /// still reported under OtherOptions with the same order, 596.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout(displayName: "Notify Sharing Link Members", category: ReportingCategory.OtherOptions, order: 596.0f)]
        public bool NotifySharingLinkMembers
        {
            get
            {
                return _notifySharingLinkMembers;
            }
            set
            {
                _notifySharingLinkMembers = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to remove the default organizer from Google Shared Drive or Team Drives
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_RemoveTeamDriveDefaultOrganizers, ConfigResourceKey.Settings_Prefix_Shared_Drive)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Remove Shared Drive Default Organizers", category: ReportingCategory.OtherOptions, order: 596.0f)]
        public bool RemoveTeamDriveDefaultOrganizers
        {
            get
            {
                return _removeTeamDriveDefaultOrganizers;
            }
            set
            {
                _removeTeamDriveDefaultOrganizers = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to update existing Google Shared Drive or Team Drive permissions
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_RePatchSharedDrivePermissions, ConfigResourceKey.Settings_Prefix_Shared_Drive)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Re-patch existing Shared Drive permissions.", category: ReportingCategory.OtherOptions, order: 596.0f)]
        public bool RePatchSharedDrivePermissions
        {
            get
            {
                return _rePatchSharedDrivePermissions;
            }
            set
            {
                _rePatchSharedDrivePermissions = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to add Shared Library permissions to the root level folder of the library on Google Shared Drive
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_MigrateLibraryPermissionsToSharedDriveRoot, ConfigResourceKey.Settings_Prefix_Shared_Drive)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Migrate Library Permissions To Shared Drive Root", category: ReportingCategory.OtherOptions, order: 596.0f)]
        public bool MigrateLibraryPermissionsToSharedDriveRoot
        {
            get
            {
                return _migrateLibraryPermissionsToSharedDriveRoot;
            }
            set
            {
                _migrateLibraryPermissionsToSharedDriveRoot = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to migrate the members of the team to a TeamDrive, instead of manager permissions. 
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_MigrateTeamDriveMembers, ConfigResourceKey.Settings_Prefix_Shared_Drive)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Migrate Shared Drive Members", category: ReportingCategory.OtherOptions, order: 596.0f)]
        public bool MigrateTeamDriveMembers
        {
            // Independent of MigrateExternalSharedDriveMembers; each flag is stored as given, and
            // neither setter reads or changes the other.
            get
            {
                return _migrateTeamDriveMembers;
            }
            set
            {
                _migrateTeamDriveMembers = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to migrate external members of the team to a TeamDrive. 
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_MigrateExternalSharedDriveMembers, ConfigResourceKey.Settings_Prefix_Shared_Drive)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Migrate External Shared Drive Members", category: ReportingCategory.OtherOptions, order: 596.0f)]
        public bool MigrateExternalSharedDriveMembers
        {
            get
            {
                return _migrateExternalSharedDriveMembers;
            }
            set
            {
                _migrateExternalSharedDriveMembers = value;
            }
        }

        /// <summary>
        /// Gets or sets the item export wait time.
        /// </summary>
        /// <value>
        /// The item export maximum wait.
        /// </value>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_ItemExportDelay, ConfigResourceKey.Settings_Prefix_System)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Item Export Delay", category: ReportingCategory.OtherOptions, order: 597.0f)]
        public int ItemExportDelay
        {
            // Stored with no bounds check, so zero or negative delays are kept exactly as
            // assigned.
            get
            {
                return _itemExportDelay;
            }
            set
            {
                _itemExportDelay = value;
            }
        }

        /// <summary>
        /// A global setting with no readiness or reporting attribute, stored as a plain flag.
        /// </summary>
        [GlobalSetting]
        public bool SendMigrationData
        {
            get { return _sendMigrationData; }
            set { _sendMigrationData = value; }
        }

        /// <summary>
        /// The Zimbra settings from here on carry the Zimbra attribute besides GlobalSetting, and
        /// each stores its value unchanged. Where one has a readiness attribute, that attribute
        /// pairs a resource key with the content prefix it belongs to, such as Contact, Email,
        /// Calendar or Task.
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_ZimbraExportAllGroupMembers, ConfigResourceKey.Settings_Prefix_Contact)]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(displayName: "Migrate All Group Members", category: ReportingCategory.SourcePlatform, order: 172)]
        public bool ZimbraExportAllGroupMembers
        {
            get { return _zimbraExportAllGroupMembers; }
            set { _zimbraExportAllGroupMembers = value; }
        }

        [MigrationReadinessAttribute(ConfigResourceKey.Settings_ZimbraIncomingMailFolders, ConfigResourceKey.Settings_Prefix_Email)]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(displayName: "Migrate Incoming Shared Email Folders", category: ReportingCategory.SourcePlatform, order: 174)]
        public bool ZimbraIncomingMailFolders
        {
            get
            {
                return _zimbraIncomingMailFolders;
            }
            set
            {
                _zimbraIncomingMailFolders = value;
            }
        }

        [MigrationReadinessAttribute(ConfigResourceKey.Settings_ZimbraIncomingContactFolders, ConfigResourceKey.Settings_Prefix_Contact)]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(displayName: "Migrate Incoming Shared Contact Folders", category: ReportingCategory.SourcePlatform, order: 173)]
        public bool ZimbraIncomingContactFolders
        {
            get
            {
                return _zimbraIncomingContactFolders;
            }
            set
            {
                _zimbraIncomingContactFolders = value;
            }
        }

        [MigrationReadinessAttribute(ConfigResourceKey.Settings_ZimbraIncomingAppointmentFolders, ConfigResourceKey.Settings_Prefix_Calendar)]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(displayName: "Migrate Incoming Shared Calendar Folders", category: ReportingCategory.SourcePlatform, order: 175)]
        public bool ZimbraIncomingAppointmentFolders
        {
            get
            {
                return _zimbraIncomingAppointmentFolders;
            }
            set
            {
                _zimbraIncomingAppointmentFolders = value;
            }
        }

        [MigrationReadinessAttribute(ConfigResourceKey.Settings_ZimbraIncomingTaskFolders, ConfigResourceKey.Settings_Prefix_Task)]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(displayName: "Migrate Incoming Task Folders", category: ReportingCategory.SourcePlatform, order: 599)]
        public bool ZimbraIncomingTaskFolders
        {
            get
            {
                return _zimbraIncomingTaskFolders;
            }
            set
            {
                _zimbraIncomingTaskFolders = value;
            }
        }

        [MigrationReadinessAttribute(ConfigResourceKey.Settings_ZimbraCategories, ConfigResourceKey.Settings_Prefix_Email)]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(displayName: "Categories", category: ReportingCategory.SourcePlatform, order: 176)]
        public bool ZimbraCategories
        {
            get
            {
                return _zimbraCategories;
            }
            set
            {
                _zimbraCategories = value;
            }
        }

        /// <summary>
        /// An int stored with no bounds check; zero or negative waits are kept as assigned.
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_ZimbraUnavailableWait, ConfigResourceKey.Settings_Prefix_Other)]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(displayName: "Unavailable Wait", category: ReportingCategory.SourcePlatform, order: 177)]
        public int ZimbraUnavailableWait
        {
            get
            {
                return _zimbraUnavailableWait;
            }
            set
            {
                _zimbraUnavailableWait = value;
            }
        }

        [MigrationReadinessAttribute(ConfigResourceKey.Settings_ZimbraDirectMailboxConnection, ConfigResourceKey.Settings_Prefix_Other)]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(displayName: "Zimbra Direct Mailbox Connection", category: ReportingCategory.SourcePlatform, order: 601)]
        public bool ZimbraDirectMailboxConnection
        {
            get
            {
                return _zimbraDirectMailboxConnection;
            }
            set
            {
                _zimbraDirectMailboxConnection = value;
            }
        }

        /// <summary>
        /// The only Zimbra flag here without a readiness attribute. It shares reporting order 174
        /// with ZimbraIncomingMailFolders.
        /// </summary>
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(displayName: "Allow Duplicate Messages", category: ReportingCategory.SourcePlatform, order: 174)]
        public bool ZimbraAllowDuplicateMessages
        {
            get
            {
                return _zimbraAllowDuplicateMessages;
            }
            set
            {
                _zimbraAllowDuplicateMessages = value;
            }
        }

        /// <summary>
        /// Assignment turns null into string.Empty, so after any set the getter returns a non-null
        /// string. Like CustomerId and ApplicationName, it is excluded from change capture and
        /// carries no reporting layout.
        /// </summary>
        [GlobalSetting]
        [ExcludeFromChangeCapture]
        public string LicenseKey
        {
            get
            {
                return bnu;
            }
            set
            {
                bnu = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }//End property

        [MigrationReadinessAttribute(ConfigResourceKey.Settings_ZimbraUseSoapDate, ConfigResourceKey.Settings_Prefix_Email)]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(displayName: "Zimbra Use Soap Date", category: ReportingCategory.SourcePlatform, order: 602)]
        public bool ZimbraUseSoapDate
        {
            get
            {
                return _zimbraUseSoapDate;
            }
            set
            {
                _zimbraUseSoapDate = value;
            }
        }

        /// <summary>
        /// Selects the DatabasePlatform for migration history. It is reported in GeneralSettings at
        /// order 9, ahead of the history and performance interval settings.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout(displayName: "Migration History Storage", category: ReportingCategory.GeneralSettings, order: 9)]
        public DatabasePlatform MigrationHistoryLocation
        {
            get
            {
                return _migrationHistoryLocation;
            }
            set
            {
                _migrationHistoryLocation = value;
            }
        }

        /// <summary>
        /// Stored without validation; zero or negative intervals are kept as given.
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_MigrationHistoryInterval, ConfigResourceKey.Settings_Prefix_System)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Migration History Interval", category: ReportingCategory.GeneralSettings, order: 10)]
        public int MigrationHistoryInterval
        {
            get
            {
                return _migrationHistoryInterval;
            }
            set
            {
                _migrationHistoryInterval = value;
            }
        }

        /// <summary>
        /// Stored without validation, like MigrationHistoryInterval; the two intervals are
        /// independent values.
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_MigrationPerformanceStatsInterval, ConfigResourceKey.Settings_Prefix_System)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Migration Performance Interval", category: ReportingCategory.GeneralSettings, order: 11)]
        public int MigrationPerformanceStatsInterval
        {
            get
            {
                return _migrationPerformanceStatsInterval;
            }
            set
            {
                _migrationPerformanceStatsInterval = value;
            }
        }

        /// <summary>
        /// Stored as given with no lower bound. It shares reporting order 12 with
        /// CacheUsersAndGroups.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout(displayName: "Run History Retention Count", category: ReportingCategory.GeneralSettings, order: 12)]
        public int RunHistoryRetentionCount
        {
            get
            {
                return _runHistoryRetentionCount;
            }
            set
            {
                _runHistoryRetentionCount = value;
            }
        }

        [GlobalSetting]
        public ContentStreamType ContentStreamType { get => _contentStreamType; set => _contentStreamType = value; }

        /// <summary>
        /// Returns the stored list itself rather than a copy, so edits by callers change the
        /// configuration. Each NameValueStringPair entry is kept exactly as assigned.
        /// </summary>
        [MigrationReadinessAttribute(ConfigResourceKey.Settings_ExcludeEmailHeaderRegex, ConfigResourceKey.Settings_Prefix_Email)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Exclude Email Header Matches", category: ReportingCategory.EmailOptions, order: 598)]
        public List<NameValueStringPair> ExcludeEmailHeaderRegex { get => _excludeEmailHeaderRegex; set => _excludeEmailHeaderRegex = value; }

        [GlobalSetting]
        public DistributedLockType DistributedLockType { get => _distributedLockType; set => _distributedLockType = value; }

        [MigrationReadinessAttribute(ConfigResourceKey.Settings_Cache_Users_Groups, ConfigResourceKey.Settings_Prefix_System)]
        [GlobalSetting]
        [ReportingLayout(displayName: "Cache Users/Groups", category: ReportingCategory.GeneralSettings, order: 12)]
        public bool CacheUsersAndGroups
        {
            get
            {
                return this._cacheUsersAndGroups;
            }
            set
            {
                this._cacheUsersAndGroups = value;
            }
        }

        /// <summary>
        /// JsonIgnore keeps this flag out of Json.NET serialization of the configuration, so it
        /// exists only on the in-memory instance.
        /// </summary>
        [JsonIgnore]
        public bool Sanitize { get => _sanitize; set => _sanitize = value; }

        /// <summary>
        /// The setter is private, so only members of this partial class can mark the configuration
        /// as loaded; outside code can only read it.
        /// </summary>
        public bool Loaded { get => _loaded; private set => _loaded = value; }

        /// <summary>
        /// InitializeLogger uses this for the log folder and log file name, and Save uses it to
        /// find the temp folder. It should therefore be set before either runs.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout(displayName: "Application Identifier", category: ReportingCategory.GeneralSettings, order: 3)]
        [ExcludeFromChangeCapture]
        public string ApplicationName
        {
            get { return _applicationName; }
            set { _applicationName = value; }
        }

        /// <summary>
        /// Backed by cju. InitializeLogger passes it to the logging context, and it is one of the
        /// fields in the form NLog uses when a Configuration is logged.
        /// </summary>
        [GlobalSetting]
        [ExcludeFromChangeCapture]
        public Guid CustomerId
        {
            get
            {
                return cju;
            }
            set
            {
                cju = value;
            }
        }

        /// <summary>
        /// Has no GlobalSetting or reporting attribute, and the scheme text is stored with no check
        /// on its value.
        /// </summary>
        public string GoogleExportHttpScheme
        {
            get
            {
                return _googleExportHttpScheme;
            }
            set
            {
                _googleExportHttpScheme = value;
            }
        }

        /// <summary>
        /// Read-only and computed on every read from bnq, with checks in this order. A Google
        /// import platform gives GMailDomain, an Exchange WS import platform gives
        /// ExchangeWsDomainName, and a cloud storage import gives ImportDomain. The first helper
        /// that matches decides the result.
        /// </summary>
        public string LicenseDomain
        {
            get
            {
                if (PlatformVersionHelper.IsGoogleImportPlatform(bnq))
                {
                    return this.GMailDomain;
                }
                else if (PlatformVersionHelper.IsExchangeWSImportPlatform(bnq))
                {
                    return this.ExchangeWsDomainName;
                }
                else if (PlatformVersionHelper.IsCloudStorageImport(bnq))
                {
                    return this.ImportDomain;
                }
                // Reached when no helper matches bnq, so the Google domain doubles as the default.
                return this.GMailDomain;
            }
        }

        /// <summary>
        /// When true, InitializeLogger leaves the migrateFile target's file name as it was loaded
        /// instead of pointing it at the per-application log.
        /// </summary>
        [GlobalSetting]
        [ExcludeFromChangeCapture]
        public bool MultiServerMigration
        {
            get
            {
                return _multiServerMigration;
            }
            set
            {
                _multiServerMigration = value;
            }
        }

        [GlobalSetting]
        [ReportingLayout(displayName: "Migration Type", category: ReportingCategory.GeneralSettings, order: 595.1f)]
        [ExcludeFromChangeCapture]
        public MelveVia.Migrate.Migration.Core.Enums.MigrationType MigrationType
        {
            get
            {
                return _migrationType;
            }
            set
            {
                _migrationType = value;
            }
        }

        /// <summary>
        /// Ignored by Json.NET. InitializeLogger's serialization transform exposes this value to
        /// NLog under the name IsSlave.
        /// </summary>
        [JsonIgnore]
        public bool SlaveSide { get => _slaveSide; set => _slaveSide = value; }

        public string OriginalConfigLocation
        {
            get { return _originalConfigLocation; }
            set { _originalConfigLocation = value; }
        }

        #region Methods

        /// <summary>
        /// Returns a size limit in bytes, chosen by import platform in this order. Undefined gives
        /// 25 MiB (26,214,400) for group migrations and 50 MiB (52,428,800) otherwise. GoogleVault
        /// gives 50 MiB, an Exchange WS import gives ExchangeWsMaxMessageSize, and every other
        /// platform gives _maxMessageSize. For example, Undefined with groupMigration false returns
        /// 52,428,800 without reading _maxMessageSize.
        /// </summary>
        public int GetMaxMessageSize(bool groupMigration)
        {
            if (MigrationPlatformImport == MigrationPlatformImport.Undefined)
            {
                if (groupMigration)
                {
                    return LEAST_MAX_MESSAGE_SIZE;
                }
                else
                {
                    return 50 * 1024 * 1024;
                }
            }
            else if (MigrationPlatformImport == MigrationPlatformImport.GoogleVault)
            {
                return 50 * 1024 * 1024;
            }
            else if (IsExchangeWsImport())
            {
                // For Exchange WS imports the limit comes from its own setting rather than from
                // _maxMessageSize.
                return ExchangeWsMaxMessageSize;
            }

            // Fallback for all remaining import platforms. The stored maximum is returned
            // unchanged, whatever groupMigration says.
            return _maxMessageSize;
        }

        /// <summary>
        /// Gets a value indicating whether the platform migrates all appointment attachments.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if all appointment attachments are migrated, <c>false</c> otherwise.
        /// </returns>
        public bool MigrateAppointmentAttachments(bool isItemAppointment)
        {
            // Exchange WS and cloud storage imports always migrate attachments, whatever the item
            // type.
            bool selectedOnPremises = IsExchangeWsImport() || IsCloudStorageImport();
            // Only when the import platform is neither Exchange WS nor cloud storage, and only for
            // appointments, does MigrateGoogleApointmentAttachments decide. For example, such a
            // platform with isItemAppointment true returns that setting, while the same platform
            // with false returns false.
            if (!selectedOnPremises && isItemAppointment)
            {
                selectedOnPremises = MigrateGoogleApointmentAttachments;
            }

            return selectedOnPremises;
        }

        /// <summary>
        /// True only for the Azure, Google Cloud Storage and Amazon import targets. Every other
        /// import platform, including Undefined, gives false.
        /// </summary>
        public bool IsCloudStorageImport()
        {
            return MigrationPlatformImport == MigrationPlatformImport.AzureStorage || MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage || MigrationPlatformImport == MigrationPlatformImport.AmazonStorage;
        }

        /// <summary>
        /// Checks the export platform against the same three storage kinds. The Backup storage
        /// export values are separate enum members and do not count here.
        /// </summary>
        public bool IsCloudStorageExport()
        {
            return MigrationPlatform == MigrationPlatformExport.AzureStorage || MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage || MigrationPlatform == MigrationPlatformExport.AmazonStorage;
        }

        /// <summary>
        /// Retrieves the bucket name of the associated backup platform.
        /// </summary>
        /// <returns>A string or empty.</returns>
        public string GetBackupCloudStorageExportBucketName()
        {
            // Only the two backup storage export platforms have a bucket here. Any other export
            // platform, including plain AmazonStorage and GoogleCloudStorage, yields string.Empty.
            switch (MigrationPlatform)
            {
                case MigrationPlatformExport.BackupGoogleCloudStorage:
                    return GoogleCloudStorageBucketNameExport;
                case MigrationPlatformExport.BackupAmazonStorage:
                    return AmazonStorageBucketNameExport;
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets a value indicating whether the WS Import option is selected.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the WS Import option is selected, <c>false</c> otherwise.
        /// </returns>
        public bool IsExchangeWsImport()
        {
            // Delegates to PlatformVersionHelper with the import platform. GetMaxMessageSize and
            // MigrateAppointmentAttachments both branch on this result.
            return PlatformVersionHelper.IsExchangeWSImportPlatform(MigrationPlatformImport);
        }

        /// <summary>
        /// All four conditions must hold: an Office365 import, Modern authentication, and a
        /// non-empty Microsoft Graph client id and PFX certificate path. A null or empty value in
        /// either string makes the result false, and ExchangeOnlineArchive never qualifies.
        /// </summary>
        public bool IsOffice365GroupImport()
        {
            return this.MigrationPlatformImport == MigrationPlatformImport.Office365 && this.ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.Modern && !string.IsNullOrEmpty(this.MicrosoftGraphClientId) && !string.IsNullOrEmpty(this.MicrosoftGraphPfxCertificatePath);
        }

        /// <summary>
        /// Export-side mirror of IsOffice365GroupImport. It reads the export platform and the
        /// Export variants of the authentication method, client id and certificate path.
        /// </summary>
        public bool IsOffice365GroupExport()
        {
            return MigrationPlatform == MigrationPlatformExport.Office365 && ExchangeWsAuthenticationMethodExport == ExchangeWSAuthenticationMethod.Modern && !string.IsNullOrEmpty(this.MicrosoftGraphClientIdExport) && !string.IsNullOrEmpty(MicrosoftGraphPfxCertificatePathExport);
        }

        /// <summary>
        /// Unlike IsOffice365GroupImport, this needs no Graph credentials and also accepts
        /// ExchangeOnlineArchive. So an archive import with Modern authentication returns true here
        /// but false there.
        /// </summary>
        public bool IsModernAuthenticationImport()
        {
            return ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.Modern && (MigrationPlatformImport == MigrationPlatformImport.ExchangeOnlineArchive ||
                MigrationPlatformImport == MigrationPlatformImport.Office365);
        }

        /// <summary>
        /// Export-side mirror of the check above, using ExchangeWsAuthenticationMethodExport and
        /// the export platform.
        /// </summary>
        public bool IsModernAuthenticationExport()
        {
            return ExchangeWsAuthenticationMethodExport == ExchangeWSAuthenticationMethod.Modern && (MigrationPlatform == MigrationPlatformExport.ExchangeOnlineArchive ||
                MigrationPlatform == MigrationPlatformExport.Office365);
        }

        /// <summary>
        /// Gets a value indicating whether the WS Export option is selected.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the WS Export option is selected, <c>false</c> otherwise.
        /// </returns>
        public bool IsExchangeWsExport()
        {
            // Export counterpart of IsExchangeWsImport; it passes the export platform to
            // PlatformVersionHelper.
            return PlatformVersionHelper.IsExchangeWSExportPlatform(MigrationPlatform);
        }

        /// <summary>
        /// Routes to the static import or export check, so callers pick a side with one flag. Both
        /// sides accept only Office365 and ExchangeOnlineArchive.
        /// </summary>
        public bool IsExchangeOnline(bool isImport)
        {
            if (isImport)
                return IsExchangeOnlineImport(MigrationPlatformImport);

            return IsExchangeOnlineExport(MigrationPlatform);
        }

        /// <summary>
        /// Checks the current export platform. Passing isExport false makes the result false
        /// whatever the platform is.
        /// </summary>
        public bool IsSharePointOnPremise(bool isExport = true)
        {
            return IsSharePointOnPremise(MigrationPlatform, isExport);
        }

        /// <summary>
        /// True only when isExport is true and the platform is SharePoint 2013, 2016 or 2019.
        /// Because it is static, it can classify a platform value without a Configuration instance.
        /// </summary>
        public static bool IsSharePointOnPremise(MigrationPlatformExport platform, bool isExport = true)
        {
            return isExport && (platform.Equals(MigrationPlatformExport.SharePoint2013) || platform.Equals(MigrationPlatformExport.SharePoint2016) || platform.Equals(MigrationPlatformExport.SharePoint2019));
        }

        /// <summary>
        /// Equals on the enum value compares like ==. Office365 and ExchangeOnlineArchive are the
        /// only export values that match.
        /// </summary>
        public static bool IsExchangeOnlineExport(MigrationPlatformExport platform)
        {
            return platform.Equals(MigrationPlatformExport.Office365) || platform.Equals(MigrationPlatformExport.ExchangeOnlineArchive);
        }

        /// <summary>
        /// Import-side counterpart; it matches the same two platforms on the
        /// MigrationPlatformImport enum.
        /// </summary>
        public static bool IsExchangeOnlineImport(MigrationPlatformImport platform)
        {
            return platform.Equals(MigrationPlatformImport.Office365) || platform.Equals(MigrationPlatformImport.ExchangeOnlineArchive);
        }

        #region Document Editor Settings
        /// <summary>
        /// Sharing through SharePoint Online needs both an Office365 export platform and a sharing
        /// type other than None.
        /// </summary>
        public bool IsSharePointSharingEnabled()
        {
            return MigrationPlatform == MigrationPlatformExport.Office365 && SharePointDocumentSharingType != DocumentEmailSharingType.None;
        }

        /// <summary>
        /// Uses the same on-premises platform list as IsSharePointOnPremise, combined with its own
        /// sharing type. A sharing type of None turns sharing off even for a matching platform.
        /// </summary>
        public bool IsSharePointOnPremiseSharingEnabled()
        {
            return (MigrationPlatform == MigrationPlatformExport.SharePoint2013 || MigrationPlatform == MigrationPlatformExport.SharePoint2016 || MigrationPlatform == MigrationPlatformExport.SharePoint2019) && SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.None;
        }
        #endregion

        /// <summary>
        /// Either Google export source counts, the Apps migration or Vault, as long as the import
        /// goes to ExchangeOnlineArchive.
        /// </summary>
        public bool IsGoogleToExchangeOnlineArchive()
        {
            return (MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration || MigrationPlatform == MigrationPlatformExport.GoogleVault) && MigrationPlatformImport == MigrationPlatformImport.ExchangeOnlineArchive;
        }

        /// <summary>
        /// Only Office365 as the export source qualifies here, and the import must be
        /// ExchangeOnlineArchive.
        /// </summary>
        public bool IsOfficeToExchangeOnlineArchive()
        {
            return MigrationPlatform == MigrationPlatformExport.Office365 && MigrationPlatformImport == MigrationPlatformImport.ExchangeOnlineArchive;
        }

        /// <summary>
        /// Configures NLog from this configuration. It sets contextual fields through Set, applies
        /// TraceLevel to each rule that IsMigrateLogger accepts, and, unless this is a multi-server
        /// migration, points the migrateFile target at a per-application log file. It then
        /// registers how Configuration objects are serialized and reconfigures existing loggers. A
        /// non-null appFolder replaces the folder from StorageContext.
        /// </summary>
        public void InitializeLogger(string appFolder = null)
        {
            LoggingConfiguration config = LogManager.Configuration;

            // With no NLog configuration loaded, the method stops after this warning, so no
            // context fields, levels, file name or serialization are applied.
            if (config == null)
            {
                _logger.Warn("Logging config is null");
                return;
            }

            // Assign contextual fields
            Set(CustomerId, ApplicationName, ConfigurationName, LastMigrationStartTime, "client", null);

            // Only rules accepted by IsMigrateLogger get their levels changed; other rules keep
            // the levels they were loaded with.
            foreach (LoggingRule rule in config.LoggingRules.Where(a => a.IsMigrateLogger()))
            {
                ApplyLoggingLevel(rule);
            }

            if (!MultiServerMigration)
            {
                // Only null falls back to the StorageContext folder. An empty appFolder is used as
                // given and becomes just the separator after the check below.
                string client = appFolder ?? StorageContext.GetApplicationFolder(ApplicationName);

                // Appends the separator so the format call can join the folder and file name
                // directly. For example, /srv/app becomes /srv/app/, and with ApplicationName
                // MyApp the log file becomes /srv/app/MyApp.log.
                if (!client.EndsWith(Path.DirectorySeparatorChar))
                {
                    client += Path.DirectorySeparatorChar;
                }

                // If the configuration has no FileTarget named migrateFile, the file name is left
                // as loaded and nothing fails.
                var fileTarget = config.FindTargetByName<FileTarget>("migrateFile");
                if (fileTarget != null)
                {
                    fileTarget.FileName = string.Format("{0}{1}.log", client, ApplicationName);
                }
            }

            // Apply config           
            LogManager.Setup().SetupSerialization(s => s.RegisterObjectTransformation<Configuration>(c => new
            {
                ApplicationName = c.ApplicationName,
                ConfigurationName = c.ConfigurationName,
                CustomerId = c.CustomerId,
                MultiServerMigration = c.MultiServerMigration,
                IsSlave = c.SlaveSide,
            }));
            // Needed after the rule changes above, because loggers NLog has already created keep
            // their old settings until this call re-evaluates them. The transform registered just
            // before makes a logged Configuration appear with only ApplicationName,
            // ConfigurationName, CustomerId, MultiServerMigration and IsSlave.
            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Maps TraceLevel to an NLog level, or the mapper's default, then walks every ordinal from
        /// Trace to Fatal. Levels below it are disabled, and that level and all above are enabled.
        /// For example, a mapped Info (ordinal 2) disables Trace and Debug and enables Info, Warn,
        /// Error and Fatal. Each level is set explicitly, so raising TraceLevel later turns lower
        /// levels back off.
        /// </summary>
        public void ApplyLoggingLevel(LoggingRule rule)
        {
            LogLevel defined = LogLevelMapper.GetMappedNLogLogLevelOrDefault(TraceLevel);

            for (int i = LogLevel.Trace.Ordinal; i <= LogLevel.Fatal.Ordinal; i++)
            {
                LogLevel checkLevel = LogLevel.FromOrdinal(i);

                if (i < defined.Ordinal)
                {
                    rule.DisableLoggingForLevel(checkLevel);
                }
                else
                {
                    rule.EnableLoggingForLevel(checkLevel);
                }
            }
        }

        /// <summary>
        /// Writes the configuration to fileName through the stream overload. An existing file is
        /// first copied to a temp file in the application's temp folder. If the write throws, that
        /// copy is put back and the original exception is rethrown. A failure while taking the copy
        /// is swallowed, so the write still proceeds, only without a restore point.
        /// </summary>
        public void Save(string fileName)
        {
            string backupFileName = null;
            try
            {
                // Only existing files are copied. For a new file, backupFileName stays null and
                // there is nothing to restore.
                if (File.Exists(fileName))
                {
                    string tempFolder = StorageContext.GetTempFolder(ApplicationName);
                    // Creates the temp folder on demand so the copy below has a place to land.
                    if (!Directory.Exists(tempFolder))
                    {
                        Directory.CreateDirectory(tempFolder);
                    }
                    backupFileName = StorageContext.GetTempFileName(ApplicationName);
                    // Overwrite is true, so an existing file at the temp name is replaced rather
                    // than causing an exception.
                    File.Copy(fileName, backupFileName, true);
                }
            }
            catch (Exception)
            {
            }
            try
            {
                // File.Create truncates an existing file before the stream overload writes to it,
                // which is why the copy above is taken first.
                using (FileStream stream = File.Create(fileName))
                {
                    Save(stream);
                }
            }
            catch
            {
                // Restore only runs when a backup was actually taken; backupFileName stays null when the
                // file did not exist or the copy step failed.
                try
                {
                    // Puts the copied file back over the partly written one. Any error during this
                    // restore is swallowed, so it cannot replace the original failure.
                    if (backupFileName != null && File.Exists(backupFileName))
                    {
                        File.Copy(backupFileName, fileName, true);
                    }
                }
                catch (Exception)
                {
                }
                // A bare throw rethrows the original exception with its stack trace, whether or
                // not the restore succeeded.
                throw;
            }
        }
        #endregion
    }
}
