using MelveVia.Migrate.Migration.Core.Attributes;
using System.ComponentModel;
using System;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Using this delegate, event subscribers can receive event notifications for the MigrationPlatformExport enum type.
/// </summary>
public delegate void MethodInvokerMigrationPlatformExport(MigrationPlatformExport exportPlatform);

/// <summary>
/// Using this delegate, event subscribers can receive event notifications for the MigrationPlatformImport enum type.
/// </summary>
public delegate void MethodInvokerMigrationPlatformImport(MigrationPlatformImport importPlatform);

/// <summary>
/// Description texts are the labels shown for each option.
/// </summary>
public enum ImapAuthentication
{
    [Description("Admin Credentials")]
    AdminCredentials,

    [Description("User Credentials")]
    UserCredentials,

    [Description("Proxy Auth")]
    ProxyAuth,

    // Values that callers name and that had no member of their own.
    E_OAuth = 3,
    GssApi = 4,

    // Other spellings that callers use for the values above.
    LoginUser = UserCredentials,
    E_Basic = UserCredentials,
    Plain = UserCredentials,
    LoginMaster = AdminCredentials,
    LoginImpersonate = ProxyAuth,
}

/// <summary>
/// None means the folder is not special; All appears to stand for a combined view rather than a
/// single folder.
/// </summary>
public enum ImapSpecialFolderType
{
    None,
    Inbox,
    SentItems,
    Drafts,
    Junk,
    Deleted,
    Archive,
    Flagged,
    All,

    // Other spellings that callers use for the values above.
    Sent = SentItems,
    Trash = Deleted,
}

/// <summary>
/// None comes last, so its numeric value is 3 and not 0.
/// </summary>
public enum Importance
{
    Low,
    Normal,
    High,
    None
}

public enum LanguagePreference
{
    English,
    German,
    Swedish,
    Finnish,
    Custom1,

    // Values that callers name and that had no member of their own.
    English_LDAP,
}

public enum LicenseState
{
    Demo,
    Valid,
    Expired,
    InvalidVersion,
    InvalidPlatform,
    InvalidDomain,

    // Other spellings that callers use for the values above.
    VALID = Valid,
    LICENSE_EXPIRED = Expired,
    UNLICENSED_PLATFORM = InvalidPlatform,
}

/// <summary>
/// The explicit values 2 and 3 are kept, so do not renumber them.
/// </summary>
public enum LogonType
{
    [Description("Interactive")]
    Interactive = 2,

    [Description("Network")]
    Network = 3
}

public enum MailFlagStatus
{
    None,
    Complete,
    Marked,

    // Other spellings that callers use for the values above.
    Flag = Marked,
    Flagged = Marked,
    FollowUp = Marked,
    MarkedAsComplete = Complete,
    NoFlag = None,
}

public enum MailProcessingMode
{
    Mail,
    Chat,

    // Values that callers name and that had no member of their own.
    None = 2,
    Export = 3,
    GatherMailMetadata = 4,

    // Other spellings that callers use for the values above.
    Email = Mail,
}

/// <summary>
/// Values are explicit and may be stored, so add new filters at the end and never renumber.
/// </summary>
public enum MigrationFolders
{
    [Description("All Folders")]
    All = 0,

    [Description("Specified Only")]
    SpecifiedOnly = 1,

    [Description("Inbox")]
    InboxOnly = 2,

    [Description("All except Inbox")]
    NoInbox = 3,

    [Description("Sent Items")]
    SentOnly = 4,

    [Description("All except Sent Items")]
    NoSent = 5,

    [Description("Inbox and Sent Items")]
    InboxAndSent = 6,

    /// <summary>
    /// The trailing space in this Description is part of the text shown.
    /// </summary>
    [Description("All except Inbox and Sent Items ")]
    NoInboxAndSent = 7,

    [Description("All except Deleted Items")]
    NoDeleted = 8,

