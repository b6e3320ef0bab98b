/*
 * Re-creates private group chats in the destination from saved rehydration message records and
 * posts each record into its chat. At construction it scans the current user's destination chats
 * and parses an identifier from the end of recent message bodies. This builds a map from
 * rehydration message id to the latest message entry id and chat id, which CreateNewChat uses to
 * reuse a chat instead of creating another. ImportRehydrationMessages loads each record and
 * resolves member emails to destination user ids, skipping records with no message ids, no members
 * or fewer than two resolved members. For the rest it adds the configured admin user, finds or
 * creates the chat and calls CreateRehydrationChatMessage. Each record runs in its own try, so one
 * failure does not stop the rest.
 */
using Microsoft.Graph.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

public partial class TeamPrivateChatRehydrationMessageImporter : ITeamPrivateChatRehydrationMessageImporter
{
    private readonly IConfigurationResolver configurationResolver;
    private readonly IGraphService graphService;
    private readonly ITeamMessageBuilder teamsMessageBuilder;
    private readonly IInternalObjectLoader internalObjectLoader;
    private readonly IUserStatistics userStatistics;

    private readonly string userId;
    private readonly IDbAccess dbAccess;

    private static readonly Logger logger = LogManager.GetLogger("Teams User Profile Importer");

    // rehydration message id mapped to latest message entry id and destination chat id
    // index 1 message entry id, index 2 chat id
    private readonly Dictionary<string, Tuple<string, string>> mapRehydrationMessageId = new()
    {
    };

    /// <summary>
    /// Creates its own message builder, object loader and database access for the rehydration
    /// message type, and primes the user cache. It then scans the destination chats, so
    /// construction itself makes Graph calls.
    /// </summary>
    public TeamPrivateChatRehydrationMessageImporter(
        Configuration configuration, string userId, IUserStatistics userStatistics, IGraphService graphService)
    {
        ThrowIf.Argument.IsNull(configuration);
        ThrowIf.Argument.IsEmpty(userId);
        ThrowIf.Argument.IsNull(userStatistics);
        ThrowIf.Argument.IsNull(graphService);

        this.userId = userId;
        configurationResolver = new ConfigurationResolver(configuration, Direction.destination, false);
        this.userStatistics = userStatistics;
        this.graphService = graphService;
        this.graphService.Users.InitialiseUsersCache(this.userId);
        teamsMessageBuilder = new TeamMessageBuilder();
        internalObjectLoader = new InternalObjectLoader();
        dbAccess = DbAccessFactory.Create(
            configuration,
            typeof(InternalPrivateChatRehydrationMessage),
            this.userId,
            true,
            false,
            false);

        CacheDestinationTeamsData();
    }

    /// <summary>
    /// Takes every collaborator from the caller and does not call CacheDestinationTeamsData, so the
    /// chat map starts empty and no existing chat is found by a scan.
    /// </summary>
    public TeamPrivateChatRehydrationMessageImporter(
        IConfigurationResolver configurationResolver,
        IGraphService graphService,
        ITeamMessageBuilder teamsMessageBuilder,
        IInternalObjectLoader internalObjectLoader,
        IUserStatistics userStatistics,
        IDbAccess dbAccess,
        string userId)
    {
        ThrowIf.Argument.IsNull(configurationResolver);
        ThrowIf.Argument.IsNull(graphService);
        ThrowIf.Argument.IsNull(teamsMessageBuilder);
        ThrowIf.Argument.IsNull(internalObjectLoader);
        ThrowIf.Argument.IsNull(userStatistics);
        ThrowIf.Argument.IsNull(dbAccess);
        ThrowIf.Argument.IsEmpty(userId);

        this.configurationResolver = configurationResolver;
        this.graphService = graphService;
        this.teamsMessageBuilder = teamsMessageBuilder;
        this.internalObjectLoader = internalObjectLoader;
        this.userStatistics = userStatistics;
        this.dbAccess = dbAccess;
        this.userId = userId;
    }

