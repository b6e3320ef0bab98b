/*
 * Declares the Graph operations a reader offers over users, groups and their members and owners,
 * Teams channels, messages, tabs and chats, Planner plans, buckets and tasks, SharePoint sites,
 * lists and drives, and drive items. Readers are obtained from
 * IGraphServiceFactory.CreateServiceReader. Most results are Microsoft Graph model types.
 * Channels, channel members and channel messages instead use the Core types and the ChannelMessage
 * JSON model brought in through the aliases above.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using MelveVia.Migrate.Migration.Core;
    using MelveVia.Migrate.Migration.Core.Enums;
    using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
    using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
    using MelveVia.Migrate.Migration.SharePoint.Common.Models;
    using Graph = global::Microsoft.Graph.Models;
    using Channel = global::MelveVia.Migrate.Migration.Core.Channel;
    using ChannelMember = global::MelveVia.Migrate.Migration.Core.ChannelMember;
    using TeamsPrivateChatDetails = global::MelveVia.Migrate.Migration.SharePoint.Common.Models.TeamsPrivateChatDetails;

    /// <summary>
    /// Interface implemented by any class providing Graph API reading capabilities
    /// </summary>
    public interface IGraphServiceReader
    {
        /// <summary>
        /// Exposed as IDictionary keyed by string, so callers can add or remove entries unless an
        /// implementation returns a read-only dictionary.
        /// </summary>
        IDictionary<string, UserGroupDetailed> AllUsers { get; }
        IDictionary<string, UserGroupDetailed> AllGroups { get; }

        /// <summary>
        /// Returns the Core ChannelMember type through the alias, not a Graph model type.
        /// </summary>
        List<ChannelMember> GetChannelMembers(Guid groupId, string channelId);

        string GetUserDrive(string userEmail, bool stripLibrary = true);

        void InitialiseUsersCache(string user, Action<int, bool> progress);

        string GetO365GroupSharePointUrl(Guid groupId);

        /// <summary>
        /// A call that passes only the domain gets a null groupEmail, office365GroupOnly set to
        /// true and a null cancellationToken.
        /// </summary>
        List<Graph.Group> GetOffice365Groups(string domain, string groupEmail = null, bool office365GroupOnly = true, CancellationToken? cancellationToken = null);

        List<InternalSystemGroup> GetGroups(string domain, CancellationToken? cancellationToken = null);

        InternalO365Group GetInternalGroupByEmail(string groupEmail, string domain);

        Graph.Group GetUnifiedGroupById(Guid groupId);

        /// <summary>
        /// Several members take an optional list of HttpStatusCode that defaults to null.
        /// GetGroupConversations and GetGroupDrive name theirs retryStatusCodes, and GetGroupDrive
        /// gives it no default, so callers must pass a value there, even if it is null.
        /// </summary>
        Graph.Team GetTeam(Guid groupId, List<HttpStatusCode> nonRetryableStatusCodes = null);
        List<Graph.DirectoryObject> GetAllGroupMembers(Guid groupId);
        List<Graph.DirectoryObject> GetAllGroupOwners(Guid groupId);
        List<InternalSystemGroupMember> GetGroupOwnerMembers(Guid groupId);
        List<InternalSystemGroupMember> GetGroupsOwners(Guid groupId);

        Graph.User GetUser(string userEmail, int maxRetry = -1);

        /// <summary>
        /// Returns a sequence of sequences, so callers iterate the outer batches and then the users
        /// inside each one. GetAllMessagesForAllChats has the same nested shape.
        /// </summary>
        IEnumerable<IEnumerable<Graph.User>> GetAllUsers();

        bool HasUserGotMailBoxEnabled(string id, string userDisplayName);

        List<Graph.Room> GetRooms();

        /// <summary>
        /// Returns the Core Channel type via the alias, while GetChannelByName and
        /// GetPrimaryChannel return Graph.Channel, so the two results are different types and are
        /// not interchangeable.
        /// </summary>
        List<Channel> GetChannels(Guid groupId);

        /// <summary>
        /// Returns the JSON-bound ChannelMessage.Message model, whereas GetLatestChatMessages
        /// returns Graph.ChatMessage.
        /// </summary>
        List<ChannelMessage.Message> GetChannelMessages(Guid groupId, string channelId, List<HttpStatusCode> nonRetryableStatusCodes = null, string messageId = null);

        List<Graph.List> GetO365GroupSharePointLists(Guid groupId);

        List<InternalSystemGroupMember> GetGroupMembers(Guid groupId);

        bool TestConnection(bool isExport);

        List<Graph.Conversation> GetGroupConversations(Guid groupId, int top = 0, List<HttpStatusCode> retryStatusCodes = null);

        List<Graph.List> GetSiteSharePointLists(string siteId, string selectFields = null);

        void RemoveSiteSharePointList(string siteId, string listId);

        Graph.Site GetSharePointSite(string path, string host);

        Graph.DriveItem GetChannelFileSystemInfo(Guid groupId, string channelId);

        Graph.Drive GetGroupDrive(Guid groupId, List<HttpStatusCode> retryStatusCodes);

        void InitialiseGroupCache(string user, Action<int, bool> progress);
        List<string> GetCachedUserOwnedObjects(string activeDirectoryId, Direction direction);

        /// <summary>
        /// The tab and Planner members take ids as strings, while most group and team members above
        /// take Guid, so callers convert between the two forms.
        /// </summary>
        Graph.TeamsTab GetTeamTabDetails(string groupId, string channelId, string tabId);
        List<Graph.PlannerPlan> GetTeamPlans(string groupId, List<HttpStatusCode> nonRetryableStatusCodes = null);
        List<Graph.PlannerBucket> GetTeamPlanBuckets(string planId);
        List<Graph.PlannerTask> GetTeamPlanTasks(string planId);
        Graph.PlannerTaskDetails GetTeamPlanTaskDetails(string taskId);
        Graph.PlannerPlan GetTeamPlanById(string planId);
        Graph.PlannerBucket GetTeamPlanBucketById(string bucketId);
        Graph.Channel GetChannelByName(string groupId, string name);
        Graph.PlannerBucketTaskBoardTaskFormat GetBucketTaskBoardFormat(string taskId);
        List<Graph.TeamsTab> GetTeamChannelTabs(Guid teamId, string channelId);
        /// <summary>
        /// Takes a licensing model, a from/to pair of DateTime values and an optional batchSize
        /// that defaults to 0.
        /// </summary>
        IEnumerable<IEnumerable<ChannelMessage.Message>> GetAllMessagesForAllChats(
            string userUniqueId,
            TeamsApiLicensingModelType licenseModel,
            DateTime from,
            DateTime to,
            int batchSize = 0);

        /// <summary>
        /// Test whether we can read private chat messages from Graph API
        /// </summary>
        void TestPrivateChatsApi();

        /// <summary>
        /// Get latest chat messages from a chat conversation
        /// </summary>
        /// <param name="chatId">Chat id</param>
        /// <param name="top">Max number of messages to return</param>
        List<Graph.ChatMessage> GetLatestChatMessages(string chatId, int top = 50);
        List<Graph.ConversationMember> GetChatMembers(string userId, string chatId);
        Graph.Chat GetChat(string chatId);
        List<Graph.Chat> ListChats(string userId);

        /// <summary>
        /// Get details about a user private chat, such as the chat name, type and participants
        /// </summary>
        TeamsPrivateChatDetails GetPrivateChatDetails(string userId, string chatId);
        List<Graph.Drive> GetSiteSharePointDrives(string siteId, string selectFields = null);

        List<Graph.User> GetUserQuery(string userEmail,string  selectProperties);
        Graph.User GetUserDelegated();
        Graph.PlannerTask GetTeamPlanTaskById(string taskId);
        Graph.PlannerPlanDetails GetTeamPlanDetails(string planId);

        /// <summary>
        /// Check membership of multiple groups using Microsoft Graph
        /// </summary>
        List<string> CheckMemberGroups(string userId, List<string> groupIds);
        Graph.Channel GetPrimaryChannel(Guid teamId);
        Graph.DriveItem GetFileInformation(string driveId, string id);
        /// <summary>
        /// This overload takes a single combined string, while the overload above takes the drive
        /// id and item id separately.
        /// </summary>
        Graph.DriveItem GetFileInformation(string driveIdItemId);
    }
}
