// Stand-in for the GroupWise client's COM interop (Interop.GroupwareTypeLibrary, not served): the types and members
// that 013's GroupWise exporters call. GroupWise is a server with a Windows client that can't run here, so this is a
// plain stand-in: the object API is declared as the callers use it, and creating the application object (the start
// of every session) fails as on a machine without the GroupWise client.

namespace Interop.GroupwareTypeLibrary;

public partial class Application3Class : Application3
{
    /// <summary>
    /// Each member of this stub class throws the class-not-registered COMException from
    /// GroupWiseClient.NotAvailable, whereas the interop's Application3Class calls into the
    /// GroupWise client. None of them can be reached anyway, since the constructor already throws
    /// that same exception.
    /// </summary>
    public object MultiLogin(string userName, string commandLine, object password, dynamic arg3, object arg4) => throw GroupWiseClient.NotAvailable();

    public bool MultiLoginAddressBookSupport { get => throw GroupWiseClient.NotAvailable(); set => throw GroupWiseClient.NotAvailable(); }

    public void Quit() => throw GroupWiseClient.NotAvailable();

    public void SetTrustedApplicationCredentials(string trustedAppName, string trustedAppKey) => throw GroupWiseClient.NotAvailable();
}

public partial interface Application3
{
    object MultiLogin(string userName, string commandLine, object password, dynamic arg3, object arg4);

    bool MultiLoginAddressBookSupport { get; set; }

    void Quit();

    void SetTrustedApplicationCredentials(string trustedAppName, string trustedAppKey);
}

public partial interface Account8
{
    AccountRightsCollection AccountRights { get; }

    dynamic AllFolders { get; }

    bool Archived { get; }

    object GetArchiveAccount(string archivePath);

    AddressBook GetSystemAddressBook(bool arg0);

    dynamic MailBox { get; }

    bool Proxied { get; }

    dynamic SignatureDisplayFlag { get; }

    Signatures Signatures { get; }

    string get_AccountProperty(dynamic arg0);
}

public partial interface Account9
{
    dynamic MailBox { get; }

    Rules Rules { get; }
}

public partial interface DIGWAccount8
{
    object AddressBooks { get; }

    Folders AllFolders { get; }

    dynamic Archived { get; }

    object Calendar { get; }

    object Checklist { get; }

    object GetArchiveAccount(string arg0);

    dynamic MailBox { get; }

    object SentItems { get; }

    AddressBook SystemAddressBook { get; }

    Trash Trash { get; }
}

public partial interface Folder
{
    dynamic FolderID { get; }

    dynamic ObjType { get; }
}

public partial interface Folder6
{
    Folders AllFolders { get; }

    MessageList FindMessages(string filterString);

    string FolderID { get; }

    FolderRightsCollection FolderRights { get; }

    QuickMessages GetQuickMessagesCollection(dynamic emailFromDate, dynamic arg1);

    string Name { get; }

    FolderTypeConstants ObjType { get; }

    dynamic ParentFolder { get; }

    SharedFolderConstants Shared { get; }
}

public partial interface DIGWFolder
{
    Folders AllFolders { get; }

    string Name { get; }
}

public partial interface DIGWFolder6
{
    dynamic Name { get; }
}

public partial interface Folders : global::System.Collections.IEnumerable
{
    dynamic Count { get; }

    object Item(int x);
}

public partial interface Message2
{
    Attachments Attachments { get; }

    object BodyText { get; }

    dynamic BoxType { get; }

    string ClassName { get; }

    dynamic CreationDate { get; }

    bool Deleted { get; }

    dynamic DownloadStatus { get; }

    Folders EnclosingFolders { get; }

    Recipients ExpandedRecipients { get; }

    bool Hidden { get; }

    string MessageID { get; }

    dynamic Priority { get; }

    bool Read { get; set; }

    Recipients Recipients { get; }

    dynamic Sender { get; }

    dynamic Subject { get; }

    dynamic ViewName { get; }
}

public partial interface Mail4
{
    Categories Categories { get; }

    bool ChecklistCompleted { get; }

    dynamic ChecklistDueDate { get; }

    bool ShowOnChecklist { get; }
}

public partial interface Mail7
{
    dynamic Attachments { get; }

    dynamic BodyText { get; }

    dynamic ChecklistCompleted { get; }

    dynamic ChecklistDueDate { get; }

    global::System.DateTime CreationDate { get; }

    bool Deleted { get; }

    global::System.DateTime DeliveredDate { get; }

    dynamic MessageID { get; }

    long Size { get; }

    dynamic Subject { get; }
}

public partial interface Mail8
{
    dynamic ChecklistCompletedDate { get; }

    dynamic ChecklistPercentComplete { get; }

    void GetMIME(string tempFileName);
}

