/*
 * Declares Graph user lookups: single users, filtered queries, group and owned-object checks,
 * mailbox and drive checks, chat members, and a users cache. The cache is read through AllUsers or
 * GetCachedUsers, and progress is reported through an Action<int, bool>.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.Enums;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
public interface IUsersService
{
    List<string> CheckMemberGroups(string userId, List<string> groupIds);

    void InitialiseUsersCache(string user, Action<int, bool> progress);

    /// <summary>
    /// A string-keyed dictionary of UserGroupDetailed.
    /// </summary>
    IDictionary<string, UserGroupDetailed> AllUsers { get; }

    List<string> CheckOwnedObjects(string userId);

    List<User> GetUserQuery(string userEmail, string selectProperties);

    /// <summary>
    /// maxRetry defaults to -1.
    /// </summary>
    User GetUser(string userEmail, int maxRetry = -1);

    /// <summary>
    /// Returns a sequence of sequences, so callers iterate the inner groups in turn.
    /// </summary>
    IEnumerable<IEnumerable<User>> GetAllUsers();

    /// <summary>
    /// Returns nothing, so results come back through the dictionary passed in.
    /// </summary>
    void GetAllUsersParallel(IDictionary<string, UserGroupDetailed> localAllUsers, Action<int, bool> progress);

    /// <summary>
    /// Returns an int and also receives the same kind of dictionary as GetAllUsersParallel.
    /// </summary>
    int GetUsersWithFilter(string filter, IDictionary<string, UserGroupDetailed> localAllUsers);

    bool HasUserGotMailBoxEnabled(string id, string userDisplayName);

    /// <summary>
    /// stripLibrary defaults to true.
    /// </summary>
    string GetUserDrive(string userEmail, bool stripLibrary = true);

    IDictionary<string, UserGroupDetailed> GetCachedUsers(Action<int, bool> progress);

    List<string> GetCachedUserOwnedObjects(string activeDirectoryId, Direction direction);
    
    User GetUserDelegated();
    
    List<ConversationMember> GetChatMembers(string userId, string chatId);
}
