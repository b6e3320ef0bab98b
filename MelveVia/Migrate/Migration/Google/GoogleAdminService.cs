/*
 * Wraps the Google Workspace Directory API, Drive v2 and Chat for the migration: it reads, creates
 * and checks users, groups, members, aliases, domains, shared drives and Chat spaces. Bare names
 * are turned into addresses by appending the lower-cased domain given at construction. Every
 * remote call goes through ExecuteWithRetry with the shared configuration, a list of HTTP statuses
 * and a ReturnBehaviour. The customer id is fetched once, on first need, and reused by the group,
 * domain and user-list calls. User, group and domain lists are kept in per-domain cache objects,
 * loaded and filled inside named global mutexes so that processes sharing the machine do not fill
 * the same cache at once.
 */
using System.Net;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Core.MaaS.Models;
using MelveVia.Migrate.Common.DI;
using Google;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Drive.v2;
using Google.Apis.Requests;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using Newtonsoft.Json.Linq;
using NLog;

namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// The base constructor supplies _configuration, which every request below passes to
/// ExecuteWithRetry and which also drives domain replacement and the cache objects.
/// </summary>
public class GoogleAdminService : ServiceBase
{
    #region Declarations
    /// <summary>
    /// Directory client built for the email passed to the constructor; it serves all user, group,
    /// member, alias and domain calls.
    /// </summary>
    private readonly DirectoryService directoryService;
    private readonly DriveService driveService;
    private static readonly Logger Logger = LogManager.GetLogger("GoogleAdminService");
    /// <summary>
    /// Picks the exception type in CheckCommonUserCheckStates and the Chat admin name, and is
    /// handed on to the service factory and to the user lookup parameters.
    /// </summary>
    private readonly bool export;
    /// <summary>
    /// Lower-cased once at construction; appended to bare user and group names, and used to build
    /// cache file names, cache keys and mutex names.
    /// </summary>
    private readonly string domain;
    /// <summary>
    /// Null until EnsureCustomerId fills it; after that it is never reset for the life of the
    /// instance.
    /// </summary>
    private string customerId;
    /// <summary>
    /// Format strings take the user email as {0}; only these four states have an entry, and
    /// CheckCommonUserCheckStates reads the map only for those four.
    /// </summary>
    private readonly Dictionary<UserCheckState, string> commonCheckAccessMessages = new Dictionary<UserCheckState, string>
    {
        { UserCheckState.Suspended, "User '{0}' is suspended, unable to proceed with the migration" },
        { UserCheckState.NonPrimary, "User '{0}' primary email address must be specified, not an alias" },
        { UserCheckState.BadDomain, "The users email address '{0}' does not match any domain names for this customer" },
        { UserCheckState.Archived, "User '{0}' is archived, unable to proceed with the migration" }
    };
    /// <summary>
    /// Static, so GetUser calls from every instance in the process run one at a time, retry waits
    /// included.
    /// </summary>
    private static readonly object UserLock = new object();
    /// <summary>
    /// Per instance, guarding only the one-time lookup of customerId.
    /// </summary>
    private readonly object _customerIdLock = new object();
    /// <summary>
    /// Address whose directory record supplies the CustomerId in EnsureCustomerId.
    /// </summary>
    private readonly string _adminEmail;
    private readonly IGoogleDirectoryUserLookupService _googleDirectoryUserLookupService;
    /// <summary>
    /// Left null when the constructor returns early in MaaS deprovisioning mode, so GetSpaces
    /// depends on the other path having run.
    /// </summary>
    private readonly HangoutsApi.IGoogleHangoutsServiceWrapper _hangoutsServiceWrapper;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="GoogleAdminService"/> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="domain">The domain.</param>
    /// <param name="export">if set to <c>true</c> [export].</param>
    public GoogleAdminService(Configuration configuration, string domain, string userEmail, bool export)
               : 
        base(configuration)
    {
        // A null domain stays null, and the interpolations below then turn a bare name such as
        // "jsmith" into "jsmith@".
        this.domain = domain?.ToLowerInvariant();
        this._adminEmail = userEmail;
        this.export = export;
        var factory = new GoogleServiceFactory(_configuration);

        this.directoryService = factory.Directory(userEmail, export);

        // Drive is requested with AdminPermissionType.NonAdministrator, yet GetSharedDrives asks
        // for domain-admin access on each request.
        this.driveService = factory.Drive(userEmail, export, AdminPermissionType.NonAdministrator);

        // In MaaS deprovisioning mode the lookup service comes from the DI container and the Chat
        // wrapper is never created.
        if (MigrationModeResolver.IsMaasMigrationMode && _configuration.IsDeprovisioningMode)
        {
            this._googleDirectoryUserLookupService = DIProvider.Resolve<IGoogleDirectoryUserLookupService>();
            return;
        }
        else
        {
            this._googleDirectoryUserLookupService = new GoogleDirectoryUserLookupService();
        }

        // Export runs use the export admin name and import runs the GMail admin name, so the Chat
        // calls act as the admin of the side being worked on.
        var googleHangoutsAdminUsername = export ? _configuration.GoogleExportAdminName : _configuration.GMailAdminName;
        this._hangoutsServiceWrapper = new HangoutsApi.GoogleHangoutsServiceWrapper(
            configuration,
            googleHangoutsAdminUsername,
            export,
            isAdmin: true);
    }

