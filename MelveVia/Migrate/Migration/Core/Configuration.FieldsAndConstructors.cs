/*
 * Holds the private state behind Configuration's settings: the XML section, element and attribute
 * names of its settings file, the texts for load, save, serializing and platform errors, and the
 * fields for the stored values, many of them split into import and export copies. The constructors
 * create every list and five settings objects, so a new instance holds empty collections rather
 * than null. Scalars, strings and the three user lookup dictionaries stay at their defaults. The
 * initStorageContext flag alone decides whether the storage context is prepared, and
 * GetSampleConfiguration passes false. WriteUserConfigurations hands each user to
 * UserConfiguration.WriteUser in list order.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.ConfigSection;
using MelveVia.Migrate.Migration.Core.Enums;
using NLog;
using System;
using System.Collections.Generic;
using System.Xml;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The fields behind the settings of the other pieces, the names of the settings file's XML
    /// and the constructors.
    /// </summary>
    public partial class Configuration
    {
        /// <summary>
        /// The user under which data that belongs to no migrated user is kept.
        /// </summary>
        public const string DEFAULT_USER = "Default";

        /// <summary>
        /// These strings are element names exactly as they stand in the settings file, not display
        /// text. Renaming a value changes the file format, and a file written before the change
        /// would still carry the section under the old name. Export and import sides of the same
        /// service can have separate sections, as DropboxExport and DropboxImport do.
        /// </summary>
        private const string SECTION_MELVEVIA_SETTINGS = "MelveVia";
        private const string SECTION_GLOBAL = "Global";
        private const string SECTION_GMAIL = "GMail";
        private const string SECTION_EXCHANGE = "Exchange";
        private const string SECTION_EXCHANGE_WS = "ExchangeWs";
        private const string SECTION_EXCHANGE_WSEXPORT = "ExchangeWsExport";
        private const string SECTION_ZIMBRA = "Zimbra";
        private const string SECTION_FILESYSTEM = "FileSystem";
        private const string SECTION_DROPBOXEXPORT = "DropboxExport";
        private const string SECTION_DROPBOXIMPORT = "DropboxImport";
        private const string SECTION_BOX = "Box";
        private const string SECTION_GOOGLE_EXPORT = "GoogleExport";
        private const string SECTION_IMAP = "Imap";
        private const string SECTION_GOOGLEVAULT = "GoogleVault";
        private const string SECTION_AZURESTORAGE = "AzureStorage";
        private const string SECTION_GOOGLESTORAGE = "GoogleCloudStorage";
        private const string SECTION_GOOGLE_TAKEOUT = "GoogleTakeout";
        private const string SECTION_AMAZONSTORAGE = "AmazonStorage";
        private const string SECTION_SHAREPOINT = "SharePoint";
        /// <summary>
        /// The value, not the constant's name, is what appears in the file, so this section is
        /// spelled Deprovisioning there.
        /// </summary>
        private const string SECTION_DEFAULT_TELDANO_PSVAP = "Deprovisioning";
        private const string SECTION_DEFAULT_MAAS = "MaaS";
        private const string SECTION_DEFAULT_BACKUPRESTORE = "BackupRestore";
        private const string SECTION_DEFAULT_FILEFILTER = "FileFilter";
        private const string SECTION_PLATFORM_DUMMY = "DummyPlatform";
        private const string SECTION_PARTIAL_MIGRATION = "PartialMigration";

        /// <summary>
        /// The element UserConfiguration.WriteUser writes for each user. Its name is a hidden string
        /// there (el.azs(266277715)); this is the name the el stand-in gives it.
        /// </summary>
        private const string SECTION_USER = "s266277715";

        /// <summary>
        /// The mail, document and chat id element names are taken from the PartialMigration
        /// section's own constants rather than spelled again, so this class and that one cannot
        /// drift apart. Because they are const, the values are fixed at compile time.
        /// </summary>
        private const string XML_TAG_MAIL = ConfigSection.PartialMigration.PartialMigration.MAIL_ID_ELEMENT;
        private const string XML_TAG_DOCUMENT = ConfigSection.PartialMigration.PartialMigration.DOCUMENT_ID_ELEMENT;
        private const string XML_TAG_CHAT = ConfigSection.PartialMigration.PartialMigration.CHAT_ID_ELEMENT;

        /// <summary>
        /// ATTR_NAME carries ConfigurationName, the root element's name attribute, and
        /// ATTR_APPLICATIONNAME carries the application name that Id maps to.
        /// </summary>
        private const string ATTR_VERSION = "version";
        private const string ATTR_ENCRYPT = "encrypt";
        private const string ATTR_APPLICATIONNAME = "applicationName";
        private const string ATTR_NAME = "name";
        private const string ATTR_PHASE = "phase";
        private const string ATTR_LASTMIGRATIONSTART = "lastMigrationStart";

        /// <summary>
        /// The attribute is read back by ParseSection, which matches attributes to property names.
        /// </summary>
        private const string ATTR_PARTIAL_MIGRATION_ENABLED = nameof(ConfigSection.PartialMigration.PartialMigration.Enabled);

        /// <summary>
        /// EXPORT_CONFIG_LOAD_FAILURE ends in a colon and a space and has no placeholder, so the
        /// cause is appended to it. The save text and the serializing texts below each have one
        /// {0}, which takes a property name for string.Format, as in "Property Foo is null and was
        /// written empty".
        /// </summary>
        private const string EXPORT_CONFIG_LOAD_FAILURE = "The configuration could not be loaded: ";
        private const string EXPORT_CONFIG_SAVE_FAILURE = "The configuration could not be saved: {0}";
        private const string CONFIGURATION_ATTRIBUTE_MISSING_ON_CLASS_PROPERTY = "Property {0} has no configuration attribute";
        private const string LIST_SERIALIZING_ERROR = "Property {0} is not a list and was not written";
        private const string NAMEVALUEPAIRS_SERIALIZING_ERROR = "Property {0} is not a list of name value pairs and was not written";
        private const string DATETIME_SERIALIZING_ERROR = "Property {0} is not a date and was not written";
        /// <summary>
        /// Unlike the three serializing texts above, this one reports a value that was still
        /// written, as empty, rather than left out.
        /// </summary>
        private const string SCHEMA_VALUE_NULL_ERROR = "Property {0} is null and was written empty";
        private const string PLATFORM_GMAIL_NOT_YET_SUPPORTED = "Consumer mail platforms are not supported";
        private const string PLATFORM_SHAREPOINT_2007_2010_NOT_YET_SUPPORTED = "SharePoint 2007 and 2010 are not supported";
        private const string PLATFORM_LOTUS_NOTES_NOT_YET_SUPPORTED = "Lotus Notes is not supported";
        /// <summary>
        /// This constant and NOVELL_GROUPWISE_INTEGRATION_NOT_READY hold their own names in
        /// PascalCase rather than a sentence, so they read as keys rather than as text meant for a
        /// user.
        /// </summary>
        private const string LOTUS_NOTES_REQUIRES_MIGRATION_MANAGER_FOR_EXCHANGE = "LotusNotesRequiresMigrationManagerForExchange";
        private const string PLATFORM_GROUPWISE_NOT_YET_SUPPORTED = "GroupWise is not supported";
        private const string NOVELL_GROUPWISE_INTEGRATION_NOT_READY = "NovellGroupWiseIntegrationNotReady";
        private const string PLATFORM_EXCH_E200E2003_NOT_YET_SUPPORTED = "Exchange 2000 and 2003 are not supported";
        private const string PLATFORM_SCALIX_NOT_YET_SUPPORTED = "Scalix is not supported";
        private const string PLATFORM_ORACLE_COMMS_NOT_YET_SUPPORTED = "Oracle Communications is not supported";

        /// <summary>
        /// A single static NLog logger, named after Configuration by GetCurrentClassLogger, is
        /// shared by every instance.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private bool _includeDocumentMappingsInReport;
        /// <summary>
        /// A reference type that no constructor assigns, so it is null in a new configuration.
        /// </summary>
        private Version _version;
        private MigrationPlatformImport bnq;
        private int _maxMessageSize;
        private int _gmailTimeout;
        private List<string> _notificationEmailAddresses;
        private string bnu;
        /// <summary>
        /// Thread counts start at 0, because the constructors give them no value.
        /// </summary>
        private int _documentsThreadCount;
        private int _googleEmailImportThreadCount;
        private int _googleExportThreadCount;
        private int _backupExportThreadCount;
        /// <summary>
        /// The three user lookup dictionaries, keyed by import name, object reference and export
        /// name, are not created by the constructors, so they stay null in a new instance until
        /// something assigns them.
        /// </summary>
        private Dictionary<string, UserConfiguration> _usersByImportName;
        private Dictionary<string, UserConfiguration> _usersByObjectRef;
        private Dictionary<string, UserConfiguration> _usersByExportName;
        /// <summary>
        /// Both user lists start empty rather than null, unlike the dictionaries above.
        /// WriteUserConfigurations reads the users through UserConfigurations.
        /// </summary>
        private List<UserConfiguration> _userConfigurations;
        private List<UserConfiguration> _noneMigratingUserConfigurations;
        private string _gmailBaseMailUrl;
        private string _gmailBaseMailUrl2;
        private string _gmailAdminName;
        private string _gmailTestName;
        private string _gmailDomain;
        private string _importGoogleCertificatePath;
        private string _importGoogleJsonPath;
        private string _importGoogleServiceAccountEmail;
        /// <summary>
        /// Each Google side has its own authentication method, which starts at
        /// GoogleAuthenticationMethod's first member because nothing here assigns it. Each side
        /// also has its own certificate path, JSON key path and service account email.
        /// </summary>
        private GoogleAuthenticationMethod _googleImportAuthenticationMethod;
        private int _gmailMaxBatchCount;
        private int _gmailRetryCount;
        private int _gmailLockRetryCount;
        private bool _gmailUseGzip;
        private GoogleAuthenticationMethod _googleExportAuthenticationMethod;
        private string _exportGoogleCertificatePath;
        private string _exportGoogleJsonPath;
        private string _exportGoogleServiceAccountEmail;
        private int _googleMaxRetryAfterSleepTime;
        private string _exchangeServerAddress;
        private string _exchangeUsername;
        private string _exchangePassword;
        private ConnectionProtocol _connectionProtocol;
        private string _googleExportAdminName;
        private string _googleExportTestName;
        private string _googleExportDomain;
        private bool _gmailDiscoveryThrottleEnabled;
        private int _gmailDiscoveryRequestPerSecondLimit;
        private int _gmailDiscoveryRequestPerHundredSecondsLimit;
        private O365Plan _office365PlanOption;
        /// <summary>
        /// Like every enum field here, this starts at the member whose value is 0.
        /// </summary>
        private MelveVia.Migrate.Common.ExchangeVersion _exchangeWsRequestVersion;
        private string _exchangeWsAutoDiscoveryUrl;
        private string _exchangeWsAdminName;
        private string _exchangeWsAdminPassword;
        private string _exchangeWsDomainName;
        private string _microsoftGraphClientId;
        private string _microsoftGraphClientIdDelegated;
        private string _microsoftGraphClientSecret;
        private string _sharePointDefaultDocumentLibraryName;
        private string _office365GroupDocumentLibraryName;
        private string _microsoftGraphPfxCertificatePath;
        private string _microsoftGraphPfxCertificatePassword;
        private string _office365GroupEmail;
        private int _microsoftGraphPageSize;
        private int _microsoftGraphTimeout;
        private int _microsoftGraphRetryCount;
        private string _exchangeWsTestUserName;
        private int _exchangeWsRetryCount;
        private long _exchangeWsMaxWaitTime;
        private int _exchangeWsTimeout;
        private bool _exchangeWsUseLoggedInCredentials;
        private string _exchangeWsDirectEWSUrl;
        private bool _exchangeWsIncludePublicFoldersList;
        private string _sharePointAdminUrl;
        /// <summary>
        /// Starts at AzureEnvironment.Default, value 0, which Production, Commercial,
        /// AzureGlobalCloud and AzureCloud also name. _azureEnvironmentExport and both storage
        /// environment fields start the same way.
        /// </summary>
        private AzureEnvironment _azureEnvironment;
        private bool _sharePointHybrid;
        private MelveVia.Migrate.Common.DocumentVersions _previousDocumentVersions;
        private bool _previousDocumentVersionsEnabled;
        private bool _sharePointOnlineMigrationApi;
        private int _sharePointOnlineMigrationApiMaxPackageItems;
        /// <summary>
        /// A long rather than an int, so the limit can exceed int.MaxValue (2,147,483,647). The
        /// maximum file size fields of the storage sections use long as well.
        /// </summary>
        private long _sharePointOnlineMigrationApiMaxPackageSize;
        private MelveVia.Migrate.Common.SharePointMigrationApiStorage _sharePointOnlineMigrationApiStorage;
        private string _sharePointOnlineMigrationApiStorageAccountName;
        private string _sharePointOnlineMigrationApiStorageAccountKey;
        private int _sharePointOnlineMigrationApiStorageRetryBackoffSeconds;
        private int _sharePointOnlineMigrationApiStorageRetryCount;
        /// <summary>
        /// The export side repeats the four storage settings above (account name, key, retry
        /// backoff seconds and retry count) with an Export suffix, so each direction keeps its own
        /// values.
        /// </summary>
        private bool _sharePointOnlineMigrationApiExport;
        private string _sharePointOnlineMigrationApiStorageAccountNameExport;
        private string _sharePointOnlineMigrationApiStorageAccountKeyExport;
        private int _sharePointOnlineMigrationApiStorageRetryBackoffSecondsExport;
        private int _sharePointOnlineMigrationApiStorageRetryCountExport;
        private int _sharePointRetryCount;
        private int _sharePointTimeout;
        private bool _sharePointProvisionOneDriveSite;
        private int _sharePointProvisionSitesTimeoutCheck;
        private bool _sharePointEducationLicense;
        private string _sharePointMySitesUrlExport;
        private bool _sharePointTruncateFolder;
        private bool _sharePointPatchPermissions;
        private bool _sharePointDocumentMetadata;
        private bool _sharePointPreserveFileCreatedModifiedDates;
        private string _sharePointTopLevelFolder;
        private string _orphanedItemsFolder;
        private bool _exchangeWsAnchorMailbox;
        private MelveVia.Migrate.Common.OfficeAppointmentBodyType _officeAppointmentBodyType;
        /// <summary>
        /// From here the Exchange, Graph and SharePoint settings repeat with an Export suffix. The
        /// source tenant can then use its own plan, app registration, environment, page size,
        /// timeouts and retries, independently of the destination.
        /// </summary>
        private O365Plan _office365PlanOptionExport;
        private MelveVia.Migrate.Common.ExchangeVersion _exchangeWsRequestVersionExport;
        private string _exchangeWsAutoDiscoveryUrlExport;
        private string _exchangeWsAdminNameExport;
        private string _exchangeWsAdminPasswordExport;
        private string _microsoftGraphClientIdExport;
        private string _microsoftGraphClientSecretExport;
        private string _sharePointDefaultDocumentLibraryNameExport;
        private string _microsoftGraphPfxCertificatePathExport;
        private string _microsoftGraphPfxCertificatePasswordExport;
        private string _office365GroupEmailExport;
        private int _microsoftGraphPageSizeExport;
        private int _microsoftGraphTimeoutExport;
        private int _microsoftGraphRetryCountExport;
        private string _exchangeWsDomainNameExport;
        private string _exchangeWsTestUserNameExport;
        private string _exchangeWsPublicFolderUserNameExport;
        private int _exchangeWsRetryCountExport;
        private long _exchangeWsMaxWaitTimeExport;
        private int _exchangeWsTimeoutExport;
        private bool _exchangeWsUseLoggedInCredentialsExport;
        private string _exchangeWsDirectEWSUrlExport;
        private bool _exchangeWsIncludePublicFoldersListExport;
        private string _sharePointAdminUrlExport;
        private AzureEnvironment _azureEnvironmentExport;
        private bool _sharePointHybridExport;
        private int _sharePointRetryCountExport;
        private bool _createOffice365Group;
        private int _office365GroupTimeoutCheck;
        private bool _teamsDirectMigration;
        private bool _finalizeTeamsDirectMigration;
        private bool _rehydrateTeamsPrivateChats;
        private bool _exportTeamsPlanner;
        private bool _exportTeamChannelTabs;
        private bool _exportMailboxRules;
        private Enums.TeamsApiLicensingModelType _teamsApiLicensingModel;
        /// <summary>
        /// Each minimum and maximum pair of the generated test data starts at 0 and 0, since the
        /// constructors set none of them.
        /// </summary>
        private int _dummyEmailMinItems;
        private int _dummyEmailMaxItems;
        private bool _dummyEmailGenerateFolders;
        private int _dummyEmailMinFolderWidth;
        private int _dummyEmailMaxFolderWidth;
        private int _dummyEmailMinFolderDepth;
        private int _dummyEmailMaxFolderDepth;
        private int _dummyEmailMaxAttachmentsPercents;
        private int _dummyEmailMaxAttachmentSize;
        private int _dummyTasksMinItems;
        private int _dummyTasksMaxItems;
        private int _dummyContactsMinItems;
        private int _dummyContactsMaxItems;
        private int _dummyAppointmentsMinItems;
        private int _dummyAppointmentsMaxItems;
        private int _dummyAppointmentsMaxAttachmentsPercents;
        private int _dummyDocumentsMinItems;
        private int _dummyDocumentsMaxItems;
        private int _dummyDocumentsMaxSize;
        private int _dummyDocumentsFoldersMinItems;
        private int _dummyDocumentsFoldersMaxItems;
        private bool _dummyDocumentsGenerateFolders;
        private int _dummyDocumentsFoldersMaxFolderWidth;
        private int _dummyDocumentsFoldersMaxFolderDepth;
        /// <summary>
        /// This is the only list among the dummy settings, and the constructor creates it empty.
        /// </summary>
        private List<MelveVia.Migrate.Common.NameValueStringPair> _dummyDocumentsAclUsers;
        private string _azureStorageDomainNameImport;
        private string _azureStorageAccountNameImport;
        private string _azureStorageAccountKeyImport;
        private string _azureStorageContainerNameImport;
        /// <summary>
        /// Import-side storage settings carry a long maximum file size and switches for object
        /// caching and compression, while export-side settings have an int page size instead.
        /// Azure, Google Cloud and Amazon storage all follow this split.
        /// </summary>
        private long _azureStorageMaxFileSizeImport;
        private bool _azureStorageUseObjectCachingImport;
        private bool _azureStorageCompressObjectsImport;
        private string _azureStorageEncryptionKeyUrlImport;
        private string _azureStorageEncryptionClientIdImport;
        private string _azureStorageEncryptionClientSecretImport;
        private string _azureStorageTenantIdImport;
        private AzureEnvironment _azureStorageEnvironmentImport;
        private string _azureCloudStorageEncryptionKeyPathImport;
        private string _azureStorageDomainNameExport;
        private string _azureStorageAccountNameExport;
        private string _azureStorageAccountKeyExport;
        private string _azureStorageContainerNameExport;
        private int _azureStorageExportPageSize;
        private string _azureStorageEncryptionKeyUrlExport;
        private string _azureStorageTenantIdExport;
        private AzureEnvironment _azureStorageEnvironmentExport;
        private string _azureStorageEncryptionClientIdExport;
        private string _azureStorageEncryptionClientSecretExport;
        private string _azureCloudStorageDecryptionKeyPathExport;
        private string _googleCloudStorageDomainNameImport;
        private string _googleCloudStorageServiceAccountEmailImport;
        private string _googleCloudStoragePrivateKeyPathImport;
        private string _googleCloudStorageJsonKeyPathImport;
        private GoogleAuthenticationMethod _googleCloudStorageAuthenticationMethodImport;
        private string _googleCloudStorageBucketNameImport;
        private long _googleCloudStorageMaxFileSizeImport;
        private bool _googleCloudStorageUseObjectCachingImport;
        private bool _googleCloudStorageCompressObjectsImport;
        private string _googleCloudStorageKMSKeyFullNameImport;
        private string _googleCloudStorageEncryptionKeyPathImport;
        private string _googleCloudStorageDomainNameExport;
        private string _googleCloudStorageServiceAccountEmailExport;
        private string _googleCloudStoragePrivateKeyPathExport;
        private string _googleCloudStorageJsonKeyPathExport;
        private GoogleAuthenticationMethod _googleCloudStorageAuthenticationMethodExport;
        private string _googleCloudStorageBucketNameExport;
        private int _googleCloudStorageExportPageSize;
        private string _googleCloudStorageDecryptionKeyPathExport;
        private string _googleTakeoutBucketPrefixExport;
        private string _googleTakeoutTemporaryLocalStorageExport;
        /// <summary>
        /// Created empty by the constructor, like every other list field.
        /// </summary>
        private List<string> _googleTakeoutIncludedMboxFiles;
        private bool _googleTakeoutAlwaysProcessQuarantineMbox;
        private string _amazonStorageDomainNameImport;
        private string _amazonStorageAccessKeyImport;
        private string _amazonStorageSecretKeyImport;
        private string _amazonStorageBucketNameImport;
        private string _amazonStorageBucketRegionImport;
        private long _amazonStorageMaxFileSizeImport;
        private bool _amazonStorageUseObjectCachingImport;
        private bool _amazonStorageCompressObjectsImport;
        private string _amazonStorageEncryptionKeyImport;
        private string _amazonStorageDomainNameExport;
        private string _amazonStorageAccessKeyExport;
        private string _amazonStorageSecretKeyExport;
        private string _amazonStorageBucketNameExport;
        private string _amazonStorageBucketRegionExport;
        private int _amazonStorageExportPageSize;
        private string _amazonStorageEncryptionKeyExport;
        private Deprovisioning _deprovisioning;
        /// <summary>
        /// A ConcurrentDictionary with byte values is the usual .NET way to get a thread-safe set,
        /// since the framework has no concurrent HashSet. It is created once in the constructor and
        /// not replaced in this class part.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<string, byte> _syntheticFoldersToSkipInStatistics;
        private bool _getUsersUsingExternalService;
        private MaasSettings _maasSettings;
        private BackupRestoreSettings _backupRestoreSettings;
        private FileFilterOptions _fileFilterOptions;
        private ConfigSection.PartialMigration.PartialMigration _partialMigration;
        private bool _isMultipleSourceAllowed;
        private string _sharePointTeamSiteUrl;
        private ExchangeCredentialMethod _exchangeWsCredentialMethodExport;
        private ExchangeCredentialMethod _exchangeWsCredentialMethod;
        private ExchangeWSAuthenticationMethod _exchangeWsAuthenticationMethod;
        private ExchangeWSAuthenticationMethod _exchangeWsAuthenticationMethodExport;
        private bool _cacheUsersAndGroups;
        private bool _isBoxCMGoApplication;
        private int _limitSimultaneousMigrationsForConfig;
        private bool _retainLocalData;
        private string _sqlConnectionString;
        private MelveVia.Migrate.Common.DatabaseProvider _databaseProvider;
        private int _sourceConnectionId;
        private int _destinationConnectionId;
        private string _key;
        private bool _createAllFolderLabels;
        private bool _migrateAllCalendars;
        private string _messageLabels;
        private bool _modifyMessages;
        private bool _migrateCalendarACLs;
        private string _appointmentSubjectTag;
        private bool _appointmentCommonUidPrefix;
        private string _appointmentCommonUidPrefixValue;
        private bool _sendCalendarSharingNotifications;
        private MigrationPlatformExport cag;
        private FileSystemArchiveFormatType _fileSystemArchiveFormatType;
        private MigrationFolders _migrationFolders;
        private bool _useAlternateCalendarImport;
        private bool _changePasswordFirstLogin;
        private bool _migrateAttachments;
        private List<string> _excludedAttachmentExtensions;
        private OwnedAppointmentsOnlyMigration _ownedAppointmentsOnlyMigration;
        private List<string> _internalAppointmentDomains;
        /// <summary>
        /// Each kind of content has its own from and to date, and a new configuration leaves each
        /// one at default(DateTime), DateTime.MinValue. CheckAppointmentDateIsInRange reads the
        /// appointment bounds through AppointmentsFromDate and AppointmentsToDate and passes them
        /// to MailFilter.IsInRange. A recurring appointment never reaches that check.
        /// </summary>
        private DateTime _emailFromDate;
        private DateTime _chatMessagesFromDate;
        private DateTime _appointmentsFromDate;
        private DateTime _documentsFromDate;
        private DateTime _emailToDate;
        private DateTime _chatMessagesToDate;
        private DateTime _appointmentsToDate;
        private DateTime _documentsToDate;
        private bool _explodeLabels;
        private int _maxAppointmentAttendees;
        private string _googleImportDefaultTimezone;
        private bool _prefixPersonalFolders;
        private NonMatchedAddressReplacementBehaviour _nonMatchedAddressReplacementBehaviour;
        /// <summary>
        /// Starts as an empty list. The flags below hold one switch for each kind of item: email,
        /// appointment, contact, user, document, task and site.
        /// </summary>
        private List<MelveVia.Migrate.Common.NameValueStringPair> _domainReplacements;
        private string _domainReplacementsFile;
        private bool _domainReplacementsFromCsvOnly;
        private bool _domainReplacementEmail;
        private bool _domainReplacementAppointment;
        private bool _domainReplacementContact;
        private bool _domainReplacementUser;
        private bool _domainReplacementDocument;
        private bool _domainReplacementTask;
        private bool _domainReplacementSite;
        private bool _createAddressBookGroups;
        private bool _autoRestartCrashedUsers;
        /// <summary>
        /// Starts at AppointmentPrivacy.Default, the member whose value is 0.
        /// </summary>
        private AppointmentPrivacy _appointmentPrivacy;
        private bool _forceAppointmentAcceptance;
        private bool _forceBusyStatus;
        private int _googleEmailMigrationDelay;
        private bool _googleExportMailLimitedScopes;
        private bool _googleImportMailLimitedScopes;
        private int _emailMaxBatchCount;
        private bool _recordAllResults;
        private bool _recordDocumentIds;
        private List<MelveVia.Migrate.Common.NameValueStringPair> _resultReplacements;
        private MelveVia.Migrate.Common.ProxyType _defaultProxy;
        private string _proxyAddress;
        private string _proxyUserName;
        private string _proxyPassword;
        private MelveVia.Migrate.Common.DebugLevel _traceLevel;
        private bool _parallelTypesMigration;
        private bool _enableCpuUsageMetrics;
        private int _collectCpuUsageInterval;
        private bool _traceGoogleWebRequests;
        private bool _traceMicrosoftGraphWebRequests;
        private MelveVia.Migrate.Common.StorageLocation _storageLocation;
        private string _storageLocationFolder;
        private bool _createUsers;
        private bool _checkUsersExist;
        private bool _checkServicesEnabled;
        private string _httpScheme;
        private int _maxUserThreads;
        private bool _memoryUsageCheck;
        private int _memoryUsageMinimumAvailableMemoryInMBytes;
        private bool _archiveInboxEmail;
        private bool _inboxSubFolderLabels;
        private List<string> _includedFolders;
        private List<string> _excludedFolders;
        private SystemAddressBookSyncType _systemAddressBookSyncType;
        private bool _useMyContacts;
        private string _pstArchiveLabel;
        private string _fileSystemArchiveLabel;
        private FileSystemArchiveDestinationFolderType _fileSystemArchiveDestinationFolderType;
        private bool _fileSystemArchiveAutoMessageIds;
        private List<string> _fileSystemArchiveSpecialFolderNames;
        private PstArchiveNaming _pstArchiveNaming;
        private bool _pstIncludeFolderWithMissingContainerClass;
        private List<string> _pstSpecialFolderNames;
        private List<MelveVia.Migrate.Common.ExtendedMapiPropertyName> _pstExtendedMapiProperties;
        private int _pstArchive2AnywhereTimeout;
        private int _pstArchive2AnywhereRetry;
        private string _pstArchive2AnywhereUri;
        private string _pstArchive2AnywhereApiKey;
        private StubArchiveType _pstArchive2AnywhereType;
        private List<MelveVia.Migrate.Common.ExtendedMapiPropertyName> _extendedMapiProperties;
        private int _exchangeWsArchive2AnywhereTimeout;
        private int _exchangeWsArchive2AnywhereRetry;
        private string _exchangeWsArchive2AnywhereUri;
        private string _exchangeWsArchive2AnywhereApiKey;
        private StubArchiveType _exchangeWsArchive2AnywhereType;
        private PrimaryContactType _exchangeWsPrimaryContactType;
        private bool _googleImportIgnoreFailedFolderMoves;
        private bool _googleApointmentAttachmentSharing;
        private bool _documentsStripAllWhenOversized;
        private bool _documentsUserListLockUsers;
        private bool _googleSpacesFinalizeImportModeMigration;
        private bool _googleDomainWideTransferImport;
        private GoogleSharedDriveFilePermissionsModel _teamDriveFilePermissions;
        private GoogleSharedDriveFolderPermissionsModel _teamDriveFolderPermissions;
        private List<string> _teamDriveDefaultOrganizers;
        private GoogleSharedDriveDomainMigrationOperation _teamDriveDomainMigrationOperation;
        private bool _notifySharingLinkMembers;
        private bool _removeTeamDriveDefaultOrganizers;
        private bool _rePatchSharedDrivePermissions;
        private bool _migrateLibraryPermissionsToSharedDriveRoot;
        private bool _migrateTeamDriveMembers;
        private bool _migrateExternalSharedDriveMembers;
        private int _itemExportDelay;
        private bool _sendMigrationData;
        private bool _zimbraExportAllGroupMembers;
        private bool _zimbraIncomingMailFolders;
        private bool _zimbraIncomingContactFolders;
        private bool _zimbraIncomingAppointmentFolders;
        private bool _zimbraIncomingTaskFolders;
        private bool _zimbraCategories;
        private int _zimbraUnavailableWait;
        private bool _zimbraDirectMailboxConnection;
        private bool _zimbraAllowDuplicateMessages;
        private bool _zimbraUseSoapDate;
        private MelveVia.Migrate.Common.DatabasePlatform _migrationHistoryLocation;
        private int _migrationHistoryInterval;
        private int _migrationPerformanceStatsInterval;
        private int _runHistoryRetentionCount;
        private MelveVia.Migrate.Common.ContentStreamType _contentStreamType;
        private List<MelveVia.Migrate.Common.NameValueStringPair> _excludeEmailHeaderRegex;
        private DistributedLockType _distributedLockType;
        private bool _centralisedLogging;
        private bool _sanitize;
        private bool _loaded;
        /// <summary>
        /// Id reads and writes this value through ApplicationName. SendObjectsToCentralStorage
        /// passes configuration.ApplicationName when it looks up each user's centralised-object
        /// cache file.
        /// </summary>
        private string _applicationName;
        private Guid cju;
        private string _googleExportHttpScheme;
        /// <summary>
        /// SendObjectsToCentralStorage reads this through MultiServerMigration. When it is false,
        /// only a call with final set copies objects to central storage, and any other call returns
        /// at once.
        /// </summary>
        private bool _multiServerMigration;
        private Enums.MigrationType _migrationType;
        private bool _slaveSide;
        private string _originalConfigLocation;
        /// <summary>
        /// The constructors do not assign this field directly. Only InitStorageContext, called when
        /// initStorageContext is true, prepares it, so the instance from GetSampleConfiguration
        /// goes without it. SendObjectsToCentralStorage depends on StorageContext.Database to find
        /// cache files.
        /// </summary>
        private MelveVia.Migrate.Common.FolderContext _storageContext;

        private string sharePointTeamSites;

        /// <summary>
        /// Chains to the other constructor with true, so a configuration built this way always has
        /// its storage context prepared.
        /// </summary>
        public Configuration() : this(true)
        {
        }

        /// <summary>
        /// Every setting starts at its type's default, lists and sections empty. With
        /// initStorageContext the storage context is set up for the default storage location.
        /// </summary>
        public Configuration(bool initStorageContext)
        {
            // The only scalar given a starting value; every other number, flag, string and enum
            // keeps its type's default.
            _maxMessageSize = LEAST_MAX_MESSAGE_SIZE;
            // Every list is created here, together with the deprovisioning, MaaS, backup and
            // restore, file filter and partial migration settings objects. _migrationFolders,
            // _version, _storageContext and the user dictionaries are not.
            _userConfigurations = new List<UserConfiguration>();
            _noneMigratingUserConfigurations = new List<UserConfiguration>();
            _deprovisioning = new Deprovisioning();
            // The dictionary is created before the instance is shared, so any thread that later
            // adds folder names finds it already there.
            _syntheticFoldersToSkipInStatistics = new System.Collections.Concurrent.ConcurrentDictionary<string, byte>();
            _maasSettings = new MaasSettings();
            _backupRestoreSettings = new BackupRestoreSettings();
            _fileFilterOptions = new FileFilterOptions();
            // The type is written in full because a namespace with the same name is in scope
            // through the ConfigSection using, so the short name would resolve to the namespace.
            _partialMigration = new ConfigSection.PartialMigration.PartialMigration();
            _notificationEmailAddresses = new List<string>();
            _dummyDocumentsAclUsers = new List<MelveVia.Migrate.Common.NameValueStringPair>();
            _googleTakeoutIncludedMboxFiles = new List<string>();
            _excludedAttachmentExtensions = new List<string>();
            _internalAppointmentDomains = new List<string>();
            _domainReplacements = new List<MelveVia.Migrate.Common.NameValueStringPair>();
            _resultReplacements = new List<MelveVia.Migrate.Common.NameValueStringPair>();
            _includedFolders = new List<string>();
            _excludedFolders = new List<string>();
            _fileSystemArchiveSpecialFolderNames = new List<string>();
            _pstSpecialFolderNames = new List<string>();
            _pstExtendedMapiProperties = new List<MelveVia.Migrate.Common.ExtendedMapiPropertyName>();
            _extendedMapiProperties = new List<MelveVia.Migrate.Common.ExtendedMapiPropertyName>();
            _teamDriveDefaultOrganizers = new List<string>();
            _excludeEmailHeaderRegex = new List<MelveVia.Migrate.Common.NameValueStringPair>();

            // Skipped for GetSampleConfiguration, whose instance only serves as the baseline for
            // comparing settings, so building it sets up no storage location.
            if (initStorageContext)
            {
                InitStorageContext();
            }
        }

        /// <summary>
        /// The configuration that changed settings are measured against: a new one, with every
        /// setting at its default.
        /// </summary>
        public static Configuration GetSampleConfiguration()
        {
            // Returns a new instance on each call, so a caller can change it without affecting any
            // other caller's baseline.
            return new Configuration(false);
        }

        /// <summary>
        /// The root element's name attribute.
        /// </summary>
        public string ConfigurationName { get; set; }

        /// <summary>
        /// An auto-property that the constructors do not set, so a new configuration reports the
        /// MigrationPhase member whose value is 0.
        /// </summary>
        public MigrationPhase MigrationPhase { get; set; }

        /// <summary>
        /// Also left unset by the constructors, so a new configuration reports DateTime.MinValue
        /// until it is assigned.
        /// </summary>
        public DateTime LastMigrationStartTime { get; set; }

        /// <summary>
        /// The settings file keeps the application name in its root element as well; it is read
        /// back through this name.
        /// </summary>
        public string Id
        {
            // Id has no storage of its own: reading or writing it goes straight through
            // ApplicationName, so the two always return the same value.
            get => ApplicationName;
            set => ApplicationName = value;
        }

        /// <summary>
        /// Writes nothing around the users, so any enclosing element is up to the caller. An empty
        /// list produces no output at all.
        /// </summary>
        private void WriteUserConfigurations(XmlWriter writer)
        {
            // The users are written in the order of UserConfigurations, and each one writes its
            // own element through WriteUser.
            foreach (UserConfiguration userConfiguration in UserConfigurations)
            {
                userConfiguration.WriteUser(writer);
            }
        }
    }
}