    // Other spellings that callers use for the values above.
    AllFolders = All,
    None = All,
    Default = All,
    OnlyInboxFolder = SpecifiedOnly,
    ExcludeSent = SpecifiedOnly,
    IncludeFolders = SpecifiedOnly,
    AllInboxFolders = InboxOnly,
    UserMailsReceived = InboxOnly,
    OnlyInboxFolders = NoInbox,
    SentItems = NoInbox,
    FoldersSent = NoInbox,
    AllSentitemFolders = SentOnly,
    SentItemsOnly = SentOnly,
    UserMailsSent = SentOnly,
    OnlySentitemFolders = NoSent,
    InboxAndSentItemsKeepTrash = NoSent,
    FoldersReceived = NoSent,
    TopLevelInboxandSentFolders = InboxAndSent,
    InboxAndSentItemsOnly = InboxAndSent,
    FoldersMailsSent = InboxAndSent,
    OnlyInboxandSentFolders = NoInboxAndSent,
    InboxAndSentItems = NoInboxAndSent,
    FoldersSentReceived = NoInboxAndSent,
    ExceptDeleteditemsFolders = NoDeleted,
    SentItemsKeepTrash = NoDeleted,
    ExcludeTrash = NoDeleted,
}

public enum MigrationMethod
{
    [Description("Staged Migration (Using Database)")]
    Staged,

    /// <summary>
    /// The name PassThrough is shown as "Immediate".
    /// </summary>
    [Description("Immediate")]
    PassThrough,

    // Values that callers name and that had no member of their own.
    Hybrid = 2,
}

public enum MigrationPhase
{
    [Description(nameof(Test))]
    Test,

    [Description(nameof(Bulk))]
    Bulk,

    [Description(nameof(Delta))]
    Delta,

    [Description(nameof(Troubleshooting))]
    Troubleshooting,

    // Values that callers name and that had no member of their own.
    Foundation = 4,
}

/// <summary>
/// The attribute marks 1, GoogleAppsMigration, as the default; a default enum variable is 0,
/// Unknown, which names no platform.
/// </summary>
[DefaultValue(1)]
public enum MigrationPlatformExport
{
    [Description("Google Workspace")]
    [PlatformGroup(name: "Google Workspace", category: "Cloud Platforms", detailsAttributeId: "connDetailsGoogleApps")]
    [PlatformIcon(iconString: "/Content/icons/gmail-hi.png")]
    GoogleAppsMigration = 1,

    /// <summary>
    /// Obsolete members keep their numbers so stored values still map to the same platform; they
    /// are hidden from selection lists.
    /// </summary>
    [Browsable(false)]
    [Obsolete]
    LotusNotes = 2,

    [Browsable(false)]
    [Obsolete]
    GroupWise65 = 3,

    [Browsable(false)]
    [Obsolete]
    GroupWise70 = 4,

    [Browsable(false)]
    [Obsolete]
    GroupWise80 = 5,

    [Browsable(false)]
    [Obsolete]
    GroupWise2014 = 6,

    [Description("PST Archive")]
    [PlatformGroup(name: "PST Archive", category: "Archives", detailsAttributeId: "connDetailsPstArchive")]
    [PlatformIcon(iconString: "/Content/icons/pst-hi.png")]
    Pst = 7,

    /// <summary>
    /// This entry holds the Exchange group for the whole version family; sortids list the other
    /// versions that appear under it.
    /// </summary>
    [Description("Microsoft Exchange 2000/2003 Pre SP1")]
    [Browsable(false)]
    [PlatformGroup(name: "Microsoft Exchange", category: "Legacy Platforms", detailsAttributeId: "connDetailsExchange", sortids:[(int) Exchange2003,(int) Exchange2007,(int)Exchange2010,(int) Exchange2013,(int) Exchange2016,(int)Exchange2019])]
    [PlatformIcon(iconString: "/Content/icons/exchange-hi.png")]
    Exchange2000 = 8,

    [Description("Microsoft Exchange 2003 SP1+")]
    [Browsable(false)]
    [PlatformIcon(iconString: "/Content/icons/exchange-hi.png")]
    Exchange2003 = 9,

