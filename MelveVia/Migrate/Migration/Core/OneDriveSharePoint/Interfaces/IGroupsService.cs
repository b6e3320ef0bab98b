/*
 * Declares Microsoft 365 group work over Microsoft Graph: reading groups, members, owners, drives,
 * conversations, plans and SharePoint lists; adding or removing members and owners; and creating a
 * group, updating it or making a team from it. Several calls take lists of HTTP status codes that
 * mark which failures to retry or not to retry. AllGroups exposes a dictionary of groups next to
 * InitialiseGroupCache, which reports progress through a callback.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IGroupsService
    {
        IDictionary<string, UserGroupDetailed> AllGroups { get; }
        List<DirectoryObject> GetAllGroupMembers(Guid groupId);
        /// <summary>
        /// The inner List is the Graph model type for a SharePoint list, from
        /// Microsoft.Graph.Models, not the generic collection.
        /// </summary>
        List<List> GetO365GroupSharePointLists(Guid groupId);
        List<DirectoryObject> GetAllGroupOwners(Guid groupId);
        Group GetUnifiedGroupById(Guid groupId);
        List<Group> GetOffice365Groups(string domain = null, string groupEmail = null, bool office365GroupOnly = true,
            CancellationToken? cancellationToken = null);
        Drive GetGroupDrive(Guid groupId, List<HttpStatusCode> retryStatusCodes);
        List<Conversation> GetGroupConversations(Guid groupId, int top = 0, List<HttpStatusCode> retryStatusCodes = null);

        /// <summary>
        /// This call, CreateTeamFromGroup and UpdateGroup take codes that must not be retried,
        /// while GetGroupDrive, GetGroupConversations and the add calls take codes to retry;
        /// handing a list to the wrong kind inverts its meaning.
        /// </summary>
        List<PlannerPlan> GetTeamPlans(string groupId, List<HttpStatusCode> nonRetryableStatusCodes);
        InternalO365Group GetInternalGroupByEmail(string groupEmail, string domain);
        List<InternalSystemGroupMember> GetGroupMembers(Guid groupId);
        List<InternalSystemGroupMember> GetGroupOwnerMembers(Guid groupId);
        List<InternalSystemGroup> GetGroups(string domain, CancellationToken? cancellationToken = null);
        List<InternalSystemGroupMember> GetGroupsOwners(Guid groupId);
        void InitialiseGroupCache(string user, Action<int, bool> progress);
        string GetO365GroupSharePointUrl(Guid groupId);
        void AddGroupMember(Guid groupId, string activeDirectoryUserId, List<HttpStatusCode> retryStatusCodes = null);
        void AddGroupOwner(Guid groupId, string activeDirectoryUserId, List<HttpStatusCode> retryStatusCode = null);
        void RemoveGroupMember(Guid groupId, string activeDirectoryUserId);
        /// <summary>
        /// Takes the user id before the group id, unlike RemoveGroupMember; because the types
        /// differ, a swapped call fails to compile.
        /// </summary>
        void RemoveGroupOwner(string activeDirectoryUserId, Guid groupId);
        void CreateGroup(InternalO365Group group, Dictionary<string, object> ownersMembers);

        /// <summary>
        /// The global:: qualifier is needed because the enclosing OneDriveSharePoint namespace has
        /// its own Team class, which would otherwise win over Microsoft.Graph.Models.Team.
        /// </summary>
        global::Microsoft.Graph.Models.Team CreateTeamFromGroup(Guid groupId, List<HttpStatusCode> nonRetryableStatusCodes);
        Group UpdateGroup(Guid groupId, Group group, List<HttpStatusCode> nonRetryableStatusCodes = null);
    }
}
