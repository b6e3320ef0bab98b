/*
 * Declares the Microsoft Graph group operations the migration uses: reading groups with their
 * members, owners, drive, conversations, plans and SharePoint lists, and creating, updating,
 * teaming and changing the membership of groups. Some reads return Graph types such as Group and
 * DirectoryObject, and others return the program's InternalSystemGroup and
 * InternalSystemGroupMember types. Several calls take lists of HTTP status codes that the caller
 * chooses for each call.
 */
using System.Net;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Groups;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Team = Microsoft.Graph.Models.Team;
using InternalO365Group = MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces.InternalO365Group;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;
#nullable enable

public interface IGroupsService
{
    /// <summary>
    /// There is no setter here, so callers only read it; InitialiseGroupCache is the member named
    /// for filling it.
    /// </summary>
    IDictionary<string, UserGroupDetailed> AllGroups { get; }
    List<DirectoryObject> GetAllGroupMembers(Guid groupId);
    List<List> GetO365GroupSharePointLists(Guid groupId);
    List<DirectoryObject> GetAllGroupOwners(Guid groupId);
    Group GetUnifiedGroupById(Guid groupId);
    Group GetGroupLivenessById(Guid groupId);

    /// <summary>
    /// office365GroupOnly defaults to true, so a caller that wants other kinds of group must pass
    /// false.
    /// </summary>
    List<Group> GetOffice365Groups(
        string? domain = null,
        string? groupEmail = null,
        bool office365GroupOnly = true,
        CancellationToken? cancellationToken = default);

    Drive GetGroupDrive(Guid groupId, List<HttpStatusCode> retryStatusCodes);
    List<Conversation> GetGroupConversations(Guid groupId, int top = 0, List<HttpStatusCode>? retryStatusCodes = null);
    /// <summary>
    /// Takes the group id as a string, unlike the Guid used by the other group calls.
    /// </summary>
    List<PlannerPlan> GetTeamPlans(string groupId, List<HttpStatusCode> nonRetryableStatusCodes);
    InternalO365Group? GetInternalGroupByEmail(string groupEmail, string domain);
    List<InternalSystemGroupMember> GetGroupMembers(Guid groupId);
    List<InternalSystemGroupMember> GetGroupOwnerMembers(Guid groupId);
    List<InternalSystemGroup> GetGroups(string domain, CancellationToken? cancellationToken = default);
    List<InternalSystemGroupMember> GetGroupsOwners(Guid groupId);

    void InitialiseGroupCache(string user, Action<int, bool> progress);

    string GetO365GroupSharePointUrl(Guid groupId);
    void AddGroupMember(Guid groupId, string activeDirectoryUserId, List<HttpStatusCode>? retryStatusCodes = null);
    void AddGroupOwner(Guid groupId, string activeDirectoryUserId, List<HttpStatusCode>? retryStatusCode = null);
    void RemoveGroupMember(Guid groupId, string activeDirectoryUserId);
    /// <summary>
    /// Takes the user id before the group id, the reverse of RemoveGroupMember; the two types
    /// differ, so a swapped call fails to compile.
    /// </summary>
    void RemoveGroupOwner(string activeDirectoryUserId, Guid groupId);
    void CreateGroup(InternalO365Group group, Dictionary<string, object> ownersMembers);
    Team CreateTeamFromGroup(Guid groupId, List<HttpStatusCode> nonRetryableStatusCodes, List<HttpStatusCode>? retryStatusCodes = null);
    Group UpdateGroup(Guid groupId, Group group, List<HttpStatusCode>? nonRetryableStatusCodes = null);
}