    [Description("Microsoft Exchange 2007 SP1+/BPOS")]
    [PlatformIcon(iconString: "/Content/icons/exchange-hi.png")]
    Exchange2007 = 10,

    [Description("Microsoft Exchange 2010 SP2+")]
    [PlatformIcon(iconString: "/Content/icons/exchange-hi.png")]
    Exchange2010 = 11,

    [Description("Microsoft Exchange 2013")]
    [PlatformIcon(iconString: "/Content/icons/exchange-hi.png")]
    Exchange2013 = 12,

    [Description("Microsoft Exchange 2016")]
    [PlatformIcon(iconString: "/Content/icons/exchange-hi.png")]
    Exchange2016 = 13,

    [Description("Microsoft Exchange 2019 or Higher")]
    [PlatformIcon(iconString: "/Content/icons/exchange-hi.png")]
    Exchange2019 = 14,

    [Description("Microsoft 365 Online Archive")]
    [PlatformGroup(name: "Microsoft 365 Online Archive", category: "Archives", detailsAttributeId: "connDetailsOffice")]
    [PlatformIcon(iconString: "/Content/icons/365archive-hi.png")]
    ExchangeOnlineArchive = 15,

    [Description("Microsoft 365")]
    [PlatformGroup(name: "Microsoft 365", category: "Cloud Platforms", detailsAttributeId: "connDetailsOffice")]
    [PlatformIcon(iconString: "/Content/icons/office365-hi.png")]
    Office365 = 16,

    [Browsable(false)]
    [Obsolete]
    [Description("Scalix 11.0+")]
    [PlatformGroup(name: "Scalix", category: "Legacy Platforms", detailsAttributeId: "connDetailsScalix")]
    [PlatformIcon(iconString: "/Content/icons/scalix-hi.png")]
    Scalix = 17,

    [Description("Generic IMAP")]
    [PlatformGroup(name: "IMAP", category: "Legacy Platforms", detailsAttributeId: "connDetailsImap")]
    [PlatformIcon(iconString: "/Content/icons/imap-hi.png")]
    Imap = 18,

    [Description("Zimbra")]
    [PlatformGroup(name: "Zimbra", category: "Legacy Platforms", detailsAttributeId: "connDetailsZimbra")]
    [PlatformIcon(iconString: "/Content/icons/zimbra-hi.png")]
    Zimbra = 19,

    [Description("File System")]
    [PlatformGroup(name: "File System", category: "File Platforms", detailsAttributeId: "connDetailsFileSystem")]
    [PlatformIcon(iconString: "/Content/icons/filesystem-hi.png")]
    FileSystem = 20,

    [Description("Box")]
    [PlatformGroup(name: "Box", category: "File Platforms", detailsAttributeId: "connDetailsBox")]
    [PlatformIcon(iconString: "/Content/icons/box-hi.png")]
    Box = 21,

    [Description("Dropbox")]
    [PlatformGroup(name: "Dropbox", category: "File Platforms", detailsAttributeId: "connDetailsDropbox")]
    [PlatformIcon(iconString: "/Content/icons/dropbox-hi.png")]
    Dropbox = 22,

    [Description("Mail Archive")]
    [PlatformGroup(name: "Mail Archive", category: "Archives", detailsAttributeId: "connDetailsMailArchive")]
    [PlatformIcon(iconString: "/Content/icons/mbox-hi.png")]
    MailArchive = 23,

    [Browsable(false)]
    [Obsolete]
    SharePoint2007 = 24,

    [Browsable(false)]
    [Obsolete]
    SharePoint2010 = 25,

    /// <summary>
    /// SharePoint 2016 and 2019 appear under this group by way of sortids, which is why they have
    /// no PlatformGroup of their own.
    /// </summary>
    [Description("SharePoint 2013")]
    [PlatformGroup(name: "SharePoint", category: "File Platforms", detailsAttributeId: "connDetailsSharePoint", sortids: [(int)SharePoint2016,(int)SharePoint2019])]
    [PlatformIcon(iconString: "/Content/icons/sharepoint-hi.png")]
    SharePoint2013 = 26,

