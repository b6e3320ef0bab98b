/*
 * Declares the platform settings of the partial Configuration class as plain auto-properties with
 * no logic of their own. Each property is tagged with an attribute that names its group: Notes,
 * GroupWise, Scalix, Oracle Communications, Box export, global, file system or SharePoint
 * on-premise export. The password, key, secret and code strings also set Encrypt and Sanitize.
 * CloudStorageShortName, IdSeparator, MigrationPlatformExport and UserProcessedCount carry no tag,
 * so nothing groups them with the rest. MigrationPlatformExport, IsExchangeImport and LogTrace
 * only pass through to other members of the class.
 */
using MelveVia.Migrate.Common;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The settings of the Notes, GroupWise, Scalix, Oracle Communications and Box sources, and
    /// the other settings that the migration parts read. Load and Save write no section for the
    /// Notes, GroupWise, Scalix and Oracle settings, whose platforms Validate turns down.
    /// </summary>
    public partial class Configuration
    {
        /// <summary>
        /// The Microsoft Graph application permissions that a token must hold, the ones the Graph
        /// token helper asks for.
        /// </summary>
        public static readonly List<string> GraphApplicationPermissions = new List<string> { "Files.Read.All" };

        /// <summary>
        /// The files that a SharePoint Migration API job leaves for each package: its log, errors
        /// and warnings.
        /// </summary>
        public static readonly string[] SharePointMigrationApiLogFileExtensions = { ".log", ".err", ".wrn" };

        #region Notes

        /// <summary>
        /// Notes settings carry only the plain NotesSetting tag, apart from the two passwords,
        /// which also set Encrypt and Sanitize.
        /// </summary>
        [NotesSetting]
        public string NotesServerAddress { get; set; }

        [NotesSetting]
        public string NotesUserDatabase { get; set; }

        [NotesSetting]
        public string NotesUserView { get; set; }

        [NotesSetting]
        public string NotesResourceDatabase { get; set; }

        /// <summary>
        /// Starts as an empty list, so code can add views or enumerate them without a null check,
        /// unless something later assigns null.
        /// </summary>
        [NotesSetting]
        public List<string> NotesResourceViews { get; set; } = new List<string>();

        [NotesSetting]
        public string NotesImportNameField { get; set; }

        [NotesSetting]
        public string NotesIdPath { get; set; }

        [NotesSetting]
        public string NotesAdminUsername { get; set; }

        /// <summary>
        /// Encrypt and Sanitize are set together on every flagged string: the two Notes passwords,
        /// GroupwisePassword, GroupWiseTrustedAppKey, ScalixPassword, the two Oracle passwords, and
        /// the Box client secret and authorisation code.
        /// </summary>
        [NotesSetting(Encrypt = true, Sanitize = true)]
        public string NotesAdminPassword { get; set; }

        [NotesSetting]
        public string NotesWindowsUserName { get; set; }

        [NotesSetting(Encrypt = true, Sanitize = true)]
        public string NotesWindowsPassword { get; set; }

        /// <summary>
        /// This is the only enum setting with an initialiser; the other enum properties start at
        /// their zero value until they are assigned.
        /// </summary>
        [NotesSetting]
        public LogonType NotesLogonType { get; set; } = LogonType.Interactive;

        [NotesSetting]
        public ArchiveMigration NotesArchiveMigration { get; set; }

        [NotesSetting]
        public List<NameValueStringPair> NotesServerToIPMapping { get; set; } = new List<NameValueStringPair>();

        [NotesSetting]
        public NotesNameResolution NotesNameResolutionAppointments { get; set; }

        [NotesSetting]
        public NotesNameResolution NotesNameResolutionContacts { get; set; }

        [NotesSetting]
        public NotesSentItemsDestination NotesSentItemsDestination { get; set; }

        [NotesSetting]
        public string NotesDomainReplacement { get; set; }

        [NotesSetting]
        public bool NotesIgnoreResourceAppointmentsWithoutConfig { get; set; }

        [NotesSetting]
        public bool NotesRemoveXHeaders { get; set; }

        [NotesSetting]
        public bool NotesConvertToMime { get; set; }

        [NotesSetting]
        public AddressBookMigration NotesAddressBookMigration { get; set; }

        [NotesSetting]
        public string NotesPeopleView { get; set; }

        [NotesSetting]
        public string NotesGroupsView { get; set; }

        [NotesSetting]
        public bool NotesExportAllGroupMembers { get; set; }

        #endregion

        #region GroupWise

        [GroupWiseSetting]
        public string GroupWiseServerAddress { get; set; }

        /// <summary>
        /// Ports start at 0 and nothing here supplies a default port, so an unset port stays 0.
        /// </summary>
        [GroupWiseSetting]
        public int GroupWiseServerPort { get; set; }

        [GroupWiseSetting]
        public int GroupWiseAdminPort { get; set; }

        [GroupWiseSetting]
        public string GroupWiseDomain { get; set; }

        [GroupWiseSetting]
        public string GroupWiseTreeName { get; set; }

        [GroupWiseSetting]
        public string GroupwiseAdminDomainPath { get; set; }

        [GroupWiseSetting]
        public string GroupwiseUserName { get; set; }

        [GroupWiseSetting(Encrypt = true, Sanitize = true)]
        public string GroupwisePassword { get; set; }

        [GroupWiseSetting]
        public string GroupWiseTrustedAppName { get; set; }

        [GroupWiseSetting(Encrypt = true, Sanitize = true)]
        public string GroupWiseTrustedAppKey { get; set; }

        [GroupWiseSetting]
        public bool GroupWiseUsersFromSystemAddressBook { get; set; }

        [GroupWiseSetting]
        public LanguagePreference GroupWiseFieldsLanguagePreference { get; set; }

        /// <summary>
        /// Although it has no GroupWise prefix, this property and ArchiveMigration are tagged
        /// GroupWiseSetting. Notes keeps its own NotesAddressBookMigration and
        /// NotesArchiveMigration, so the two platforms' choices are stored apart.
        /// </summary>
        [GroupWiseSetting]
        public AddressBookMigration AddressBookMigration { get; set; }

        [GroupWiseSetting]
        public ArchiveMigration ArchiveMigration { get; set; }

        [GroupWiseSetting]
        public GroupWiseArchiveNaming GroupWiseArchiveNaming { get; set; }

        [GroupWiseSetting]
        public string GroupWiseArchiveName { get; set; }

        [GroupWiseSetting]
        public MessageExportMethod AlternateMessageExport { get; set; }

        [GroupWiseSetting]
        public bool GroupWiseMaintainCabinetNameInFolderHierarchy { get; set; }

        [GroupWiseSetting]
        public bool GroupWiseUseMailExpandedRecipients { get; set; }

        [GroupWiseSetting]
        public bool GroupWiseMessageNotes { get; set; }

        [GroupWiseSetting]
        public bool GroupWiseSignature { get; set; }

        [GroupWiseSetting]
        public bool GroupWiseServerMimeGeneration { get; set; }

        [GroupWiseSetting]
        public bool GroupWiseDelegateUsers { get; set; }

        [GroupWiseSetting]
        public bool GroupWiseFilters { get; set; }

        [GroupWiseSetting]
        public bool GroupWiseMigrateAppointmentAttachments { get; set; }

        /// <summary>
        /// Held as a long, so sizes above int's 2,147,483,647 fit; the code states no unit.
        /// </summary>
        [GroupWiseSetting]
        public long GroupWiseMaxOverallAttachmentSize { get; set; }

        [GroupWiseSetting]
        public bool MigrateSharedCalendars { get; set; }

        [GroupWiseSetting]
        public bool MigrateSharedContacts { get; set; }

        /// <summary>
        /// Each platform has its own group-member flag (NotesExportAllGroupMembers,
        /// ScalixExportAllGroupMembers and this one), so setting one leaves the others unchanged.
        /// </summary>
        [GroupWiseSetting]
        public bool ExportAllGroupMembers { get; set; }

        [GroupWiseSetting]
        public bool PlainTextOnly { get; set; }

        [GroupWiseSetting]
        public List<string> ExcludedSyncAddresses { get; set; } = new List<string>();

        [GroupWiseSetting]
        public List<string> ExcludedFrequentContactAddresses { get; set; } = new List<string>();

        #endregion

        #region Scalix

        [ScalixSetting]
        public string ScalixServerAddress { get; set; }

        [ScalixSetting]
        public int ScalixServerPort { get; set; }

        [ScalixSetting]
        public ConnectionProtocol ScalixConnectionProtocol { get; set; }

        /// <summary>
        /// A single string rather than a list; nothing here splits it into separate names.
        /// </summary>
        [ScalixSetting]
        public string ScalixServerNames { get; set; }

        [ScalixSetting]
        public string ScalixUsername { get; set; }

        [ScalixSetting(Encrypt = true, Sanitize = true)]
        public string ScalixPassword { get; set; }

        [ScalixSetting]
        public string ScalixTestUsername { get; set; }

        [ScalixSetting]
        public bool ScalixExportAllGroupMembers { get; set; }

        [ScalixSetting]
        public bool TraceScalixFolderRequests { get; set; }

        #endregion

        #region Oracle Communications

        [OracleCommunicationsSetting]
        public string OracleCommunicationsContactsRestEndpoint { get; set; }

        /// <summary>
        /// Starts at 0 like the ports, and no minimum is enforced here.
        /// </summary>
        [OracleCommunicationsSetting]
        public int OracleCommunicationsContactsBatchSize { get; set; }

        [OracleCommunicationsSetting]
        public string OracleCommunicationsContactsUsername { get; set; }

        [OracleCommunicationsSetting(Encrypt = true, Sanitize = true)]
        public string OracleCommunicationsContactsPassword { get; set; }

        [OracleCommunicationsSetting]
        public string OracleCommunicationsCalendarEndpoint { get; set; }

        [OracleCommunicationsSetting]
        public string OracleCommunicationsCalendarUsername { get; set; }

        [OracleCommunicationsSetting(Encrypt = true, Sanitize = true)]
        public string OracleCommunicationsCalendarPassword { get; set; }

        [OracleCommunicationsSetting]
        public List<string> OracleCommunicationsCalendarExclusions { get; set; } = new List<string>();

        [OracleCommunicationsSetting]
        public string OracleCommunicationsTestName { get; set; }

        #endregion

        #region Box

        [BoxExportSetting]
        public bool UseJWTAuthentication { get; set; }

        [BoxExportSetting]
        public string BoxClientIdExport { get; set; }

        /// <summary>
        /// Of the Box settings, only the client secret and the authorisation code set Encrypt and
        /// Sanitize; the client id and redirect URI stay plain.
        /// </summary>
        [BoxExportSetting(Encrypt = true, Sanitize = true)]
        public string BoxClientSecretExport { get; set; }

        [BoxExportSetting]
        public string BoxRedirectUriExport { get; set; }

        [BoxExportSetting(Encrypt = true, Sanitize = true)]
        public string BoxAuthorisationCodeExport { get; set; }

        #endregion

        #region Other settings the migration reads

        [GlobalSetting]
        public string SubscriberDomain { get; set; }

        [GlobalSetting]
        public bool SendApiStats { get; set; }

        [GlobalSetting]
        public bool EncryptSecureData { get; set; }

        [GlobalSetting]
        public string DefaultAdministratorUserAddress { get; set; }

        [FileSystemSetting]
        public List<string> AccessControlEntriesGroupsToLookup { get; set; } = new List<string>();

        [FileSystemSetting]
        public bool UPNDiscovery { get; set; }

        /// <summary>
        /// Held as text; nothing here parses it into a date, so its format is not checked by these
        /// properties.
        /// </summary>
        [SharePointOnPremiseExportSetting]
        public string CutoverExportDate { get; set; }

        /// <summary>
        /// The address book name that contacts from cloud storage are put in.
        /// </summary>
        public string CloudStorageShortName { get; set; }

        /// <summary>
        /// What joins an item id and a user id in the ids of cloud storage items.
        /// </summary>
        public string IdSeparator { get; set; } = "_";

        /// <summary>
        /// The source platform under the name the licence check reads it by.
        /// </summary>
        public MigrationPlatformExport MigrationPlatformExport => MigrationPlatform;

        /// <summary>
        /// How many users the migration process has handled so far; it is not saved.
        /// </summary>
        public int UserProcessedCount { get; set; }

        /// <summary>
        /// Returns whatever IsExchangeWsImport returns, with no test of its own, so the two always
        /// agree.
        /// </summary>
        public bool IsExchangeImport()
        {
            return IsExchangeWsImport();
        }

        /// <summary>
        /// Lets code that holds only the configuration write trace messages without a logger of its
        /// own.
        /// </summary>
        public void LogTrace(string message)
        {
            // Hands the message unchanged to the class's _logger field, with no formatting or
            // level check here.
            _logger.Trace(message);
        }

        #endregion
    }
}