public partial interface Appointment6
{
    dynamic Accepted { get; }

    dynamic AlarmReminderMinutes { get; }

    dynamic AlarmSet { get; }

    object BodyText { get; }

    dynamic BusyType { get; }

    Categories Categories { get; }

    dynamic CommonMessageID { get; }

    dynamic Duration { get; }

    dynamic EndDate { get; }

    Recipients ExpandedRecipients { get; }

    dynamic MessageID { get; }

    dynamic Parent { get; }

    dynamic Place { get; }

    dynamic Private { get; }

    bool Read { get; set; }

    dynamic Sender { get; }

    global::System.DateTime StartDate { get; }

    dynamic Subject { get; }

    dynamic ViewName { get; }
}

public partial interface Appointment7
{
    dynamic AllDay { get; }
}

public partial interface Task5
{
    dynamic BodyText { get; }

    dynamic ChecklistDueDate { get; }

    dynamic Completed { get; }

    dynamic MessageID { get; }

    dynamic Private { get; }

    global::System.DateTime StartDate { get; }

    dynamic Subject { get; }

    dynamic TaskCategory { get; }
}

public partial interface Task8
{
    dynamic TaskCompletedDate { get; }

    dynamic TaskPercentComplete { get; }
}

public partial interface Note7
{
    dynamic Accepted { get; }

    object BodyText { get; }

    dynamic CommonMessageID { get; }

    dynamic MessageID { get; }

    dynamic Private { get; }

    bool Read { get; set; }

    dynamic Sender { get; }

    global::System.DateTime StartDate { get; }

    dynamic Subject { get; }
}

public partial interface AddressBook
{
    AddressBookEntries2 AddressBookEntries { get; }

    dynamic Name { get; }

    dynamic ObjType { get; }

    dynamic Subtype { get; }
}

public partial interface AddressBook3
{
    dynamic Shared { get; }
}

public partial interface DIGWAddressBooks
{
    dynamic Count { get; }

    AddressBook Item(int i);
}

public partial interface DIGWCAddressBook
{
    dynamic Name { get; }

    dynamic ObjType { get; }

    dynamic Subtype { get; }
}

public partial interface AddressBookEntry4
{
    dynamic DisplayName { get; }

    EMailAddresses EMailAddresses { get; }

    string EmailAddress { get; }

    Fields Fields { get; }

    IMAddresses IMAddresses { get; }

    GroupMembers Members { get; }

    dynamic ObjType { get; }
}

public partial interface AddressBookEntries
{
    dynamic Count { get; }

    object Item(int i);
}

public partial interface AddressBookEntry
{
    string DisplayName { get; }

    string EmailAddress { get; }

    string EmailType { get; }

    Fields Fields { get; }

    GroupMembers Members { get; }

    dynamic ObjType { get; }
}

public partial interface Fields
{
    global::System.Collections.IEnumerator GetEnumerator();

    Field Item(string name, dynamic arg1);
}

public partial interface Field
{
    object Value { get; }
}

public partial interface Field2
{
    object FieldDefinition { get; }

    string Name { get; }

    dynamic Value { get; }
}

public partial interface FieldDefinition2
{
    dynamic Name { get; }
}

public partial interface Attachment2
{
    int AttachmentSize { get; }

    dynamic DisplayName { get; }

    dynamic Message { get; }

    dynamic ObjType { get; }

    dynamic Parent { get; }

    void Save(string tempFileName);

    dynamic fileName { get; }
}

public partial interface Attachments
{
    int Count { get; }

    object Item(int i);
}

public partial interface Recipients
{
    dynamic Count { get; }

    Recipient Item(int i);
}

public partial interface Recipient
{
    dynamic DisplayName { get; }

    string EmailAddress { get; }

    dynamic TargetType { get; }
}

public partial interface Trash
{
    dynamic TrashEntries { get; }
}

public partial interface TrashEntry
{
    dynamic Folder { get; }

    dynamic Message { get; }
}

public partial interface QuickMessage2
{
    dynamic Message { get; }
}

public partial interface QuickMessages
{
    dynamic Count { get; }

    object Item(int i);
}

public partial interface Categories
{
    dynamic Count { get; }

    Category Item(int i);
}

public partial interface Category
{
    dynamic Name { get; }
}

public partial interface FormattedText2
{
    string PlainText { get; }

    string Unicode { get; }
}

public partial interface IMAddresses
{
    dynamic Count { get; }

    IMAddress Item(int i);
}

public partial interface IMAddress
{
    string InstantMessagingAddress { get; }

    dynamic InstantMessagingAddressType { get; }
}

public partial interface EmailAddress
{
    dynamic DefaultAddress { get; }

    dynamic MailAddress { get; }
}

