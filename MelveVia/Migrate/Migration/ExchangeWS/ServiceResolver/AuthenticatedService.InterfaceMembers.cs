/*
 * Implements IAuthenticatedService with explicit interface members, each forwarding to the member
 * of the same name on the Service base class. Because they are explicit, these members can be
 * reached only through an IAuthenticatedService reference. The properties read and write the base
 * state directly. The methods return whatever the base call returns, with no added checks or
 * retries. The single-argument ResolveNames is the only member that supplies fixed values instead
 * of passing its arguments through.
 */
using System.Net;
using System.Text;
using Independentsoft.Exchange;
using RequestServerVersion = Independentsoft.Exchange.RequestServerVersion;

namespace MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;

public partial class AuthenticatedService
{
    /// <summary>
    /// Setting Timeout through the interface changes the base value itself, so the change stays on
    /// this instance for all later calls, not just the next one.
    /// </summary>
    int IAuthenticatedService.Timeout
    {
        get => base.Timeout;
        set => base.Timeout = value;
    }

    /// <summary>
    /// When modern authentication is on, OnBeforeExecuteWebRequest sets the outgoing request's
    /// CookieContainer to null.
    /// </summary>
    CookieContainer IAuthenticatedService.CookieContainer
    {
        get => base.CookieContainer;
        set => base.CookieContainer = value;
    }

    /// <summary>
    /// With modern authentication, the request hook writes a Bearer token into the Authorization
    /// header of each request; these credentials do not carry that token.
    /// </summary>
    ICredentials IAuthenticatedService.Credentials
    {
        get => base.Credentials;
        set => base.Credentials = value;
    }

    /// <summary>
    /// The modern-authentication hook sets PreAuthenticate to false on each outgoing request on its
    /// own.
    /// </summary>
    bool IAuthenticatedService.PreAuthenticate
    {
        get => base.PreAuthenticate;
        set => base.PreAuthenticate = value;
    }

    Encoding IAuthenticatedService.RequestEncoding
    {
        get => base.RequestEncoding;
        set => base.RequestEncoding = value;
    }

    /// <summary>
    /// The alias at the top of the file pins this to Independentsoft.Exchange.RequestServerVersion.
    /// </summary>
    RequestServerVersion IAuthenticatedService.RequestServerVersion
    {
        get => base.RequestServerVersion;
        set => base.RequestServerVersion = value;
    }

    /// <summary>
    /// Under modern authentication, the hook rebuilds ExchangeUri from Url before each token
    /// request, so a Url set here is the one the next token is obtained for. Three of the
    /// constructors capture Url only once, at construction.
    /// </summary>
    string IAuthenticatedService.Url
    {
        get => base.Url;
        set => base.Url = value;
    }

    void IAuthenticatedService.SetTestConnectionValue(bool v)
    {
        base.SetTestConnectionValue(v);
    }

    /// <summary>
    /// The return type is written with its full namespace, as are Contact, Task, Folder and
    /// Response, so the library type is chosen whatever else of that name is in scope.
    /// </summary>
    Independentsoft.Exchange.Appointment IAuthenticatedService.GetAppointment(ItemId v, IList<PropertyPath> @as)
    {
        return base.GetAppointment(v, @as);
    }

    AttachmentId IAuthenticatedService.CreateAttachment(Attachment v, string @as)
    {
        return base.CreateAttachment(v, @as);
    }

    /// <summary>
    /// This batch overload returns a list of responses rather than the single AttachmentId of the
    /// overload above.
    /// </summary>
    IList<CreateAttachmentResponse> IAuthenticatedService.CreateAttachment(IList<Attachment> v, ItemId @as)
    {
        return base.CreateAttachment(v, @as);
    }

    Attachment IAuthenticatedService.GetAttachment(string v, AttachmentShape @as)
    {
        return base.GetAttachment(v, @as);
    }

    IList<Attachment> IAuthenticatedService.GetAttachments(IList<AttachmentInfo> v, AttachmentShape @as)
    {
        return base.GetAttachments(v, @as);
    }

    Independentsoft.Exchange.Contact IAuthenticatedService.GetContact(ItemId v, IList<PropertyPath> @as)
    {
        return base.GetContact(v, @as);
    }

    Message IAuthenticatedService.GetMessage(ItemId v, Stream @as)
    {
        return base.GetMessage(v, @as);
    }

    Message IAuthenticatedService.GetMessage(ItemId v, IList<PropertyPath> @as, Stream by)
    {
        return base.GetMessage(v, @as, by);
    }

    Item IAuthenticatedService.GetItem(ItemId v)
    {
        return base.GetItem(v);
    }

    Note IAuthenticatedService.GetNote(ItemId v)
    {
        return base.GetNote(v);
    }

    Independentsoft.Exchange.Task IAuthenticatedService.GetTask(ItemId v, IList<PropertyPath> @as)
    {
        return base.GetTask(v, @as);
    }

