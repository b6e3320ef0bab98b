/*
 * Wraps Microsoft Graph group endpoints so callers can read a group's members, owners, lists,
 * drive, conversations, planner plans and site URL, change its membership, and create, convert or
 * patch groups. Every Graph call is an async request run to completion through
 * TaskHelper.ExecuteSyncTask, with a retry option attached. Collection reads fetch the first page
 * and then use a PageIterator that follows next links, so each returned list holds every page. A
 * second path fills the shared _allGroups cache: InitialiseGroupCache calls LoadGroups, which
 * opens a SQLite-backed dictionary under a mutex and, when it is empty, runs parallel filtered
 * queries whose results AddUserGroupDetailed turns into UserGroupDetailed entries.
 * ToInternalO365Group and ConvertGroupMembers map Graph objects into the migration's own group and
 * member types.
 */
using System.Net;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Service;
using Microsoft.Graph.Models;
using NLog;
using PageIterator = Microsoft.Graph.PageIterator<Microsoft.Graph.Models.Group, Microsoft.Graph.Models.GroupCollectionResponse>;
using Group = Microsoft.Graph.Models.Group;
using Team = Microsoft.Graph.Models.Team;
using UserType = MelveVia.Migrate.Migration.Core.UserType;
using IGroupsService = MelveVia.Migrate.Migration.Microsoft.Interfaces.IGroupsService;
using IGraphConfigurationResolver = MelveVia.Migrate.Migration.Microsoft.Interfaces.IGraphConfigurationResolver;
using Constants = MelveVia.Migrate.Migration.Microsoft.Constants;

