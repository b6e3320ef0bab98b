/*
 * Holds the global migration settings of Configuration as plain get/set properties, each reading
 * and writing a backing field with no validation, conversion or side effects. All behaviour lives
 * in the attributes. GlobalSetting, with Encrypt, Sanitize or SerializeAsJson flags on some
 * properties, marks the setting. ReportingLayout gives a display name, a group and a number.
 * MigrationReadiness gives one or two keys. Markers such as GoogleApps, Pst, MailArchive,
 * FileSystem and ExchangeWs tie a setting to a platform. Because the accessors enforce nothing,
 * assignments can happen in any order, and any value, including zero, negative numbers or null
 * references despite the nullable annotations, is stored exactly as given.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.MigrationReadiness;

using Newtonsoft.Json;

using System.Collections.Generic;
using System.Reflection;

#nullable enable

namespace MelveVia.Migrate.Migration.Core
{
    public partial class Configuration
    {
        #region Public Properties

        /// <summary>
        /// The domain replacement flags for contacts, users, documents and tasks share the "Domain
        /// Replacement Types" group and are independent booleans. Turning one on has no effect on
        /// the others in these accessors. Contacts, users and tasks use the consecutive numbers
        /// 125, 126 and 127, each with a readiness key under the domain replacement prefix.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Domain Replacement Contacts", "Domain Replacement Types", 125)]
        [MigrationReadiness("Settings_DomainReplacementContact", "Settings_Prefix_Domain_Replacement")]
        public bool DomainReplacementContact
        {
            get => _domainReplacementContact;
            set => _domainReplacementContact = value;
        }

        [GlobalSetting]
        [ReportingLayout("Domain Replacement User", "Domain Replacement Types", 126)]
        [MigrationReadiness("Settings_DomainReplacementUser", "Settings_Prefix_Domain_Replacement")]
        public bool DomainReplacementUser
        {
            get => _domainReplacementUser;
            set => _domainReplacementUser = value;
        }

        /// <summary>
        /// Unlike the other three flags in its group, this one has no MigrationReadiness attribute.
        /// Its layout number, 508, also sits far from 125 to 127.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Domain Replacement Document", "Domain Replacement Types", 508)]
        public bool DomainReplacementDocument
        {
            get => _domainReplacementDocument;
            set => _domainReplacementDocument = value;
        }

        [GlobalSetting]
        [ReportingLayout("Domain Replacement Tasks", "Domain Replacement Types", 127)]
        [MigrationReadiness("Settings_DomainReplacementTask", "Settings_Prefix_Domain_Replacement")]
        public bool DomainReplacementTask
        {
            get => _domainReplacementTask;
            set => _domainReplacementTask = value;
        }

        /// <summary>
        /// This flag carries none of the attributes its neighbours use. Handling that is driven by
        /// GlobalSetting, ReportingLayout or MigrationReadiness therefore does not apply to it, and
        /// it is only reached where code names the property directly.
        /// </summary>
        public bool DomainReplacementSite
        {
            get => _domainReplacementSite;
            set => _domainReplacementSite = value;
        }

        [GlobalSetting]
        [ReportingLayout("Address Book Groups", "Contact Options", 106)]
        [MigrationReadiness("Settings_CreateAddressBookGroups", "Settings_Prefix_Contact")]
        public bool CreateAddressBookGroups
        {
            get => _createAddressBookGroups;
            set => _createAddressBookGroups = value;
        }

        /// <summary>
        /// The readiness key falls under the system prefix, while the layout puts the setting in
        /// the "Other Options" group. The two classifications are separate and need not agree.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Auto Restart Crashed Users", "Other Options", 509)]
        [MigrationReadiness("Settings_AutoRestartCrashedUsers", "Settings_Prefix_System")]
        public bool AutoRestartCrashedUsers
        {
            get => _autoRestartCrashedUsers;
            set => _autoRestartCrashedUsers = value;
        }

        /// <summary>
        /// Stores the AppointmentPrivacy enum value as given. No range check exists, so an
        /// undefined numeric value cast to the enum is kept unchanged.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Appointment Privacy", "Destination Platform Migration Settings", 510)]
        [MigrationReadiness("Settings_AppointmentPrivacy", "Settings_Prefix_Calendar")]
        public AppointmentPrivacy AppointmentPrivacy
        {
            get => _appointmentPrivacy;
            set => _appointmentPrivacy = value;
        }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Force Appointment Acceptance", "Destination Platform Migration Settings", 211)]
        [MigrationReadiness("Settings_ForceAppointmentAcceptance", "Settings_Prefix_Calendar")]
        public bool ForceAppointmentAcceptance
        {
            get => _forceAppointmentAcceptance;
            set => _forceAppointmentAcceptance = value;
        }

        /// <summary>
        /// Shares layout number 211 with ForceAppointmentAcceptance in the same group but has no
        /// MigrationReadiness attribute. It is the only one of the pair without a readiness key.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Force Appointment Busy Status", "Destination Platform Migration Settings", 211)]
        public bool ForceBusyStatus
        {
            get => _forceBusyStatus;
            set => _forceBusyStatus = value;
        }

        /// <summary>
        /// The delay is a plain int with no unit or bounds enforced here. Zero and negative values
        /// are stored as given, so any limits must be applied by the code that consumes the
        /// setting.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Email Migration Delay", "Email Options", 511)]
        [MigrationReadiness("Settings_GoogleEmailMigrationDelay", "Settings_Prefix_Email")]
        public int GoogleEmailMigrationDelay
        {
            get => _googleEmailMigrationDelay;
            set => _googleEmailMigrationDelay = value;
        }

        /// <summary>
        /// This thread count and both "Use Limited Scopes" flags below all use layout number 511.1f
        /// in "Email Options". The number is a float, so fractional values fit between whole ones.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Gmail API Thread Count", "Email Options", 511.1f)]
        [MigrationReadiness("Settings_GoogleEmailImportThreadCount", "Settings_Prefix_Email")]
        public int GoogleEmailImportThreadCount
        {
            get => _googleEmailImportThreadCount;
            set => _googleEmailImportThreadCount = value;
        }

        /// <summary>
        /// The export and import limited-scope flags share an identical display name, group and
        /// number. Only their MigrationReadiness keys and property names tell them apart.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Use Limited Scopes", "Email Options", 511.1f)]
        [MigrationReadiness("Settings_GoogleExportMailLimitedScopes", "Settings_Prefix_Email")]
        public bool GoogleExportMailLimitedScopes
        {
            get => _googleExportMailLimitedScopes;
            set => _googleExportMailLimitedScopes = value;
        }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Use Limited Scopes", "Email Options", 511.1f)]
        [MigrationReadiness("Settings_GoogleImportMailLimitedScopes", "Settings_Prefix_Email")]
        public bool GoogleImportMailLimitedScopes
        {
            get => _googleImportMailLimitedScopes;
            set => _googleImportMailLimitedScopes = value;
        }

        /// <summary>
        /// Placed in the "Destination Platform Migration Settings" layout group while its readiness
        /// key uses the email prefix. The int is stored unchecked, so zero or negative counts are
        /// kept.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Email Max Batch Count", "Destination Platform Migration Settings", 512)]
        [MigrationReadiness("Settings_EmailMaxBatchCount", "Settings_Prefix_Email")]
        public int EmailMaxBatchCount
        {
            get => _emailMaxBatchCount;
            set => _emailMaxBatchCount = value;
        }

        [GlobalSetting]
        [ReportingLayout("Record All Results", "Output Options", 513)]
        [MigrationReadiness("Settings_RecordAllResults", "Settings_Prefix_Reporting")]
        public bool RecordAllResults
        {
            get => _recordAllResults;
            set => _recordAllResults = value;
        }

        /// <summary>
        /// Record Document Mappings (514) and Include Document Mappings (514.5f) are separate
        /// flags. Setting one does not change the other in these accessors.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Record Document Mappings", "Output Options", 514)]
        [MigrationReadiness("Settings_RecordDocumentIds", "Settings_Prefix_Reporting")]
        public bool RecordDocumentIds
        {
            get => _recordDocumentIds;
            set => _recordDocumentIds = value;
        }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Include Document Mappings", "Output Options", 514.5f)]
        [MigrationReadiness("Settings_IncludeDocumentMappingsInReport", "Settings_Prefix_Reporting")]
        public bool IncludeDocumentMappingsInReport
        {
            get => _includeDocumentMappingsInReport;
            set => _includeDocumentMappingsInReport = value;
        }

        /// <summary>
        /// Has a readiness key but no ReportingLayout. The setter stores the caller's list
        /// reference itself, not a copy, so changes the caller makes to that list later are seen
        /// through this property.
        /// </summary>
        [GlobalSetting]
        [MigrationReadiness("Settings_ResultReplacements", "Settings_Prefix_Reporting")]
        public List<MelveVia.Migrate.Common.NameValueStringPair> ResultReplacements
        {
            get => _resultReplacements;
            set => _resultReplacements = value;
        }

        [GlobalSetting]
        [ReportingLayout("Proxy Type", "Proxy Settings", 8)]
        [MigrationReadiness("Settings_DefaultProxy", "Settings_Prefix_Proxy")]
        public MelveVia.Migrate.Common.ProxyType DefaultProxy
        {
            get => _defaultProxy;
            set => _defaultProxy = value;
        }

        /// <summary>
        /// Proxy address and username are marked Sanitize only. The password below adds Encrypt
        /// and, unlike them, has no ReportingLayout entry.
        /// </summary>
        [GlobalSetting(Sanitize = true)]
        [ReportingLayout("Proxy Address", "Proxy Settings", 9)]
        [MigrationReadiness("Settings_ProxyAddress", "Settings_Prefix_Proxy")]
        public string ProxyAddress
        {
            get => _proxyAddress;
            set => _proxyAddress = value;
        }

        [GlobalSetting(Sanitize = true)]
        [ReportingLayout("Proxy Username", "Proxy Settings", 10)]
        [MigrationReadiness("Settings_ProxyUserName", "Settings_Prefix_Proxy")]
        public string ProxyUserName
        {
            get => _proxyUserName;
            set => _proxyUserName = value;
        }

        /// <summary>
        /// Carries both Encrypt and Sanitize on GlobalSetting. The getter still returns whatever
        /// string was last assigned, since these accessors apply neither flag themselves.
        /// </summary>
        [GlobalSetting(Encrypt = true, Sanitize = true)]
        [MigrationReadiness("Settings_ProxyPassword", "Settings_Prefix_Proxy")]
        public string ProxyPassword
        {
            get => _proxyPassword;
            set => _proxyPassword = value;
        }

        [GlobalSetting]
        [ReportingLayout("Centralised Logging", "General Settings", 5.3f)]
        public bool CentralisedLogging
        {
            get => _centralisedLogging;
            set => _centralisedLogging = value;
        }

        /// <summary>
        /// Newtonsoft.Json uses JsonTraceLevelConverter when it serializes or deserializes this
        /// property, instead of its default enum handling. Changing the DebugLevel members can
        /// therefore require matching changes in that converter. The property is also marked
        /// ExcludeFromChangeCapture, as is StorageLocationFolder.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Log Level", "General Settings", 5)]
        [MigrationReadiness("Settings_TraceLevel", "Settings_Prefix_System")]
        [JsonConverter(typeof(JsonTraceLevelConverter))]
        [ExcludeFromChangeCapture]
        public MelveVia.Migrate.Common.DebugLevel TraceLevel
        {
            get => _traceLevel;
            set => _traceLevel = value;
        }

        /// <summary>
        /// These three CPU and parallelism settings carry only GlobalSetting, with no layout or
        /// readiness entry. CollectCpuUsageInterval accepts zero or negative values without a
        /// check.
        /// </summary>
        [GlobalSetting]
        public bool ParallelTypesMigration
        {
            get => _parallelTypesMigration;
            set => _parallelTypesMigration = value;
        }

        [GlobalSetting]
        public bool EnableCpuUsageMetrics
        {
            get => _enableCpuUsageMetrics;
            set => _enableCpuUsageMetrics = value;
        }

        [GlobalSetting]
        public int CollectCpuUsageInterval
        {
            get => _collectCpuUsageInterval;
            set => _collectCpuUsageInterval = value;
        }

        /// <summary>
        /// The Google and Microsoft Graph request tracing flags are independent. Their layout
        /// numbers 5.1f and 5.2f fall between Log Level (5) and Centralised Logging (5.3f) within
        /// "General Settings".
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Trace Web Requests", "General Settings", 5.1f)]
        [MigrationReadiness("Settings_TraceGoogleWebRequests", "Settings_Prefix_System")]
        public bool TraceGoogleWebRequests
        {
            get => _traceGoogleWebRequests;
            set => _traceGoogleWebRequests = value;
        }

        [GlobalSetting]
        [ReportingLayout("Trace Microsoft Graph Web Requests", "General Settings", 5.2f)]
        [MigrationReadiness("Settings_TraceMicrosoftGraphWebRequests", "Settings_Prefix_System")]
        public bool TraceMicrosoftGraphWebRequests
        {
            get => _traceMicrosoftGraphWebRequests;
            set => _traceMicrosoftGraphWebRequests = value;
        }

        /// <summary>
        /// This is the only readiness attribute here given a single key with no prefix argument.
        /// Its layout number, 3.1f, comes before the folder setting's number 4.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Storage Location", "General Settings", 3.1f)]
        [MigrationReadiness("Settings_StorageLocation")]
        public MelveVia.Migrate.Common.StorageLocation StorageLocation
        {
            get => _storageLocation;
            set => _storageLocation = value;
        }

        /// <summary>
        /// The folder string is stored as given, with no path check and no coupling to
        /// StorageLocation. The two can be set independently and in either order.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Storage Location Folder", "General Settings", 4)]
        [ExcludeFromChangeCapture]
        public string StorageLocationFolder
        {
            get => _storageLocationFolder;
            set => _storageLocationFolder = value;
        }

        /// <summary>
        /// Create Users (207), Check Users Exist (205) and Check Services Enabled (205.1f) are
        /// separate booleans. No accessor here makes one depend on another.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Create Users", "Destination Platform Migration Settings", 207)]
        [MigrationReadiness("Settings_CreateUsers", "Settings_Prefix_User")]
        public bool CreateUsers
        {
            get => _createUsers;
            set => _createUsers = value;
        }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Check Users Exist", "Destination Platform Migration Settings", 205)]
        [MigrationReadiness("Settings_CheckUsersExist", "Settings_Prefix_User")]
        public bool CheckUsersExist
        {
            get => _checkUsersExist;
            set => _checkUsersExist = value;
        }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Check Services Enabled", "Destination Platform Migration Settings", 205.1f)]
        [MigrationReadiness("Settings_CheckServicesEnabled", "Settings_Prefix_User")]
        public bool CheckServicesEnabled
        {
            get => _checkServicesEnabled;
            set => _checkServicesEnabled = value;
        }

        /// <summary>
        /// Like DomainReplacementSite, this string has no attributes, so attribute-driven handling
        /// does not apply to it. Any value, including an empty string, is stored.
        /// </summary>
        public string HttpScheme
        {
            get => _httpScheme;
            set => _httpScheme = value;
        }

        /// <summary>
        /// Has a layout entry but no readiness key. The int is not bounded, so zero or negative
        /// thread counts are kept as assigned.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Maximum User Threads", "General Settings", 6)]
        public int MaxUserThreads
        {
            get => _maxUserThreads;
            set => _maxUserThreads = value;
        }

        [GlobalSetting]
        [ReportingLayout("Memory Usage Check", "General Settings", 7)]
        [MigrationReadiness("Settings_MemoryUsageCheck", "Settings_Prefix_System")]
        public bool MemoryUsageCheck
        {
            get => _memoryUsageCheck;
            set => _memoryUsageCheck = value;
        }

        /// <summary>
        /// The threshold is an int with no bounds and is stored independently of MemoryUsageCheck.
        /// Setting one never changes the other here.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Memory Usage Minimum Available Memory (MB)", "General Settings", 8)]
        [MigrationReadiness("Settings_MemoryUsageMinimumAvailableMemoryInMBytes", "Settings_Prefix_System")]
        public int MemoryUsageMinimumAvailableMemoryInMBytes
        {
            get => _memoryUsageMinimumAvailableMemoryInMBytes;
            set => _memoryUsageMinimumAvailableMemoryInMBytes = value;
        }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Archive Inbox Email", "Destination Platform Migration Settings", 202)]
        [MigrationReadiness("Setting_ArchiveInboxEmail", "Settings_Prefix_Email")]
        public bool ArchiveInboxEmail
        {
            get => _archiveInboxEmail;
            set => _archiveInboxEmail = value;
        }

        /// <summary>
        /// Archive Inbox Email (202) and Apply Inbox Label to Sub-Folders (527) are separate flags
        /// in the same destination group.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Apply Inbox Label to Sub-Folders", "Destination Platform Migration Settings", 527)]
        [MigrationReadiness("Settings_InboxSubFolderLabels", "Settings_Prefix_Email")]
        public bool InboxSubFolderLabels
        {
            get => _inboxSubFolderLabels;
            set => _inboxSubFolderLabels = value;
        }

        /// <summary>
        /// The included and excluded folder lists are stored by reference and are not checked
        /// against each other. The same folder name can appear in both, and how that is resolved is
        /// left to the code that reads them.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Included Folders", "Email Options", 130)]
        [MigrationReadiness("Settings_IncludedFolders", "Settings_Prefix_Email")]
        public List<string> IncludedFolders
        {
            get => _includedFolders;
            set => _includedFolders = value;
        }

        [GlobalSetting]
        [ReportingLayout("Excluded Folders", "Email Options", 130.1f)]
        [MigrationReadiness("Settings_ExcludedFolders", "Settings_Prefix_Email")]
        public List<string> ExcludedFolders
        {
            get => _excludedFolders;
            set => _excludedFolders = value;
        }

        /// <summary>
        /// Marked GoogleApps yet placed in "Source Platform Migration Settings". The readiness key
        /// uses the contact prefix.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("System Address Book Sync Type", "Source Platform Migration Settings", 152)]
        [MigrationReadiness("Settings_SystemAddressBookSyncType", "Settings_Prefix_Contact")]
        public SystemAddressBookSyncType SystemAddressBookSyncType
        {
            get => _systemAddressBookSyncType;
            set => _systemAddressBookSyncType = value;
        }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate to 'My Contacts'", "Destination Platform Migration Settings", 210)]
        [MigrationReadiness("Settings_UseMyContacts", "Settings_Prefix_Contact")]
        public bool UseMyContacts
        {
            get => _useMyContacts;
            set => _useMyContacts = value;
        }

        /// <summary>
        /// Allows overriding the archive label name for PST users.
        /// </summary>
        [GlobalSetting]
        [Pst]
        [ReportingLayout("Archive Label", "Source Platform Migration Settings", 160)]
        public string PstArchiveLabel
        {
            get => _pstArchiveLabel;
            set => _pstArchiveLabel = value;
        }

        /// <summary>
        /// Allows overriding the archive label name for file system users.
        /// </summary>
        [GlobalSetting]
        [MailArchive]
        [ReportingLayout("Archive Label", "Source Platform Migration Settings", 190)]
        public string FileSystemArchiveLabel
        {
            get => _fileSystemArchiveLabel;
            set => _fileSystemArchiveLabel = value;
        }

        /// <summary>
        /// File system archive settings use the MailArchive marker, with layout numbers 188 for the
        /// labelling type, 190 for the label and 191 for automatic message ids. Each is stored
        /// independently.
        /// </summary>
        [GlobalSetting]
        [MailArchive]
        [ReportingLayout("Archive Labelling", "Source Platform Migration Settings", 188)]
        public FileSystemArchiveDestinationFolderType FileSystemArchiveDestinationFolderType
        {
            get => _fileSystemArchiveDestinationFolderType;
            set => _fileSystemArchiveDestinationFolderType = value;
        }

        [GlobalSetting]
        [MailArchive]
        [ReportingLayout("Auto Generate Missing Message Ids", "Source Platform Migration Settings", 191)]
        public bool FileSystemArchiveAutoMessageIds
        {
            get => _fileSystemArchiveAutoMessageIds;
            set => _fileSystemArchiveAutoMessageIds = value;
        }

        /// <summary>
        /// Uses the FileSystem marker rather than MailArchive, and its list reference is stored as
        /// given. Its layout number is 538.
        /// </summary>
        [GlobalSetting]
        [FileSystem]
        [ReportingLayout("FileSysArchive SpecialFolder Names", "Source Platform Migration Settings", 538)]
        public List<string> FileSystemArchiveSpecialFolderNames
        {
            get => _fileSystemArchiveSpecialFolderNames;
            set => _fileSystemArchiveSpecialFolderNames = value;
        }

        /// <summary>
        /// Shares layout number 160 and its group with PstArchiveLabel. Changing the naming method
        /// does not alter the stored label in these accessors.
        /// </summary>
        [GlobalSetting]
        [Pst]
        [ReportingLayout("Archive Label Method", "Source Platform Migration Settings", 160)]
        public PstArchiveNaming PstArchiveNaming
        {
            get => _pstArchiveNaming;
            set => _pstArchiveNaming = value;
        }

        /// <summary>
        /// PST folder options use consecutive numbers 539 and 540. The special folder name list
        /// below is stored by reference, so later changes by the caller are visible through it.
        /// </summary>
        [GlobalSetting]
        [Pst]
        [ReportingLayout("Include Folders with missing Container Class", "Source Platform Migration Settings", 539)]
        public bool PstIncludeFolderWithMissingContainerClass
        {
            get => _pstIncludeFolderWithMissingContainerClass;
            set => _pstIncludeFolderWithMissingContainerClass = value;
        }

        [GlobalSetting]
        [Pst]
        [ReportingLayout("Special Folder Names", "Source Platform Migration Settings", 540)]
        public List<string> PstSpecialFolderNames
        {
            get => _pstSpecialFolderNames;
            set => _pstSpecialFolderNames = value;
        }

        /// <summary>
        /// Marked SerializeAsJson with no Pst marker, layout or readiness entry. The list reference
        /// is stored as given. It is kept separately from ExtendedMapiProperties, which also
        /// serializes as JSON but has a readiness key.
        /// </summary>
        [GlobalSetting(SerializeAsJson = true)]
        public List<MelveVia.Migrate.Common.ExtendedMapiPropertyName> PstExtendedMapiProperties
        {
            get => _pstExtendedMapiProperties;
            set => _pstExtendedMapiProperties = value;
        }

        /// <summary>
        /// The PST Archive2Anywhere settings mirror the ExchangeWs set below, with the same display
        /// names and numbers: 545.1f for URL, API key and type, 545.2f for timeout and 545.3f for
        /// retry. Only the ExchangeWs set has readiness keys.
        /// </summary>
        [GlobalSetting]
        [Pst]
        [ReportingLayout("Archive2Anywhere Timeout", "Source Platform Migration Settings", 545.2f)]
        public int PstArchive2AnywhereTimeout
        {
            get => _pstArchive2AnywhereTimeout;
            set => _pstArchive2AnywhereTimeout = value;
        }

        [GlobalSetting]
        [Pst]
        [ReportingLayout("Archive2Anywhere Retry", "Source Platform Migration Settings", 545.3f)]
        public int PstArchive2AnywhereRetry
        {
            get => _pstArchive2AnywhereRetry;
            set => _pstArchive2AnywhereRetry = value;
        }

        /// <summary>
        /// The URI is a plain string with no parse or scheme check, so malformed values are stored
        /// as given.
        /// </summary>
        [GlobalSetting]
        [Pst]
        [ReportingLayout("Archive2Anywhere URL", "Source Platform Migration Settings", 545.1f)]
        public string PstArchive2AnywhereUri
        {
            get => _pstArchive2AnywhereUri;
            set => _pstArchive2AnywhereUri = value;
        }

        /// <summary>
        /// Carries Encrypt and Sanitize like ProxyPassword, but unlike that password it has a
        /// ReportingLayout entry.
        /// </summary>
        [GlobalSetting(Encrypt = true, Sanitize = true)]
        [Pst]
        [ReportingLayout("Archive2Anywhere API Key", "Source Platform Migration Settings", 545.1f)]
        public string PstArchive2AnywhereApiKey
        {
            get => _pstArchive2AnywhereApiKey;
            set => _pstArchive2AnywhereApiKey = value;
        }

        [GlobalSetting]
        [Pst]
        [ReportingLayout("Archive2Anywhere Archive Type", "Source Platform Migration Settings", 545.1f)]
        public StubArchiveType PstArchive2AnywhereType
        {
            get => _pstArchive2AnywhereType;
            set => _pstArchive2AnywhereType = value;
        }

        [GlobalSetting(SerializeAsJson = true)]
        [MigrationReadiness("Settings_ExtendedMapiProperties", "Settings_Prefix_Email")]
        public List<MelveVia.Migrate.Common.ExtendedMapiPropertyName> ExtendedMapiProperties
        {
            get => _extendedMapiProperties;
            set => _extendedMapiProperties = value;
        }

        /// <summary>
        /// Timeout and retry are plain ints with no bounds. Zero or negative values reach the
        /// consumer unchanged.
        /// </summary>
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Archive2Anywhere Timeout", "Source Platform Migration Settings", 545.2f)]
        [MigrationReadiness("Settings_ExchangeWsArchive2AnywhereTimeout", "Settings_Prefix_Archive2Anywhere")]
        public int ExchangeWsArchive2AnywhereTimeout
        {
            get => _exchangeWsArchive2AnywhereTimeout;
            set => _exchangeWsArchive2AnywhereTimeout = value;
        }

        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Archive2Anywhere Retry", "Source Platform Migration Settings", 545.3f)]
        [MigrationReadiness("Settings_ExchangeWsArchive2AnywhereRetry", "Settings_Prefix_Archive2Anywhere")]
        public int ExchangeWsArchive2AnywhereRetry
        {
            get => _exchangeWsArchive2AnywhereRetry;
            set => _exchangeWsArchive2AnywhereRetry = value;
        }

        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Archive2Anywhere URL", "Source Platform Migration Settings", 545.1f)]
        [MigrationReadiness("Settings_ExchangeWsArchive2AnywhereUri", "Settings_Prefix_Archive2Anywhere")]
        public string ExchangeWsArchive2AnywhereUri
        {
            get => _exchangeWsArchive2AnywhereUri;
            set => _exchangeWsArchive2AnywhereUri = value;
        }

        /// <summary>
        /// Same Encrypt and Sanitize flags as the PST API key. The readiness key falls under the
        /// Archive2Anywhere prefix like the rest of this ExchangeWs set.
        /// </summary>
        [GlobalSetting(Encrypt = true, Sanitize = true)]
        [ExchangeWs]
        [ReportingLayout("Archive2Anywhere API Key", "Source Platform Migration Settings", 545.1f)]
        [MigrationReadiness("Settings_ExchangeWsArchive2AnywhereApiKey", "Settings_Prefix_Archive2Anywhere")]
        public string ExchangeWsArchive2AnywhereApiKey
        {
            get => _exchangeWsArchive2AnywhereApiKey;
            set => _exchangeWsArchive2AnywhereApiKey = value;
        }

        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Archive2Anywhere Archive Type", "Source Platform Migration Settings", 545.1f)]
        [MigrationReadiness("Settings_ExchangeWsArchive2AnywhereType", "Settings_Prefix_Archive2Anywhere")]
        public StubArchiveType ExchangeWsArchive2AnywhereType
        {
            get => _exchangeWsArchive2AnywhereType;
            set => _exchangeWsArchive2AnywhereType = value;
        }

        /// <summary>
        /// Shares number 545.1f with the Archive2Anywhere URL, key and type entries in this group.
        /// Its readiness key uses the email prefix rather than the Archive2Anywhere one.
        /// </summary>
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Primary Contact Type", "Source Platform Migration Settings", 545.1f)]
        [MigrationReadiness("Settings_ExchangeWsPrimaryContactType", "Settings_Prefix_Email")]
        public PrimaryContactType ExchangeWsPrimaryContactType
        {
            get => _exchangeWsPrimaryContactType;
            set => _exchangeWsPrimaryContactType = value;
        }

        #endregion Public Properties
    }
}
