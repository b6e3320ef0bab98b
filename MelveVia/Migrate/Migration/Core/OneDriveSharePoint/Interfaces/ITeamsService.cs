/*
 * Declares Graph calls for Teams: reading teams, channels, members, tabs and messages, and
 * creating teams, channels and messages, some in migration mode. Reads return Graph model types,
 * except message reads, which return the internal Message type aliased above, not Graph
 * ChatMessage. Several calls take an optional list of HTTP status codes, named
 * nonRetryableStatusCodes in some methods and retryStatusCodes in others. CompleteChannelMigration
 * and CompleteTeamMigration are separate calls.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MelveVia.Migrate.Migration.Core.Enums;
using Message = MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Message;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.Chats.GetAllMessages;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

public interface ITeamsService
{
    Team GetTeam(Guid groupId, List<HttpStatusCode> nonRetryableStatusCodes = null);
    DriveItem GetChannelFileSystemInfo(Guid groupId, string channelId);
    List<Channel> GetChannels(Guid groupId);
    List<ChannelMember> GetChannelMembers(Guid groupId, string channelId);

    /// <summary>
    /// Both the status code list and messageId are optional and default to null.
    /// </summary>
    IEnumerable<Message> GetChannelMessages(Guid groupId, string channelId,
        List<HttpStatusCode> nonRetryableStatusCodes = null, string messageId = null);
    IEnumerable<Message> GetChannelMessagesDelta(Guid groupId, string channelId);

    void ConvertMessageHostedContent(ItemBody channelMessage,
        List<HostedContent> hostedContent);

    List<TeamsTab> GetTeamChannelTabs(Guid teamId, string channelId);

    TeamsTab GetTeamTabDetails(string groupId, string channelId, string tabId);

    /// <summary>
    /// Returns a flattened IEnumerable of messages across all chats; batchSize defaults to 0.
    /// </summary>
    IEnumerable<Message> GetAllMessagesForAllChats(string userUniqueId, TeamsApiLicensingModelType licenseModel, DateTime from,
        DateTime to,
        int batchSize = 0);

    /// <summary>
    /// The global:: path pins the return type to the Graph Channel, whatever other Channel type is
    /// in scope.
    /// </summary>
    global::Microsoft.Graph.Models.Channel GetPrimaryChannel(Guid teamId);

    TeamsPrivateChatDetails GetPrivateChatDetails(string userId, string chatId);

    Channel CreateChannel(Guid groupId, Channel channel, bool isMigrationMode, List<HttpStatusCode> retryStatusCodes);

    (ChannelMember Member, string ResponseInfo) UpdateChannelMember(Guid groupId, string channelId, ChannelMember channelMember,
       List<HttpStatusCode> retryStatusCodes = null);

    /// <summary>
    /// isReply defaults to false.
    /// </summary>
    ChatMessage CreateChannelMessageInMigrationMode(Guid groupId, string channelId, ChatMessage channelMessage, bool isReply = false);

    Team UpdateTeam(Guid groupId, Team team);

    void CompleteTeamMigration(Guid groupId);

    void CompleteChannelMigration(Guid groupId, string channelId);

    /// <summary>
    /// Returns a string and also hands back an email through the out parameter.
    /// </summary>
    string CreateTeamInMigrationMode(DateTimeOffset? createdDateTime, string displayName, out string email);

    TeamsTab AddTeamChannelTab(TeamsTab tab, string groupId, string channelId);
    Channel CreateChannelWithAsyncOperation(Guid groupId, Channel channel, bool isMigrationMode);
    Channel GetChannel(Guid groupId, string channelId);
    /// <summary>
    /// Takes string keys mapped to lists of strings, and returns a dictionary of string keys to
    /// Exceptions.
    /// </summary>
    Dictionary<string,Exception> AddChannelConversationMembersBatch(Guid groupId, string channelId,
        Dictionary<string, IList<string>> conversationMembers);
    
    ChatMessage CreateChannelMessage(Guid groupId, string channelId, ChatMessage channelMessage);
    TeamsTab UpdateTeamChannelTab(TeamsTab tab, string groupId, string channelId);

    global::Microsoft.Graph.Models.Channel GetChannelByName(string groupId, string name);

    /// <summary>
    /// Returns the raw Graph SDK response object rather than a flattened sequence; batchSize is
    /// required here and odataLink defaults to null.
    /// </summary>
    GetAllMessagesGetResponse GetAllMessagesGetResponse(string userUniqueId, TeamsApiLicensingModelType licenseModel,
        DateTime from, DateTime to, int batchSize, string odataLink = null);
    /// <summary>
    /// Returns a bool, while CreateChannel returns the Channel.
    /// </summary>
    bool UpdateGroupChannel(Guid groupId, string channelId, Channel channel, bool isMigrationMode, List<HttpStatusCode> nonRetryableStatusCodes = null);
    void AddTeamMember(Guid groupId, string userId, List<HttpStatusCode> retryStatusCodes = null);
    void AddTeamOwner(Guid groupId, string userId, List<HttpStatusCode> retryStatusCodes = null);
    
    List<ChannelMember> GetAllChannelMembers(Guid groupId, string channelId);
}