    DelegateResponse IAuthenticatedService.GetDelegate(Mailbox v, bool @as)
    {
        return base.GetDelegate(v, @as);
    }

    DelegateUserResponse IAuthenticatedService.AddDelegate(Mailbox v, DelegateUser @as)
    {
        return base.AddDelegate(v, @as);
    }

    DistributionList IAuthenticatedService.GetDistributionList(ItemId v)
    {
        return base.GetDistributionList(v);
    }

    ExpandDistributionListResponse IAuthenticatedService.ExpandDistributionList(ItemId v)
    {
        return base.ExpandDistributionList(v);
    }

    FolderId IAuthenticatedService.CreateFolder(Independentsoft.Exchange.Folder v, FolderId @as)
    {
        return base.CreateFolder(v, @as);
    }

    Independentsoft.Exchange.Folder IAuthenticatedService.GetFolder(FolderId v)
    {
        return base.GetFolder(v);
    }

    Independentsoft.Exchange.Folder IAuthenticatedService.GetFolder(FolderId v, FolderShape @as)
    {
        return base.GetFolder(v, @as);
    }

    Independentsoft.Exchange.Folder IAuthenticatedService.GetFolder(FolderId v, IList<PropertyPath> @as)
    {
        return base.GetFolder(v, @as);
    }

    Independentsoft.Exchange.Folder IAuthenticatedService.GetFolder(StandardFolder v, FolderShape @as)
    {
        return base.GetFolder(v, @as);
    }

    /// <summary>
    /// FindFolder has five overloads, ranging from a bare FolderId or StandardFolder up to shape,
    /// restriction, paging and traversal. Each one passes its arguments through in the same order.
    /// </summary>
    FindFolderResponse IAuthenticatedService.FindFolder(FolderId v)
    {
        return base.FindFolder(v);
    }

    FindFolderResponse IAuthenticatedService.FindFolder(StandardFolder v)
    {
        return base.FindFolder(v);
    }

    FindFolderResponse IAuthenticatedService.FindFolder(FolderId v, PageView @as, FolderQueryTraversal by)
    {
        return base.FindFolder(v, @as, by);
    }

    FindFolderResponse IAuthenticatedService.FindFolder(FolderId v, FolderShape @as, PageView by, FolderQueryTraversal @do)
    {
        return base.FindFolder(v, @as, by, @do);
    }

    FindFolderResponse IAuthenticatedService.FindFolder(FolderId v, FolderShape @as, Restriction by, PageView @do, FolderQueryTraversal ex)
    {
        return base.FindFolder(v, @as, by, @do, ex);
    }

    FolderId IAuthenticatedService.UpdateFolder(FolderChange v)
    {
        return base.UpdateFolder(v);
    }

    ItemId IAuthenticatedService.CreateItem(Item v, FolderId @as)
    {
        return base.CreateItem(v, @as);
    }

    ItemId IAuthenticatedService.CreateItem(Item v, StandardFolder @as)
    {
        return base.CreateItem(v, @as);
    }

    IList<ItemInfoResponse> IAuthenticatedService.CreateItem(IList<Item> v, FolderId @as)
    {
        return base.CreateItem(v, @as);
    }

    /// <summary>
    /// FindItem has eleven overloads here. All but the last return a single FindItemResponse for a
    /// single folder.
    /// </summary>
    FindItemResponse IAuthenticatedService.FindItem(FolderId v, IList<PropertyPath> @as)
    {
        return base.FindItem(v, @as);
    }

    FindItemResponse IAuthenticatedService.FindItem(FolderId v, ItemShape @as)
    {
        return base.FindItem(v, @as);
    }

    FindItemResponse IAuthenticatedService.FindItem(FolderId v, View @as)
    {
        return base.FindItem(v, @as);
    }

    FindItemResponse IAuthenticatedService.FindItem(StandardFolder v, IList<PropertyPath> @as)
    {
        return base.FindItem(v, @as);
    }

    FindItemResponse IAuthenticatedService.FindItem(FolderId v, ItemShape @as, View by)
    {
        return base.FindItem(v, @as, by);
    }

    FindItemResponse IAuthenticatedService.FindItem(FolderId v, Restriction @as, View by)
    {
        return base.FindItem(v, @as, by);
    }

    FindItemResponse IAuthenticatedService.FindItem(FolderId v, IList<PropertyPath> @as, View by)
    {
        return base.FindItem(v, @as, by);
    }

    FindItemResponse IAuthenticatedService.FindItem(StandardFolder v, IList<PropertyPath> @as, Restriction by)
    {
        return base.FindItem(v, @as, by);
    }

    FindItemResponse IAuthenticatedService.FindItem(FolderId v, IList<PropertyPath> @as, Restriction by)
    {
        return base.FindItem(v, @as, by);
    }

