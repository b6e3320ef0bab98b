/*
 * GetCachedUsers fills the user cache: under a per-domain mutex it opens a SQLite-backed
 * dictionary and, only if that dictionary is empty, has GetAllUsersParallel run the filter queries
 * from GraphServiceUtil in parallel. Each query goes through GetUsersWithFilter, Iterate and
 * AddUserGroupDetailed. InitialiseUsersCache wraps this, stores the result in _allUsers and sets
 * the user's status while it waits. Owned-object lookups are kept per direction and id in
 * _ownedObjects for as long as the service lives. The other calls each make one Graph request with
 * a retry option and page through the results where Graph pages them.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Users.Item.CheckMemberGroups;
using Microsoft.Kiota.Abstractions;
using NLog;
using Constants = MelveVia.Migrate.Migration.Microsoft.Constants;

namespace MelveVia.Migrate.Migration.Microsoft.Service;

/// <summary>
/// The tenant's users through Graph: single lookups, membership and ownership checks, drives and
/// chat members, and the per-domain user cache (AllUsers), kept like the group cache: keyed by
/// mail (else the principal name), filled once per domain under a mutex.
/// </summary>
internal sealed class UserDirectoryService(IGraphConfigurationResolver config, GraphService graphService) : GraphBaseService(config, graphService), IUsersService
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(UserDirectoryService));
    /// <summary>
    /// This stays null until InitialiseUsersCache has run, so AllUsers returns null before then.
    /// </summary>
    private IDictionary<string, UserGroupDetailed> _allUsers;
    /// <summary>
    /// The key is "{direction}:{id}"; entries are never removed.
    /// </summary>
    private readonly ConcurrentDictionary<string, List<string>> _ownedObjects = new();

    public IDictionary<string, UserGroupDetailed> AllUsers => _allUsers;

    public List<string> CheckMemberGroups(string userId, List<string> groupIds)
    {
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        var response = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Users[userId].CheckMemberGroups
            .PostAsCheckMemberGroupsPostResponseAsync(new CheckMemberGroupsPostRequestBody { GroupIds = groupIds },
                c => c.Options = Retry($"{nameof(CheckMemberGroups)} {userId}")));
        // Graph returns the ids from groupIds the user belongs to; a null response or a null Value
        // gives an empty list.
        return response?.Value ?? new List<string>();
    }

    public void InitialiseUsersCache(string user, Action<int, bool> progress)
    {
        ThrowIf.Argument.IsEmpty(user, nameof(user));
        // With no statistics manager or no statistics for this user, the status steps below are
        // skipped.
        var userStatistics = _statisticsManager?.GetUserStatistics(ConfigurationResolver.Configuration, user);

        // The current status is saved so it can be put back after the wait.
        string status = null;
        if (userStatistics != null)
        {
            status = userStatistics.Status;
            userStatistics.UpdateStatus($"{Constants.HOLD_ICON} Waiting on cache", MigrationState.Running);
        }

        try
        {
            _allUsers = GetCachedUsers(progress);
        }
        finally
        {
            // This runs in finally, so the saved status comes back even when filling the cache
            // throws; the exception still propagates.
            userStatistics?.UpdateStatus(status, MigrationState.Running);
        }
    }

    public List<string> CheckOwnedObjects(string userId)
    {
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        var ids = new List<string>();
        var response = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Users[userId].OwnedObjects
            .GetAsync(c => c.Options = Retry($"{nameof(CheckOwnedObjects)} {userId}")));
        // All pages of owned objects are walked, and only each object's id is kept.
        Iterate<DirectoryObject, DirectoryObjectCollectionResponse>(response, o => ids.Add(o.Id));
        return ids;
    }

    public List<User> GetUserQuery(string userEmail, string selectProperties)
    {
        ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
        var users = new List<User>();
        var escaped = userEmail.Replace("'", "''");
        var response = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Users.GetAsync(c =>
        {
            // A match on either the mail or the principal name counts, so the list can hold more
            // than one user.
            c.QueryParameters.Filter = $"mail eq '{escaped}' or userPrincipalName eq '{escaped}'";
            if (!string.IsNullOrWhiteSpace(selectProperties))
                c.QueryParameters.Select = selectProperties.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            c.Options = Retry($"{nameof(GetUserQuery)} {userEmail}");
        }));
        Iterate<User, UserCollectionResponse>(response, users.Add);
        return users;
    }

    /// <summary>
    /// Null when the tenant has no such user.
    /// </summary>
    public User GetUser(string userEmail, int maxRetry = -1)
    {
        ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
        try
        {
            // A negative maxRetry, the default, becomes 10 retries; NotFound is passed to the
            // retry option's status list.
            return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Users[userEmail].GetAsync(c =>
                c.Options = new List<IRequestOption>
                {
                    GraphService.RetryHandlerOption($"{nameof(GetUser)} {userEmail}", maxRetry < 0 ? 10 : maxRetry, null, [HttpStatusCode.NotFound])
                }));
        }
        catch (ODataError ex) when (ex.ResponseStatusCode == (int)HttpStatusCode.NotFound)
        {
            Logger.Debug("User {0} not found", userEmail);
            // Only a 404 ODataError becomes null; every other error reaches the caller.
            return null;
        }
    }

    /// <summary>
    /// As an iterator the method sends nothing until it is first enumerated, then requests one page
    /// at a time as the caller moves on.
    /// </summary>
    public IEnumerable<IEnumerable<User>> GetAllUsers()
    {
        var page = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Users.GetAsync(c =>
        {
            c.QueryParameters.Top = ConfigurationResolver.MicrosoftGraphPageSize;
            c.Options = Retry(nameof(GetAllUsers));
        }));

        // Enumeration stops on a null page, a null Value, or a page with no next link.
        while (page?.Value != null)
        {
            yield return page.Value;
            if (string.IsNullOrEmpty(page.OdataNextLink))
                yield break;

            // The next link is copied to a local so the lambda reads this page's link and not a
            // later value of page.
            var next = page.OdataNextLink;
            page = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Users.WithUrl(next).GetAsync(c => c.Options = Retry(nameof(GetAllUsers))));
        }
    }

    public void GetAllUsersParallel(IDictionary<string, UserGroupDetailed> localAllUsers, Action<int, bool> progress)
    {
        // Like the group cache: up to 10 filter queries at once, into the same dictionary.
        Parallel.ForEach(
            GraphServiceUtil.GetUserGroupQueryStrings(),
            new ParallelOptions { MaxDegreeOfParallelism = 10 },
            filter =>
            {
                int count = GetUsersWithFilter(filter, localAllUsers);
                // Each callback gets the count of a single filter query, not a running total.
                progress?.Invoke(count, true);
                Logger.Debug($"Got a total of {count} users for domain '{ConfigurationResolver.Domain}' querying '{filter}'");
            });
    }

    public int GetUsersWithFilter(string filter, IDictionary<string, UserGroupDetailed> localAllUsers)
    {
        var response = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Users.GetAsync(c =>
        {
            c.QueryParameters.Filter = filter;
            c.QueryParameters.Top = ConfigurationResolver.MicrosoftGraphPageSize;
            c.Options = Retry($"{nameof(GetUsersWithFilter)} {filter}");
        }));

        var count = 0;
        Iterate<User, UserCollectionResponse>(response, user =>
        {
            AddUserGroupDetailed(user, localAllUsers);
            // This counts every user seen, including those AddUserGroupDetailed skips as duplicate
            // keys, so the sum over filters can exceed the dictionary's Count.
            count++;
        });
        return count;
    }

    /// <summary>
    /// A user without a mailbox makes Graph refuse the mailbox settings, which reads as false.
    /// </summary>
    public bool HasUserGotMailBoxEnabled(string id, string userDisplayName)
    {
        ThrowIf.Argument.IsEmpty(id, nameof(id));
        try
        {
            // The settings themselves are discarded; only whether the call succeeds matters.
            TaskHelper.ExecuteSyncTask(() => GraphService.Application.Users[id].MailboxSettings
                .GetAsync(c => c.Options = new List<IRequestOption>
                {
                    GraphService.RetryHandlerOption($"{nameof(HasUserGotMailBoxEnabled)} {id}", 10, null, [HttpStatusCode.NotFound, HttpStatusCode.BadRequest, HttpStatusCode.Forbidden])
                }));
            return true;
        }
        catch (ODataError ex)
        {
            Logger.Debug("User {0} ({1}) has no mailbox: {2}", userDisplayName, id, ex.Error?.Code);
            return false;
        }
    }

    /// <summary>
    /// The address of the user's OneDrive; with stripLibrary the document library's segment is cut
    /// off, leaving the personal site's address.
    /// </summary>
    public string GetUserDrive(string userEmail, bool stripLibrary = true)
    {
        ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
        var drive = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Users[userEmail].Drive
            .GetAsync(c => c.Options = Retry($"{nameof(GetUserDrive)} {userEmail}")));
        // A null drive or a drive without WebUrl gives null.
        var url = drive?.WebUrl;
        if (stripLibrary && !string.IsNullOrEmpty(url))
        {
            // The index comes from the trimmed text and is applied to the untrimmed text, which
            // still works because trimming only removes characters from the end.
            var lastSlash = url.TrimEnd('/').LastIndexOf('/');
            if (lastSlash > "https://".Length)
                url = url.Substring(0, lastSlash);
        }

        return url;
    }

    public IDictionary<string, UserGroupDetailed> GetCachedUsers(Action<int, bool> progress)
    {
        IDictionary<string, UserGroupDetailed> allUsers = null;
        MutexLocker.LockAndExecute(() =>
        {
            // Both dictionary types are opened under the same "{Domain}_cached_users" name; the
            // CacheUsersAndGroups setting selects which one is used.
            IDictionary<string, UserGroupDetailed> result = ConfigurationResolver.Configuration.CacheUsersAndGroups
                ? new SqliteBackedDictionaryStatic<UserGroupDetailed>(ConfigurationResolver.Configuration, $"{ConfigurationResolver.Domain}_cached_users", true)
                : new SqliteBackedDictionary<UserGroupDetailed>(ConfigurationResolver.Configuration, $"{ConfigurationResolver.Domain}_cached_users", true);
            // allUsers is set inside the lambda, before the fill, and is returned once the lock
            // call comes back.
            allUsers = result;

            // A dictionary that already holds any entry is used as it is, and no user query is
            // made.
            if (result.Count == 0)
            {
                GetAllUsersParallel(result, progress);
            }

            Logger.Debug($"Total Number of Users: {result.Count} for Domain {ConfigurationResolver.Domain}");
        }, $"_unique_system_users{ConfigurationResolver.Domain}", -1);

        return allUsers;
    }

    public List<string> GetCachedUserOwnedObjects(string activeDirectoryId, Direction direction)
    {
        ThrowIf.Argument.IsEmpty(activeDirectoryId, nameof(activeDirectoryId));
        // If CheckOwnedObjects throws, nothing is stored. Two threads racing on one key may both
        // query Graph, but both get the stored list. The direction only separates cache entries;
        // the same query runs for either value.
        return _ownedObjects.GetOrAdd($"{direction}:{activeDirectoryId}", _ => CheckOwnedObjects(activeDirectoryId));
    }

    public User GetUserDelegated()
    {
        // This goes through the delegated client, so it returns the signed-in user rather than one
        // looked up by id.
        return TaskHelper.ExecuteSyncTask(() => GraphService.Delegated.Me.GetAsync(c => c.Options = Retry(nameof(GetUserDelegated))));
    }

    public List<ConversationMember> GetChatMembers(string userId, string chatId)
    {
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        ThrowIf.Argument.IsEmpty(chatId, nameof(chatId));
        var response = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Users[userId].Chats[chatId].Members
            .GetAsync(c => c.Options = Retry($"{nameof(GetChatMembers)} {chatId}")));
        // A null response or a null Value gives an empty list.
        return response?.Value?.ToList() ?? new List<ConversationMember>();
    }

    private List<IRequestOption> Retry(string context) => new List<IRequestOption> { GraphService.RetryHandlerOption(context) };

    private void Iterate<TItem, TResponse>(TResponse response, Action<TItem> add)
        where TResponse : global::Microsoft.Kiota.Abstractions.Serialization.IParsable, global::Microsoft.Kiota.Abstractions.Serialization.IAdditionalDataHolder, new()
    {
        if (response == null)
            return;

        // This is the same page walk as in ReadAll, except that each item goes to the given action
        // instead of into a list.
        var iterator = PageIterator<TItem, TResponse>.CreatePageIterator(GraphService.Application, response, item =>
        {
            add(item);
            return true;
        });
        TaskHelper.ExecuteSyncTask(() => iterator.IterateAsync());
    }

    private static void AddUserGroupDetailed(User user, IDictionary<string, UserGroupDetailed> allUsers)
    {
        // The key is the mail, else the principal name, else an empty string. The first user with
        // a given key wins, so all users lacking both mail and principal name share the key "" and
        // only the first of them is kept.
        var key = !string.IsNullOrEmpty(user.Mail) ? user.Mail : user.UserPrincipalName ?? string.Empty;
        if (allUsers.ContainsKey(key))
            return;

        allUsers.Add(key, new UserGroupDetailed
        {
            Login = user.UserPrincipalName ?? string.Empty,
            UniqueId = user.Id,
            DisplayName = user.DisplayName ?? string.Empty,
            UserPrincipalName = user.UserPrincipalName ?? string.Empty,
            Email = user.Mail ?? user.UserPrincipalName ?? string.Empty,
            InternalId = user.Id,
            ProxyAddresses = user.ProxyAddresses != null
                ? new HashSet<string>(user.ProxyAddresses.Select(x => Regex.Replace(x, @"\w+:", string.Empty, RegexOptions.IgnoreCase)), StringComparer.OrdinalIgnoreCase)
                : []
        });
    }
}