public partial interface EMailAddresses
{
    dynamic Count { get; }

    EmailAddress Item(int i);
}

public partial interface GroupMember
{
    dynamic DisplayName { get; }

    string EmailAddress { get; }

    string EmailType { get; }

    Fields Fields { get; }

    dynamic ObjType { get; }
}

public partial interface GroupMembers
{
    int Count { get; }

    GroupMember Item(int k);
}

public partial interface FolderRights
{
    dynamic Address { get; }

    bool AllowAdd { get; }

    bool AllowDelete { get; }

    bool AllowModify { get; }

    dynamic BitMask { get; }
}

public partial interface FolderRightsCollection
{
    dynamic Count { get; }

    FolderRights Item(int c);
}

public partial interface AccountRights
{
    dynamic Address { get; }

    bool ReadAppointments { get; }

    bool ReadMailPhone { get; }

    bool ReadNotes { get; }

    bool ReadTasks { get; }

    bool WriteAppointments { get; }

    bool WriteMailPhone { get; }

    bool WriteNotes { get; }

    bool WriteTasks { get; }
}

public partial interface AccountRightsCollection
{
    dynamic Count { get; }

    AccountRights Item(int i);
}

public partial interface MessageList
{
    dynamic Count { get; }

    object Item(int i);
}

public partial interface Signature
{
    dynamic Body { get; }

    dynamic Type { get; }
}

public partial interface Signatures
{
    Signature GetDefault();
}

public partial interface Rule
{
    RuleActions Actions { get; }

    bool Enabled { get; }

    RuleConstants Event { get; }

    string Filter { get; }

    bool Mail { get; }

    bool Received { get; }
}

public partial interface Rules
{
    dynamic Count { get; }

    Rule Item(int i);
}

public partial interface RuleAction
{
    object Folder { get; }

    dynamic Type { get; }
}

public partial interface RuleActions
{
    dynamic Count { get; }

    RuleAction Item(int j);
}

/// <summary>
/// No member of any enum in this stub has an explicit value, so each takes 0, 1, 2 and so on in the
/// order listed. The interop's enums take their values from the GroupWise type library, so a number
/// stored or compared against these names need not match the real one.
/// </summary>
public enum FolderTypeConstants
{
    MailFolder,
    OutContainer,
    OutWork,
    TYPE_SENT,
    TrackingFolder,
    egwCabinet,
    egwMailbox,
    egwNormal,
    egwTaskList,
    gfAddressBook,
    gfCabinet,
    gfCorrespondence,
    gfMailFolder,
    gfMailbox,
    gfOutbox,
    gfPublicFolder,
    gfShared,
    gfToDos,
    olDefaultFolderTrash
}

public enum AddressTypeConstants
{
    AT_GROUP,
    AT_RESOURCE,
    AT_USERTYPE,
    AddressExternal,
    AddressGroupWise,
    AddressInternal
}

public enum AttachmentTypeConstants
{
    egwDocumentReference,
    egwFile,
    egwMessage,
    egwOLE
}

public enum FieldTypeConstants
{
    FieldTypeString,
    egwString
}

public enum MessageBoxTypeConstants
{
    MESSAGE_BOX_OUT,
    egwOutgoing
}

public enum AddressBookTypeConstants
{
    AddressBookGuestGlobal,
    abSystem,
    abUser
}

public enum TimeBlockConstants
{
    egwBusy,
    egwFree,
    egwOutOfOffice,
    egwTentative
}

public enum AddressBookSubtypeConstants
{
    AddressBookSubtypePrimary,
    abCentral
}

public enum AddressTargetTypeConstants
{
    egwBC,
    egwCC,
    egwTo
}

public enum AccountPropertiesConstants
{
    AccountPropertyLastError,
    aeLastErrorDescription,
    gfAPLastError
}

public enum SharedFolderConstants
{
    gfSharedFolderIncoming,
    sfPrimaryUnknown
}

public enum LoginConstants
{
    aeNone
}

public enum QuickMessagesCreationConstants
{
    Deleted,
    Non_Deleted,
    gfCreatePartial
}

public enum MessagePriorityConstants
{
    egwHigh
}

public enum RuleActionConstants
{
    egwRuleActionDelete,
    egwRuleActionMail,
    egwRuleActionMoveToFolder,
    egwRuleActionReadMessage
}

public enum RuleConstants
{
    egwNewItem
}

public enum SignatureTypeConstants
{
    egwSignatureTypeASCII,
    egwSignatureTypeHTML
}

public enum SignatureAutoDisplayConstants
{
    egwSignAutoDisplayAll,
    egwSignAutoDisplayNone
}

public partial interface AddressBookEntries2 : AddressBookEntries
{
    int Count { get; }

    AddressBookEntry Item(int j);
}