    FindItemResponse IAuthenticatedService.FindItem(FolderId v, IList<PropertyPath> @as, Restriction by, View @do)
    {
        return base.FindItem(v, @as, by, @do);
    }

    /// <summary>
    /// This is the only FindItem overload that takes several folders, and the only one that returns
    /// a list of responses.
    /// </summary>
    IList<FindItemResponse> IAuthenticatedService.FindItem(IList<FolderId> v, ItemShape @as, View by, ItemQueryTraversal @do, QueryString ex)
    {
        return base.FindItem(v, @as, by, @do, ex);
    }

    /// <summary>
    /// UpdateItem has only this overload on the interface, so callers must always supply a conflict
    /// resolution and a meeting option.
    /// </summary>
    ItemId IAuthenticatedService.UpdateItem(ItemChange v, ConflictResolution @as, SendMeetingOption by)
    {
        return base.UpdateItem(v, @as, by);
    }

    /// <summary>
    /// DeleteItem has two forms. This one leaves the delete type and meeting invitations to the
    /// base one-argument overload; the next one takes them explicitly.
    /// </summary>
    Independentsoft.Exchange.Response IAuthenticatedService.DeleteItem(ItemId v)
    {
        return base.DeleteItem(v);
    }

    Independentsoft.Exchange.Response IAuthenticatedService.DeleteItem(ItemId v, DeleteType @as, SendMeetingInvitations by)
    {
        return base.DeleteItem(v, @as, by);
    }

    OutOfOfficeResponse IAuthenticatedService.GetOutOfOffice(string v)
    {
        return base.GetOutOfOffice(v);
    }

    Independentsoft.Exchange.Response IAuthenticatedService.SetOutOfOffice(OutOfOffice v, string @as)
    {
        return base.SetOutOfOffice(v, @as);
    }

    GetUserConfigurationResponse IAuthenticatedService.GetUserConfiguration(UserConfigurationName v)
    {
        return base.GetUserConfiguration(v);
    }

    /// <summary>
    /// The second GetUserConfiguration overload adds the property selector, which is passed through
    /// unchanged.
    /// </summary>
    GetUserConfigurationResponse IAuthenticatedService.GetUserConfiguration(UserConfigurationName v, UserConfigurationProperty @as)
    {
        return base.GetUserConfiguration(v, @as);
    }

    Independentsoft.Exchange.Response IAuthenticatedService.CreateUserConfiguration(UserConfiguration v)
    {
        return base.CreateUserConfiguration(v);
    }

    Independentsoft.Exchange.Response IAuthenticatedService.UpdateUserConfiguration(UserConfiguration v)
    {
        return base.UpdateUserConfiguration(v);
    }

    GetServerTimeZonesResponse IAuthenticatedService.GetServerTimeZones(string v)
    {
        return base.GetServerTimeZones(v);
    }

    /// <summary>
    /// Resolves against the directory and the mailbox's contacts, without full contact data.
    /// </summary>
    ResolveNamesResponse IAuthenticatedService.ResolveNames(string name)
    {
        // Callers that need full contact data or another search scope must use one of the two
        // overloads below, which pass every value through.
        return base.ResolveNames(name, false, ResolveNamesSearchScope.ActiveDirectoryContacts);
    }

    ResolveNamesResponse IAuthenticatedService.ResolveNames(string v, bool @as, View by)
    {
        return base.ResolveNames(v, @as, by);
    }

    ResolveNamesResponse IAuthenticatedService.ResolveNames(string v, bool @as, ResolveNamesSearchScope by)
    {
        return base.ResolveNames(v, @as, by);
    }

    /// <summary>
    /// Send without a disposition goes to the base one-argument Send; the next overload lets the
    /// caller choose a MessageDisposition.
    /// </summary>
    ItemInfoResponse IAuthenticatedService.Send(Message v)
    {
        return base.Send(v);
    }

    ItemInfoResponse IAuthenticatedService.Send(Message v, MessageDisposition @as)
    {
        return base.Send(v, @as);
    }

    GetRoomListsResponse IAuthenticatedService.GetRoomLists()
    {
        return base.GetRoomLists();
    }

    GetRoomsResponse IAuthenticatedService.GetRooms(Mailbox v)
    {
        return base.GetRooms(v);
    }

    GetRulesResponse IAuthenticatedService.GetRules()
    {
        return base.GetRules();
    }

    /// <summary>
    /// Rules are read with GetRules and created one at a time here; no update or delete rule member
    /// is on this interface.
    /// </summary>
    RuleOperationResponse IAuthenticatedService.CreateRule(Rule v)
    {
        return base.CreateRule(v);
    }

    FindPeopleResponse IAuthenticatedService.FindPeople(StandardFolder v, PersonaShape @as, IndexedPageView by, string @do)
    {
        // All four arguments are passed through in order, with the string last, matching the base
        // signature.
        return base.FindPeople(v, @as, by, @do);
    }
}
