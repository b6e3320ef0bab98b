/*
 * Declares the Teams operations used by the migration, typed with Graph models and the project's
 * own channel, member, tab and message models. Reads cover teams, channels, members, tabs, channel
 * messages and chat messages, and writes cover creating and updating teams, channels, members,
 * tabs and messages. Creation has migration-mode variants, alongside CompleteTeamMigration and
 * CompleteChannelMigration. Several calls take an optional list of HTTP status codes to retry or
 * not to retry. The using aliases make Message the internal channel-message type rather than
 * Graph's, and tie Team, Channel and TeamsPrivateChatDetails to one namespace each.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MelveVia.Migrate.Migration.Core.Enums;
using static MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.Teams;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.Chats.GetAllMessages;
using Message = MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Message;
using Team = Microsoft.Graph.Models.Team;
using Channel = Microsoft.Graph.Models.Channel;
using TeamsPrivateChatDetails = MelveVia.Migrate.Migration.Microsoft.Models.Teams.TeamsPrivateChatDetails;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces
{
    public interface ITeamsService
    {
        Team GetTeam(Guid groupId, List<HttpStatusCode> nonRetryableStatusCodes = null);
        DriveItem GetChannelFileSystemInfo(Guid groupId, string channelId);
        List<ChannelModel> GetChannels(Guid groupId);
        List<ChannelMemberModel> GetChannelMembers(Guid groupId, string channelId);
        /// <summary>
        /// Both trailing arguments are optional and are null when left out.
        /// </summary>
        IEnumerable<Message> GetChannelMessages(Guid groupId, string channelId, List<HttpStatusCode> nonRetryableStatusCodes = null, string messageId = null);
        IEnumerable<Message> GetChannelMessagesDelta(Guid groupId, string channelId);
        void ConvertMessageHostedContent(ItemBody channelMessage, List<HostedContent> hostedContent);
        List<TeamsTab> GetTeamChannelTabs(Guid teamId, string channelId);
        TeamsTab GetTeamTabDetails(string groupId, string channelId, string tabId);
        /// <summary>
        /// batchSize is 0 when left out.
        /// </summary>
        IEnumerable<Message> GetAllMessagesForAllChats(string userUniqueId, TeamsApiLicensingModelType licenseModel, DateTime from, DateTime to, int batchSize = default);
        Channel GetPrimaryChannel(Guid teamId);
        TeamsPrivateChatDetails GetPrivateChatDetails(string userId, string chatId);
        /// <summary>
        /// Unlike the status-code lists on most other calls here, retryStatusCodes has no default
        /// and must be passed.
        /// </summary>
        ChannelModel CreateChannel(
            Guid groupId,
            ChannelModel channel,
            bool isMigrationMode,
            List<HttpStatusCode> retryStatusCodes);
        (ChannelMemberModel result, string failureSource) UpdateChannelMember(Guid groupId, string channelId, ChannelMemberModel channelMember,
            List<HttpStatusCode> retryStatusCodes = null);
        ChatMessage CreateChannelMessageInMigrationMode(Guid groupId, string channelId, ChatMessage channelMessage, bool isReply = false);
        Team UpdateTeam(Guid groupId, Team team);
        void CompleteTeamMigration(Guid groupId);
        void CompleteChannelMigration(Guid groupId, string channelId);
        /// <summary>
        /// Returns a string and also passes back an email through the out parameter, and
        /// createdDateTime may be null.
        /// </summary>
        string CreateTeamInMigrationMode(DateTimeOffset? createdDateTime, string displayName, out string email);
        TeamsTab AddTeamChannelTab(TeamsTab tab, string groupId, string channelId);
        ChannelModel CreateChannelWithAsyncOperation(Guid groupId, ChannelModel channel, bool isMigrationMode);
        ChannelModel GetChannel(Guid groupId, string channelId);
        Dictionary<string, Exception> AddChannelConversationMembersBatch(Guid groupId, string channelId,
            Dictionary<string, IList<string>> conversationMembers);
        ChatMessage CreateChannelMessage(Guid groupId, string channelId, ChatMessage channelMessage);
        TeamsTab UpdateTeamChannelTab(TeamsTab tab, string groupId, string channelId);
        Channel GetChannelByName(string groupId, string name);
        /// <summary>
        /// Returns the Graph SDK response object itself rather than messages, batchSize has no
        /// default here, and odataLink is optional.
        /// </summary>
        GetAllMessagesGetResponse GetAllMessagesGetResponse(string userUniqueId, TeamsApiLicensingModelType licenseModel,
            DateTime from, DateTime to, int batchSize, string odataLink = null);
        bool UpdateGroupChannel(Guid groupId, string channelId, ChannelModel channel, bool isMigrationMode,
            List<HttpStatusCode> nonRetryableStatusCodes = null);
        /// <summary>
        /// retryStatusCodes is null when left out, as in AddTeamOwner.
        /// </summary>
        void AddTeamMember(Guid groupId, string userId, List<HttpStatusCode> retryStatusCodes = default);
        void AddTeamOwner(Guid groupId, string userId, List<HttpStatusCode> retryStatusCodes = default);
        List<ChannelMemberModel> GetAllChannelMembers(Guid groupId, string channelId);
    }
}