internal sealed class GroupService : GraphBaseService, IGroupsService
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(GroupService));
    // The group's root site, as Graph names it under /groups/{id}/sites.
    private const string SharePointSiteId = "root";
    /// <summary>
    /// Group cache keyed by mail, or by display name when mail is empty. It stays null until
    /// InitialiseGroupCache runs, and each later call replaces it with a fresh LoadGroups result,
    /// which AllGroups then returns.
    /// </summary>
    private IDictionary<string, UserGroupDetailed> _allGroups;

    /// <summary>
    /// Initializes a new instance of the <see cref="GroupService" /> class.
    /// </summary>
    /// <param name="configurationResolver">The configuration resolver.</param>
    /// <param name="graphService">The graph service.</param>
    public GroupService(IGraphConfigurationResolver configurationResolver, GraphService graphService)
        : base(configurationResolver, graphService)
    {
    }

    /// <summary>
    /// Gets all groups.
    /// </summary>
    /// <value>
    /// All groups.
    /// </value>
    public IDictionary<string, UserGroupDetailed> AllGroups => _allGroups;

    /// <summary>
    /// Gets all group members.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <returns></returns>
    public List<DirectoryObject> GetAllGroupMembers(Guid groupId)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        var groupMembers = new List<DirectoryObject>();
        // Only the first page is requested here, sized by the configured Graph page size, with a
        // retry option labelled by the endpoint name and given a count of 10. ExecuteSyncTask
        // blocks until this request finishes.
        var members = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Groups[groupId.ToString()].Members.GetAsync(requestConfiguration =>
        {
            requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
            {
                GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.Members.MembersRequestBuilder.GetAsync), 10)
            };
            requestConfiguration.QueryParameters.Top = ConfigurationResolver.MicrosoftGraphPageSize;
        }));

        // The iterator reads the first page, then follows each next link. The callback appends
        // every object and returns true, so iteration never stops early. Directory objects of
        // every kind are kept here; only ConvertGroupMembers narrows them to users.
        var pageIterator = Microsoft.Graph.PageIterator<DirectoryObject, DirectoryObjectCollectionResponse>
            .CreatePageIterator(GraphService.Application, members, member => { groupMembers.Add(member); return true; });

        // Blocks until all pages are read, so the list is complete when it is returned.
        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return groupMembers;
    }

    /// <summary>
    /// Gets the o365 group SharePoint lists.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <returns></returns>
    public List<Microsoft.Graph.Models.List> GetO365GroupSharePointLists(Guid groupId)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        var listItems = new List<Microsoft.Graph.Models.List>();
        // Lists come from the group's root site and are paged the same way as in
        // GetAllGroupMembers, so every list on every page is collected.
        var lists = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Groups[groupId.ToString()].Sites[SharePointSiteId].Lists.GetAsync(requestConfiguration =>
        {
            requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
            {
                GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.Sites.Item.Lists.ListsRequestBuilder.GetAsync), 10)
            };
            requestConfiguration.QueryParameters.Top = ConfigurationResolver.MicrosoftGraphPageSize;
        }));

        var pageIterator = Microsoft.Graph.PageIterator<Microsoft.Graph.Models.List, ListCollectionResponse>
            .CreatePageIterator(GraphService.Application, lists, list => { listItems.Add(list); return true; });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return listItems;
    }

    /// <summary>
    /// Gets all group owners.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <returns></returns>
    public List<DirectoryObject> GetAllGroupOwners(Guid groupId)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        var groupOwners = new List<DirectoryObject>();
        // Same two-step paging as GetAllGroupMembers, run against the owners endpoint instead of
        // the members endpoint.
        var owners = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Groups[groupId.ToString()].Owners.GetAsync(requestConfiguration =>
        {
            requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
            {
                GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.Owners.OwnersRequestBuilder.GetAsync), 10)
            };
            requestConfiguration.QueryParameters.Top = ConfigurationResolver.MicrosoftGraphPageSize;
        }));

        var pageIterator = Microsoft.Graph.PageIterator<DirectoryObject, DirectoryObjectCollectionResponse>
            .CreatePageIterator(GraphService.Application, owners, owner => { groupOwners.Add(owner); return true; });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return groupOwners;
    }

    /// <summary>
    /// Gets the unified group by id.
    /// </summary>
    /// <param name="groupId">The group id.</param>
    /// <returns></returns>
    public Group GetUnifiedGroupById(Guid groupId)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        // The $select limits the response to id and resourceProvisioningOptions, so every other
        // property of the returned Group is null. Unlike GetGroupLivenessById, no error is caught
        // here, and a missing group surfaces as an exception.
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Groups[groupId.ToString()]
                .GetAsync(requestConfiguration =>
                {
                    requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                    {
                        GraphService.RetryHandlerOption($"{nameof(Microsoft.Graph.Groups.Item.GroupItemRequestBuilder.GetAsync)} {groupId}", 10)
                    };
                    requestConfiguration.QueryParameters.Select = new[]{ "id","resourceProvisioningOptions" };
                }));
    }

    /// <summary>
    /// Gets the group liveness by id.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <returns>A group if it exists or null if not.</returns>
    public Group GetGroupLivenessById(Guid groupId)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        try
        {
            // NotFound is passed to the retry option, and a 404 ODataError that still reaches this
            // method becomes null, so a missing group reads as null while any other error
            // propagates. Only id is selected, because presence is all the caller learns.
            return TaskHelper
                .ExecuteSyncTask(() => GraphService.Application.Groups[groupId.ToString()]
                    .GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                        {
                            GraphService.RetryHandlerOption($"{nameof(Microsoft.Graph.Groups.Item.GroupItemRequestBuilder.GetAsync)} {groupId}",
                                10, null, new List<HttpStatusCode> { HttpStatusCode.NotFound })
                        };
                        requestConfiguration.QueryParameters.Select = ["id"];
                    }));
        }
        catch (Microsoft.Graph.Models.ODataErrors.ODataError oe) when (404.Equals(oe.ResponseStatusCode))
        {
            // Expected in some cases, will return null
            return null;
        }
    }

    /// <summary>
    /// Gets the o365 groups.
    /// </summary>
    /// <param name="emailPrefix">Optional: Filter: Users Email-Part until '@' e.g. "john.doe"</param>
    /// <param name="emailDomain">Optional: Filter: Email domain e.g. "domain.tld"</param>
    /// <param name="throwIfEmpty">if set to <c>true</c> [throw if empty].</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    /// <exception cref="MelveVia.Migrate.Migration.Microsoft.Exceptions.MicrosoftGroupException"></exception>
    public List<Group> GetOffice365Groups(string emailDomain = null, string emailPrefix = null,
        bool throwIfEmpty = true, CancellationToken? cancellationToken = null)
    {
        List<Group> groups = [];
        // The filter starts as the quoted word Unified; with a prefix it grows into "'Unified' and
        // mail eq '<address>'".
        var unifiedGroups = "\'Unified\'";

        if (!string.IsNullOrEmpty(emailPrefix))
        {
            if (!StringUtil.IsValidEmail(emailPrefix))
            {
                emailPrefix = $"{emailPrefix}@{emailDomain}";
            }

            // Escaping happens after the domain is appended, so the whole address is escaped
            // before it goes inside the single quotes of the filter.
            emailPrefix = StringUtil.EscapeText(emailPrefix);
            unifiedGroups =
                $"{unifiedGroups} and mail eq '{emailPrefix}'";
        }
        else
        {
            Logger.Debug("When downloading O365 groups no mail filter is set (all groups)");
        }

        // Cancellation is checked once before the first request and again for each group while
        // paging. A cancelled token throws OperationCanceledException, and the groups gathered so
        // far are discarded.
        cancellationToken?.ThrowIfCancellationRequested();
        var queryParameters = TaskHelper
            .ExecuteSyncTask(() => GraphService.Application.Groups
                .GetAsync(requestConfiguration =>
                {
                    requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                    {
                        GraphService.RetryHandlerOption($"{nameof(GraphService.Application.Groups.GetAsync)} {unifiedGroups}", 10)
                    };
                    requestConfiguration.QueryParameters.Filter = unifiedGroups;
                }));

        var pageIterator = PageIterator.CreatePageIterator(GraphService.Application, queryParameters, group =>
        {
            cancellationToken?.ThrowIfCancellationRequested();
            groups.Add(group);
            return true;
        });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        // This check runs only when at least one group came back, so an empty result never throws,
        // even with throwIfEmpty set. It throws when none of the returned groups lists Unified in
        // GroupTypes.
        if (throwIfEmpty && groups.Count > 0)
        {
            if (!groups.Any(x => x.GroupTypes.Contains("Unified")))
            {
                throw new MicrosoftGroupException(GraphService.Direction,
                    "Detected issue while parsing Groups from Office 365 API - please convert your Users & Groups Comma Separated Values file manually.");
            }
        }

        return groups;
    }

    /// <summary>
    /// Gets the group drive.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <param name="ignoreHttpStatus">The ignore HTTP status.</param>
    /// <returns>null if it doesn't exist</returns>
    public Drive GetGroupDrive(Guid groupId, List<HttpStatusCode> ignoreHttpStatus)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        // The drive is returned without a null check, so callers must handle whatever the call
        // yields for the codes in ignoreHttpStatus.
        var drive = TaskHelper
            .ExecuteSyncTask(() => GraphService.Application.Groups[groupId.ToString()].Drive
                .GetAsync(requestConfiguration =>
                {
                    requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                    {
                        GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.Drive.DriveRequestBuilder.GetAsync), 10, ignoreHttpStatus)
                    };
                }));

        return drive;
    }

    /// <summary>
    /// Gets the group conversations.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <param name="maxPages">The page size requested from the API.</param>
    /// <param name="ignoreHttpStatus">The ignore HTTP status.</param>
    /// <returns>null if it doesn't exist</returns>
    public List<Conversation> GetGroupConversations(Guid groupId, int maxPages = 0, List<HttpStatusCode> ignoreHttpStatus = null)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        var conversations = new List<Conversation>();
        // The variable named members holds conversations. Paging then follows the same pattern as
        // in GetAllGroupMembers.
        var members = TaskHelper.ExecuteSyncTask(() =>
            GraphService.Application.Groups[groupId.ToString()].Conversations.GetAsync(requestConfiguration =>
            {
                requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                {
                    GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.Conversations.ConversationsRequestBuilder.GetAsync), 10, ignoreHttpStatus)
                };
                // maxPages is sent as the page size. With the default of 0, no Top is sent and
                // the API's own page size applies.
                if (maxPages > 0)
                {
                    requestConfiguration.QueryParameters.Top = maxPages;
                }
            }));

        var pageIterator = Microsoft.Graph.PageIterator<Conversation, ConversationCollectionResponse>
            .CreatePageIterator(GraphService.Application, members, member => { conversations.Add(member); return true; });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return conversations;
    }

    /// <summary>
    /// Gets the team plans.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <param name="ignoreHttpStatus">The ignore HTTP status.</param>
    /// <returns>null if it doesn't exist</returns>
    public List<PlannerPlan> GetTeamPlans(string groupId, List<HttpStatusCode> ignoreHttpStatus)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        var teamPlans = new List<PlannerPlan>();
        // groupId is a string here, so the guard checks for an empty string rather than an empty
        // Guid. ignoreHttpStatus goes to the retry option as its fourth argument.
        var plans = TaskHelper.ExecuteSyncTask(() =>
            GraphService.Application.Groups[groupId].Planner.Plans
                .GetAsync(requestConfiguration =>
                {
                    requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                    {
                        GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.Planner.Plans.PlansRequestBuilder.GetAsync), 10, null, ignoreHttpStatus)
                    };
                }));

        var pageIterator = Microsoft.Graph.PageIterator<PlannerPlan, PlannerPlanCollectionResponse>
            .CreatePageIterator(GraphService.Application, plans, member => { teamPlans.Add(member); return true; });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return teamPlans;
    }

    /// <summary>
    /// Gets the internal group by email.
    /// </summary>
    /// <param name="groupMailName">Name of the group mail - identifier until '@'</param>
    /// <param name="groupDomain">The group domain.</param>
    /// <returns></returns>
    public InternalO365Group GetInternalGroupByEmail(string groupMailName, string groupDomain)
    {
        ThrowIf.Argument.IsEmpty(groupMailName, nameof(groupMailName));

        // The domain goes first because the public overload takes emailDomain before emailPrefix.
        var groups = GetOffice365Groups(groupDomain, groupMailName);

        // Exactly one match is converted. Several matches log a warning and, like no match, yield
        // null, so the return value alone can't tell a duplicate from a miss.
        if (groups is { Count: 1 })
        {
            return ToInternalO365Group(groups.First());
        }

        if (groups is { Count: > 1 })
        {
            Logger.Warn($"{nameof(groupMailName)} should be unique but {groups.Count} groups was found for '{groupMailName}'");
        }

        return null;
    }

    /// <summary>
    /// Gets the groups.
    /// </summary>
    /// <param name="emailPrefix">Optional: Filter: Users Email-Part until '@' e.g. "john.doe"</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    private List<Group> GetOffice365Groups(string emailPrefix, CancellationToken? cancellationToken)
    {
        // Forwards the cancellation token to the public overload, with throwIfEmpty fixed to true.
        return
            GetOffice365Groups(emailPrefix, throwIfEmpty: true, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Gets the members of a group.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <returns></returns>
    public List<InternalSystemGroupMember> GetGroupMembers(Guid groupId)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        var groupMembers = GetAllGroupMembers(groupId);

        // Non-user members are dropped by ConvertGroupMembers, and each remaining user is tagged
        // MEMBER.
        return ConvertGroupMembers(groupMembers, groupId, InternalSystemGroupMemberType.MEMBER);
    }

    /// <summary>
    /// Gets the owner only members of a group. (+1 entry for each member avoids calling GetGroupOwners)
    /// Edge: Don't support a group member with Owner privileges by intention.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    public List<InternalSystemGroupMember> GetGroupOwnerMembers(Guid groupId)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        // At this point the variable named owners holds the full member list; owners are removed
        // from it on the next lines.
        var owners = GetAllGroupMembers(groupId);
        var ownerList = GetAllGroupOwners(groupId);

        // Drops every member whose Id matches an owner's Id, ignoring case and skipping null ids,
        // so each owner appears once, as OWNER. Example: members A, B, C and owners B, D give
        // MEMBER A, C and OWNER B, D. D is listed even though it is not a member.
        owners.RemoveAll(x => ownerList.Any(y => y?.Id != null && x?.Id != null && y.Id.Equals(x.Id, StringComparison.OrdinalIgnoreCase)));

        List<InternalSystemGroupMember> members = [];
        members.AddRange(ConvertGroupMembers(owners, groupId, InternalSystemGroupMemberType.MEMBER));
        members.AddRange(ConvertGroupMembers(ownerList, groupId, InternalSystemGroupMemberType.OWNER));

        return members;
    }

    /// <summary>
    /// Gets the groups.
    /// </summary>
    /// <param name="emailPrefix">Optional: Filter: Users Email-Part until '@' e.g. "john.doe"</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    public List<InternalSystemGroup> GetGroups(string emailPrefix, CancellationToken? cancellationToken = null)
    {
        return GetInternalGroups(emailPrefix, cancellationToken);
    }

    /// <summary>
    /// Gets the owners of a group.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <returns></returns>
    public List<InternalSystemGroupMember> GetGroupsOwners(Guid groupId)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        var groupMembers = GetAllGroupOwners(groupId);

        // Owners go through the same user-only conversion as members, tagged OWNER.
        return ConvertGroupMembers(groupMembers, groupId, InternalSystemGroupMemberType.OWNER);
    }

    /// <summary>
    /// Gets the groups.
    /// </summary>
    /// <param name="emailPrefix">Optional: Filter: Users Email-Part until '@' e.g. "john.doe"</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    private List<InternalSystemGroup> GetInternalGroups(string emailPrefix, CancellationToken? cancellationToken)
    {
        cancellationToken?.ThrowIfCancellationRequested();

        List<InternalSystemGroup> groups = [];
        // The fetch itself gets a null token, so cancellation is seen only before and after it,
        // not while paging.
        var currentOffice365Groups = GetOffice365Groups(emailPrefix, default(CancellationToken?));

        cancellationToken?.ThrowIfCancellationRequested();

        // Each group goes through ToInternalO365Group, which throws FormatException for a non-GUID
        // id and so ends the whole conversion.
        foreach (var group in currentOffice365Groups)
        {
            groups.Add(ToInternalO365Group(group));
        }

        return groups;
    }

    /// <summary>
    /// Initialises the group cache.
    /// </summary>
    /// <param name="email">The email.</param>
    /// <param name="progress">The progress.</param>
    public void InitialiseGroupCache(string email, Action<int, bool> progress)
    {
        ThrowIf.Argument.IsEmpty(email, nameof(email));
        // The user's current status is saved so it can be put back after loading. When no
        // statistics exist, loading runs without any status change.
        var userStatistics = _statisticsManager.GetUserStatistics(ConfigurationResolver.Configuration, email);

        string status = null;
        if (userStatistics != null)
        {
            status = userStatistics.Status;
            userStatistics.UpdateStatus($"{Constants.HOLD_ICON} Waiting on cache", MigrationState.Running);
        }

        try
        {
            // Assigning here replaces any earlier cache with the dictionary LoadGroups returns.
            _allGroups = LoadGroups(progress);
        }
        finally
        {
            // The finally restores the saved status even when loading throws. The null-conditional
            // skips this when no statistics were found.
            userStatistics?.UpdateStatus(status, MigrationState.Running);
        }
    }

    /// <summary>
    /// Gets the office365 group SharePoint URL.
    /// </summary>
    /// <param name="office365GroupId">The office365 group id.</param>
    /// <returns></returns>
    /// <exception cref="MicrosoftGroupException"></exception>
    public string GetO365GroupSharePointUrl(Guid office365GroupId)
    {
        ThrowIf.Argument.IsEmpty(office365GroupId, nameof(office365GroupId));

        // Reads the group's root site. Only its WebUrl is used afterwards.
        BaseItem site = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Groups[office365GroupId.ToString()]
            .Sites[SharePointSiteId]
            .GetAsync(requestConfiguration =>
            {
                requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                {
                    GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.Sites.Item.SiteItemRequestBuilder.GetAsync), 10)
                };
            }));

        // A site without a WebUrl raises MicrosoftGroupException, with the group id in the
        // message.
        if (string.IsNullOrEmpty(site.WebUrl))
        {
            throw new MicrosoftGroupException(
                GraphService.Direction, $"Unable to find O365 GroupSite URL for '{office365GroupId}");
        }

        return site.WebUrl;
    }

    /// <summary>
    /// Adds the group member.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <param name="memberId">The member id.</param>
    /// <param name="ignoreHttpStatus">The ignore HTTP status.</param>
    public void AddGroupMember(Guid groupId, string memberId, List<HttpStatusCode> ignoreHttpStatus = null)
    {
        ThrowIf.Argument.IsEmpty(memberId, nameof(memberId));
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        // The reference names the member's directory object by id under the Graph v1.0 root. The
        // path segment is built from the type name DirectoryObject plus "s".
        ReferenceCreate requestBody = new()
        {
            OdataId = $"https://graph.microsoft.com/v1.0/{nameof(DirectoryObject)}s/{memberId}"
        };

        // Posting the reference to the members $ref collection adds the member. The codes in
        // ignoreHttpStatus are handed to the retry option.
        TaskHelper.ExecuteSyncTask(() =>
            GraphService.Application.Groups[groupId.ToString()].Members.Ref.PostAsync(requestBody, requestConfiguration =>
            {
                requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                {
                    GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.Members.Ref.RefRequestBuilder.PostAsync), 10, ignoreHttpStatus)
                };
            }));
    }

    /// <summary>
    /// Adds the group owner.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <param name="memberId">The member id.</param>
    /// <param name="ignoreHttpStatus">The ignore HTTP status.</param>
    public void AddGroupOwner(Guid groupId, string memberId, List<HttpStatusCode> ignoreHttpStatus = null)
    {
        ThrowIf.Argument.IsEmpty(memberId, nameof(memberId));
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        ReferenceCreate requestBody = new()
        {
            OdataId = $"https://graph.microsoft.com/v1.0/{nameof(DirectoryObject)}s/{memberId}"
        };

        // Same as AddGroupMember, but posted to the owners $ref collection.
        TaskHelper.ExecuteSyncTask(() => 
            GraphService.Application.Groups[groupId.ToString()].Owners.Ref.PostAsync(requestBody, requestConfiguration =>
            {
                requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                {
                    GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.Owners.Ref.RefRequestBuilder.PostAsync), 10, ignoreHttpStatus)
                };
            }));
    }

    /// <summary>
    /// Removes the group member.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <param name="memberId">The member identifier.</param>
    public void RemoveGroupMember(Guid groupId, string memberId)
    {
        ThrowIf.Argument.IsEmpty(memberId, nameof(memberId));
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        // Deletes only the membership reference; the directory object itself is left in place.
        TaskHelper.ExecuteSyncTask(() => GraphService.Application.Groups[groupId.ToString()].Members[memberId].Ref
            .DeleteAsync(requestConfiguration =>
            {
                requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                {
                    GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.Members.Item.Ref.RefRequestBuilder.DeleteAsync), 10)
                };
            }));
    }

    /// <summary>
    /// Removes the group Owner.
    /// </summary>
    /// <param name="memberId">The member id.</param>
    /// <param name="groupId">The group identifier.</param>
    public void RemoveGroupOwner(string memberId, Guid groupId)
    {
        ThrowIf.Argument.IsEmpty(memberId, nameof(memberId));
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        // Parameters here come in the order memberId then groupId, the reverse of
        // RemoveGroupMember. Because one is a string and the other a Guid, swapped arguments fail
        // to compile.
        TaskHelper.ExecuteSyncTask(() => GraphService.Application.Groups[groupId.ToString()].Owners[memberId].Ref
            .DeleteAsync(requestConfiguration =>
            {
                requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                {
                    GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.Owners.Item.Ref.RefRequestBuilder.DeleteAsync), 10)
                };
            }));
    }

    /// <summary>
    /// Inserts the group for an office 365 group
    /// </summary>
    /// <param name="group">The group.</param>
    /// <param name="additionalData">From the destination groups (Only on update) and possibility to add an Owner to the Group</param>
    /// <exception cref="MelveVia.Migrate.Migration.Microsoft.Exceptions.O365ImporterException"></exception>
    public void CreateGroup(InternalO365Group group, Dictionary<string, object> additionalData)
{
    ThrowIf.Argument.IsNull(group, nameof(group));

    // An empty name is rejected before any request, with O365ImporterException.
    if (string.IsNullOrEmpty(group.Name))
    {
        throw new O365ImporterException($"Name attribute is required for insert group");
    }

    // SecurityEnabled false, MailEnabled true and the Unified group type together request a
    // Microsoft 365 group. MailNickname is the part of ImportId before '@'. additionalData is sent
    // as extra properties on the same request, which the parameter doc names as the way to add an
    // owner.
    var graphRequest = new Group
    {
        DisplayName = group.Name,
        MailNickname = StringUtil.GetEmailNamePart(group.ImportId),
        Visibility = group.Visibility,
        // Sets a value indicating whether this Group is a Security Group or not.
        SecurityEnabled = false,
        MailEnabled = true,
        GroupTypes = new List<string> { "Unified" },
        AdditionalData = additionalData
    };

    // The description is sent only when non-empty, so an empty one leaves the property unset.
    if (!string.IsNullOrEmpty(group.Description))
    {
        graphRequest.Description = group.Description;
    }

    var createdGroup = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Groups
        .PostAsync(graphRequest, requestConfiguration =>
        {
            requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
            {
                GraphService.RetryHandlerOption(nameof(GraphService.Application.Groups.PostAsync), 10)
            };
        }));

    // Writes the new id back into the caller's object. Guid.Parse throws FormatException if the
    // returned id is not a GUID.
    group.GroupId = Guid.Parse(createdGroup.Id);
}


    /// <summary>
    /// Creates the team from group.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <param name="ignoreConflictingStatus">The ignore conflicting status codes.</param>
    /// <param name="ignoreHttpStatus">The ignore HTTP status codes.</param>
    public Team CreateTeamFromGroup(Guid groupId, List<HttpStatusCode> ignoreConflictingStatus, List<HttpStatusCode> ignoreHttpStatus = null)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        // An empty Team body is PUT on the group's team endpoint, so the team is created from the
        // existing group with default settings. Both status lists go to the retry option.
        Team team = new();
        return TaskHelper.ExecuteSyncTask(() => 
            GraphService.Application.Groups[groupId.ToString()].Team.PutAsync(team, requestConfiguration =>
            {
                requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                {
                    GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.Team.TeamRequestBuilder.PutAsync), 10, ignoreHttpStatus,
                        ignoreConflictingStatus)
                };
            }));
    }

    /// <summary>
    /// Updates the group.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <param name="group">The group.</param>
    /// <param name="ignoreHttpStatus">The ignore HTTP status.</param>
    /// <returns>the current group</returns>
    public Group UpdateGroup(Guid groupId, Group group, List<HttpStatusCode> ignoreHttpStatus = null)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));
        ThrowIf.Argument.IsNull(group, nameof(group));

        // The given Group object is sent as the PATCH body, and the call's result is returned
        // unchanged.
        var result = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Groups[groupId.ToString()]
            .PatchAsync(group, requestConfiguration =>
            {
                requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
            {
                GraphService.RetryHandlerOption(nameof(Microsoft.Graph.Groups.Item.GroupItemRequestBuilder.PatchAsync), 10, null, ignoreHttpStatus)
            };
            }));

        return result;
    }

    /// <summary>
    /// Runs one filtered group query and adds each result to the shared dictionary. The parameter
    /// named upn is used verbatim as the $filter expression. It is called concurrently from
    /// InitialiseGroupDictionary, once per query string.
    /// </summary>
    private int InitialiseGroups(string upn,
        IDictionary<string, UserGroupDetailed> allGroups)
    {
        var queryParameters = TaskHelper
            .ExecuteSyncTask(() => 
                GraphService.Application.Groups
                    .GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                        {
                            GraphService.RetryHandlerOption($"{nameof(GraphService.Application.Groups.GetAsync)} {upn}", 10)
                        };
                        requestConfiguration.QueryParameters.Filter = upn;
                    }));

        var totalCount = 0;
        // Every returned group is counted, including those AddUserGroupDetailed skips as
        // duplicates. The count is therefore the number this query returned, not the number newly
        // cached.
        var pageIterator = PageIterator.CreatePageIterator(GraphService.Application, queryParameters, group =>
        {
            AddUserGroupDetailed(group, allGroups);
            totalCount++;
            return true;
        });

        TaskHelper.ExecuteSyncTask(() =>
            pageIterator.IterateAsync());

        return totalCount;
    }

    /// <summary>
    /// Adds one cache entry keyed by mail, falling back to display name and then to an empty
    /// string. Groups with neither mail nor name share one key, so only the first is kept. Later
    /// duplicates leave the first entry unchanged.
    /// </summary>
    private static void AddUserGroupDetailed(Group group, IDictionary<string, UserGroupDetailed> allGroups)
    {
        // Some of our groups are set to group.Email so we prioritise email over DisplayName
        var userId = !string.IsNullOrEmpty(group.Mail) ? group.Mail : group.DisplayName ?? string.Empty;

        // Skip duplicates
        if (allGroups.ContainsKey(userId))
        {
            return;
        }

        // Scope starts as Domain Local and changes only for groups with no GroupTypes, so a
        // Unified group always stays Domain Local.
        var scope = "Domain Local";

        // We cant be 100% sure what these values are since all o365 groups will have the value Unified
        // indicating they are all unified groups and other properties such as m_MailEnabled and m_SecurityEnabled look empty when fetching
        // one by one on small sample sizes
        if (group.GroupTypes == null || !group.GroupTypes.Any())
        {
            // Missing flags count as false through GetValueOrDefault.
            var mailEnabled = group.MailEnabled.GetValueOrDefault();
            var securityEnabled = group.SecurityEnabled.GetValueOrDefault();

            // Trace: MailEnabled false with SecurityEnabled true gives Global, and both true gives
            // Universal. Mail-only, or neither flag, keeps Domain Local.
            if (!mailEnabled && securityEnabled)
            {
                scope = "Global";
            }
            else if (mailEnabled && securityEnabled)
            {
                scope = "Universal";
            }
        }

        // InternalId joins mail, or display name when mail is null, with the scope; a group named
        // Sales with no mail and security only gives "Sales|Global". The regex strips every run of
        // word characters followed by a colon, ignoring case, so an SMTP: or smtp: prefix is
        // removed. The case-insensitive set then merges entries that differ only in prefix or
        // case. Null proxy addresses give an empty set.
        var userGroupDetailed = new UserGroupDetailed
        {
            DisplayName = group.DisplayName,
            UniqueId = group.Id, // We only really care about the unique ID (oddly in this case its the internal ID)
            Scope = scope,
            Email = group.Mail ?? string.Empty,
            InternalId = $"{group.Mail ?? group.DisplayName}|{scope}",
            Description = group.Description ?? string.Empty,

            ProxyAddresses = group.ProxyAddresses != null
                ? new HashSet<string>(group.ProxyAddresses.Select(x =>
                    {
                        // Remove prefix like 'SMTP:' from the proxy address
                        return Regex.Replace(x, @"\w+:", string.Empty, RegexOptions.IgnoreCase);
                    }),
                    StringComparer.OrdinalIgnoreCase)
                : []
        };

        // Add throws on an existing key. The ContainsKey check above makes the first-seen group
        // win.
        allGroups.Add(userId, userGroupDetailed);
    }
    /// <summary>
    /// Maps a Graph group to InternalO365Group. The id must parse as a GUID, or FormatException is
    /// thrown. Export and import type both come from O365GroupHelper.IsMicrosoftTeam, so a group is
    /// either a team or a unified group on both sides.
    /// </summary>
    private static InternalO365Group ToInternalO365Group(Group group)
    {
        ThrowIf.Argument.IsNull(group, nameof(group));

        if (Guid.TryParse(group.Id, out var groupId) == false)
        {
            throw new FormatException(
                $"{nameof(Group)} 'id' attribute expected to be valid guid but received '{group.Id}'");
        }

        var migrationType = O365GroupHelper.IsMicrosoftTeam(group.AdditionalData, group.ResourceProvisioningOptions) ? UserType.MicrosoftTeam : UserType.UnifiedGroup;
        // Only the exact, case-sensitive string Private gives None. Public, null or any other
        // value gives Write.
        var emailPermission = group.Visibility == "Private" ? GroupPermissionLevel.None : GroupPermissionLevel.Write;

        // Email and Id both take Mail, and ImportId is the part of Mail before '@'.
        return new()
        {
            Name = group.DisplayName,
            Description = group.Description,
            Email = group.Mail,
            Id = group.Mail,
            ImportId = StringUtil.GetEmailNamePart(group.Mail),
            ExportUserType = migrationType,
            ImportUserType = migrationType,
            EmailPermission = emailPermission,
            GroupId = groupId,
            Visibility = group.Visibility,
            CreatedDateTime = group.CreatedDateTime
        };
    }

    /// <summary>
    /// Keeps only entries that are User objects and identifies each by user principal name. Every
    /// other directory object type is dropped. It throws on an empty group id, an empty member type
    /// or a null list, so an empty list is the only way to get an empty result without an error.
    /// </summary>
    private static List<InternalSystemGroupMember> ConvertGroupMembers(List<DirectoryObject> members,
        Guid groupId, string memberType)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));
        ThrowIf.Argument.IsEmpty(memberType, nameof(memberType));
        ThrowIf.Argument.IsNull(members, nameof(members));

        List<InternalSystemGroupMember> internalMembers = [];
        
        foreach (DirectoryObject member in members)
        {
            if (member is User user)
            {
                internalMembers.Add(new InternalSystemGroupMember
                {
                    GroupId = groupId.ToString(),
                    MemberType = memberType,
                    MemberId = user.UserPrincipalName
                });
            }
        }

        return internalMembers;
    }

    /// <summary>
    /// Runs one filtered query per string from GetUserGroupQueryStrings, up to 10 at once, all
    /// writing into the same dictionary. progress is called once per query, with that query's count
    /// and true, and may be called from several threads.
    /// </summary>
    private void InitialiseGroupDictionary(IDictionary<string, UserGroupDetailed> groups, Action<int, bool> progress)
    {
        Parallel.ForEach(
            GraphServiceUtil.GetUserGroupQueryStrings(),
            new ParallelOptions { MaxDegreeOfParallelism = 10 },
            upn =>
            {
                int count = InitialiseGroups(upn, groups);

                progress?.Invoke(count, true);
                Logger.Debug($"Got a total of {count} groups for domain '{ConfigurationResolver.Domain}' querying {nameof(GraphService.Application.Groups)}, '{upn}'");
            });
    }

    /// <summary>
    /// Loads the group cache inside MutexLocker.LockAndExecute, using a lock name built from the
    /// domain. The backing store is SqliteBackedDictionaryStatic when CacheUsersAndGroups is set
    /// and SqliteBackedDictionary otherwise. Both are opened under the name
    /// "{Domain}_cached_groups".
    /// </summary>
    private IDictionary<string, UserGroupDetailed> LoadGroups(Action<int, bool> progress)
    {
        IDictionary<string, UserGroupDetailed> allGroups = null;
        MutexLocker.LockAndExecute(() =>
        {
            IDictionary<string, UserGroupDetailed> result;
            if (ConfigurationResolver.Configuration.CacheUsersAndGroups)
            {
                result = new SqliteBackedDictionaryStatic<UserGroupDetailed>(ConfigurationResolver.Configuration,
                    $"{ConfigurationResolver.Domain}_cached_groups", true);
            }
            else
            {
                result = new SqliteBackedDictionary<UserGroupDetailed>(ConfigurationResolver.Configuration,
                    $"{ConfigurationResolver.Domain}_cached_groups", true);
            }

            // Captured in the outer variable so it can be returned once the locked action has
            // finished.
            allGroups = result;

            Logger.Debug(
                $"Start {(result.Count == 0 ? "loading" : "reusing")} groups related to the domain '{ConfigurationResolver.Domain}' (Config.CacheUsersAndGroups: {ConfigurationResolver.Configuration.CacheUsersAndGroups})");

            // A count of zero is the only trigger for querying Graph. Any store that already holds
            // entries is reused as is, even if an earlier load stopped partway.
            if (result.Count == 0)
            {
                InitialiseGroupDictionary(result, progress);
                Logger.Debug($"Total Number of Groups Total: {result.Count} for Domain {ConfigurationResolver.Domain}");
            }
            else
            {
                Logger.Debug($"Total Number of Groups From Cache: {result.Count} for Domain {ConfigurationResolver.Domain}");
            }
        }, $"_unique_system_groups{ConfigurationResolver.Domain}", -1);

        return allGroups;
    }
}
