/*
 * Declares user lookups against Graph: single users and queries, group-membership and owned-object
 * checks, mailbox and drive lookups, chat members, and a user cache loaded in bulk.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces
{
    public interface IUsersService
    {
        List<string> CheckMemberGroups(string userId, List<string> groupIds);
        /// <summary>
        /// progress is optional and receives an int and a bool.
        /// </summary>
        void InitialiseUsersCache(string user, Action<int, bool> progress = null);
        IDictionary<string, UserGroupDetailed> AllUsers { get; }
        List<string> CheckOwnedObjects(string userId);
        List<User> GetUserQuery(string userEmail, string selectProperties);
        /// <summary>
        /// maxRetry is -1 when left out.
        /// </summary>
        User GetUser(string userEmail, int maxRetry = -1);
        IEnumerable<IEnumerable<User>> GetAllUsers();
        /// <summary>
        /// Takes the caller's dictionary instead of returning one, and progress is required here.
        /// </summary>
        void GetAllUsersParallel(IDictionary<string, UserGroupDetailed> localAllUsers, Action<int, bool> progress);
        /// <summary>
        /// Takes the target dictionary as an argument and returns an int.
        /// </summary>
        int GetUsersWithFilter(string filter, IDictionary<string, UserGroupDetailed> localAllUsers);
        bool HasUserGotMailBoxEnabled(string id, string userDisplayName);
        /// <summary>
        /// stripLibrary is true when left out.
        /// </summary>
        string GetUserDrive(string userEmail, bool stripLibrary = true);
        IDictionary<string, UserGroupDetailed> GetCachedUsers(Action<int, bool> progress);
        List<string> GetCachedUserOwnedObjects(string activeDirectoryId, Direction direction);
        User GetUserDelegated();
        List<ConversationMember> GetChatMembers(string userId, string chatId);
    }
}