    [Description("SharePoint 2016")]
    [PlatformIcon(iconString: "/Content/icons/sharepoint-hi.png")]
    SharePoint2016 = 27,

    [Browsable(false)]
    [Obsolete]
    ConsumerGmail = 28,

    [Description("Hosted Exchange")]
    [PlatformGroup(name: "Hosted Microsoft Exchange", category: "Cloud Platforms", detailsAttributeId: "connDetailsHostedExchange")]
    [PlatformIcon(iconString: "/Content/icons/hosted-exchange-hi.png")]
    HostedExchange = 29,

    [Browsable(false)]
    [Obsolete]
    ConsumerOutlook = 30,

    [Browsable(false)]
    [Obsolete]
    ConsumerYahoo = 31,

    [Description("Google Vault")]
    [PlatformGroup(name:"Google Vault", category: "Archives", detailsAttributeId:"connDetailsGoogleVault")]
    [PlatformIcon(iconString: "/Content/icons/vault-hi.png")]
    GoogleVault = 32,

    [Description("Azure Storage")]
    [PlatformGroup(name: "Azure Storage", category: "Archives", detailsAttributeId: "connDetailsAzureStorage")]
    [PlatformIcon(iconString: "/Content/icons/azurestorage-hi.png")]
    AzureStorage = 33,

    [Description("Google Cloud Storage")]
    [PlatformGroup(name: "Google Cloud Storage", category: "Archives", detailsAttributeId: "connDetailsGoogleCloudStorage")]
    [PlatformIcon(iconString: "/Content/icons/googlecloudstorage-hi.png")]
    GoogleCloudStorage = 34,

    [Browsable(false)]
    [Obsolete]
    [Description("Oracle Communications")]
    [PlatformGroup(name: "Oracle Communications", category: "Legacy Platforms", detailsAttributeId: "connDetailsOracleCommunications")]
    [PlatformIcon(iconString: "/Content/icons/oracleCommunications-hi.png")]
    OracleCommunications = 35,

    [Browsable(false)]
    [Obsolete]
    GroupWiseSystemAddressBook = 36,

    [Description("Google Takeout")]
    [PlatformGroup(name: "Google Takeout", category: "Archives", detailsAttributeId: "connDetailsGoogleTakeout")]
    [PlatformIcon(iconString: "/Content/icons/googletakeout-hi.png")]
    GoogleTakeout = 37,

    /// <summary>
    /// Backup targets are hidden and have no icon or group, so they are not offered as a source.
    /// </summary>
    [Description("Backup GCS")]
    [Browsable(false)]
    BackupGoogleCloudStorage = 38,

    [Description("Amazon S3")]
    [PlatformGroup(name: "Amazon S3", category: "Archives", detailsAttributeId: "connDetailsAmazonStorage")]
    [PlatformIcon(iconString: "/Content/icons/amazonstorage-hi.png")]
    AmazonStorage = 39,

    [Description("Backup Amazon Storage")]
    [Browsable(false)]
    BackupAmazonStorage = 40,

    [Description("SharePoint 2019")]
    [PlatformIcon(iconString: "/Content/icons/sharepoint-hi.png")]
    SharePoint2019 = 41,

    /// <summary>
    /// The value 999 sits far from the real platforms, so it cannot clash with new entries.
    /// </summary>
    [Description("Test Platform")]
    [PlatformGroup(name: "Test", category: "Test Platforms", detailsAttributeId: "connDetailsDummyPlatform")]
    [PlatformIcon(iconString: "/Content/icons/dummyplatform-hi.png")]
    DummyPlatform = 999,