    /// <summary>
    /// Gets the nicknames.
    /// </summary>
    /// <param name="userName">User name.</param>
    /// <returns>The list of nicknames.</returns>
    public List<string> GetNicknames(string userName)
    {
        if (!StringUtil.IsValidEmail(userName))
                {
            userName = $"{userName}@{domain}";
        }

        var nicknames = new List<string>();
        // Lists the user's aliases in one request with no paging; any result other than a non-null
        // AliasesValue yields an empty list.
        var aliases = directoryService.Users.Aliases.List(userName).ExecuteWithRetry(
            _configuration,
            null,
            ReturnBehaviour.Default,
            callerMemberName: nameof(GetNicknames));

        if (aliases is { AliasesValue: not null })
        {
            // Items can come back either as typed Alias objects or as raw JObject entries, so both
            // shapes are read; items of any other type are skipped.
            foreach (var alias in aliases.AliasesValue)
                {
                if (alias is Alias alias1)
                    {
                    nicknames.Add(alias1.AliasValue);
                }
                else if (alias is JObject jObject)
                {
                    // The raw JSON form carries the value under the "alias" key; a missing key
                    // casts to null and is filtered out below.
                    nicknames.Add((string)jObject["alias"]);
                }
            }
        }

        return nicknames.Where(s => s != null).ToList(); // Sometimes it returns null in results
    }

