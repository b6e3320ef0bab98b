/*
 * Holds one part of the migration job's settings as properties over private backing fields, tagged
 * with attributes that group them (Amazon storage, global, Google, archive), attach readiness
 * keys, and give a label, section and number for reporting. Setters store values as given, with no
 * checks, so ranges and From/To order depend on whoever assigns them. The computed flags read
 * Deprovisioning and MaasSettings.JobType on every call and cache nothing, so they follow any
 * later reassignment of those two properties. The partial-migration members turn the
 * PartialMigration lists into fresh copies and decide whether a partial run applies.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.ConfigSection;
using MelveVia.Migrate.Migration.Core.ConfigSection.PartialMigration;
using MelveVia.Migrate.Migration.Core.Json;
using MelveVia.Migrate.Migration.Core.MaaS.Models;
using MigrationReadiness = MelveVia.Migrate.Common.MigrationReadiness;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class Configuration
    {
        #region AmazonStorageSettings

        /// <summary>
        /// Import-side Amazon storage settings come first and export-side ones after; the reporting
        /// numbers restart per section, so "Bucket Region" is 88 under both the destination and the
        /// source server sections.
        /// </summary>
        [AmazonStorageSettings]
        [ReportingLayout("Bucket Region", "Destination Platform Server Settings", 88)]
        public string AmazonStorageBucketRegionImport { get => _amazonStorageBucketRegionImport; set => _amazonStorageBucketRegionImport = value; }
        /// <summary>
        /// Held as a long, so sizes above the int limit fit; the setter accepts zero or negative
        /// values unchanged.
        /// </summary>
        [AmazonStorageSettings]
        [ReportingLayout("Max File Size", "Destination Platform Migration Settings", 89)]
        public long AmazonStorageMaxFileSizeImport { get => _amazonStorageMaxFileSizeImport; set => _amazonStorageMaxFileSizeImport = value; }
        [AmazonStorageSettings]
        public bool AmazonStorageUseObjectCachingImport { get => _amazonStorageUseObjectCachingImport; set => _amazonStorageUseObjectCachingImport = value; }
        [AmazonStorageSettings]
        [ReportingLayout("Compress Objects", "Destination Platform Migration Settings", 91)]
        public bool AmazonStorageCompressObjectsImport { get => _amazonStorageCompressObjectsImport; set => _amazonStorageCompressObjectsImport = value; }
        /// <summary>
        /// Carries only Sanitize on its settings attribute, while the export access and secret keys
        /// below carry both Encrypt and Sanitize.
        /// </summary>
        [AmazonStorageSettings(Sanitize = true)]
        public string AmazonStorageEncryptionKeyImport { get => _amazonStorageEncryptionKeyImport; set => _amazonStorageEncryptionKeyImport = value; }
        [AmazonStorageSettings]
        [ReportingLayout("Domain Name", "Source Platform Server Settings", 86)]
        public string AmazonStorageDomainNameExport { get => _amazonStorageDomainNameExport; set => _amazonStorageDomainNameExport = value; }
        /// <summary>
        /// This and the secret key below are the only Amazon storage properties here flagged
        /// Encrypt = true.
        /// </summary>
        [AmazonStorageSettings(Encrypt = true, Sanitize = true)]
        public string AmazonStorageAccessKeyExport { get => _amazonStorageAccessKeyExport; set => _amazonStorageAccessKeyExport = value; }
        [AmazonStorageSettings(Encrypt = true, Sanitize = true)]
        public string AmazonStorageSecretKeyExport { get => _amazonStorageSecretKeyExport; set => _amazonStorageSecretKeyExport = value; }
        /// <summary>
        /// The only Amazon storage property here that also carries ExcludeFromChangeCapture.
        /// </summary>
        [AmazonStorageSettings]
        [ReportingLayout("Bucket Name", "Source Platform Server Settings", 87)]
        [ExcludeFromChangeCapture]
        public string AmazonStorageBucketNameExport { get => _amazonStorageBucketNameExport; set => _amazonStorageBucketNameExport = value; }
        [AmazonStorageSettings]
        [ReportingLayout("Bucket Region", "Source Platform Server Settings", 88)]
        public string AmazonStorageBucketRegionExport { get => _amazonStorageBucketRegionExport; set => _amazonStorageBucketRegionExport = value; }
        /// <summary>
        /// Stored as an int with no range check; zero or negative values pass through the setter
        /// unchanged.
        /// </summary>
        [AmazonStorageSettings]
        [ReportingLayout("List Objects Page Size", "Source Platform Server Settings", 89)]
        public int AmazonStorageExportPageSize { get => _amazonStorageExportPageSize; set => _amazonStorageExportPageSize = value; }
        [AmazonStorageSettings(Sanitize = true)]
        public string AmazonStorageEncryptionKeyExport { get => _amazonStorageEncryptionKeyExport; set => _amazonStorageEncryptionKeyExport = value; }

        #endregion AmazonStorageSettings
        /// <summary>
        /// May be null; IsDeprovisioningMode treats null the same as a disabled object.
        /// </summary>
        public Deprovisioning Deprovisioning { get => _deprovisioning; set => _deprovisioning = value; }
        /// <summary>
        /// The property pattern is false both when Deprovisioning is null and when Enabled is
        /// false, so every deprovisioning flag below is false in either case.
        /// </summary>
        public bool IsDeprovisioningMode =>
            Deprovisioning is { Enabled: true };
        /// <summary>
        /// True for the three job types Archive, ArchiveVault and InitialBackup, and only while
        /// deprovisioning is enabled. A null MaasSettings makes every comparison false through the
        /// null-conditional access. For example, JobType ArchiveVault with Enabled true gives true,
        /// and the same job with Enabled false gives false.
        /// </summary>
        public bool IsDeprovisioningArchiveBackup =>
            IsDeprovisioningMode && (MaasSettings?.JobType == MigrationJobType.Archive || MaasSettings?.JobType == MigrationJobType.ArchiveVault || MaasSettings?.JobType == MigrationJobType.InitialBackup);
        /// <summary>
        /// Narrower than IsDeprovisioningArchiveBackup: ArchiveVault and InitialBackup jobs give
        /// false here.
        /// </summary>
        public bool IsArchive =>
            IsDeprovisioningMode && MaasSettings?.JobType == MigrationJobType.Archive;
        public bool IsInitialBackup =>
            IsDeprovisioningMode && MaasSettings?.JobType == MigrationJobType.InitialBackup;
        /// <summary>
        /// Covers only Restore; RestoreBackup jobs are reported by IsDeprovisioningRestoreBackup
        /// instead.
        /// </summary>
        public bool IsDeprovisioningRestore =>
            IsDeprovisioningMode && MaasSettings?.JobType == MigrationJobType.Restore;
        public bool IsDeprovisioningRestoreBackup =>
            IsDeprovisioningMode && MaasSettings?.JobType == MigrationJobType.RestoreBackup;
        /// <summary>
        /// Unlike the flags above, this does not check IsDeprovisioningMode, so CoopSync and
        /// CoopRestore jobs count as Coop whether or not deprovisioning is enabled.
        /// </summary>
        public bool IsCoop =>
             MaasSettings?.JobType == MigrationJobType.CoopSync  || MaasSettings?.JobType == MigrationJobType.CoopRestore;
        /// <summary>
        /// Deprovisioning.ApplyPermissions is read only after IsDeprovisioningMode is true, so the
        /// &amp;&amp; short-circuit keeps it from being read on a null Deprovisioning. The result
        /// is true only for Restore or RestoreBackup jobs with ApplyPermissions set.
        /// </summary>
        public bool IsApplyPermissions =>
            IsDeprovisioningMode && Deprovisioning.ApplyPermissions && (IsDeprovisioningRestore || IsDeprovisioningRestoreBackup);
        /// <summary>
        /// True unless a deprovisioning restore, restore-backup, archive, archive-vault or
        /// initial-backup job applies. IsArchive and IsInitialBackup are already covered by
        /// IsDeprovisioningArchiveBackup, so leaving them out would not change the result. With
        /// deprovisioning disabled every term is false and this returns true for any JobType, Coop
        /// jobs included.
        /// </summary>
        public bool IsMigrate =>
            !IsDeprovisioningRestoreBackup && !IsDeprovisioningRestore && !IsInitialBackup && !IsArchive && !IsDeprovisioningArchiveBackup;
        /// <summary>
        /// Read-only and returns the same dictionary instance each time, so callers add and remove
        /// keys on one shared collection; ConcurrentDictionary lets several threads do so at once.
        /// </summary>
        public ConcurrentDictionary<string, byte> SyntheticFoldersToSkipInStatistics => _syntheticFoldersToSkipInStatistics;

        #region GlobalSetting

        /// <summary>
        /// Also excluded from change capture, like the connection ids and UseHybridDb further down.
        /// </summary>
        [GlobalSetting]
        [ExcludeFromChangeCapture]
        public bool GetUsersUsingExternalService { get => _getUsersUsingExternalService; set => _getUsersUsingExternalService = value; }
        /// <summary>
        /// May be null; every flag above reads JobType through ?. and treats null as no match.
        /// </summary>
        public MaasSettings MaasSettings { get => _maasSettings; set => _maasSettings = value; }
        public BackupRestoreSettings BackupRestoreSettings { get => _backupRestoreSettings; set => _backupRestoreSettings = value; }
        public FileFilterOptions FileFilterOptions { get => _fileFilterOptions; set => _fileFilterOptions = value; }
        public PartialMigration PartialMigration { get => _partialMigration; set => _partialMigration = value; }
        /// <summary>
        /// Select(c =&gt; c).ToList() builds a new list on each call, so changes to the returned
        /// list do not reach PartialMigration. PartialMigration and its Documents list are
        /// dereferenced without a null check here, unlike in IsPartialMigration.
        /// </summary>
        public List<string> PartialMigrationDocumentIds => PartialMigration.Documents.Select(c => c).ToList();
        /// <summary>
        /// Same copy behaviour as PartialMigrationDocumentIds, over the Mails list.
        /// </summary>
        public List<string> PartialMigrationMailIds => PartialMigration.Mails.Select(c => c).ToList();
        /// <summary>
        /// Same copy behaviour as PartialMigrationDocumentIds, over the Chats list.
        /// </summary>
        public List<string> PartialMigrationChatIds => PartialMigration.Chats.Select(c => c).ToList();
        /// <summary>
        /// Needs Enabled plus at least one non-empty list; ?.Count &gt; 0 is false for a null list.
        /// For example, Enabled true with Documents empty, Mails null and one chat id gives true,
        /// while Enabled true with all three lists empty gives false. PartialMigration itself is
        /// still dereferenced directly.
        /// </summary>
        public bool IsPartialMigration => PartialMigration.Enabled && (PartialMigration.Documents?.Count > 0 || PartialMigration.Mails?.Count > 0 || PartialMigration.Chats?.Count > 0);

        #endregion GlobalSetting

        #region Migrate
        [Common.MigrationReadiness.MigrationReadiness("Settings_IsMultipleSourceAllowed", "Settings_Prefix_System")]
        [GlobalSetting]
        [ReportingLayout("Allow Multiple Sources", "General Settings", 0)]
        public bool IsMultipleSourceAllowed { get => _isMultipleSourceAllowed; set => _isMultipleSourceAllowed = value; }
        /// <summary>
        /// Read-only and fixed to PassThrough, so no assignment or configuration value can change
        /// it. Its reporting number 2.5 falls between the source platform (1 and 2) entries and
        /// later General Settings entries.
        /// </summary>
        [ReportingLayout("Migration Method", "General Settings", 2.5f)]
        public MigrationMethod MigrationMethod => MigrationMethod.PassThrough;
        #endregion Migrate

        #region Migrate Service

        [GlobalSetting]
        public bool IsBoxCMGoApplication { get => _isBoxCMGoApplication; set => _isBoxCMGoApplication = value; }
        /// <summary>
        /// The getter mirrors MultiServerMigration, and the empty setter discards whatever is
        /// assigned, so setting UseHybridDb has no effect.
        /// </summary>
        [GlobalSetting]
        [ExcludeFromChangeCapture]
        public bool UseHybridDb { get => MultiServerMigration; set { } }
        [GlobalSetting]
        public int LimitSimultaneousMigrationsForConfig { get => _limitSimultaneousMigrationsForConfig; set => _limitSimultaneousMigrationsForConfig = value; }

        #endregion Migrate Service

        #region Database Configuration

        [GlobalSetting]
        [ReportingLayout("Retain Local Data", "Database", 500)]
        public bool RetainLocalData { get => _retainLocalData; set => _retainLocalData = value; }
        /// <summary>
        /// Flagged Encrypt and Sanitize, whereas Key below carries only Encrypt.
        /// </summary>
        [GlobalSetting(Encrypt = true, Sanitize = true)]
        public string SqlConnectionString { get => _sqlConnectionString; set => _sqlConnectionString = value; }
        [GlobalSetting]
        public DatabaseProvider DatabaseProvider { get => _databaseProvider; set => _databaseProvider = value; }
        /// <summary>
        /// This and DestinationConnectionId are plain ints with no range check, and both are
        /// excluded from change capture.
        /// </summary>
        [GlobalSetting]
        [ExcludeFromChangeCapture]
        public int SourceConnectionId { get => _sourceConnectionId; set => _sourceConnectionId = value; }
        [GlobalSetting]
        [ExcludeFromChangeCapture]
        public int DestinationConnectionId { get => _destinationConnectionId; set => _destinationConnectionId = value; }
        [GlobalSetting(Encrypt = true)]
        public string Key { get => _key; set => _key = value; }

        #endregion Database Configuration

        #region Google sync and import configuration

        [Common.MigrationReadiness.MigrationReadiness("Settings_CreateAllFolderLabels", "Settings_Prefix_Email")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Create Sub-Labels", "Destination Platform Migration Settings", 206)]
        public bool CreateAllFolderLabels { get => _createAllFolderLabels; set => _createAllFolderLabels = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_MigrateAllCalendars", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ReportingLayout("All Calendars", "Calendar Options", 101)]
        public bool MigrateAllCalendars { get => _migrateAllCalendars; set => _migrateAllCalendars = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_MessageLabels", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Message Labels", "Email Options", 134)]
        public string MessageLabels { get => _messageLabels; set => _messageLabels = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_ModifyMessages", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Modify Invalid Messages", "Email Options", 133)]
        public bool ModifyMessages { get => _modifyMessages; set => _modifyMessages = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_MigrateCalendarACLs", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ReportingLayout("Shared Calendar Information", "Calendar Options", 102)]
        public bool MigrateCalendarACLs { get => _migrateCalendarACLs; set => _migrateCalendarACLs = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_AppointmentSubjectTag", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ReportingLayout("Appointment Subject Tag", "Calendar Options", 103)]
        public string AppointmentSubjectTag { get => _appointmentSubjectTag; set => _appointmentSubjectTag = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_PrefixCommonId", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ReportingLayout("Prefix Common ID", "Calendar Options", 104)]
        public bool AppointmentCommonUidPrefix { get => _appointmentCommonUidPrefix; set => _appointmentCommonUidPrefix = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_AppointmentCommonUidPrefixValue", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ReportingLayout("Common ID Prefix Value", "Calendar Options", 105)]
        public string AppointmentCommonUidPrefixValue { get => _appointmentCommonUidPrefixValue; set => _appointmentCommonUidPrefixValue = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_SendCalendarSharingNotifications", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ReportingLayout("Send Calendar Sharing Notifications", "Calendar Options", 106)]
        public bool SendCalendarSharingNotifications { get => _sendCalendarSharingNotifications; set => _sendCalendarSharingNotifications = value; }
        /// <summary>
        /// Reported as number 1 in General Settings, just before the destination platform at 2.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Source Migration Platform", "General Settings", 1)]
        public MigrationPlatformExport MigrationPlatform { get => cag; set => cag = value; }
        /// <summary>
        /// Newtonsoft.Json applies MigrationPlatformImportConvertor to this property when reading
        /// and writing JSON, instead of its default enum handling; the source platform above has no
        /// such converter.
        /// </summary>
        [JsonConverter(typeof(MigrationPlatformImportConvertor))]
        [GlobalSetting]
        [ReportingLayout("Destination Migration Platform", "General Settings", 2)]
        public MigrationPlatformImport MigrationPlatformImport { get => bnq; set => bnq = value; }
        [GlobalSetting]
        [MailArchive]
        [ReportingLayout("Archive Type", "Source Platform Migration Settings", 187)]
        public FileSystemArchiveFormatType FileSystemArchiveFormatType { get => _fileSystemArchiveFormatType; set => _fileSystemArchiveFormatType = value; }
        /// <summary>
        /// Its reporting number 132.5 places it between Excluded Attachment Extensions (132) and
        /// Modify Invalid Messages (133) in Email Options.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_MigrationFolders", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Migration Folders", "Email Options", 132.5f)]
        public MigrationFolders MigrationFolders { get => _migrationFolders; set => _migrationFolders = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_UseAlternateCalendarImport", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Send Individual Events", "Destination Platform Migration Settings", 201)]
        public bool UseAlternateCalendarImport { get => _useAlternateCalendarImport; set => _useAlternateCalendarImport = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_ChangePasswordFirstLogin", "Settings_Prefix_User")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Change Password On Login", "Destination Platform Migration Settings", 204)]
        public bool ChangePasswordFirstLogin { get => _changePasswordFirstLogin; set => _changePasswordFirstLogin = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_MigrateAttachments", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Migrate Attachments", "Email Options", 131)]
        public bool MigrateAttachments { get => _migrateAttachments; set => _migrateAttachments = value; }
        /// <summary>
        /// The setter stores the given list reference, so later changes made through that list are
        /// visible here; null is accepted as well.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_ExcludedAttachmentExtensions", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Excluded Attachment Extensions", "Email Options", 132)]
        public List<string> ExcludedAttachmentExtensions { get => _excludedAttachmentExtensions; set => _excludedAttachmentExtensions = value; }
        [GlobalSetting]
        public OwnedAppointmentsOnlyMigration OwnedAppointmentsOnlyMigration { get => _ownedAppointmentsOnlyMigration; set => _ownedAppointmentsOnlyMigration = value; }
        /// <summary>
        /// The getter always returns false and the empty setter discards assignments, so this reads
        /// as false whatever a configuration supplies.
        /// </summary>
        [GlobalSetting]
        public bool LegacySyncEventOptions { get => false; set { } }
        /// <summary>
        /// Stores the list reference as given, with no copy or null check.
        /// </summary>
        [GlobalSetting]
        public List<string> InternalAppointmentDomains { get => _internalAppointmentDomains; set => _internalAppointmentDomains = value; }
        #region Date Ranges

        /// <summary>
        /// Each data kind has a From/To pair with reporting numbers: email 107 and 109,
        /// appointments and tasks 110 and 111, files 112 and 113, chat 114 and 115. The setters do
        /// not check that a From date precedes its To date.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_MigrateEmailsFrom", "Settings_General_DateRange")]
        [GlobalSetting]
        [ReportingLayout("Migrate Email From", "Date Ranges", 107)]
        public System.DateTime EmailFromDate { get => _emailFromDate; set => _emailFromDate = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_MigrateChatsFrom", "Settings_General_DateRange")]
        [GlobalSetting]
        [ReportingLayout("Migrate Chat Messages From", "Date Ranges", 114)]
        public System.DateTime ChatMessagesFromDate { get => _chatMessagesFromDate; set => _chatMessagesFromDate = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_MigrateAppointmentsFrom", "Settings_General_DateRange")]
        [GlobalSetting]
        [ReportingLayout("Migrate Appointments/Tasks From", "Date Ranges", 110)]
        public System.DateTime AppointmentsFromDate { get => _appointmentsFromDate; set => _appointmentsFromDate = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_MigrateFilesFrom", "Settings_General_DateRange")]
        [GlobalSetting]
        [ReportingLayout("Migrate Files From", "Date Ranges", 112)]
        public System.DateTime DocumentsFromDate { get => _documentsFromDate; set => _documentsFromDate = value; }
        /// <summary>
        /// Pairs with EmailFromDate; nothing here keeps the two in order.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_MigrateEmailsTo", "Settings_General_DateRange")]
        [GlobalSetting]
        [ReportingLayout("Migrate Email To", "Date Ranges", 109)]
        public System.DateTime EmailToDate { get => _emailToDate; set => _emailToDate = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_MigrateChatsTo", "Settings_General_DateRange")]
        [GlobalSetting]
        [ReportingLayout("Migrate Chat Messages To", "Date Ranges", 115)]
        public System.DateTime ChatMessagesToDate { get => _chatMessagesToDate; set => _chatMessagesToDate = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_MigrateAppointmentsTo", "Settings_General_DateRange")]
        [GlobalSetting]
        [ReportingLayout("Migrate Appointments/Tasks To", "Date Ranges", 111)]
        public System.DateTime AppointmentsToDate { get => _appointmentsToDate; set => _appointmentsToDate = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_MigrateFilesTo", "Settings_General_DateRange")]
        [GlobalSetting]
        [ReportingLayout("Migrate Files To", "Date Ranges", 113)]
        public System.DateTime DocumentsToDate { get => _documentsToDate; set => _documentsToDate = value; }

        #endregion Date Ranges

        [Common.MigrationReadiness.MigrationReadiness("Settings_ExplodeLabels", "Settings_Prefix_Email")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Explode Message Labels", "Destination Platform Migration Settings", 208)]
        public bool ExplodeLabels { get => _explodeLabels; set => _explodeLabels = value; }
        /// <summary>
        /// An int stored unchanged; zero or negative values are not rejected here.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_MaxAppointmentAttendees", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Maximum Attendees", "Destination Platform Migration Settings", 209)]
        public int MaxAppointmentAttendees { get => _maxAppointmentAttendees; set => _maxAppointmentAttendees = value; }
        /// <summary>
        /// Stored as a plain string with no check that it names a valid time zone.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleImportDefaultTimezone", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Default Calendar Timezone", "Destination Platform Migration Settings", 507)]
        public string GoogleImportDefaultTimezone { get => _googleImportDefaultTimezone; set => _googleImportDefaultTimezone = value; }

        #endregion Google sync and import configuration

        #region Export configuration

        /// <summary>
        /// Tagged Exchange2003 rather than GoogleApps, unlike most settings in the surrounding
        /// regions.
        /// </summary>
        [GlobalSetting]
        [Exchange2003]
        [ReportingLayout("Prefix Personal Folders", "Source Platform Migration Settings", 156)]
        public bool PrefixPersonalFolders { get => _prefixPersonalFolders; set => _prefixPersonalFolders = value; }

        #endregion Export configuration

        #region Address replacement configuration

        [Common.MigrationReadiness.MigrationReadiness("Settings_NonMatchedAddressReplacementBehaviour", "Settings_Prefix_Address_Replacement")]
        [GlobalSetting]
        public NonMatchedAddressReplacementBehaviour NonMatchedAddressReplacementBehaviour { get => _nonMatchedAddressReplacementBehaviour; set => _nonMatchedAddressReplacementBehaviour = value; }
        /// <summary>
        /// Stores the list reference as given; unlike its neighbours it carries no readiness
        /// attribute.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Address Domain Replacements", "Address Replacements", 121)]
        public List<NameValueStringPair> DomainReplacements { get => _domainReplacements; set => _domainReplacements = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_DomainReplacementsFile", "Settings_Prefix_Address_Replacement")]
        [GlobalSetting]
        [ReportingLayout("Address CSV Replacements (File)", "Address Replacements", 122)]
        public string DomainReplacementsFile { get => _domainReplacementsFile; set => _domainReplacementsFile = value; }
        /// <summary>
        /// Its reporting number 122.1 places it right after the CSV file entry (122) and before
        /// Domain Replacement Email (123).
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_DomainReplacementsFromCsvOnly", "Settings_Prefix_Address_Replacement")]
        [GlobalSetting]
        [ReportingLayout("Replace CSV Addresses Only", "Address Replacements", 122.1f)]
        public bool DomainReplacementsFromCsvOnly { get => _domainReplacementsFromCsvOnly; set => _domainReplacementsFromCsvOnly = value; }
        /// <summary>
        /// This and DomainReplacementAppointment use the Domain_Replacement readiness prefix and
        /// report under "Domain Replacement Types", not the Address_Replacement prefix used just
        /// above.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_DomainReplacementEmail", "Settings_Prefix_Domain_Replacement")]
        [GlobalSetting]
        [ReportingLayout("Domain Replacement Email", "Domain Replacement Types", 123)]
        public bool DomainReplacementEmail { get => _domainReplacementEmail; set => _domainReplacementEmail = value; }
        [Common.MigrationReadiness.MigrationReadiness("Settings_DomainReplacementAppointment", "Settings_Prefix_Domain_Replacement")]
        [GlobalSetting]
        [ReportingLayout("Domain Replacement Appointments", "Domain Replacement Types", 124)]
        public bool DomainReplacementAppointment { get => _domainReplacementAppointment; set => _domainReplacementAppointment = value; }
        #endregion
    }
}
