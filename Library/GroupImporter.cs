/*
 * Migrates one directory group into the destination domain through a GoogleAdminService.
 * CheckGroupMigrated decides from migration history whether the group is already done and, when
 * configured, checks for it in the destination or creates it. MigrateGroup calls that first, then
 * fetches the live group, adds the aliases it lacks and adds the members it lacks. Each group,
 * alias and member outcome is reported through ItemResult or ItemResultsHelper. A stop request
 * raises GoogleImporterException. Every error is logged and rethrown, so the caller decides what
 * happens to the rest of the user's import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using NLog;

internal sealed class GroupImporter
{
    private static readonly Logger Logger = LogManager.GetLogger("GoogleUserImporter");
    private readonly Configuration _configuration;
    private readonly IUserStatistics _statistics;
    private readonly string _username;
    private readonly UserConfiguration _user;
    private readonly GoogleAdminService _adminService;

    public GroupImporter(Configuration configuration, IUserStatistics statistics, UserConfiguration user)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _statistics = statistics ?? throw new ArgumentNullException(nameof(statistics));
        _user = user ?? throw new ArgumentNullException(nameof(user));
        _username = _user.ImportName;
        // One admin service, bound to the import domain and admin account, is used for every
        // lookup and change below.
        _adminService = GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.ImportDomain, _configuration.GMailAdminName, false);
    }

    /// <summary>
    /// Returns true only when migration history already holds this group; the paths that find it in
    /// the destination or create it return false, so MigrateGroup treats it as not yet migrated.
    /// </summary>
    public bool CheckGroupMigrated(InternalSystemGroup group)
    {
        // The group id is built from the import id and import domain; the item id derived from it
        // is the key looked up in history and written to results.
        var groupId =GroupHelper.GetGroupId(group.ImportId, _configuration.ImportDomain);
        var groupItemId =GroupHelper.GetGroupItemId(groupId);
        Logger.Debug("Check group '{GroupId}' migration history", groupId);
        var hadResult = DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _username, groupItemId);
        
        if (hadResult)
        {
            Logger.Debug("Group '{GroupId}' already migrated - exist in migration history", groupId);
            ItemResult.SaveGenericResult(
                _statistics, 
                new ItemResultImport(_configuration, _username),
                groupItemId,
                _username,
                MessageType.Group, 
                "Already Migrated",
                null,
                ItemResult.RESULT_SUCCESS_EXISTS);
            // Besides the saved result, this path increments GroupImportSuccess directly.
            _statistics.GroupImportSuccess++;
            return hadResult;
        }

        // With CheckUsersExist off, a group missing from history is neither checked nor created,
        // and false is returned.
        if (!_configuration.CheckUsersExist) 
            return hadResult;
        
        Logger.Debug("GroupId not found in migration history - check is group exist in destination");
        try
        {
            _statistics.UpdateStatus("Checking group exists", MigrationState.Info);
            if (_adminService.GroupExists(groupId))
            {
                Logger.Debug("Group exist in destination");

                // Existence in the destination is recorded as success-exists against the
                // statistics' user id.
                ItemResultsHelper.ProcessResults(
                    _configuration,
                    null,
                    _statistics,
                    [
                        new BatchResult(
                            groupItemId, 
                            ItemResult.RESULT_SUCCESS_EXISTS,
                            "Already Exists")
                    ],
                    MessageType.Group,
                    null,
                    _statistics.UserId);
                return hadResult;
            }
            if (_configuration.CreateUsers)
            {
                _adminService.CreateGroup(group);
                Logger.Debug("Group has been created - waiting one minute when google preparing just created group");
                // This blocking one-minute wait gives the new group time to become usable before
                // MigrateGroup reads it and adds aliases and members; the calling thread is held
                // throughout.
                Task.Delay(TimeSpan.FromMinutes(1)).Wait();

                ItemResultsHelper.ProcessResults(
                    _configuration,
                    null,
                    _statistics,
                    [
                        new BatchResult(
                            groupItemId, 
                            ItemResult.RESULT_SUCCESS,
                            "Created")
                    ],
                    MessageType.Group,
                    null,
                    _statistics.UserId);
                return hadResult;
            }
            Logger.Warn("Group not found in destination and has not been created, Configuration.CreateUsers flag set as: '{ConfigurationCreateUsers}'", _configuration.CreateUsers);
            // Reached when the group is absent and CreateUsers is off; the catch below logs it and
            // rethrows.
            throw new InvalidOperationException("Failed: Group does not exist and has not been created");
        }
        catch (Exception ex)
        {
            // Every failure in this block, including the one just thrown, is logged here and
            // passed on unchanged.
            Logger.Error(ex, "Check group state error");
            throw;
        }
        
    }
    
    public void MigrateGroup(InternalSystemGroup group)
    {
        try
        {
            // The check sits inside the try, so even a null argument is logged by the final catch
            // before it is rethrown.
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            Logger.Debug("Migrating group {GroupName}", group.Name);
            _statistics.UpdateStatus("Migrating group...", MigrationState.Info);

            var existsMembers = new List<InternalSystemGroupMember>();
            var groupId =GroupHelper.GetGroupId(group.ImportId, _configuration.ImportDomain);

            if (Controller.Stop)
            {
                throw new GoogleImporterException("Import stopped");
            }

            // CheckGroupMigrated runs before GetGroup, so a group it has just created is seen as
            // existing.
            var checkResult = CheckGroupMigrated(group);
            var hasMembers = @group.Members is { Count: > 0 };
            var existsGroup = _adminService.GetGroup(groupId);
            var groupExists = existsGroup != null;

            // GROUP MEMBERS
            if (checkResult)
            {
                if (hasMembers)
                {
                    Logger.Debug("Processing members of group: getting exists members...");
                    // History says migrated but the destination has no such group, so members
                    // cannot be compared or added and the user is told to clear history.
                    if (!groupExists)
                    {
                        Logger.Warn( "Group exist in migration history but non found in destination. Please clear migration history and try run migration again."); 
                        throw new InvalidOperationException("The group exists in migration history but cannot be found in the destination. Please clear migration history and run the migration again.");
                    }
                    existsMembers = _adminService.GetGroupMembers(groupId);
                    Logger.Debug("Found {ExistsMembersCount} already exists members", existsMembers.Count);
                }
            }
            else if (groupExists)
            {
                Logger.Debug("Group already exists in destination domain");
                if (hasMembers)
                {
                    Logger.Debug("Getting exists members...");
                    // Existing members are fetched only when there are members to add; when the
                    // group is neither in history nor in the destination the list stays empty, and
                    // every member is treated as new.
                    existsMembers = _adminService.GetGroupMembers(groupId);
                    Logger.Debug("Found {ExistsMembersCount} already exists members", existsMembers.Count);
                }
            }

            // ALIASES
            Logger.Debug("Property migrate GoogleNicknames set as '{ConfigurationGoogleNicknames}'", _configuration.GoogleNicknames);
            // Aliases are handled only when the group exists in the destination at this point,
            // whether it was found or just created.
            if (_configuration.GoogleNicknames && groupExists && group.Aliases is {Count: > 0})
            {
                Logger.Debug("Migrating group aliases");
                _statistics.UpdateStatus("Migrating group aliases...", MigrationState.Info);

                var results = new List<BatchResult>();
                foreach (var alias in group.Aliases)
                {
                    Logger.Debug("Processing alias '{Alias}'", alias);
                    var id =GroupHelper.GetGroupAliasId(groupId, alias);
                    try
                    {
                        // Aliases already on the group are compared case-insensitively under the
                        // current culture and recorded as existing without an API call.
                        if (existsGroup?.Aliases != null && existsGroup.Aliases.Any(_ => string.Compare(_, alias, StringComparison.CurrentCultureIgnoreCase) == 0))
                        {
                            Logger.Debug("Skipping group alias '{Alias}': already exists", alias);
                            results.Add(new BatchResult(id, ItemResult.RESULT_SUCCESS_EXISTS, "Already Exists"));
                            continue;
                        }

                        Logger.Debug("Adding group alias '{Alias}'", alias);
                        _adminService.AddGroupAlias(groupId, alias);
                        Logger.Debug("Alias '{Alias}' successfully has been added", alias);
                        results.Add(new BatchResult(id, ItemResult.RESULT_SUCCESS, "Created"));
                    }
                    catch (Google.GoogleApiException ex)
                    {
                        // Only GoogleApiException becomes a failure result, so the remaining
                        // aliases are still tried; any other exception ends the migration through
                        // the outer catch.
                        var e = $"Unable to add alias '{alias}' ({ex.HttpStatusCode}) {ex.Error?.Message}";
                        Logger.Warn(ex, e);
                        results.Add(new BatchResult(id, ItemResult.RESULT_FAILURE, "Failed", e));
                    }
                }
                if (results.Count > 0)
                {
                    ItemResultsHelper.ProcessResults(
                        _configuration,
                        null,
                        _statistics,
                        results.ToArray(),
                        MessageType.Alias,
                        null,
                        _username);
                }
            }

            // This check comes after the alias step, so a group with aliases but no members still
            // gets its aliases.
            if (@group.Members == null || @group.Members.Count == 0)
            {
                Logger.Debug("No group members to migrate");
                return;
            }

            Logger.Debug("Migrating group members ({GroupMembersCount})", group.Members.Count);
            _statistics.UpdateStatus("Migrating group members...", MigrationState.Info);

            var memberResults = new List<BatchResult>();
            foreach (var member in group.Members)
            {
                // Stop is rechecked before each member, so a long member list can be interrupted.
                if (Controller.Stop)
                {
                    throw new GoogleImporterException("Import stopped");
                }
                var memberId = member.MemberId;
                // The address is rewritten in place; the rewritten value feeds the item id and the
                // matching, while AddGroupMember receives the member object as loaded.
                DomainReplacer.ReplaceDomainAddreses(ref memberId, DomainReplacementType.Full, _configuration);
                
                var memberItemId = GroupHelper.GetGroupMemberItemId(groupId, 
                    memberId,
                    member.MemberType, 
                    member.MemberStatus, 
                    false);
                
                // Matching compares composed item ids rather than addresses. Existing members' ids
                // go into the composition as returned by the service, without domain replacement.
                if (!existsMembers.Any(_ => 
                        GroupHelper.GetGroupMemberItemId(groupId, _.MemberId, _.MemberType, _.MemberStatus, false) == memberItemId))
                {
                    try
                    {
                        Logger.Debug("Adding group member '{MemberId}' with role '{MemberMemberType}'", memberId, 
                            member?.MemberType);
                        _adminService.AddGroupMember(group, member);
                        Logger.Debug("Group member '{MemberId}' successfully has been added", memberId);
                        memberResults.Add(new BatchResult(memberItemId, ItemResult.RESULT_SUCCESS, "Created"));
                    }
                    catch (Google.GoogleApiException e)
                    {
                        // Unlike the alias failures, this text carries the HTTP status but not the
                        // API error message; other exception types propagate.
                        var memberState = $"Unable to add group member '{memberId}' ({e.HttpStatusCode})";
                        Logger.Warn(memberState);
                        memberResults.Add(new BatchResult(memberItemId, ItemResult.RESULT_FAILURE, "Failed",  memberState));
                    }
                }
                else
                {
                    Logger.Debug("Skipping group member '{MemberId}' with role '{MemberMemberType}': already exists", memberId, member?.MemberType);
                    memberResults.Add(new BatchResult(memberItemId, ItemResult.RESULT_SUCCESS_EXISTS, "Already Exists"));
                }
            }
            
            if (memberResults.Count > 0)
            {
                ItemResultsHelper.ProcessResults(
                    _configuration,
                    null,
                    _statistics,
                    memberResults.ToArray(),
                    MessageType.GroupMember,
                    null,
                    _username);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a stop request, is logged here and rethrown to the caller.
            Logger.Error(ex, "Process group error");
            throw;
        }
    }

}