    // Values that callers name and that had no member of their own.
    Unknown = 0,
    OneDrive = 42,
    SharePointOnline = 43,
    GoogleSharedDrive = 44,
    GoogleTeamDrives = 45,
    MicrosoftTeams = 46,
    O365Group = 47,
    Office365Hybrid = 48,
    ExchangeOnline = 49,
    LiveExchange = 50,
    EwsExchange = 51,
    ExchangeEWS = 52,
    ExchangeMaasDoc = 53,
    ExchangeOnPremisePsh = 54,
    DemoToOffice365 = 55,
    ExportExchangePST = 56,
    PublicFolders2013 = 57,
    PublicFolders365 = 58,
    GroupWise = 59,
    GroupwisePublicFolders = 60,
    GroupwiseResources = 61,
    ICloud = 62,
    GoogleCloudCsv = 63,
    GoogleGmailBackup = 64,
    GoogleGmailToExchange = 65,
    ContactsGoogle = 66,
    TasksGoogle = 67,
    CalendarGoogle = 68,
    ConstantContactContacts = 69,
    ConstantContactActivities = 70,
    DiscoSharePoint = 71,
    HistorySharePoint = 72,
    Refresh = 73,
    Life = 74,
    SharePointExternal = 75,
    SharePointNoPackage = 76,
    SharePointFromXml = 77,
    SharePointListToSharePointList = 78,
    SharePointSubsiteToSharePointSubsite = 79,
    SharePointOnlineCsomToSharePointCsom = 80,
    SharePointOnlineCsomToAzure = 81,
    SharePointOnlineRestToSharePointCsom = 82,
    SharepointOnlineSharepointOnline = 83,
    SharepointDocuments = 84,
    SharepointMetadata = 85,
    SharepointOnlineRoleAssignments = 86,
    SharePointToIEW = 87,
    SharePointToSeamless = 88,
    SPAgenticAI = 89,
    WorksiteToDrive = 90,
    OneNote = 91,
    Files = 92,
    Export = 93,
    Dummy2 = 94,
    SkypeUcwa = 95,
    ImapSourcePot = 96,
    A1 = 97,
    Common = 98,
    DataHosting = 99,
    NoFolder = 100,
    Kerio = 101,
    Kerio8 = 102,
    KerioV6 = 103,
    KerioV7 = 104,
    MailenableEnterprise = 105,
    MdaemonPro13 = 106,
    MdaemonPro14 = 107,
    MdaemonPro15 = 108,
    MdaemonPro161 = 109,
    MdaemonPro162 = 110,
    Protinus = 111,
    VCloudRecall = 112,

