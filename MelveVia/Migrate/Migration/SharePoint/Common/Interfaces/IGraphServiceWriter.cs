using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;
using System.Net;
using Channel = MelveVia.Migrate.Migration.Core.Channel;
using ChannelMember = MelveVia.Migrate.Migration.Core.ChannelMember;
using Team = global::MelveVia.Migrate.Migration.Core.Team;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Interfaces
{
    /// <summary>
    /// Interface for writing operations into Graph API
    /// </summary>
    public interface IGraphServiceWriter
    {
        /// <summary>
        ///  Create o365 group as per the given o365 group object
        /// </summary>
        /// <param name="group">o365 Group to be created</param>
        /// <param name="ownersMembers">Collection of owners/members</param>
        void CreateGroup(InternalO365Group group, Dictionary<string, object> ownersMembers);

        /// <summary>
        /// Add o365 group member
        /// </summary>
        /// <param name="groupId">Group id where member need to add</param>
        /// <param name="groupMemberEmail">Member to be added</param>
        /// <param name="retryStatusCodes">Status codes that should be retried</param>
        void AddGroupMember(Guid groupId, string groupMemberEmail,
            List<HttpStatusCode> retryStatusCodes = null);

        /// <summary>
        /// Add o365 group owner
        /// </summary>
        /// <param name="groupId">Group id where owner need to add</param>
        /// <param name="groupMemberEmail">owner to be added</param>
        /// <param name="retryStatusCode">Retry codes if any</param>
        void AddGroupOwner(Guid groupId, string groupMemberEmail,
            List<HttpStatusCode> retryStatusCode = null);

        /// <summary>
        /// Create Team for the given o365 Id
        /// </summary>
        /// <param name="groupId">o365 Group Id reference for creating team</param>
        Team CreateTeamFromGroup(Guid groupId);

        /// <summary>
        /// Update the team of the given group
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="team">Updated data for the team</param>
        Team UpdateTeam(Guid groupId, Team team);

        /// <summary>
        /// Update the configurations for the created group
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="group">Group creation configuration object</param>
        /// <param name="nonRetryableStatusCodes">Status codes that should not be retried</param>
        Group UpdateGroup(Guid groupId, Group group, List<HttpStatusCode> nonRetryableStatusCodes = null);

        /// <summary>
        /// Create Channel for specific group
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="channel">Channel to be created</param>
        /// <param name="isMigrationMode">Mode to create channel</param>
        /// <param name="retryStatusCodes">Retry status codes if any</param>
        Channel CreateChannel(Guid groupId, Channel channel, bool isMigrationMode,
            List<HttpStatusCode> retryStatusCodes);

        /// <summary>
        /// Remove Group member
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="activeDirectoryUserId">Active Directory User Id</param>
        void RemoveGroupMember(Guid groupId, string activeDirectoryUserId);

        /// <summary>
        /// Remove Group owner
        /// </summary>
        /// <param name="activeDirectoryUserId">Active Directory User Id</param>
        /// <param name="groupId">Group Id</param>
        void RemoveGroupOwner(string activeDirectoryUserId, Guid groupId);

        /// <summary>
        /// Update Channel member
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="channelId">Channel Id</param>
        /// <param name="channelMember">Channel Member</param>
        /// <param name="retryStatusCodes">Services retry status codes</param>
        (ChannelMember, string) UpdateChannelMember(Guid groupId, string channelId, ChannelMember channelMember,
            List<HttpStatusCode> retryStatusCodes = null);

        /// <summary>
        /// Create Channel Message
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="channelId">Channel Id</param>
        /// <param name="channelMessage">Channel Message</param>
        ChatMessage CreateChannelMessage(Guid groupId, string channelId, ChatMessage channelMessage);

        /// <summary>
        /// Create Channel Message In Migration Mode
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="channelId">Channel Id</param>
        /// <param name="channelMessage">Channel Message</param>
        ChatMessage CreateChannelMessageInMigrationMode(Guid groupId, string channelId, ChatMessage channelMessage,
            bool isReply = false);

        /// <summary>
        /// Create Chat
        /// </summary>
        /// <param name="type">Private chat type</param>
        /// <param name="topic">Chat Topic</param>
        /// <param name="conversationMemberIds">Chat participants</param>
        Chat CreateChat(TeamsPrivateChatType type, string topic, List<string> conversationMemberIds);

        /// <summary>
        /// Create chat message
        /// </summary>
        /// <param name="chatId">Chat Id</param>
        /// <param name="message">Chat message</param>
        /// <param name="bodyType">Body type</param>
        ChatMessage CreateChatMessage(string chatId, string message, BodyType bodyType);

        /// <summary>
        /// Complete Team Migration
        /// </summary>
        /// <param name="groupId">Group Id</param>
        void CompleteTeamMigration(Guid groupId);

        /// <summary>
        /// Complete Channel Migration
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="channelId">Channel Id</param>
        void CompleteChannelMigration(Guid groupId, string channelId);

        /// <summary>
        /// Create Team In Migration Mode
        /// </summary>
        /// <param name="createdDateTime"></param>
        /// <param name="displayName"></param>
        string CreateTeamInMigrationMode(DateTimeOffset? createdDateTime, string displayName, out string email);

        /// <summary>
        /// Create new plan for a group
        /// </summary>
        /// <param name="plan">New plan object</param>
        PlannerPlan CreateTeamPlan(PlannerPlan plan);

        /// <summary>
        /// Update the target plan
        /// </summary>
        /// <param name="planId">Target plan id</param>
        /// <param name="plan">Updated data for a plan</param>
        /// <param name="etag">Etag for the target plan</param>
        PlannerPlan UpdateTeamPlan(string planId, PlannerPlan plan, string etag);

        /// <summary>
        /// Create New bucket
        /// </summary>
        /// <param name="bucket">New bucket object</param>
        PlannerBucket CreateTeamPlanBucket(PlannerBucket bucket);

        /// <summary>
        /// Update the target bucket
        /// </summary>
        /// <param name="bucketId">Target bucket id</param>
        /// <param name="bucket">Updated data for a bucket</param>
        /// <param name="etag">Etag for the target bucket</param>
        PlannerBucket UpdateTeamPlanBucket(string bucketId, PlannerBucket bucket, string etag);

        /// <summary>
        /// Create New Task
        /// </summary>
        /// <param name="task">New task object</param>
        PlannerTask CreateTeamPlanTask(PlannerTask task);

        /// <summary>
        /// Update the target task
        /// </summary>
        /// <param name="taskId">Target task id</param>
        /// <param name="task">Updated data for a task</param>
        /// <param name="etag">Etag for the target task</param>
        PlannerTask UpdateTeamPlanTask(string taskId, PlannerTask task, string etag);

        /// <summary>
        /// Adds a tab to chanel/group
        /// </summary>
        /// <param name="plannerTab">The tab entity</param>
        /// <param name="groupId">The id of the Group</param>
        /// <param name="channelId">The id of the Channel</param>
        TeamsTab AddTeamChannelTab(TeamsTab plannerTab, string groupId, string channelId);

        /// <summary>
        /// Update the target task details
        /// </summary>
        /// <param name="taskId">Target task id</param>
        /// <param name="newDetails">Updated data for a task</param>
        /// <param name="etag">Etag for the target task</param>
        PlannerTaskDetails UpdateTeamPlanTaskDetails(string taskId, PlannerTaskDetails newDetails, string etag);

        /// <summary>
        /// Update the target tab
        /// </summary>
        TeamsTab UpdateTeamChannelTab(TeamsTab tab, string groupId, string channelId);

        /// <summary>
        /// Creates a new channel with async operation.
        /// </summary>
        /// <param name="groupId">Guid</param>
        /// <param name="channel">Channel</param>
        /// <param name="configurationTeamsDirectMigration">bool</param>
        /// <returns>Channel</returns>
        Channel CreateChannelWithAsyncOperation(Guid groupId, Channel channel, bool configurationTeamsDirectMigration);

        /// <summary>
        /// Update the target plan details
        /// </summary>
        /// <param name="planId">Target plan id</param>
        /// <param name="planDetails">Updated data for a plan details</param>
        /// <param name="etag">Etag for the target plan</param>
        PlannerPlanDetails UpdateTeamPlanDetails(string planId, PlannerPlanDetails planDetails,
            string etag);

        /// <summary>
        /// Add new conversation members to channel chat in batch
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="channelId">Channel Id</param>
        /// <param name="conversationMembers">conversation members to be added</param>
        /// <returns>Dictionary of conversation member Ids and exception</returns>
        Dictionary<string, Exception> AddChannelConversationMembersBatch(Guid groupId, string channelId,
            Dictionary<string, IList<string>> conversationMembers);
    }
}
