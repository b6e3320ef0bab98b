/*
 * Describes an authenticated Exchange Web Services client through the Independentsoft.Exchange
 * types: connection settings first, then calls for items, folders, attachments, delegates,
 * out-of-office, user configuration, name resolution, sending, rooms, rules and people. Callers
 * set Url, Credentials, RequestServerVersion and the other settable properties on one object, may
 * call ApplyImpersonation, and then issue operations against it, so every call on that object
 * shares those settings. Many operations come as overload families that grow from an id alone to
 * an id plus shape, restriction, view and traversal, so callers ask only for what they need.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using Independentsoft.Exchange;
using System.IO;
using MelveVia.Migrate.Migration.Core;
using UserConfiguration = Independentsoft.Exchange.UserConfiguration;
using Task = Independentsoft.Exchange.Task;

namespace MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver
{
    /// <summary>
    /// The members take implicit values 0 and 1, and Http shares 0 with Exchange2007, so the two
    /// compare equal, default(ExchangeServiceResolverMode) is Exchange2007, and a switch cannot
    /// list both as separate cases.
    /// </summary>
    public enum ExchangeServiceResolverMode
    {
        Exchange2007,
        Exchange2010OrLater,
        // The plain autodiscover of Exchange 2007, as ExchangeEndpointResolver names it.
        Http = Exchange2007
    }
    public interface IAuthenticatedService
    {
        int Timeout { get; set; }
        CookieContainer CookieContainer { get; set; }
        ICredentials Credentials { get; set; }
        /// <summary>
        /// The interface offers no setter for this property; ApplyImpersonation takes a user id and
        /// an email address instead.
        /// </summary>
        string ImpersonationEmail { get; }
        bool PreAuthenticate { get; set; }
        Encoding RequestEncoding { get; set; }
        RequestServerVersion RequestServerVersion { get; set; }
        string Url { get; set; }

        void SetTestConnectionValue(bool value);
        Appointment GetAppointment(ItemId itemId, IList<PropertyPath> propertyPaths);
        AttachmentId CreateAttachment(Attachment attachment, string itemId);
        /// <summary>
        /// The batch overload takes an ItemId rather than the string id of the single form, and it
        /// returns a list of responses rather than one AttachmentId.
        /// </summary>
        IList<CreateAttachmentResponse> CreateAttachment(IList<Attachment> attachments, ItemId itemId);
        Attachment GetAttachment(string attachmentId, AttachmentShape attachmentShape);
        IList<Attachment> GetAttachments(IList<AttachmentInfo> attachments, AttachmentShape attachmentShape);
        Contact GetContact(ItemId itemId, IList<PropertyPath> propertyPaths);
        Message GetMessage(ItemId itemId, Stream mimeStream);
        Message GetMessage(ItemId itemId, IList<PropertyPath> propertyPaths, Stream mimeStream);
        Item GetItem(ItemId itemId);
        Note GetNote(ItemId itemId);
        Task GetTask(ItemId itemId, IList<PropertyPath> propertyPaths);
        DelegateResponse GetDelegate(Mailbox mailbox, bool includePermissions);
        DelegateUserResponse AddDelegate(Mailbox mailbox, DelegateUser delegateUser);
        DistributionList GetDistributionList(ItemId itemId);
        ExpandDistributionListResponse ExpandDistributionList(ItemId itemId);
        FolderId CreateFolder(Folder folder, FolderId parentFolderId);
        Folder GetFolder(FolderId folderId);
        Folder GetFolder(FolderId folderId, FolderShape folderShape);
        Folder GetFolder(FolderId folderId, IList<PropertyPath> propertyPaths);
        Folder GetFolder(StandardFolder standardFolder, FolderShape folderShape);
        FindFolderResponse FindFolder(FolderId parentFolderId);
        FindFolderResponse FindFolder(StandardFolder standardFolder);
        /// <summary>
        /// These FindFolder overloads add paging and traversal depth, and the later ones add a
        /// folder shape and a restriction.
        /// </summary>
        FindFolderResponse FindFolder(FolderId parentFolderId, PageView view, FolderQueryTraversal traversal);
        FindFolderResponse FindFolder(FolderId parentFolderId, FolderShape folderShape, PageView view, FolderQueryTraversal traversal);
        FindFolderResponse FindFolder(FolderId parentFolderId, FolderShape folderShape, Restriction restriction, PageView view, FolderQueryTraversal traversal);
        FolderId UpdateFolder(FolderChange folderChange);
        ItemId CreateItem(Item item, FolderId parentFolderId);
        ItemId CreateItem(Item item, StandardFolder standardFolder);
        IList<ItemInfoResponse> CreateItem(IList<Item> items, FolderId parentFolderId);
        FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths);
        FindItemResponse FindItem(FolderId parentFolderId, ItemShape itemShape);
        FindItemResponse FindItem(FolderId parentFolderId, View view);
        FindItemResponse FindItem(StandardFolder standardFolder, IList<PropertyPath> propertyPaths);
        FindItemResponse FindItem(FolderId parentFolderId, ItemShape itemShape, View view);
        FindItemResponse FindItem(FolderId folderId, Restriction restriction, View view);
        FindItemResponse FindItem(FolderId standardFolder, IList<PropertyPath> propertyPaths, View view);
        FindItemResponse FindItem(StandardFolder standardFolder, IList<PropertyPath> propertyPaths, Restriction restriction);
        FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, Restriction restriction);
        FindItemResponse FindItem(FolderId standardFolder, IList<PropertyPath> propertyPaths, Restriction restriction, View view);
        /// <summary>
        /// Searches several parent folders in one call with a shared shape, view, traversal and
        /// QueryString, and returns a list of FindItemResponse rather than a single one.
        /// </summary>
        IList<FindItemResponse> FindItem(IList<FolderId> parentFolders, ItemShape itemShape, View view, ItemQueryTraversal traversal, QueryString queryString);
        ItemId UpdateItem(ItemChange itemChange, ConflictResolution conflictResolution, SendMeetingOption sendMeetingOption);
        Response DeleteItem(ItemId itemId);
        Response DeleteItem(ItemId itemId, DeleteType deleteType, SendMeetingInvitations sendMeetingInvitations);
        OutOfOfficeResponse GetOutOfOffice(string emailAddress);
        Response SetOutOfOffice(OutOfOffice outOfOffice, string emailAddress);
        GetUserConfigurationResponse GetUserConfiguration(UserConfigurationName name);
        GetUserConfigurationResponse GetUserConfiguration(UserConfigurationName name, UserConfigurationProperty property);
        Response CreateUserConfiguration(UserConfiguration userConfiguration);
        Response UpdateUserConfiguration(UserConfiguration userConfiguration);
        /// <summary>
        /// userType is optional and nullable, so callers may pass only the user id and the email
        /// address.
        /// </summary>
        void ApplyImpersonation(string userId, string userEmail, UserType? userType = null);
        GetServerTimeZonesResponse GetServerTimeZones(string timeZoneId);
        ResolveNamesResponse ResolveNames(string name);
        ResolveNamesResponse ResolveNames(string name, bool returnFullContactData, View view);
        ResolveNamesResponse ResolveNames(string name, bool returnFullContactData, ResolveNamesSearchScope searchScope);
        ItemInfoResponse Send(Message message);
        ItemInfoResponse Send(Message message, MessageDisposition messageDisposition);
        GetRoomListsResponse GetRoomLists();
        GetRoomsResponse GetRooms(Mailbox mailbox);
        GetRulesResponse GetRules();
        RuleOperationResponse CreateRule(Rule rule);
        /// <summary>
        /// Uses an IndexedPageView plus a query string, unlike the PageView and View types that the
        /// folder and item searches take.
        /// </summary>
        FindPeopleResponse FindPeople(StandardFolder standardFolder, PersonaShape shape, IndexedPageView view, string query);
    }
}