    // Other spellings that callers use for the values above.
    None = Unknown,
    UNKNOWN = Unknown,
    Google = GoogleAppsMigration,
    GoogleApps = GoogleAppsMigration,
    GoogleV1 = GoogleAppsMigration,
    GoogleWorkspace = GoogleAppsMigration,
    GoogleWorkSpace = GoogleAppsMigration,
    Gsuite = GoogleAppsMigration,
    GMail = GoogleAppsMigration,
    GoogleDrive = GoogleAppsMigration,
    GoogleDriveLibrary = GoogleAppsMigration,
    Gmail = GoogleVault,
    GoogleVaultExport = GoogleVault,
    GoogleVaultV1 = GoogleVault,
    PST = Pst,
    PstV1 = Pst,
    GroupWise2012 = GroupWise2014,
    Groupwise6x = GroupWise65,
    GWiseMESGRPC = GroupWise2014,
    MS2010 = Exchange2010,
    MS2013 = Exchange2013,
    ExchangeWS2007 = Exchange2007,
    Ews = Office365,
    Exchange365 = Office365,
    ExchangeWSO365 = Office365,
    O365 = Office365,
    m365 = Office365,
    MsGraph = Office365,
    IMAP = Imap,
    ImapImport = Imap,
    ImapV1 = Imap,
    ZimbraImport = Zimbra,
    ZimbraV1 = Zimbra,
    DiskImport = FileSystem,
    LocalV1 = FileSystem,
    BoxImport = Box,
    BoxStorage = Box,
    BoxV1 = Box,
    DropBox = Dropbox,
    DropboxImport = Dropbox,
    DropboxStorage = Dropbox,
    DropboxV1 = Dropbox,
    DropboxPersonal = Dropbox,
    LegacyFileArchiveExport = MailArchive,
    MailArchiveV1 = MailArchive,
    Mbox = MailArchive,
    SharePoint = SharePoint2013,
    Sharepoint = SharePoint2013,
    SharePointExport = SharePoint2013,
    SharePointOnPrem = SharePoint2013,
    SharePoint2013OnPremise = SharePoint2013,
    SharePointV1 = SharePoint2016,
    SharePoint2016OnPremise = SharePoint2016,
    SharePointV2 = SharePoint2019,
    SharePoint2019OnPremise = SharePoint2019,
    AzureStorageExport = AzureStorage,
    AzureV1 = AzureStorage,
    GoogleCloud = GoogleCloudStorage,
    GoogleCloudStorageExport = GoogleCloudStorage,
    GoogleCloudPlatformV1 = GoogleCloudStorage,
    GoogleTakeoutExport = GoogleTakeout,
    GoogleTakeoutV1 = GoogleTakeout,
    GoogleCloudStorageArchive = GoogleTakeout,
    GoogleStorageBackupExport = BackupGoogleCloudStorage,
    GoogleCloudStorageBackup = BackupGoogleCloudStorage,
    AmazonS3 = AmazonStorage,
    AmazonStorageExport = AmazonStorage,
    AmazonV1 = AmazonStorage,
    AmazonStorageBackupExport = BackupAmazonStorage,
    Dummy = DummyPlatform,
    DummyArchiveExport = DummyPlatform,
    DummyWebApi = DummyPlatform,
    OneDriveExport = OneDrive,
    OneDriveAccounts = OneDrive,
    O365OneDrive = OneDrive,
    O365_ONEDRIVE = OneDrive,
    SharepointOnline = SharePointOnline,
    GoogleDriveSharedDrives = GoogleSharedDrive,
}

/// <summary>
/// None is the default value 0 and means there is no failure.
/// </summary>
public enum MigrationFailureReason
{
    None,
    Unknown,
    Unlicensed,
    VaultNotInstalled
}

/// <summary>
/// Defines mailbox message types.
/// </summary>
public enum MessageType
{
    /// <summary>
    /// Email message.
    /// </summary>
    Mail = 0,

    /// <summary>
    /// Appointment. An appointment has a date, time, 
    /// and location, and may have attendees. Example
    /// appointments include meetings and conference calls.
    /// </summary>
    Appointment = 1,

    /// <summary>
    /// Contact.
    /// </summary>
    Contact = 2,

    /// <summary>
    /// Group.
    /// </summary>
    Group = 3,

    /// <summary>
    /// Information buffer. This type is used for other types of mailbox items that are 
    /// generation and storage mechanisms for transient information.
    /// </summary>
    Other = 4,

    /// <summary>
    /// Container for mailbox messages or other folders.
    /// </summary>
    Folder = 5,

    /// <summary>
    /// Task. A task is an object that contains a series of steps or procedures 
    /// that a user wants to follow to reach a goal. It can be assigned, recur, 
    /// or be broken down into subtasks. Collectively, these properties allow the 
    /// user or the system to track the progress of a task.
    /// </summary>
    Task = 6,


    /// <summary>
    /// Document
    /// </summary>
    Document = 7,

    /// <summary>
    /// Note.
    /// </summary>
    Note = 8,

    /// <summary>
    /// Group Member.
    /// </summary>
    GroupMember = 9,

    /// <summary>
    /// Chat Message.
    /// </summary>
    ChatMessage = 10,

    /// <summary>
    /// Team Plan.
    /// </summary>
    TeamPlan = 11,

    /// <summary>
    /// Mail rule.
    /// </summary>
    MailRule = 12,

    /// <summary>
    /// Channel Tab.
    /// </summary>
    ChannelTab = 13,

    /// <summary>
    /// Private chat rehydration message.
    /// </summary>
    PrivateChatRehydrationMessage = 14,