    /// <summary>
    /// saveHistory is passed on to every status update and message post for the records.
    /// </summary>
    public void ImportRehydrationMessages(List<string> exportedIds, bool saveHistory = true)
    {
        try
        {
            TeamMessageBuilder messageBuilder = new();

            // resolve the exchange ws admin to destination user id
            string exchangeWsAdminName = configurationResolver.Configuration.ExchangeWsAdminName;
            // The result is a destination user id despite the variable name. An empty result stops
            // the whole import before any record is loaded.
            string myDestinationUserEmail = TeamsUserResolver.ResolveUserIdByEmail(
                configurationResolver.Configuration,
                exchangeWsAdminName,
                graphService.Users.AllUsers,
                false);

            if (string.IsNullOrEmpty(myDestinationUserEmail))
            {
                logger.Error("Could not resolve current user email {0} to destination user ID", exchangeWsAdminName);
                return;
            }

            foreach (string item in exportedIds)
            {
                try
                {
                    InternalPrivateChatRehydrationMessage internalRehydrationMessage =
                        internalObjectLoader.Load<InternalPrivateChatRehydrationMessage>(
                            item, configurationResolver.Configuration, userId);

                    // A record that loads as null is skipped with no status update.
                    if (internalRehydrationMessage != null)
                    {
                        logger.Trace("Rehydration message: {0}", internalRehydrationMessage.ChatName);

                        // Records without message ids are skipped with no status written; this
                        // check also keeps the Last() call below from throwing on an empty list.
                        if (!internalRehydrationMessage.MessageIDs.Any())
                        {
                            logger.Error("no message ids - id {0}", internalRehydrationMessage.Id);
                            continue;
                        }

                        // check if memberemails is empty
                        if (internalRehydrationMessage.ConversationMemberEmails == null ||
                            !internalRehydrationMessage.ConversationMemberEmails.Any())
                        {
                            logger.Trace("empty conversation members - {0} - {1}",
                                internalRehydrationMessage.ChatName, internalRehydrationMessage.Id);
                            UpdateImportStatus(
                                internalRehydrationMessage,
                                $"Empty conversation members - {internalRehydrationMessage.ChatName} - {internalRehydrationMessage.Id}",
                                saveHistory);
                            continue;
                        }

                        // resolve emails to user ids
                        List<string> conversationMemberIds =
                            ResolveUserEmailsToIds(internalRehydrationMessage.ConversationMemberEmails, internalRehydrationMessage);

                        // When no member resolves, the record is skipped and no status is written.
                        if (conversationMemberIds == null || !conversationMemberIds.Any())
                        {
                            logger.Warn("could not resolve any member emails to IDs - {0} - {1}",
                                internalRehydrationMessage.ChatName, internalRehydrationMessage.Id);
                            continue;
                        }

                        // ensure the logged in user is a member of the chat
                        // but only add them if there are other members too (chat must have 2+ members)
                        if (conversationMemberIds.Count < 2)
                        {
                            logger.Trace("Skipping chat creation - only user alone - {0} - {1}",
                                internalRehydrationMessage.ChatName,
                                internalRehydrationMessage.Id);
                            UpdateImportStatus(
                                internalRehydrationMessage,
                                $"Skipping chat creation - only user alone - {internalRehydrationMessage.ChatName} - {internalRehydrationMessage.Id}",
                                saveHistory);
                            continue;
                        }

                        // An empty chat name is replaced by the resolvable members' display names,
                        // sorted and joined.
                        string chatName = string.IsNullOrEmpty(internalRehydrationMessage.ChatName)
                            ? BuildUnnamedGroupChatTopic(internalRehydrationMessage.ConversationMemberEmails)
                            : internalRehydrationMessage.ChatName;

                        if (!conversationMemberIds.Contains(myDestinationUserEmail))
                        {
                            conversationMemberIds.Add(myDestinationUserEmail);
                        }

                        string rehydrationMessageId = internalRehydrationMessage.Id;
                        string lastMessageEntryId =
                            internalRehydrationMessage.MessageIDs.Last();

                        // if not available create the chat
                        string newChatId = CreateNewChat(
                            chatName,
                            rehydrationMessageId,
                            lastMessageEntryId,
                            TeamsPrivateChatType.group,
                            conversationMemberIds);

                        // construct message
                        if (!string.IsNullOrEmpty(newChatId))
                        {
                            CreateRehydrationChatMessage(internalRehydrationMessage, newChatId, saveHistory);
                        }
                        else
                        {
                            // With no chat id, the status is updated with empty text and no
                            // message is posted.
                            UpdateImportStatus(internalRehydrationMessage, string.Empty, saveHistory);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(
                        ex, "Error processing rehydration message ID: {0}", item);
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Error executing Teams User Profile Import");
        }
    }

    /// <summary>
    /// Each email is resolved on its own; unresolved ones are logged and dropped. The HashSet keeps
    /// one copy of each id, so two emails of one user count once. If an exception occurs, the ids
    /// found so far are still returned.
    /// </summary>
    private List<string> ResolveUserEmailsToIds(
        List<string> userEmails, InternalPrivateChatRehydrationMessage internalRehydrationMessage)
    {
        HashSet<string> userIds = [];

        if (userEmails == null || !userEmails.Any())
        {
            return [];
        }

        try
        {
            foreach (string? email in userEmails)
            {
                string userId =
                    TeamsUserResolver.ResolveUserIdByEmail(
                        configurationResolver.Configuration, email, graphService.Users.AllUsers, true);

                if (!string.IsNullOrEmpty(userId))
                {
                    userIds.Add(userId);
                    continue;
                }

                logger.Warn("could not resolve user email: {0} - chat: {1} - {2}",
                    email,
                    internalRehydrationMessage.ChatName, internalRehydrationMessage.Id);
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Error resolving user emails to GUIDs");
        }

        return [.. userIds.Distinct()];
    }

    /// <summary>
    /// The current user's email is built from userId and the import domain, resolved to a
    /// destination id, and that user's chats are listed. In each chat only the latest messages are
    /// read, and the first message whose body ends with a parsable identifier stops the scan of
    /// that chat, whether or not its id was already mapped. An error stops the whole scan but is
    /// only logged, leaving whatever was mapped so far.
    /// </summary>
    private void CacheDestinationTeamsData()
    {
        logger.Trace("Caching destination teams data");
        try
        {
            // get the current user email from the user id and the import domain
            string currentUserEmail =
                MelveVia.Migrate.Migration.Core.EmailAddressUtil.GetEmail(
                    this.userId, configurationResolver.Configuration.ImportDomain);

            // resolve email to destination user ID
            string currentUserDestinationId =
                TeamsUserResolver.ResolveUserIdByEmail(
                    configurationResolver.Configuration, currentUserEmail, graphService.Users.AllUsers, true);

            foreach (Chat chat in graphService.Chats.ListChats(currentUserDestinationId))
            {
                string chatId = chat.Id;

                // load the messages
                List<ChatMessage> chatMessages = graphService.Chats.GetLatestChatMessages(chatId, 50);

                if (chatMessages != null && chatMessages.Any())
                {
                    // read the end of each message body and
                    // check for the corresponding message entry
                    foreach (ChatMessage message in chatMessages)
                    {
                        if (message.Body != null && !string.IsNullOrEmpty(message.Body.Content))
                        {
                            string messageBody = message.Body.Content;

                            // Only the tail is parsed; for example, a 1,200-character body is
                            // parsed from index 700 onward, while a body of 300 characters is
                            // parsed whole.
                            string lastMessageString = messageBody.Length < 500 ? messageBody : messageBody.Substring(messageBody.Length - 500);

                            PrivateChatRehydrationMessageIdentifier parsed =
                                teamsMessageBuilder.ParsePrivateChatRehydrationMessageIdentifier(lastMessageString);

                            if (parsed != null)
                            {
                                // if rehydration is already in the dictionary then leave it

                                // if it doesnt contain the rehydration message add it
                                if (mapRehydrationMessageId.Keys.Contains(parsed.RehydrationMessageId))
                                {
                                    break;
                                }

                                mapRehydrationMessageId.Add(
                                    parsed.RehydrationMessageId,
                                    new Tuple<string, string>(parsed.LatestMessageEntryId, chatId));
                                break;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Error caching destination teams data");
        }
    }

    /// <summary>Returns the destination chat id for a rehydration message, or empty if none.</summary>
    private string CreateNewChat(
        string chatName,
        string rehydrationMessageId,
        string rehydrationMessageEntry,
        TeamsPrivateChatType chatType,
        List<string> resolvedMemberIds)
    {
        logger.Trace($"Chat type: {chatName} - exportedChatId: {chatType}");

        string destinationChatId = string.Empty;

        if (resolvedMemberIds == null || !resolvedMemberIds.Any())
        {
            logger.Warn("Cannot create chat without members");
            return string.Empty;
        }

        try
        {
            // For any type other than group the name is cleared; ImportRehydrationMessages passes
            // group, so the name is kept there.
            if (chatType != TeamsPrivateChatType.group)
            {
                chatName = string.Empty;
            }

            // check if a chat has been migrated using the rehydration messageId
            if (mapRehydrationMessageId.Keys.Contains(rehydrationMessageId))
            {
                destinationChatId = mapRehydrationMessageId[rehydrationMessageId].Item2;
            }

            // if not create a chat using resolved user IDs
            // we can use the same chat id for the add messages
            if (string.IsNullOrEmpty(destinationChatId))
            {
                // If creation returns null or throws, the result stays empty and the caller writes
                // a status instead of posting.
                Chat member = graphService.Chats.CreateChat(chatType, chatName, resolvedMemberIds);

                if (member != null)
                {
                    destinationChatId = member.Id;
                    logger.Trace("Created chat - {0} - {1} - exportedChatId {2}", chatType, chatName, destinationChatId);
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Error finding or created a chat");
        }

        return destinationChatId;
    }

    /// <summary>
    /// Creates the string for the name of a group chat based on the memberemails
    /// </summary>
    private string BuildUnnamedGroupChatTopic(List<string> memberEmails)
    {
        if (memberEmails == null || !memberEmails.Any())
        {
            return string.Empty;
        }

        // Emails that resolve to no name are dropped; the names are sorted with the default string
        // ordering before joining, so resolved names "y" and "x" give "x, y".
        List<string> userNames = new(memberEmails.Count);

        foreach (string email in memberEmails)
        {
            string userName = TeamsUserResolver.ResolveUserNameByEmail(
                configurationResolver.Configuration, email, graphService.Users.AllUsers, false);

            // skip email if no user identified
            if (!string.IsNullOrEmpty(userName))
            {
                userNames.Add(userName);
            }
        }

        return string.Join(", ", userNames.OrderBy(x => x));
    }
}