    /// <summary>
    /// Creates the nickname.
    /// </summary>
    public void CreateNickname(string userName, string notused, string nickname)
    {
        if (!StringUtil.IsValidEmail(userName))
                {
            userName = $"{userName}@{domain}";
        }
        
        // The nickname is rewritten from export to import domain before insertion, so an alias
        // from the source tenant lands on the target's domain.
        DomainReplacer.ReplaceDomainAddreses(ref nickname, DomainReplacementType.ExportToImport, _configuration);
        
        // A 409 Conflict is listed with ReturnBehaviour.Null, and the result is discarded, so
        // inserting an alias that already exists does not stop the caller.
        var request = directoryService.Users.Aliases.Insert(new Alias { AliasValue = nickname }, userName);
        request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.Conflict }, ReturnBehaviour.Null, callerMemberName: nameof(CreateNickname));
    }

    /// <inheritdoc />
    public List<InternalSystemGroup> GetGroups(string userId, UsersObtainedHandler handler = null, bool testOnly = false, CancellationToken? cancellationToken = null)
    {
        // A missing token becomes CancellationToken.None, which never cancels.
        return GetGroups(userId, cancellationToken ?? CancellationToken.None, handler, testOnly);
    }

    /// <inheritdoc />
    public List<InternalSystemGroup> GetGroups(string userId, CancellationToken token, UsersObtainedHandler handler = null, bool testOnly = false)
    {
        // The list request is scoped by customer rather than by domain, so the customer id must be
        // known before the first page.
        EnsureCustomerId();
        var groups = new List<InternalSystemGroup>();
        GroupsResource.ListRequest request;
        Groups items;
        request = directoryService.Groups.List();
        request.Customer = customerId;
        // Pages hold up to 200 groups; the loop follows NextPageToken until it is empty.
        request.MaxResults = 200;
        int totalGroups = 0;
        // The loop ends when no page token is left; with testOnly it ends after the first page,
        // which TestGroups relies on.
        do
        {
            // Cancellation is checked before each page and returns the groups read so far rather
            // than throwing.
            if (token.IsCancellationRequested)
            {
                return groups;
            }

            items = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, callerMemberName: nameof(GetGroups));
            if (items != null)
            {
                // A null response clears the page token and ends the loop; a page with no groups
                // still carries its token forward.
                request.PageToken = items.NextPageToken;
                if (items.GroupsValue != null && items.GroupsValue.Any())
                {
                    foreach (var item in items.GroupsValue)
                    {
                        // Id and Email keep the full source address, ImportId re-targets it at the
                        // import domain through GetGroupNamePart, and SourceId becomes an empty
                        // string when the API gives no id.
                        groups.Add(
                            new InternalSystemGroup
                                {
                                Id = item.Email,
                                ImportId = GetGroupNamePart(item.Email),
                                Name = item.Name,
                                Description = item.Description,
                                EmailPermission = GroupPermissionLevel.All,
                                Email = item.Email,
                                SourceId = item.Id ?? string.Empty,
                                });
                        totalGroups++;
                    }

                    if (handler != null)
                    {
                        // Called once per non-empty page with the running count, so the handler
                        // sees 200, 400 and so on; the other two counts are passed as -1.
                        handler(userId, -1, groups.Count, -1);
                    }
                }
            }
            else
            {
                request.PageToken = null;
            }
        }
        while (!string.IsNullOrEmpty(request.PageToken) && testOnly == false);

        return groups;
    }

    private string GetGroupNamePart(string input)
    {
        // Joins the name part that StringUtil.GetEmailNamePart returns with "@" and the configured
        // import domain.
        return StringUtil.GetEmailNamePart(input) + "@" + _configuration.ImportDomain;
    }

    /// <inheritdoc />
    public List<InternalSystemGroupMember> GetGroupMembers(string groupId)
    {
        // Uses CancellationToken.None, so the member list is always read to the end.
        return GetGroupMembers(groupId, CancellationToken.None);
    }

    /// <inheritdoc />
    public List<InternalSystemGroupMember> GetGroupMembers(string groupId, CancellationToken token)
    {
        // A bare group name is qualified with the domain before the member request is built.
        if (!StringUtil.IsValidEmail(groupId))
                {
            groupId = $"{groupId}@{domain}";
        }

        Members members;
        // No page size is set, so the API default applies; paging follows NextPageToken as in
        // GetGroups.
        var request = directoryService.Members.List(groupId);
        var members1 = new List<InternalSystemGroupMember>();
        do
        {
            // Cancellation returns the members read so far.
            if (token.IsCancellationRequested)
            {
                return members1;
            }

            members = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, callerMemberName: nameof(GetGroupMembers));
            if (members != null)
            {
                request.PageToken = members.NextPageToken;
                if (members.MembersValue != null && members.MembersValue.Any())
                {
                    foreach (var member in members.MembersValue)
                    {
                        // Role is stored as MemberType and Type as MemberStatus; AddGroupMember
                        // reads those fields back in the same way, so "CUSTOMER" in MemberStatus
                        // marks a whole-customer member.
                        members1.Add(
                            new InternalSystemGroupMember
                                    {
                                    MemberId = member.Email,
                                    MemberType = member.Role,
                                    MemberStatus = member.Type,
                                    });
                    }
                }
            }
            else
            {
                request.PageToken = null;
            }
        }
        while (!string.IsNullOrEmpty(request.PageToken));
        return members1;
    }

    /// <summary>
    /// Determines whether [has group] [the specified group identifier].
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    public bool GroupExists(string groupId)
    {
        try
        {
            // The Debug check avoids building the log call when debug logging is off.
            if (Logger.IsDebugEnabled) Logger.Debug("Checking group exists: {GroupId}", groupId);
            if (!StringUtil.IsValidEmail(groupId))
                    {
                groupId = $"{groupId}@{domain}";
            }
            // NotFound is listed with ReturnBehaviour.Null, and a null result is taken to mean the
            // group does not exist.
            var group = directoryService.Groups.Get(groupId).ExecuteWithRetry(
                _configuration,
                new List<HttpStatusCode> { HttpStatusCode.NotFound },
                ReturnBehaviour.Null,
                callerMemberName: nameof(GroupExists));
            return group != null;
        }
        catch (Exception ex)
        {
            // Every exception, not only a missing group, is logged as a warning and reported as
            // false.
            Logger.Warn("[{GroupId}] Exception checking for group. Message is {ExMessage}", groupId, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Gets the group.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <returns>An <see cref="InternalSystemGroup" /> instance.</returns>
    public InternalSystemGroup GetGroup(string groupId)
    {
        try
        {

            InternalSystemGroup item1 = null;
            groupId = groupId.GetGroupId(domain);
            var group = directoryService.Groups.Get(groupId).ExecuteWithRetry(
                _configuration,
                new List<HttpStatusCode> { HttpStatusCode.NotFound },
                ReturnBehaviour.Null,
                callerMemberName: nameof(GetGroup));

            if (group == null)
            {
                Logger.Debug("Group with id '{GroupId}' not found", groupId);
                return null;
            }

            // Unlike GetGroups, both Id and ImportId hold only the name part of the address here,
            // while Email keeps the full address.
            item1 = new InternalSystemGroup()
                {
                Id = StringUtil.GetEmailNamePart(group.Email),
                ImportId = StringUtil.GetEmailNamePart(group.Email),
                Name = group.Name,
                Description = group.Description,
                EmailPermission = GroupPermissionLevel.All,
                Email = group.Email,
                Aliases = group.Aliases
                };

            // Members are fetched with the resolved group id; if that listing throws, the catch
            // below returns null for the whole group.
            item1.Members = GetGroupMembers(groupId);
            return item1;
        }
        catch (Exception ex)
        {
            // Any failure, member listing included, is logged as an error and returns null instead
            // of a partial group.
            Logger.Error(ex, "Get group '{GroupId}' error", groupId);
            return null;
        }
    }

    /// <summary>
    /// Creates a group.
    /// </summary>
    /// <param name="group">The group to create</param>
    /// <returns>Returns the new group.</returns>
    public InternalSystemGroup CreateGroup(InternalSystemGroup group)
    {
        // The group's ImportId is resolved against this instance's domain, so the group is created
        // on the domain this service was built for.
        var groupId = group.ImportId.GetGroupId(domain);
        // An empty or null name falls back to the group address, since the group is given a name
        // in every case.
        var request = directoryService.Groups.Insert(new Group { Email = groupId, Name = string.IsNullOrEmpty(group.Name) ? groupId : group.Name, Description = group.Description });
        var newGroup = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, callerMemberName: nameof(CreateGroup));

        // The returned object carries only the name part as Id and ImportId plus name and
        // description; Email and Members are not filled.
        return new InternalSystemGroup()
                {
                Id = StringUtil.GetEmailNamePart(newGroup.Email),
                ImportId = StringUtil.GetEmailNamePart(newGroup.Email),
                Name = newGroup.Name,
                Description = newGroup.Description,
                };
    }

    /// <summary>
    /// Adds the group member.
    /// </summary>
    /// <param name="group">The group.</param>
    /// <param name="member">The member.</param>
    public InternalSystemGroupMember AddGroupMember(InternalSystemGroup group, InternalSystemGroupMember member)
    {
        var memberToUse = member.MemberId;
        var customer = false;
        // A member whose type is "CUSTOMER" is the whole customer; it is added by customer id
        // rather than by address, so the id is resolved first.
        if ("CUSTOMER".Equals(member.MemberStatus))
        {
            EnsureCustomerId();
            memberToUse = customerId;
            customer = true;
        }

        // Same qualification as elsewhere: a valid address is used as is, and a bare ImportId gets
        // the domain appended.
        var groupId = StringUtil.IsValidEmail(group.ImportId) ? group.ImportId : $"{group.ImportId}@{domain}";
        // The member address is rewritten from export to import domain before the insert.
        DomainReplacer.ReplaceDomainAddreses(ref memberToUse, DomainReplacementType.ExportToImport, _configuration);
        // A customer member is sent with Id set and Email null; any other member is sent with
        // Email set and Id null.
        var request = directoryService.Members.Insert(new Member { Email = customer ? null : memberToUse, Id = customer ? memberToUse : null, Role = member.MemberType }, groupId);
        // Conflict and BadRequest are listed with ReturnBehaviour.Throw, so an already-present or
        // rejected member reaches the caller as an exception.
        var response = request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.Conflict, HttpStatusCode.BadRequest }, ReturnBehaviour.Throw, callerMemberName: nameof(AddGroupMember));
        return new InternalSystemGroupMember
                        {
                        GroupId = groupId,
                        MemberId = response.Email,
                        MemberType = response.Role,
                        };
    }

    /// <inheritdoc />
    public void AddGroupAlias(string groupId, string alias)
    {
        // The group id is used exactly as given, with no domain appended, unlike the other group
        // calls.
        var request = directoryService.Groups.Aliases.Insert(new Alias { AliasValue = alias }, groupId);
        // Conflict is listed with ReturnBehaviour.Throw, so adding an alias the group already has
        // is raised to the caller.
        request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.Conflict }, ReturnBehaviour.Throw, callerMemberName: nameof(AddGroupAlias));
    }

    /// <summary>
    /// Looks up the admin user once and caches its CustomerId; the lock makes concurrent first
    /// callers wait for that single lookup.
    /// </summary>
    private void EnsureCustomerId()
    {
        lock (_customerIdLock)
    {
            if (customerId == null)
        {

                customerId = directoryService.Users.Get(_adminEmail).ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, callerMemberName: nameof(EnsureCustomerId)).CustomerId;
            }
        }

    }

    /// <inheritdoc />
    public List<UserConfiguration> GetUserList(UsersObtainedHandler usersObtainedHandler = null, string userId = null, string query = null, bool allDomains = true, CancellationToken? cancellationToken = null, bool showDeletedUsers = false)
    {
        // A missing token becomes CancellationToken.None; showDeletedUsers is not passed on to the
        // other overload.
        return GetUserList(cancellationToken ?? CancellationToken.None, usersObtainedHandler, userId, query, allDomains);
    }

    /// <inheritdoc />
    public List<UserConfiguration> GetUserList(CancellationToken token, UsersObtainedHandler usersObtainedHandler = null, string userId = null, string query = null, bool allDomains = true)
    {
        // The customer id must be set before the parameters are built, because it travels in their
        // CustomerId property.
        EnsureCustomerId();

        var usersLookupServiceParameters = new Google.DomainUsers.UsersLookupServiceParameters(_configuration, this.directoryService, this.domain, usersObtainedHandler, userId, query, allDomains, this.export)
            {
            CustomerId = customerId
            };

        // The lookup service chosen in the constructor does the listing; null entries in its
        // result are dropped.
        return _googleDirectoryUserLookupService.GetUserList(token, usersLookupServiceParameters).Where(c => c != null).ToList();
    }

    /// <summary>
    /// The active users of the domain (of all its domains when allDomains is set), by address and by
    /// id, from the cached user list.
    /// </summary>
    public void LoadCachedUsers(string userId, out Dictionary<string, string> usersIdByEmail, out Dictionary<string, string> usersEmailById,
        UsersObtainedHandler usersObtainedHandler = null, bool isSecondaryCalendars = true)
    {
        if (Logger.IsDebugEnabled) Logger.Debug("Loading cached users of {Domain} for {UserId}", domain, userId);
        // The isSecondaryCalendars flag is passed as the allDomains argument, so it selects which
        // cache file is read.
        var profiles = LoadActiveCachedUsersProfiles(usersObtainedHandler, isSecondaryCalendars);
        usersIdByEmail = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        usersEmailById = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var profile in profiles)
        {
            // Keys come from a case-insensitive cache map, so each address appears once; a later
            // user with the same Id overwrites the earlier entry in usersEmailById.
            usersIdByEmail[profile.Key] = profile.Value.Id;
            // Users with no Id get an address-to-id entry but none in the reverse map.
            if (!string.IsNullOrEmpty(profile.Value.Id))
            {
                usersEmailById[profile.Value.Id] = profile.Key;
            }
        }
    }

    /// <inheritdoc />
    public Dictionary<string, string> LoadActiveCachedUsersEmailAndId(UsersObtainedHandler usersObtainedHandler = null, bool allDomains = true)
    {
        // The copy uses the default comparer, so lookups in the returned map are case-sensitive
        // even though the source map is not. Note that allDomains defaults to true here but to
        // false in LoadActiveCachedUsersProfiles.
        return LoadActiveCachedUsersProfiles(usersObtainedHandler, allDomains).ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Id);
    }
    

    /// <inheritdoc />
    public Dictionary<string, UserProfile> LoadActiveCachedUsersProfiles(
        UsersObtainedHandler usersObtainedHandler = null,
        bool allDomains = false)
    {
        if (Logger.IsDebugEnabled) Logger.Debug("Obtaining active user list for domain: {Domain}", domain);

        // Replaced inside the mutex callback; an empty map is returned if the callback never
        // assigns it.
        var allUsers = new Dictionary<string, UserProfile>(StringComparer.OrdinalIgnoreCase);

        // The users and the groups caches share this mutex name, so filling one domain's user
        // cache and its group cache never overlap.
        MutexLocker.LockAndExecute(
            () =>
                        {
                        // The cache name is the domain, with a suffix when all domains are wanted:
                        // "example.com" becomes "example.comActiveUsers_AllDomains".
                        var cachefileName = domain;
                        if (allDomains)
                                {
                            cachefileName += "ActiveUsers_AllDomains";
                                }

                        var s = new InternalUserProfileCache(_configuration, cachefileName);
                        s.Load();

                        // An empty cache is treated as unfilled, so a domain whose list comes back
                        // empty is read from the API again on every call.
                        if (s.Items.Count > 0)
                        {
                            if (Logger.IsDebugEnabled) Logger.Debug("Reloading stored active users for domain: {domain}", domain);
                        }
                        else
                        {
                            if (Logger.IsDebugEnabled) Logger.Debug("Reading active user list for domain: {domain}", domain);

                            // Exclude suspended users
                            var allUsers1 = GetUserList(CancellationToken.None, usersObtainedHandler, null, null, allDomains);

                            // Suspended users are left out. ToDictionary keys on OriginalEmail
                            // with the default comparer, so two users with the same address, or a
                            // null address, make it throw.
                            s.Items = allUsers1
                                    .Where(c => c.IsSuspended == false)
                                    .ToDictionary(c => c.OriginalEmail, c => new UserProfile
                                        {
                                            EmailAddress = c.OriginalEmail,
                                            Id = c.ObjectRef,
                                            FamilyName = c.FamilyName,
                                            GivenName = c.GivenName
                                        });

                            s.Save();
                        }

                        // Copied with a case-insensitive comparer, so callers can look up
                        // addresses in any case.
                        allUsers = new Dictionary<string, UserProfile>(s.Items, StringComparer.OrdinalIgnoreCase);
                        },
            "Global\\CTS-UserGroupCacheMutex-" + domain);

        Logger.Debug("Obtained {localAllUsersCount} active users for domain: {domain}. All domains: {allDomains}", allUsers.Count, domain, allDomains);

        return allUsers;
    }

    /// <inheritdoc />
    public void LoadCachedGroups(
        string userId,
        CancellationToken token, out HashSet<string> allGroups,
        out IDictionary<string, string> allGroupsIdEmail, UsersObtainedHandler usersObtainedHandler = null)
    {
        if (Logger.IsDebugEnabled) Logger.Debug("Obtaining group list for domain: {Domain}", domain);

        HashSet<string> allGroups1 = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> allGroupsIdEmail1 = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        MutexLocker.LockAndExecute(
            () =>
                {
                var cachefileName = domain;
                // The group cache file is named after the domain alone.
                var s = new InternalGroupCache(_configuration, cachefileName);
                s.Load();

                if (s.Items.Count > 0)
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("Reloading stored groups for domain: {Domain}", domain);
                }
                else
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("Reading group list for domain: {Domain}", domain);

                            // If token is cancelled mid-listing, GetGroups returns the groups read
                            // so far, and those are what gets saved to the cache.
                            var allGroups2 = GetGroups(userId, token, usersObtainedHandler);

                    s.Items = new HashSet<string>(allGroups2.Select(c => c.Email));
                    // Keyed by SourceId, which GetGroups sets to an empty string when a group has
                    // no id; two such groups would give a duplicate key.
                    s.IdEmails = allGroups2.ToDictionary(c => c.SourceId, c => c.Email);
                    s.Save();
                }

                // Both results are copied with case-insensitive comparers before leaving the
                // mutex.
                allGroups1 = new HashSet<string>(s.Items, StringComparer.OrdinalIgnoreCase);
                allGroupsIdEmail1 = new Dictionary<string, string>(s.IdEmails, StringComparer.OrdinalIgnoreCase);
                },
            "Global\\CTS-UserGroupCacheMutex-" + domain);

        allGroups = allGroups1;
        allGroupsIdEmail = allGroupsIdEmail1;
        Logger.Debug("Obtained {AllGroupsCount} groups for domain: {Domain}", allGroups1.Count, domain);
    }

    /// <summary>
    /// Gets the domains.
    /// </summary>
    public List<string> GetDomains()
    {
        EnsureCustomerId();
        // Domains are listed for the customer, not just for this instance's domain, so every
        // domain of the tenant is returned.
        var domains = directoryService.Domains.List(customerId).ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, callerMemberName: nameof(GetDomains));
        if (domains != null && domains.Domains != null && domains.Domains.Count > 0)
            {
            return domains.Domains.Select(c => c.DomainName).ToList();
            }
        // A null response or an empty domain list both give an empty list.
        return new List<string>();
    }

    /// <inheritdoc />
    public HashSet<string> GetCachedDomains(string traceUser)
    {
        return MutexLocker.LockAndExecute(() =>
        {
            // The domain list is cached under the domain name plus "_Domains", guarded by its own
            // mutex separate from the user and group caches.
            var cacheKey = $"{this.domain}_Domains";
            var s = new InternalUserCache(this._configuration, cacheKey);
            s.Load();

            if (s.Items.Count > 0)
            {
                // customerId may still be null in this trace message, because only GetDomains in
                // the other branch fills it.
                Logger.Trace("[{TraceUser}] Reloading stored domains for customer ID: {CustomerId}", traceUser, this.customerId);
            }
            else
            {
                Logger.Trace("[{TraceUser}] Reading domains for customer: {CustomerId}", traceUser, this.customerId);
                var domains = GetDomains();
                // The user cache type is reused as a set: domain names are the keys and every
                // value is empty.
                s.Items = domains.ToDictionary(c => c, _ => string.Empty);
                s.Save();
            }

            // Only the keys are returned, in a set that ignores case.
            return new HashSet<string>(s.Items.Keys, StringComparer.OrdinalIgnoreCase);
        }, "Global\\CTS-DomainsCacheMutex-" + this.domain);
    }

    /// <summary>
    /// Tests the users.
    /// </summary>
    public void TestUsers()
    {
        // Requests one page of users for the domain to test Directory access; the response is not
        // used.
        UsersResource.ListRequest request = directoryService.Users.List();
        request.Domain = domain;
        var response = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, callerMemberName: nameof(TestUsers));
    }

    public void TestGroups()
    {
        // With testOnly set, GetGroups reads just the first page of groups.
        GetGroups("", testOnly: true);
    }

    /// <summary>
    /// Creates the user in the domain (a bare name gets the domain appended), with its name and password.
    /// </summary>
    public void CreateUser(string userName, string givenName, string familyName, string password)
    {
        if (!StringUtil.IsValidEmail(userName))
        {
            userName = $"{userName}@{domain}";
        }

        var request = directoryService.Users.Insert(new User
        {
            PrimaryEmail = userName,
            Name = new UserName { GivenName = givenName, FamilyName = familyName },
            Password = password
        });
        request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, callerMemberName: nameof(CreateUser));
    }

    public void UpdateUser(string userName, bool changePasswordNextLogin)
    {
        // When the flag is false nothing is sent; the method never clears the setting.
        if (changePasswordNextLogin)
        {
            if (!StringUtil.IsValidEmail(userName))
            {
                userName = $"{userName}@{domain}";
            }
            
            // A patch sends only ChangePasswordAtNextLogin, leaving the user's other fields
            // unchanged.
            var request = directoryService.Users.Patch(new User
                                                           {
                    ChangePasswordAtNextLogin = true
                }, userName);
            request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, callerMemberName: nameof(UpdateUser));
        }
    }

    /// <inheritdoc />
    public void CheckCommonUserCheckStates(IUserStatistics statistics, string userEmail, UserCheckState state)
    {
        // Export runs raise GoogleExporterException and import runs GoogleImporterException; in
        // both, the failure status is recorded on statistics before the throw.
        if (this.export)
        {
            switch (state)
            {
                case UserCheckState.Suspended:
                    statistics.UpdateStatus(string.Format(commonCheckAccessMessages[state], userEmail), MigrationState.Failed);
                    throw new GoogleExporterException(string.Format(commonCheckAccessMessages[state], userEmail));
                case UserCheckState.NonPrimary:
                    statistics.UpdateStatus(string.Format(commonCheckAccessMessages[state], userEmail), MigrationState.Failed);
                    throw new GoogleExporterException(string.Format(commonCheckAccessMessages[state], userEmail));
                // Error and Services are let through, and Exists, DoesNotExist and any other state
                // have no case, so only the four states in the message map stop the migration.
                case UserCheckState.Error:
                    break;
                case UserCheckState.BadDomain:
                    statistics.UpdateStatus(string.Format(commonCheckAccessMessages[state], userEmail), MigrationState.Failed);
                    throw new GoogleExporterException(string.Format(commonCheckAccessMessages[state], userEmail));
                case UserCheckState.Services:
                    break;
                case UserCheckState.Archived:
                    statistics.UpdateStatus(string.Format(commonCheckAccessMessages[state], userEmail), MigrationState.Failed);
                    throw new GoogleExporterException(string.Format(commonCheckAccessMessages[state], userEmail));
            }
        }
        else
        {
            switch (state)
            {
                case UserCheckState.Suspended:
                    statistics.UpdateStatus(string.Format(commonCheckAccessMessages[state], userEmail), MigrationState.Failed);
                    throw new GoogleImporterException(string.Format(commonCheckAccessMessages[state], userEmail));
                case UserCheckState.NonPrimary:
                    statistics.UpdateStatus(string.Format(commonCheckAccessMessages[state], userEmail), MigrationState.Failed);
                    throw new GoogleImporterException(string.Format(commonCheckAccessMessages[state], userEmail));
                case UserCheckState.Error:
                    break;
                case UserCheckState.BadDomain:
                    statistics.UpdateStatus(string.Format(commonCheckAccessMessages[state], userEmail), MigrationState.Failed);
                    throw new GoogleImporterException(string.Format(commonCheckAccessMessages[state], userEmail));
                case UserCheckState.Services:
                    break;
                case UserCheckState.Archived:
                    statistics.UpdateStatus(string.Format(commonCheckAccessMessages[state], userEmail), MigrationState.Failed);
                    throw new GoogleImporterException(string.Format(commonCheckAccessMessages[state], userEmail));
            }
        }
    }

    /// <inheritdoc />
    public bool CheckServices(UserConfiguration user, out List<string> serviceErrors, out List<string> serviceExceptions)
    {
        // A user importer is built just to probe services, pointed at the configured GMail domain
        // before SetupServices runs.
        var userImporter = new GoogleUserImporter(this._configuration, user);
        userImporter.TestDomain = _configuration.GMailDomain;
        userImporter.SetupServices(false);

        serviceErrors = new List<string>();
        serviceExceptions = new List<string>();

        // Each enabled service is probed on its own; a failure is recorded and the next probe
        // still runs, so one call reports every failing service.
        if (user.ProcessMail)
        {
            try
            {
                userImporter.TestEmailGMailApi(userImporter.UserEmail, false);
            }
            catch (Exception ex)
            {
                serviceErrors.Add("Gmail");
                this.PopulateServiceException("Gmail", ex, ref serviceExceptions);
            }
        }

        if (user.ProcessCalendar)
        {
            try
            {
                userImporter.TestCalendarService(false);
            }
            catch (Exception ex)
            {
                serviceErrors.Add("Calendar");
                this.PopulateServiceException("Calendar", ex, ref serviceExceptions);
            }
        }

        if (user.ProcessContacts)
        {
            try
            {
                userImporter.TestContactsService();
            }
            catch (Exception ex)
            {
                serviceErrors.Add("Contacts");
                this.PopulateServiceException("Contacts", ex, ref serviceExceptions);
            }
        }

        if (user.ProcessDocuments)
        {
            try
            {
                userImporter.TestDriveService(false);
            }
            catch (Exception ex)
            {
                serviceErrors.Add("Drive");
                this.PopulateServiceException("Drive", ex, ref serviceExceptions);
            }
        }

        if (user.ProcessTasks)
        {
            try
            {
                userImporter.TestTasksService(false);
            }
            catch (Exception ex)
            {
                serviceErrors.Add("Tasks");
                this.PopulateServiceException("Tasks", ex, ref serviceExceptions);
            }
        }

        // The links parser needs Docs, Sheets and Slides, so all three are probed and each is
        // reported separately.
        if (user.ProcessLinksParser)
        {
            try
            {
                userImporter.TestDocsService(false);
            }
            catch (Exception ex)
            {
                serviceErrors.Add("Docs");
                this.PopulateServiceException("Docs", ex, ref serviceExceptions);
            }

            try
            {
                userImporter.TestSheetsService(false);
            }
            catch (Exception ex)
            {
                serviceErrors.Add("Sheets");
                this.PopulateServiceException("Sheets", ex, ref serviceExceptions);
            }

            try
            {
                userImporter.TestSlidesService(false);
            }
            catch (Exception ex)
            {
                serviceErrors.Add("Slides");
                this.PopulateServiceException("Slides", ex, ref serviceExceptions);
            }
        }

        // True only when no enabled service failed; with nothing enabled it is true.
        return serviceErrors.Count == 0;
    }


    public UserCheckState UserExists(string userName)
    {
        try
        {
            Logger.Debug("Checking user exists");
            if (!StringUtil.IsValidEmail(userName))
                {
                userName = $"{userName}@{domain}";
            }
            // GetUser returns null only for a 404; any other failure is caught below and reported
            // as Error.
            var user = GetUser(userName);

            if (user != null)
            {
                // Checks run in order Suspended, NonPrimary, Archived, so a suspended user asked
                // for by an alias reports Suspended.
                if (user.Suspended.HasValue && user.Suspended.Value)
                {
                    return UserCheckState.Suspended;
                }

                // The directory can return a user when asked for by an alias; a primary address
                // that differs from the requested name marks the name as an alias.
                if (!userName.Equals(user.PrimaryEmail, StringComparison.OrdinalIgnoreCase))
                {
                    return UserCheckState.NonPrimary;
                }

                if (user.Archived.HasValue && user.Archived.Value)
                {
                    return UserCheckState.Archived;
                }

                return UserCheckState.Exists;
            }

            return UserCheckState.DoesNotExist;
        }
        catch (Exception ex)
        {
            Logger.Warn("Exception checking for user. Message is {ExMessage}", ex.Message);
            // Every failure, lookup errors included, becomes UserCheckState.Error, which
            // CheckCommonUserCheckStates lets pass.
            return UserCheckState.Error;
        }
    }

    public void PopulateServiceException(string name, Exception ex, ref List<string> serviceExceptions)
    {
        if (ex is GoogleApiException apiException)
                {
            // An API error renders as the service name, HTTP status and error messages: a 403 with
            // "Insufficient Permission" gives "Gmail (Forbidden: Insufficient Permission)".
            var exMessage = name + " (" + apiException.HttpStatusCode;
            var errorList = apiException.Error?.Errors?.Select(err => err.Message);
            if (errorList != null)
                    {
                exMessage += ": " + string.Join(", ", errorList);
            }
            exMessage += ")";
            serviceExceptions.Add(exMessage);
        }
        else
        {
            // Any other exception contributes only its message, as "Gmail (message)".
            serviceExceptions.Add($"{name} ({ex.Message})");
        }
    }

    public string GetUserEmail(string userName)
    {
        try
        {
            Logger.Debug("Getting user email");

            if (!StringUtil.IsValidEmail(userName))
                    {
                userName = $"{userName}@{domain}";
            }
            var user = GetUser(userName);
            // A missing user gives null; so does any other failure, through the catch below.
            return user?.PrimaryEmail;
        }
        catch (Exception ex)
        {
            Logger.Warn("Exception getting user email. Message is {ExMessage}", ex.Message);
            return null;
        }
    }

    public User GetUser(string userName)
    {
        // Holds the static lock for the whole remote call, retries included.
        lock (UserLock)
        {
            try
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Getting user email for '{UserName}'", userName);
                if (!StringUtil.IsValidEmail(userName))
                        {
                    userName = $"{userName}@{domain}";
                    if (Logger.IsDebugEnabled) Logger.Debug("User name is not an email address. Using {UserName}.", userName);
                }

                // A 404 is listed with ReturnBehaviour.Throw; the resulting exception is caught
                // below and returned as null. Any other failure is thrown to the caller.
                return directoryService.Users.Get(userName).ExecuteWithRetry(
                    _configuration,
                    new List<HttpStatusCode> { HttpStatusCode.NotFound },
                    ReturnBehaviour.Throw,
                    callerMemberName: nameof(GetUser));
            }
            catch (GoogleApiException ex) when (ex.HttpStatusCode == HttpStatusCode.NotFound)
            {
                Logger.Warn("Exception getting user email. Message is {ExMessage}", ex.Message);
                return null;
            }
        }
    }


    /// <inheritdoc />
    public bool UserExistsAndNotSuspendedCached(string userName, string traceUserId, string displayName = null)
    {
        try
        {
            Logger.Debug("Getting user email");
            if (!StringUtil.IsValidEmail(userName))
                    {
                userName = $"{userName}@{domain}";
            }

            // The individual-user cache is read and updated inside its own per-domain mutex,
            // separate from the list caches.
            return MutexLocker.LockAndExecute(
                () =>
                        {
                        // Users found active go in Items and users missing or suspended go in
                        // SuspendedItems; entries are never removed here, so a cached answer
                        // stands until the cache itself changes.
                        var cacheKey = domain + "_IndividualUserCache";
                        var s = new InternalUserCache(_configuration, cacheKey);
                        s.Load();
                        Logger.Debug("Reloaded stored users for domain: {Domain}", domain);
                        // The key is the address after domain qualification, so a bare name and
                        // its full address hit the same entry.
                        if (s.Items.ContainsKey(userName))
                        {
                            return true;
                        }

                        if (s.SuspendedItems.ContainsKey(userName))
                        {
                            return false;
                        }

                        Logger.Debug("Getting use from API: {Domain}", domain);

                        var user1 = GetUser(userName);

                        bool found = false;
                        if (user1 == null)
                        {
                            Logger.Debug("User for {UserName} not found or some other problem: {Domain}", userName, domain);
                            // Only a user the directory does not know gets here; any other lookup
                            // failure is thrown and returns false below without being recorded.
                            s.SuspendedItems.Add(userName, userName + " Not Found in " + domain);
                        }
                        else if (user1.Suspended.HasValue && user1.Suspended.Value)
                        {
                            // A suspended user is stored with its full name in SuspendedItems and
                            // reported as false.
                            s.SuspendedItems.Add(userName, user1.Name.FullName);
                        }
                        else
                        {
                            s.Items.Add(userName, user1.Name.FullName);
                            found = true;
                        }

                        // Saved after each new lookup, so the next call for the same address is
                        // answered from the cache.
                        s.Save();
                        return found;
                        },
                "Global\\CTS-IndividualUserCacheMutex-" + domain);
        }
        catch (Exception ex)
        {
            // Any failure inside the mutex, non-404 lookup errors included, is logged and reported
            // as false without being cached.
            Logger.Warn("Exception getting user. Message is {ExMessage}", ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Gets the shared drives.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>
    /// A list of <see cref="UserConfiguration" /> elements that each represent a shared drive.
    /// </returns>
    public List<UserConfiguration> GetSharedDrives(CancellationToken? cancellationToken = null)
    {
        var sharedDrivesResult = new List<UserConfiguration>();

        var request = this.driveService.Drives.List();
        // Only id, kind, name and the page token are requested, with up to 99 drives per page.
        request.Fields = "items(id,kind,name),nextPageToken";
        request.MaxResults = 99;
        // Domain-admin access lists the shared drives of the whole domain, not only those the
        // caller is a member of.
        request.UseDomainAdminAccess = true;
        global::Google.Apis.Drive.v2.Data.DriveList sharedDrives;
        do
        {
            // Unlike GetGroups, cancellation here throws OperationCanceledException and discards
            // drives already read.
            cancellationToken?.ThrowIfCancellationRequested();
            sharedDrives = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, callerMemberName: nameof(GetSharedDrives));

            if (sharedDrives != null)
            {
                request.PageToken = sharedDrives.NextPageToken;
                if (sharedDrives.Items != null && sharedDrives.Items.Any())
                {
                    foreach (var sharedDrive in sharedDrives.Items)
                    {
                        // Each shared drive becomes a user entry with the drive id as ExportName
                        // and its name as ImportName; only user and documents processing are on,
                        // and the object type depends on whether the import platform is Google
                        // Workspace Regional.
                        sharedDrivesResult.Add(
                            new UserConfiguration
                            {
                                ExportObjectType = UserType.SharedDrive,
                                ObjectType = (this._configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkspaceRegional) ? UserType.SharedDriveAndGroupMembership : UserType.SharedDrive,
                                ExportName = sharedDrive.Id,
                                ImportName = sharedDrive.Name,
                                ProcessMail = false,
                                ProcessCalendar = false,
                                ProcessContacts = false,
                                ProcessUser = true,
                                ProcessDocuments = true,
                                ProcessSites = false,
                                ProcessTasks = false,
                                Password = PasswordGenerator.Generate(10),
                            });
                    }
                }
            }
            else
            {
                request.PageToken = null;
            }
        }
        while (!string.IsNullOrEmpty(request.PageToken));

        return sharedDrivesResult;
    }

    /// <inheritdoc />
    public void EnsureImap(string userName)
    {
    }

    /// <inheritdoc />
    public IEnumerable<UserConfiguration> GetSpaces(CancellationToken? cancellationToken)
    {
        // Searches the customer's Chat spaces of type SPACE through the admin wrapper;
        // cancellationToken is not used.
        var spaces = _hangoutsServiceWrapper.Search("customer = \"customers/my_customer\" AND spaceType = \"SPACE\"");

        var userConfigurations = new List<UserConfiguration>();
        foreach (var space in spaces)
        {
            // The display name fills both ImportName and GivenName, and FamilyName carries the
            // space description or an empty string.
            userConfigurations.Add(new UserConfiguration
                        {
                ExportObjectType = UserType.ChatSpace,
                ObjectType = UserType.ChatSpace,
                ImportName = space.DisplayName,
                ExportName = GetSpaceName(space.Name),
                GivenName = space.DisplayName,
                FamilyName = space.SpaceDetails?.Description ?? string.Empty,
                ProcessChannels = true,
                });
        }

        return userConfigurations;
    }
    
    /// <summary>
    /// Returns the second segment of a resource name: "spaces/abc" gives "abc", "a/b/c" gives "b",
    /// and a null, empty or slash-free name gives null.
    /// </summary>
    private string GetSpaceName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        var splitName = name.Split('/');
        if (splitName.Length < 2)
        {
            return null;
        }

        return splitName[1];
    }
}