    /// <summary>
    /// Site Metadata.
    /// </summary>
    SiteMetadata = 15,

    /// <summary>
    /// Google Space.
    /// </summary>
    GoogleSpace = 16,

    /// <summary>
    /// Calendar.
    /// </summary>
    Calendar = 17,

    /// <summary>
    /// Document folder.
    /// </summary>
    DocumentFolder = 18,

    /// <summary>
    /// Google Chat Attachments.
    /// </summary>
    GoogleChatAttachment = 19,

    /// <summary>
    /// Link Parser.
    /// </summary>
    LinkParser = 20,

    // Values that callers name and that had no member of their own.
    Unknown = 21,
    Item = 22,
    Alias = 23,
    AppointmentAttachment = 24,
    DocumentPermission = 25,
    InternalDocumentVersion = 26,
    GoogleSiteListItemVersion = 27,
    GoogleSharedDriveMember = 28,
    SharedDrive = 29,
    OrphanedDocuments = 30,
    // The Vault Drive steps' names for the document folders and documents they hand on.
    ProvisionUserOneDriveFolders = DocumentFolder,
    ProvisionUserOneDrivePermissions = Document,
    SiteLibrary = 33,
    SitesList = 34,
    StorageProperty = 35,
    TeamMessageEmail = 36,
    TeamPrivateChat = 37,
    Vault = Document,
    eSigned = 39,
    ExportItem = 40,
    ExportItemFailed = 41,
    Exchange = 42,
    SharePoint = 43,
    Error = 44,
    Information = 45,
    Updated = 46,
    Ok = 47,
    Removing = 48,
    Warning = 49,
    Failed = 50,

    // Other spellings that callers use for the values above.
    Email = Mail,
    eMail = Mail,
    MAIL = Mail,
    Gmail = Mail,
    MailItem = Mail,
    MailMessage = Mail,
    MailBox = Mail,
    Message = Mail,
    MimeMessage = Mail,
    CALENDAR = Calendar,
    CalendarContainer = Calendar,
    CONTACT = Contact,
    Address = Contact,
    ContactGroup = Group,
    DistributionList = Group,
    GROUP_MEMBER_MIGRATION = GroupMember,
    TASK = Task,
    Tasks = Task,
    TaskRequest = Task,
    ToDoItem = Task,
    DOCUMENT = Document,
    Drive = Document,
    DriveFiles = Document,
    File = Document,
    GoogleDrive = Document,
    GoogleUserDrive = Document,
    InternalDocument = Document,
    DocumentToProcess = Document,
    ProcessDocument = Document,
    ExportDocument = Document,
    UserDocument = Document,
    OneDrive = Document,
    PersonalFolderDocument = Document,
    ImportExportFile = Document,
    Attachment = Document,
    Found = Document,
    FoundTop = Document,
    DOCUMENT_FOLDER = DocumentFolder,
    DriveFolders = DocumentFolder,
    DriveItems = DocumentFolder,
    Files = DocumentFolder,
    FolderImport = DocumentFolder,
    FolderDocument = DocumentFolder,
    ExportDocumentFolder = DocumentFolder,
    FileSystemFolder = DocumentFolder,
    GoogleUserDriveFolders = DocumentFolder,
    InternalFolder = DocumentFolder,
    OneDriveFolder = DocumentFolder,
    Notes = Note,
    InternalNote = Note,
    StickyNote = Note,
    Chat = ChatMessage,
    GoogleChat = ChatMessage,
    TeamMessage = ChatMessage,
    ChatAttachments = GoogleChatAttachment,
    TeamPlanner = TeamPlan,
    MailboxRule = MailRule,
    MailboxRules = MailRule,
    UserRules = MailRule,
    TeamChannelTab = ChannelTab,
    Rehydration = PrivateChatRehydrationMessage,
    Space = GoogleSpace,
    Channel = GoogleSpace,
    DirectMessageSpace = GoogleSpace,
    DriveLink = LinkParser,
    Undefined = Unknown,
}
