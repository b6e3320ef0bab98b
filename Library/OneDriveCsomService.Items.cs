/*
 * Reads permissions and sharing settings from SharePoint or OneDrive items through CSOM, and
 * recreates sharing links on a target item. ApplySharingLinks rewrites the addresses of
 * sharing-link users through domain replacement, drops users it cannot ensure on the target site,
 * skips links that already exist, and posts one share-link request for each remaining permission
 * entry. Reads go through the GetRoleAssignments overloads, which load role assignments and retry
 * by recursion up to ConfigurationResolver.RetryCount before wrapping the error. Item builders and
 * the scanner fetch role assignments and sharing settings only when the item has unique
 * permissions or the configuration requires them. The attemptCount member accumulates across
 * batches for progress messages.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using static MelveVia.Migrate.Migration.Microsoft.Models.Delegates;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using ObjectSharingSettings = MelveVia.Migrate.Migration.Core.ObjectSharingSettings;
using SpObjectSharingSettings = Microsoft.SharePoint.Client.ObjectSharingSettings;
using SharingLinkKind = MelveVia.Migrate.Migration.Core.SharingLinkKind;

internal sealed partial class OneDriveCsomService : ThrottlingRetryHandler, IOneDriveCsom
{
    public void ApplySharingLinks(ApplySharingLinkParameters parameters)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        // When SharePoint sharing is disabled in configuration, the method does nothing, including
        // the user transformation below.
        if (!ConfigurationResolver.Configuration.IsSharePointSharingEnabled())
        {
            return;
        }

        // This subset is used only for the early exit and for querying existing links. The loops
        // below still walk every entry in parameters.Acls.
        var sharingLinkPermissions = parameters.Acls.Where(x => x.IsSharingLinkPermission).ToList();
        if (!sharingLinkPermissions.Any())
        {
            logger.Trace("No Sharing Link Permissions found for To Be Versioned Item with DocumentID {docId}", parameters.DocumentId);
            return;
        }

        logger.Debug("Processing Sharing Link Permissions");

        // The loop covers all ACLs, not only sharing-link ones. Entries with a null or empty user
        // list are skipped.
        foreach (var acl in parameters.Acls)
        {
            if (acl.SharingLinkUsers == null || !acl.SharingLinkUsers.Any())
            {
                continue;
            }
            
            // An index loop is used so each address can be replaced in place inside
            // acl.SharingLinkUsers. The log line runs before the assignment, so it shows the old
            // and new value.
            for (var i = 0; i < acl.SharingLinkUsers.Count; i++)
            {
                var user = acl.SharingLinkUsers[i];

                string value = user;
                DomainReplacer.ReplaceDomainAddreses(ref value, DomainReplacementType.SharingLink, ConfigurationResolver.Configuration);
                logger.Debug("SHARING LINK user transform: {0} to {1}", acl.SharingLinkUsers[i], value);
                acl.SharingLinkUsers[i] = value;
            }

            // Check if user exists on the target site
            foreach (var user in acl.SharingLinkUsers.ToList())
            {
                // The foreach walks a ToList copy because Remove below changes
                // acl.SharingLinkUsers. Changing a List<T> while enumerating it would throw. Users
                // already present in SiteUsersGroups are kept without a server call.
                if (!parameters.SiteUsersGroups.ContainsKey(user))
                {
                    var userId = 0;
                    try { userId = EnsureUser(parameters.SiteUrl, OneDriveHelper.SharePointOnlineUserId(user)); }
                    catch (Exception ex) { logger.Error(ex, "Could not ensure user on SharePoint Online. User with email {user}", user); }
                    // A zero id comes either from EnsureUser itself or from the caught exception
                    // leaving the default in place. Either way the user is dropped so they are
                    // never sent in the people picker.
                    if (userId == 0)
                    {
                        logger.Debug("Removing user with email {email} from SharingLinkUser.", user);
                        acl.SharingLinkUsers.Remove(user);
                    }
                }
            }
        }

        // Get existing Sharing Links from site
        GetExistingSharingLinks(parameters.SiteUrl, parameters.ListId, parameters.ListItemId, sharingLinkPermissions, out var existingLinks, parameters.Request);
        logger.Trace("Item with ListItemId: {id}, on ListId: {list}", parameters.ListItemId, parameters.ListId);
        // The share-link endpoint is built once for the item and reused for every ACL posted
        // below.
        var shareLinkUri = EndPoints.SharingLink.ShareLink(parameters.SiteUrl, parameters.ListId, parameters.ListItemId);

        // apply new Sharing Links
        foreach (var acl in parameters.Acls)
        {
            // The outer try lets one failing ACL be logged and skipped while the remaining ACLs
            // are still processed.
            try
            {
                // A link counts as already present if any existing link has the same PermissionId,
                // or the same Scope and Role pair. No request is posted for such an ACL.
                if (existingLinks.Any(s => s.PermissionId == acl.PermissionId) || existingLinks.Any(s => s.Scope == acl.Scope && s.Role == acl.Role))
                {
                    logger.Debug("Sharing link Permission with id {id}, Role {role} and Scope {scope} exists. Sharing Settings will not be migrated.", acl.PermissionId, acl.Role, acl.Scope);
                    continue;
                }

                var linkType = OneDriveHelper.ResolveLinkKind(acl.Scope, acl.Role, acl.User);
                // Only link kinds other than Uninitialized and Direct produce a share-link
                // request.
                if (linkType == SharingLinkKind.Uninitialized || linkType == SharingLinkKind.Direct)
                {
                    logger.Debug("Skipping link type {0}, PririLin will move on to the next one.");
                    continue;
                }

                var users = acl.SharingLinkUsers;
                var usesPeoplePicker = true;
                // Users may be null here, or emptied by the removals above. The request is then
                // built without PeoplePickerInput.
                if (users == null || !users.Any())
                {
                    usesPeoplePicker = false;
                    logger.Debug("Skip People Picker to apply user sharing link. No Sharing Link Users. Permission with id {id}, Role {role} and Scope {scope}.", acl.PermissionId, acl.Role, acl.Scope);
                }

                var roleDefId = OneDriveAclHelper.GetRoleDef(acl.Role);
                SharingLinkRole role = SharingLinkRole.View;
                // Role mapping works as follows: RoleDefId.Read or RoleDefId.None give View, and
                // any other role definition gives Edit. For example, an ACL whose role resolves to
                // Read is posted with the View role value.
                if (roleDefId != RoleDefId.Read && roleDefId != RoleDefId.None)
                {
                    role = SharingLinkRole.Edit;
                }
                // Anonymous access is requested only for the AnonymousEdit and AnonymousView
                // kinds.
                var allowAnonymousAccess = linkType == SharingLinkKind.AnonymousEdit || linkType == SharingLinkKind.AnonymousView;

                try
                {
                    // Role and link kind are sent as the integer values of their enums.
                    // RestrictShareMembership is true only for Flexible links, and the password is
                    // empty and not updated.
                    var body = new ShareLinkModels.ShareLinkEnvelope
                    {
                        Request = new ShareLinkModels.ShareLinkRequest
                        {
                            CreateLink = true,
                            Settings = new ShareLinkModels.ShareLinkSettings
                            {
                                AllowAnonymousAccess = allowAnonymousAccess,
                                Role = (int)role,
                                Expiration = acl.ExpiryDate,
                                LinkKind = (int)linkType,
                                Password = string.Empty,
                                RestrictShareMembership = linkType == SharingLinkKind.Flexible,
                                UpdatePassword = false
                            }
                        }
                    };

                    if (usesPeoplePicker)
                    {
                        body.Request.PeoplePickerInput = ResolvePeoplePickerValueForEmail(parameters.SiteUrl, users);
                    }

                    // NullValueHandling.Ignore leaves null properties out of the JSON, for example
                    // PeoplePickerInput when it was never set.
                    var payload = JsonConvert.SerializeObject(body, Formatting.None, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                    // The response is only logged at trace level. Its content is not inspected, so
                    // a rejected link does not raise an error here.
                    var response = parameters.Request.PostRequest(shareLinkUri, payload);
                    logger.Trace("SHARING LINK response: {0}", response);
                }
                catch (Exception ex)
                {
                    // This catch reports the link kind. The outer catch handles failures that
                    // happen before the kind is known.
                    logger.Error(ex, "Error occured while applying a Sharing Link on type {0}", linkType);
                }
            }
            catch (Exception ex) { logger.Error(ex, "Error occured while applying a Sharing Link."); }
        }
    }

    /// <summary>
    /// Items that are not files, such as folders, are checked through Folder.ListItemAllFields;
    /// files are checked through File.ListItemAllFields. The property must already be loaded in the
    /// item's context, because CSOM throws on reading an unloaded property.
    /// </summary>
    private bool ItemHasUniquePermissions(ListItem item)
    {
        return item.FileSystemObjectType != FileSystemObjectType.File
            ? item.Folder.ListItemAllFields.HasUniqueRoleAssignments
            : item.File.ListItemAllFields.HasUniqueRoleAssignments;
    }

    /// <summary>
    /// Public wrapper that loads the raw CSOM role assignments and converts them with
    /// OneDriveHelper.RoleAssignments.
    /// </summary>
    public List<SharePointRoleAssignment> GetItemRoleAssignments(string siteUrl, Guid listId, Guid listItemUniqueId, int retryCount = 0, int? listItemId = null)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsNull(listId, nameof(listId));
        ThrowIf.Argument.IsNull(listItemUniqueId, nameof(listItemUniqueId));

        var retrieved = GetRoleAssignments(siteUrl, listId, listItemUniqueId, retryCount, listItemId);
        return OneDriveHelper.RoleAssignments(retrieved);
    }

    public List<RoleAssignment> GetRoleAssignments(string siteUrl, Guid listId, Guid listItemUniqueId, int retryCount = 0, int? listItemId = null)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsNull(listId, nameof(listId));
        ThrowIf.Argument.IsNull(listItemUniqueId, nameof(listItemUniqueId));

        // The context is disposed when this method returns. The collection has been loaded and
        // copied into a list before that.
        using var clientContext = GetSharePointContext(siteUrl);
        var splist = clientContext.Web.Lists.GetById(listId);

        return GetRoleAssignments(clientContext, splist, listItemUniqueId, retryCount, listItemId);
    }

    /// <summary>
    /// Overload that resolves the list by id in an existing context, then delegates to the
    /// list-based overload.
    /// </summary>
    private List<RoleAssignment> GetRoleAssignments(ClientContext clientContext, Guid listId, Guid listItemUniqueId, int retryCount = 0, int? listItemId = null)
    {
        var list = clientContext.Web.Lists.GetById(listId);
        return GetRoleAssignments(clientContext, list, listItemUniqueId, retryCount, listItemId);
    }

    /// <summary>
    /// A numeric listItemId, when supplied, selects the item by id; otherwise the unique id is
    /// used. Member and RoleDefinitionBindings are loaded in the same round trip so callers can
    /// read them without further queries.
    /// </summary>
    private List<RoleAssignment> GetRoleAssignments(ClientContext clientContext, List list, Guid listItemUniqueId, int retryCount = 0, int? listItemId = null)
    {
        try
        {
            var item = listItemId.HasValue ? list.GetItemById(listItemId.Value) : list.GetItemByUniqueId(listItemUniqueId);
            var collection = clientContext.LoadQuery(item.RoleAssignments.Include(
                ra => ra.Member,
                ra => ra.RoleDefinitionBindings));
            clientContext.ExecuteQuery();
            // A successful query clears the throttling state.
            UpdateThrottlingState(false);
            return collection.ToList();
        }
        catch (Exception ex)
        {
            // On failure the method recurses with retryCount increased by one. For example, with
            // RetryCount 3 there is the first attempt plus up to three retries, and the fourth
            // failure is thrown as an exporter exception. Only WebExceptions go through
            // HandleWebException before the retry.
            HandleInvalidOperationException(ex);
            if (retryCount < ConfigurationResolver.RetryCount)
            {
                retryCount++;
                if (ex is WebException exception)
                    HandleWebException(clientContext.Url, retryCount, exception);

                return GetRoleAssignments(clientContext, list, listItemUniqueId, retryCount, listItemId);
            }

            throw CreateExporterException(ex);
        }
    }

    /// <summary>
    /// Maps each item in one fetched page to an InternalSharePointItem and reports progress to
    /// statistics.
    /// </summary>
    private void ProcessItemBatch(
        Guid listId,
        IUserStatistics statistics,
        ClientContext clientContext,
        List list,
        ListItemCollection itemCollection,
        string userId,
        SharePointDocumentLibrary library,
        string serverRelativeUrl,
        string googleFolderName,
        List<string> roleDefs,
        List<InternalSharePointItem> exported = null)
    {
        foreach (var item in (ClientObjectCollection<ListItem>)itemCollection)
        {
            // Form templates and site pages map to null and are left out.
            var mapped = BuildInternalItem(listId, clientContext, list, userId, library, serverRelativeUrl, googleFolderName, item, roleDefs);
            if (mapped != null)
            {
                // When exported is null, mapped items are not collected. The mapping still runs,
                // including any role-assignment queries.
                exported?.Add(mapped);
            }
        }
        if (statistics == null)
        {
            return;
        }
        // The counter adds the whole batch size, including items mapped to null, and keeps growing
        // across calls. For example, two batches of 100 report "200 item(s) discovered". Without
        // statistics the counter is left unchanged.
        attemptCount += itemCollection.Count;
        statistics.UpdateStatus($"{library.Name} - {attemptCount} item(s) discovered. ", MigrationState.InProgress);
    }

    /// <summary>
    /// Role assignments and sharing settings are fetched only for items with unique permissions.
    /// Other items are mapped with both left null.
    /// </summary>
    private InternalSharePointItem BuildInternalItem(Guid listId, ClientContext clientContext, List list, string userId, SharePointDocumentLibrary library, string serverRelativeUrl, string googleFolderName, ListItem item, List<string> roleDefs)
    {
        List<RoleAssignment> roleAssignments = null;
        ObjectSharingSettings objectSharingSettings = null;
        if (ItemHasUniquePermissions(item))
        {
            int? id = default;
            // On-premise the numeric item id is passed, so the lookup uses GetItemById. Online, id
            // stays null and the GUID from the UNIQUE_ID field is used.
            if (ConfigurationResolver.IsSharePointOnPremise)
            {
                id = item.Id;
            }
            roleAssignments = GetRoleAssignments(
                clientContext,
                list,
                new Guid((item[Constants.UNIQUE_ID]).ToString()),
                0,
                id);
            objectSharingSettings = BuildObjectSharingSettings(
                roleAssignments,
                clientContext,
                item.Id,
                listId,
                (item[Constants.FILE_REF]).ToString());
        }

        return item.MapSharePointItem(roleAssignments, objectSharingSettings, ConfigurationResolver.Configuration, userId, library, serverRelativeUrl, googleFolderName, roleDefs);
    }

    /// <summary>
    /// Loads a single item by list and item id and maps it. Retries are recursive and driven by
    /// state stored on args.
    /// </summary>
    public InternalSharePointItem ProcessItemById(GetItemArgs args)
    {
        ThrowIf.Argument.IsNull(args, nameof(args));
        InternalSharePointItem item;
        try
        {
            using var clientContext = GetSharePointContext(args.SiteUrl);
            // This throw is inside the try block, so it reaches the catch below like any other
            // failure.
            if (!Guid.TryParse(args.ListUniqueId, out var listId)) throw new Exception("ListUniqueId is not a valid Guid");
            var list = clientContext.Web.Lists.GetById(listId);
            // The item is looked up by numeric id on-premise or when UniqueId is Guid.Empty;
            // otherwise it is looked up by unique id.
            var listItem = ConfigurationResolver.IsSharePointOnPremise || args.UniqueId == Guid.Empty ? list.GetItemById(args.ListItemId) : list.GetItemByUniqueId(args.UniqueId);
            clientContext.Load(listItem, CsomExpressionHelper.CreateListItemLoadExpressions(ConfigurationResolver.Configuration, null, args.IncludeDescriptionColumn));
            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);
            if (listItem != null)
            {
                item = BuildInternalItem(listId, clientContext, list, args.UserId, args.LibraryTitle, args.ListServerRelativeUrl, args.GoogleFolder, listItem, null);
            }
            else
            {
                item = null;
            }
        }
        catch (Exception ex)
        {
            HandleInvalidOperationException(ex);

            // When loading the description column fails with this message, the call is repeated
            // once without it. The retry does not consume RetryCount, and the flag stays false on
            // args for later calls.
            if (args.IncludeDescriptionColumn && ex.Message.Contains("The expected property is missing from the payload"))
            {
                args.IncludeDescriptionColumn = false;
                item = ProcessItemById(args);
                return item;
            }
            // args.RetryCount carries the attempt count through the recursion. InternalServerError
            // is passed to HandleWebException as an additional status code.
            if (args.RetryCount < ConfigurationResolver.RetryCount)
            {
                args.RetryCount++;
                if (ex is WebException exception)
                    HandleWebException(args.SiteUrl, args.RetryCount, exception, new() { HttpStatusCode.InternalServerError }, null, args.Statistics);

                item = ProcessItemById(args);
                return item;
            }

            throw CreateExporterException(ex);
        }

        return item;
    }

    /// <summary>
    /// Resolves a folder path to its list item id, then hands the same args to ProcessItemById, so
    /// both calls share one RetryCount.
    /// </summary>
    public InternalSharePointItem ProcessItemByPath(GetItemArgs args)
    {
        ThrowIf.Argument.IsNull(args, nameof(args));
        Folder folder;
        try
        {
            using var clientContext = GetSharePointContext(args.SiteUrl);
            clientContext.Load(clientContext.Web);
            // This exception is rethrown unchanged by the catch below, without any retry.
            if (string.IsNullOrEmpty(args.ServerRelativeFolderUrl)) throw new SharePointExporterException(@"ServerRelativeFolderUrl cannot be null");
            folder = clientContext.Web.GetFolderByServerRelativeUrl(args.ServerRelativeFolderUrl);
            // Only ListItemAllFields.Id is loaded, because the folder is needed here just to
            // obtain the item id.
            clientContext.Load(folder, x => x.ListItemAllFields.Id);
            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);
            if (folder != null)
            {
                args.ListItemId = folder.ListItemAllFields.Id;
                return ProcessItemById(args);
            }
            return null;
        }
        catch (Exception ex)
        {
            // Path validation errors are rethrown as they are. Every other failure goes through
            // the retry logic.
            if (ex is SharePointExporterException) throw;
            HandleInvalidOperationException(ex);

            if (args.RetryCount < ConfigurationResolver.RetryCount)
            {
                args.RetryCount++;
                if (ex is WebException exception)
                    HandleWebException(args.SiteUrl, args.RetryCount, exception, new() { HttpStatusCode.InternalServerError }, null, args.Statistics);

                return ProcessItemByPath(args);
            }

            throw CreateExporterException(ex);
        }
    }

    /// <summary>
    /// Builds a report item for each list item in the page and passes it to reportDelegate.
    /// </summary>
    private void ScanListItems(string userId, InternalSharePointList library, ProcessReportItemDelegate reportDelegate, SharePointScanProcessUserContext userContext, ClientContext clientContext, List list, ListItemCollection itemCollection)
    {
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        ThrowIf.Argument.IsNull(library, nameof(library));
        ThrowIf.Argument.IsNull(reportDelegate, nameof(reportDelegate));
        ThrowIf.Argument.IsNull(userContext, nameof(userContext));
        ThrowIf.Argument.IsNull(clientContext, nameof(clientContext));
        ThrowIf.Argument.IsNull(list, nameof(list));
        ThrowIf.Argument.IsNull(itemCollection, nameof(itemCollection));

        foreach (var item in (ClientObjectCollection<ListItem>)itemCollection)
        {
            SpObjectSharingSettings sharingLinkSettings = null;
            List<RoleAssignment> roleAssignments = null;

            // Items that fail ShouldScanItem are still reported, but with null sharing settings
            // and role assignments.
            if (ShouldScanItem(userContext, item))
            {
                if (ConfigurationResolver.Configuration.IsSharePointSharingEnabled())
                {
                    sharingLinkSettings = LoadObjectSharingSettings(
                        clientContext,
                        (item[Constants.FILE_REF]).ToString(),
                        true,
                        0);
                }

                // Role assignments are loaded on-premise when individual sharing is not
                // NoIndividualsAndGroups, or whenever SharePoint sharing is enabled.
                if ((ConfigurationResolver.IsSharePointOnPremise && ConfigurationResolver.Configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.NoIndividualsAndGroups) || ConfigurationResolver.Configuration.IsSharePointSharingEnabled())
                {
                    roleAssignments = GetRoleAssignments(clientContext, list,
                        new Guid((item[Constants.UNIQUE_ID]).ToString()), 0, item.Id);
                }
            }

            var mappedItem = InternalItemFactory.BuildInternalItem(ConfigurationResolver.Configuration, userId, roleAssignments, item,
                ItemHasUniquePermissions(item), sharingLinkSettings);

            // A true result from the delegate stops the scan of the remaining items in this
            // collection.
            if (reportDelegate(library, mappedItem, userContext))
            {
                return;
            }
        }
    }

    private static bool ShouldScanItem(SharePointScanProcessUserContext userContext,
        ListItem item)
    {
        // An item is scanned only when file permissions are reported and its FILE_LEAF_REF is not
        // the site pages folder name. A null leaf reference counts as not being that folder.
        return userContext.ReportOnFilePermissions && !(item[Constants.FILE_LEAF_REF]?.Equals(Constants.SITE_PAGES_FOLDER_NAME) ?? false);
    }

    /// <summary>
    /// Builds report data for one item in a single context. Sharing settings and role assignments
    /// are each filled only when the matching configuration check passes; otherwise they are left
    /// unset.
    /// </summary>
    public ItemReportOptions GetItemReportOptions(string siteUrl, string serverRelativeUrl, Guid listItemUniqueId, Guid listId, int? listItemId)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(serverRelativeUrl, nameof(serverRelativeUrl));
        ThrowIf.Argument.IsNull(listId, nameof(listId));
        ThrowIf.Argument.IsNull(listItemUniqueId, nameof(listItemUniqueId));

        var reportOptions = new ItemReportOptions();

        using var clientContext = GetSharePointContext(siteUrl);
        
        if (ConfigurationResolver.Configuration.IsSharePointSharingEnabled())
        {
            var listItemSharingSettings = LoadObjectSharingSettings(
                clientContext,
                serverRelativeUrl,
                true,
                0);

            reportOptions.ObjectSharingSettings = new ObjectSharingSettings
            {
                ObjectSharingInformation = OneDriveHelper.BuildObjectSharingInformation(listItemSharingSettings)
            };
        }

        // Unlike the sharing-settings check above, this check also covers on-premise sharing.
        if (IsAnySharingEnabled())
        {
            var roleAssignments =
                GetRoleAssignments(clientContext, listId, listItemUniqueId, 0, listItemId);

            reportOptions.RoleAssignments = OneDriveHelper.RoleAssignments(roleAssignments);
        }

        return reportOptions;
    }

    /// <summary>
    /// Returns true when either on-premise or SharePoint sharing is enabled in configuration.
    /// </summary>
    private bool IsAnySharingEnabled()
    {
        return ConfigurationResolver.Configuration.IsSharePointOnPremiseSharingEnabled() || ConfigurationResolver.Configuration.IsSharePointSharingEnabled();
    }
}
