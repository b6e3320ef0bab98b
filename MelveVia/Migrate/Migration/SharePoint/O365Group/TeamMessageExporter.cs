/*
 * Exports Microsoft Teams content for one user pairing. Channel messages and the export user's
 * private chat messages are turned into internal mail items by the message builder and saved
 * through ItemExporter. Replies are chained to their root message through a references list passed
 * by ref. For private chats, the chat details supply the subject and the participant addresses.
 * When rehydration is enabled and the import platform is Localcopy, a record per chat is kept in a
 * dictionary keyed by chat id and filled as each message is exported, so
 * ExportPrivateChatRehydrationMessages has content only after the message exports have run. Result
 * records, success counters and the import monitor are updated along the way, and the tenant user
 * cache built at construction resolves user ids to email addresses throughout.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.Teams;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.Common.Models;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using Microsoft.Graph.Models;
using ObbeNo.Localization;
using System.Net;
using GraphConfigurationResolver = global::MelveVia.Migrate.Migration.Microsoft.GraphConfigurationResolver;
using O365GroupHelper = global::MelveVia.Migrate.Migration.SharePoint.Common.O365GroupHelper;
using TeamsPrivateChatDetails = global::MelveVia.Migrate.Migration.Microsoft.Models.Teams.TeamsPrivateChatDetails;
using InternalChatMessage = global::MelveVia.Migrate.Migration.Core.InternalObjects.InternalChatMessage;
using ChatAttachment = global::MelveVia.Migrate.Migration.Core.InternalObjects.ChatAttachment;
using ChannelMessage = global::MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

public class TeamMessageExporter : ITeamMessageExporter
{
    private readonly Core.Configuration _configuration;
    private readonly IGraphService _graph;
    private readonly UserConfiguration _userConfiguration;
    private readonly IUserStatistics _userStatistics;
    private readonly ITeamMessageBuilder _teamMessageBuilder;
    private readonly IImportMonitor _importMonitor;
    private static readonly NLog.Logger TeamMessageExporterLogger = NLog.LogManager.GetLogger("TeamMessageExporter");
    private readonly bool? _canCreateDrive;

    /// <summary>
    /// Stores a dictionary of PrivateChat IDs and their InternalPrivateChatRehydrationMessage references
    /// Allows logic to rehydrate Teams Private Chats
    /// </summary>
    private readonly Dictionary<string, InternalPrivateChatRehydrationMessage> _privateChatRehydrationMessages = new Dictionary<string, InternalPrivateChatRehydrationMessage>();

    /// <summary>
    /// Every dependency except canCreateDrive must be non-null, otherwise an ArgumentNullException
    /// is thrown. With initiateUsersCache true, construction fills the tenant user cache that every
    /// later lookup through _graph.Users.AllUsers reads; passing false skips that call.
    /// </summary>
    public TeamMessageExporter(
        Core.Configuration configuration,
        ITeamMessageBuilder teamMessageBuilder,
        IImportMonitor importMonitor,
        IUserStatistics userStatistics,
        UserConfiguration userConfiguration,
        IGraphService graphService,
        bool? canCreateDrive,
        bool initiateUsersCache = true)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
        _teamMessageBuilder = teamMessageBuilder ?? throw new ArgumentNullException(nameof(teamMessageBuilder));
        _userStatistics = userStatistics ?? throw new ArgumentNullException(nameof(userStatistics));
        _userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));
        _graph = graphService ?? throw new ArgumentNullException(nameof(graphService));

        _canCreateDrive = canCreateDrive;

        _graph = graphService;

        if (initiateUsersCache is true)
        {
            // UpdateUserCacheStatus is passed as the progress callback, so each cached page of
            // tenant users shows up as a status update in the user statistics.
            _graph.Users.InitialiseUsersCache(_userConfiguration.ExportName, UpdateUserCacheStatus);
        }
    }

    /// <summary>
    /// Walks every channel of the group and every message returned for it, exporting each one as a
    /// non-private conversation titled with the channel's display name. Replies are not fetched
    /// here; ExportChannelMessagesEmail exports them from each message's ReplyMessages.
    /// </summary>
    public void ExportChannelMessages(Guid groupId)
    {
        foreach (var channel in _graph.Teams.GetChannels(groupId))
        {
            foreach (var message in _graph.Teams.GetChannelMessages(groupId, channel.Id))
            {
                ExportChannelMessagesEmail(message, channel.DisplayName, false);
            }
        }
    }

    /// <summary>
    /// Exports the export user's private chat messages of the configured date range; each message
    /// takes its chat name from the chat's details.
    /// </summary>
    public void ExportPrivateChatMessages()
    {
        // The export user is looked up by the address built from ExportName and the export domain,
        // and that address is the key into the tenant user cache. A missing entry and an entry
        // without a UniqueId both stop the whole private chat export with a single warning.
        var exportUserEmailAddress = AsUserEmailHelper.ImportExportAsEmailAddress(_userConfiguration.ExportName, _configuration.ExchangeWsDomainNameExport, false);
        if (!_graph.Users.AllUsers.TryGetValue(exportUserEmailAddress, out var exportUser) || string.IsNullOrEmpty(exportUser?.UniqueId))
        {
            TeamMessageExporterLogger.Warn("Export user {email} was not found in the tenant users. Cannot export Teams Private Chats.", exportUserEmailAddress);
            return;
        }

        // Only messages inside the configured ChatMessagesFromDate to ChatMessagesToDate range are
        // requested, across all chats of the export user.
        foreach (var message in _graph.Teams.GetAllMessagesForAllChats(exportUser.UniqueId, _configuration.TeamsApiLicensingModel, _configuration.ChatMessagesFromDate, _configuration.ChatMessagesToDate))
        {
            // The empty display name is a placeholder: ExportChannelMessagesEmail replaces it with
            // the chat name from the chat details before building the subject.
            ExportChannelMessagesEmail(message, string.Empty, true);
        }
    }

    /// <summary>
    /// Exports the Teams MSTeams Channel Messages for Email and/or Teams Direct Migration
    /// </summary>
    /// <param name="message"></param>
    /// <param name="conversationDisplayName"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public void ExportChannelMessagesEmail(ChannelMessage.Message message, string conversationDisplayName, bool isPrivateChat)
    {
        // A null message throws before the try block, so the caller sees it. Failures after this
        // point are logged as warnings and do not stop the caller's loop.
        if (message == null)
            throw new ArgumentNullException(nameof(message));

        var exportUserUniqueId = string.Empty;

        // The private chat path resolves the export user again for each message because its
        // UniqueId is needed to fetch the chat details further down. A missing or id-less user
        // skips only this message.
        if (isPrivateChat)
        {
            var exportUserEmailAddress = AsUserEmailHelper.ImportExportAsEmailAddress(_userConfiguration.ExportName, _configuration.ExchangeWsDomainNameExport, false);

            if (!_graph.Users.AllUsers.TryGetValue(exportUserEmailAddress, out var exportUser))
            {
                TeamMessageExporterLogger.Warn("Export user {email} was not found in the tenant users. Cannot export Teams Private Chats.", exportUserEmailAddress);
                return;
            }

            if (exportUser == null || string.IsNullOrEmpty(exportUser.UniqueId))
            {
                TeamMessageExporterLogger.Warn("Export user {email} has no unique ID. Cannot export Teams Private Chats.", exportUserEmailAddress);
                return;
            }

            exportUserUniqueId = exportUser.UniqueId;
        }

        // Any exception from address resolution, chat lookup or export is caught and logged below.
        // This lets ExportChannelMessages and ExportPrivateChatMessages carry on with the next
        // message.
        try
        {
            TeamsPrivateChatDetails chatDetails = null;
            AadUserConversationMember participantDetails = null;

            var references = new List<string>();

            var userId = _userConfiguration.ImportName;

            var domainName = _configuration.ImportDomain;

            var importUserEmailAddress = AsUserEmailHelper.ImportExportAsEmailAddress(userId, domainName, false);

            // The sender is resolved from the message against the cached tenant users and becomes
            // both the From address and one of the recipients.
            var fromEmailAddress = O365UserEmailResolver.GetFromEmail(message, _graph.Users.AllUsers, _configuration);

            // A HashSet keeps each address once. For example, import user a@x, sender a@x and
            // participant b@y give the two recipients a@x and b@y.
            var toEmailAddresses = new HashSet<string> { importUserEmailAddress, fromEmailAddress };

            var chatId = string.Empty;

            string conversationSubject;

            // Private chats take their subject from the chat details. Channel messages use the
            // channel name plus the message subject, or a localized "from" label with the creation
            // date in the general "g" format when the subject is empty.
            if (isPrivateChat)
            {
                // A private chat message without a ChatId is skipped silently, because neither the
                // chat details nor the rehydration record can be found without it.
                if (string.IsNullOrEmpty(message.ChatId)) return;

                // Seeding references with ReplyToId threads this mail under the message it
                // answers.
                if (!string.IsNullOrEmpty(message.ReplyToId))
                {
                    references.Add(message.ReplyToId);
                }

                // Only HTML bodies are checked for quote markup. When the quoted author's id
                // resolves to an email, the body is rewritten in place on the message object. If
                // no address resolves, the body is left as it is.
                if (message.Body.ContentType == BodyType.Html.ToString())
                {
                    var quoteAuthorId = _teamMessageBuilder.ParseQuoteAuthorId(message.Body.Content);
                    if (!string.IsNullOrEmpty(quoteAuthorId))
                    {
                        var quoteAuthorEmail = O365UserEmailResolver.GetEmailFromUserId(quoteAuthorId, _graph.Users.AllUsers, _configuration);
                        if (!string.IsNullOrEmpty(quoteAuthorEmail))
                        {
                            message.Body.Content = _teamMessageBuilder.ReplaceQuoteAuthor(message.Body.Content, quoteAuthorEmail);
                        }
                    }
                }

                chatId = message.ChatId;

                // The chat details supply the chat name, creation date and participants. If they
                // are missing or have an empty name, the message is dropped with an error, because
                // the subject and recipient list cannot be built without them.
                chatDetails = _graph.Teams.GetPrivateChatDetails(exportUserUniqueId, chatId);

                if (chatDetails == null || string.IsNullOrEmpty(chatDetails.ChatName))
                {
                    TeamMessageExporterLogger.Error("Failed to find Teams Private Chat for ID {chatId}. Cannot export a PrivateChat unless the conversation was found to obtain the participants and details.", message.ChatId);
                    return;
                }

                conversationDisplayName = chatDetails.ChatName;

                // When ChatCreationDate has no value, the parentheses stay empty, for example
                // "<private chat label>: Design team ()". Otherwise they hold the created-on label
                // and the date in the current culture's "g" format.
                conversationSubject = $"{ObbeNo.Localization.Teams.Teams_Private_Chat}: {conversationDisplayName} ({(!chatDetails.ChatCreationDate.HasValue ? string.Empty : $"{ObbeNo.Localization.Teams.Teams_Private_Chat_Created_On}: {chatDetails.ChatCreationDate.Value:g}")})";

                // Only AadUserConversationMember participants add recipients; other member types
                // are passed over. Each participant's user id is resolved against the tenant cache
                // first.
                var members = chatDetails.Participants;
                if (members != null && members.Any())
                {
                    foreach (var memberObject in members)
                    {
                        var member = memberObject as AadUserConversationMember;
                        if (member != null)
                        {
                            participantDetails = member;

                            var email = O365UserEmailResolver.GetEmailFromUserId(participantDetails.UserId, _graph.Users.AllUsers, _configuration);

                            // Participant does not exist in Export tenant? (Outside of export domain)
                            if (string.IsNullOrEmpty(email))
                            {
                                // When the user id is not in the tenant cache, the participant's
                                // own Email is used instead, after rewriting it with the
                                // configured user domain replacements.
                                if (!string.IsNullOrEmpty(participantDetails.Email))
                                {
                                    email = participantDetails.Email;

                                    Core.DomainReplacer.ReplaceDomainAddreses(ref email, Core.DomainReplacementType.User, _configuration, null);
                                }
                            }

                            if (!string.IsNullOrEmpty(email))
                            {
                                toEmailAddresses.Add(email);
                            }
                        }
                    }
                }

                // The rehydration record for the chat is created before the message is exported,
                // so TryAddPrivateChatRehydrationMessages inside ExportChannelMessageEmail finds
                // the chat id and adds this message.
                InitiatePrivateChatRehydration(chatDetails);
            }
            else
            {
                // <channel name>: <message subject>
                // 1. if the message has a subject then use it
                // 2. otherwise format "Conversation From <message datetime>"
                conversationSubject = $"{ObbeNo.Localization.Teams.Teams_Conversation}: {conversationDisplayName}: " + (!string.IsNullOrEmpty(message.Subject) ? message.Subject : $"{ObbeNo.Localization.Teams.Teams_Conversation}: {ObbeNo.Localization.Teams.Teams_From.ToLower()}: {message.CreatedDateTime:g}");
            }

            // The root export result gates the replies: replies are exported only when the root
            // returns true. A root that failed or was already migrated leaves its replies
            // untouched. Each ToList call hands out a fresh list, so reply senders added later do
            // not change toEmailAddresses.
            if (ExportChannelMessageEmail(
                conversationSubject,
                message,
                toEmailAddresses.ToList(),
                fromEmailAddress,
                ref references,
                conversationDisplayName,
                isPrivateChat,
                chatId)
                )
            {
                // Replies share the root subject with a localized RE prefix and inherit the
                // references list, which now ends with the root's MessageId. They are exported
                // without a chat id, so they are not added to the rehydration record.
                ExportReplyMessages(
                    toEmailAddresses.ToList(),
                    $"{ObbeNo.Localization.Teams.Teams_RE}: " + conversationSubject,
                    conversationDisplayName,
                    ref references,
                    message.ReplyMessages,
                    isPrivateChat);
            }
        }
        catch (Exception ex)
        {
            TeamMessageExporterLogger.Warn(ex, "Cannot export Email Teams MSTeams Channel Conversation.\r\nReason: {Reason}", ex.Message);
        }
    }

    /// <summary>
    /// Builds the internal mail, decides whether it is a chat or an email, and feeds it to the
    /// rehydration record. It then checks migration history, exports and saves the item, and
    /// records the result and counters. It returns false for a history hit or a failed export or
    /// save. On every path except a history hit, the mail's MessageId is appended to references.
    /// </summary>
    public bool ExportChannelMessageEmail(string subject, ChannelMessage.Message channelMessage, List<string> toEmail, string fromEmailAddress, ref List<string> references, string channelName, bool isPrivateChat, string chatId = null)
    {
        var successfulExport = true;

        // The result record starts as 200 OK. It is changed to Created when the item cache already
        // holds the message, and it is saved only when the export counts as successful.
        var result = new ItemResultExport(_configuration, _userConfiguration.ImportName)
        {
            Id = channelMessage.Id,
            Code = (int)HttpStatusCode.OK,
            Reason = HttpStatusCode.OK.ToString(),
            DetailedType = MessageType.TeamMessage.ToString(),
            Details = subject
        };

        var args = new BuildChannelMessageArgs
        {
            ToEmailAddress = toEmail,
            FromEmailAddress = fromEmailAddress,
            Subject = subject,
            ChannelName = channelName,
            Message = channelMessage,
            ImportUserId = _userConfiguration.ImportName,
            References = references,
            Configuration = _configuration,
            UserConfiguration = _userConfiguration,
            AllUsers = _graph.Users.AllUsers
        };

        IInternalMailMessage internalMail = _teamMessageBuilder.BuildInternalMailFromChannelMessage(args);
        // A chat flag set by the builder is kept. Otherwise MailFilter decides from the
        // configuration and the export object type.
        if (internalMail.IsChat is false)
        {
            internalMail.IsChat = MailFilter.IsChatMail(_configuration, _userConfiguration.ExportObjectType, internalMail);
        }

        // Private chat messages are always classed as chat, whatever MailFilter decided.
        if (isPrivateChat)
        {
            internalMail.IsChat = true; // Ensure this is stored in the correct output
        }

        // Add Chat Message to the Private Chat Rehydration Message Details
        TryAddPrivateChatRehydrationMessages(chatId, internalMail);

        // Check if already migrated and get result
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userConfiguration.ImportName, channelMessage.Id))
        {
            // A history hit records an already-migrated result and returns before references are
            // updated. The message has already been added to any rehydration record, because that
            // step runs before this check.
            TeamMessageExporterLogger.Debug("Channel Message {messageId} has already been migrated - skipping.", channelMessage.Id);
            ItemResult.SaveAlreadyMigratedResult(
                _configuration,
                _userStatistics,
                channelMessage.Id,
                _userConfiguration.ImportName,
                internalMail.IsChat ? MessageType.TeamMessage : MessageType.TeamMessageEmail, true, true,
                "Already Migrated");

            // Returning false here means a root message's replies are not exported, since
            // ExportChannelMessagesEmail only calls ExportReplyMessages on true.
            return false;
        }

        // If not, we export.
        ItemExporter item = new ItemExporter(
            _configuration,
            _userConfiguration,
            channelMessage.Id,
            MessageType.TeamMessageEmail);

        // A message the item cache reports as processed is not exported again. It still counts as
        // a success: the result is saved with Created, the counter is incremented and the import
        // monitor is notified.
        if (!item.ItemHasBeenProcessed(_userConfiguration.ImportName))
        {
            // Either a failed conversion to an internal mail or a failed save marks the export
            // unsuccessful. In that case no result is saved and no counter changes.
            if (item.ExportAsInternalMailMessage(internalMail, _userStatistics))
            {
                if (!item.Save(true))
                {
                    successfulExport = false;
                }
            }
            else
            {
                successfulExport = false;
            }
        }
        else
        {
            result.Code = (int)HttpStatusCode.Created;
            result.Reason = "Already Migrated (cache)";
        }

        // The counter follows the chat flag: chat mails increase ChatMessageExportSuccess and all
        // others increase EmailExportSuccess.
        if (successfulExport)
        {
            result.Save(true);

            if (internalMail.IsChat)
            {
                _userStatistics.ChatMessageExportSuccess++;
            }
            else
            {
                _userStatistics.EmailExportSuccess++;
            }

            // The monitor receives the exported item's original size, which it can use to track
            // import progress against this message id.
            _importMonitor?.CheckImport(channelMessage.Id, item.OriginalSize, _userStatistics, MessageType.TeamMessageEmail);
        }

        // MessageId is appended even when the export failed. For example, a failed reply R1 after
        // root M1 leaves references as M1, R1, so the next reply still threads after R1.
        references.Add(internalMail.MessageId);

        return successfulExport;
    }

    /// <summary>
    /// Replies are exported in the order given, all with the same subject and the shared references
    /// list. When a reply succeeds, its sender is appended to toEmails. For example, recipients imp
    /// and a, then a successful reply from b, give imp, a, b for every later reply.
    /// </summary>
    public void ExportReplyMessages(List<string> toEmails, string subject, string channelName, ref List<string> emailReferences, IEnumerable<ChannelMessage.Message> channelMessageReplies, bool isPrivateChat)
    {
        if (channelMessageReplies != null)
        {
            foreach (var channelMessageReply in channelMessageReplies)
            {
                var fromEmail = O365UserEmailResolver.GetFromEmail(channelMessageReply, _graph.Users.AllUsers, _configuration);

                if (ExportChannelMessageEmail(subject, channelMessageReply, toEmails, fromEmail, ref emailReferences, channelName, isPrivateChat))
                {
                    toEmails.Add(fromEmail);
                }
            }
        }
    }

    #region RehydrationMessages

    /// <summary>
    /// Saves the collected Rehydration Messages for exported Teams Private Chats
    /// This method requires no additional Reads and makes use of the details
    /// collected where possible.
    /// </summary>
    public void ExportPrivateChatRehydrationMessages()
    {
        // Private chat records are saved only when rehydration is enabled and the import platform
        // is Localcopy. These are the same conditions under which InitiatePrivateChatRehydration
        // fills the dictionary.
        if (_configuration.RehydrateTeamsPrivateChats is false) return;

        try
        {
            if (_configuration.MigrationPlatformImport != Core.MigrationPlatformImport.Localcopy) return;

            // Each collected chat record gets the configuration and the import user id, then saves
            // itself. A failure in one chat is logged, counted and written as a failed result, and
            // the loop carries on with the next chat.
            foreach (var privateChatRehydrationMessageEntry in _privateChatRehydrationMessages)
            {
                var id = privateChatRehydrationMessageEntry.Key;

                var privateEntry = _privateChatRehydrationMessages[id];

                try
                {
                    privateEntry.SetConfiguration(_configuration);

                    privateEntry.UserId = _userConfiguration.ImportName;

                    // A successful save adds one to ChatMessageExportSuccess per chat. This comes
                    // on top of the per-message increments made while the chat's messages were
                    // exported.
                    if (privateEntry.Save())
                    {
                        var itemResult = ItemExporterBase.GetItemResultExport(
                            _configuration,
                            privateEntry.Id,
                            _userConfiguration.ImportName,
                            MessageType.TeamMessage);

                        itemResult.Details = $"Successfully generated {privateEntry.MessageIDs.Count()} messages for Teams Private Chat {privateEntry.ChatName} with ID: {privateEntry.Id} Reason: {HttpStatusCode.OK}";
                        itemResult.Save(true);

                        _userStatistics.ChatMessageExportSuccess++;
                    }

                    // The monitor is told about every chat that did not throw, with size 0,
                    // whether or not Save returned true.
                    _importMonitor?.CheckImport(id, 0, _userStatistics, MessageType.TeamPrivateChat);
                }
                catch (Exception ex)
                {
                    TeamMessageExporterLogger.Error(ex, "Cannot export the Teams Private Chat on Stored Ids");

                    var itemResult = ItemExporterBase.GetItemResultExport(
                        _configuration,
                        privateEntry.Id,
                        _userConfiguration.ImportName,
                        MessageType.TeamMessage);

                    itemResult.Details = $"Failed to generate messages for Teams Private Chat {privateEntry.ChatName} with ID: {privateEntry.Id} Reason: Failed";
                    itemResult.Save(true);

                    _userStatistics.ChatMessageExportFailure++;
                }
            }

            // Stored ids are processed once, after all chat records have been handled.
            _importMonitor?.ProcessStoredIds(_userStatistics, MessageType.TeamPrivateChat);
        }
        catch (Exception ex)
        {
            TeamMessageExporterLogger.Error(ex, "Cannot export the Teams Private Chat on Stored Ids");
        }
    }

    #endregion RehydrationMessages

    /// <summary>
    /// Tests whether private chat messages can be read, using the configured export test user account
    /// </summary>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public void TestPrivateChatsApiConnection()
    {
        // Tests the connection with the configured export test user rather than the migration
        // user, with settings resolved for the export direction. The response is not inspected:
        // the test passes when the user lookup and the message request do not throw, and any
        // exception, including one from a null user, reaches the caller.
        var graphResolver = new GraphConfigurationResolver(_configuration, Direction.Export);

        var userId = AsUserEmailHelper.ImportExportAsEmailAddress(
            graphResolver.Configuration.ExchangeWsTestUserNameExport,
            graphResolver.Configuration.ExchangeWsDomainNameExport, false);

        var user = _graph.Users.GetUser(userId);

        var chatMessage = _graph.Teams.GetAllMessagesGetResponse(
            user.Id,
            graphResolver.Configuration.TeamsApiLicensingModel,
            graphResolver.Configuration.ChatMessagesFromDate,
            graphResolver.Configuration.ChatMessagesToDate, 1, null);
    }

    /// <summary>
    /// Export the old school O365 Groups (those are being decommissioned with MS Teams) as Email
    /// </summary>
    /// <param name="message"></param>
    /// <param name="by"></param>
    private void ExportO1Group(ChannelMessage.Message message, string by)
    {
        // When CreatedDateTime has no value, both lifted comparisons are false, so the message is
        // not skipped by the date range check.
        if (message.CreatedDateTime < _configuration.ChatMessagesFromDate || message.CreatedDateTime > _configuration.ChatMessagesToDate)
        {
            TeamMessageExporterLogger.Warn("LOCKED: Skipping Chat Message {Id}:{Subject} as the Chat Message {Date} is not within the range of the accepted sent date range.", message.Id, message.Subject ?? "Unknown", message.CreatedDateTime);
            return;
        }

        // The root message is mapped with its own id as ConversationId. Replies are mapped with
        // that same id, which groups them with the root.
        var internalChatMessage = MapChatMessageToInternalChatMessage(message, by);

        ExportChatMessage(internalChatMessage);

        // Attempt to export conversation
        if (message.ReplyMessages?.Any() == true)
        {
            // Replies are exported oldest first. Replies without a creation date sort ahead of all
            // dated ones. ExportChatMessage rethrows, so a failing reply stops the remaining
            // replies and propagates to the caller.
            foreach (var reply in message.ReplyMessages.OrderBy(x => x.CreatedDateTime))
            {
                var replyInternalChatMessage = MapChatMessageToInternalChatMessage(reply, by, internalChatMessage.ConversationId);

                ExportChatMessage(replyInternalChatMessage);
            }
        }
    }

    /// <summary>
    /// Calls the internal logic to export an O365 Group Chat Message as an InternalChatMessage.
    /// </summary>
    /// <param name="internalChatMessage"></param>
    private void ExportChatMessage(InternalChatMessage internalChatMessage)
    {
        // The result record is saved and the success counter raised only when
        // ExportO365GroupChatMessage returns true. The monitor is notified with size 0 either way,
        // and any exception is logged and then rethrown.
        try
        {
            // Construct base outcome for Migration Reporting
            var itemResult = ItemExporterBase.GetItemResultExport(
                _configuration,
                internalChatMessage.Id,
                _userConfiguration.ImportName,
                MessageType.TeamMessage);

            itemResult.Details = HttpStatusCode.OK.ToString();

            // Call item exporter to export the message
            var item = new ItemExporter(
                _configuration,
                _userConfiguration,
                internalChatMessage.Id,
                MessageType.TeamMessage);

            if (item.ExportO365GroupChatMessage(internalChatMessage, _userStatistics))
            {
                itemResult.Save(true);

                // Increment statistics internally
                _userStatistics.ChatMessageExportSuccess++;
            }

            _importMonitor?.CheckImport(internalChatMessage.Id, 0, _userStatistics, MessageType.TeamMessage);
        }
        catch (Exception ex)
        {
            TeamMessageExporterLogger.Error(ex, "Unable to export chat message");
            throw;
        }
    }

    /// <summary>
    /// Add Teams Private Chat so we can rehydrate a chat post export
    /// </summary>
    /// <param name="chatDetails"></param>
    /// <returns></returns>
    private void InitiatePrivateChatRehydration(TeamsPrivateChatDetails chatDetails)
    {
        // One rehydration record is built per chat id, from the chat details seen first. Later
        // messages of the same chat reuse it. Disabled rehydration, a non-Localcopy platform, null
        // details or an empty chat id leave the dictionary unchanged.
        if (_configuration.RehydrateTeamsPrivateChats is false)
        {
            return;
        }

        if (_configuration.MigrationPlatformImport != Core.MigrationPlatformImport.Localcopy) return;

        if (chatDetails == null) return;

        string key = chatDetails.ChatId;

        if (!string.IsNullOrEmpty(key))
        {
            if (_privateChatRehydrationMessages.Keys.Contains(chatDetails.ChatId) is false)
            {
                TeamMessageExporterLogger.Trace("Teams Private Chat Rehydration Message Creating for {ChatName} with id: {ChatId} Private Chat", chatDetails.ChatName, chatDetails.ChatId);

                var internalPrivateChat = _teamMessageBuilder.BuildPrivateChatRehydrationMessageExport(chatDetails, _graph.Users.AllUsers);

                _privateChatRehydrationMessages.Add(key, internalPrivateChat);
            }
        }
    }

    /// <summary>
    /// Add individual messages to the _privateChatRehydrationMessages dictionary into the 
    /// corresponding Teams chat id, provided Teams chat id is already prepared in the dictionary
    /// </summary>
    /// <param name="messageId"></param>
    /// <param name="internalMail"></param>
    private void TryAddPrivateChatRehydrationMessages(string messageId, IInternalMailMessage internalMail)
    {
        // The parameter named messageId receives the chat id from ExportChannelMessageEmail and
        // serves as the dictionary key. Chats without a record, and calls with a null or empty id,
        // are ignored. Errors are logged and swallowed so they never block the mail export itself.
        if (_configuration.RehydrateTeamsPrivateChats is false) return;

        try
        {
            if (_configuration.MigrationPlatformImport != Core.MigrationPlatformImport.Localcopy) return;

            if (string.IsNullOrEmpty(messageId)) return;

            if (internalMail is null) return;

            TeamMessageExporterLogger.Trace("Attempting to locate in memory Rehydration Message Id for storing message ID [{messageId}]", messageId);

            if (_privateChatRehydrationMessages.Keys.Contains(messageId) is false) return;

            var internalChat = _privateChatRehydrationMessages[messageId];

            if (internalChat is null) return;

            // The record's folder name comes from the first added mail that has one, and it is
            // never overwritten afterwards.
            if (string.IsNullOrEmpty(internalChat.EmailFolderName) && !string.IsNullOrEmpty(internalMail.FolderName))
            {
                internalChat.EmailFolderName = internalMail.FolderName;
            }

            internalChat.AddMessageEntry(internalMail);
        }
        catch (Exception ex)
        {
            TeamMessageExporterLogger.Error(ex, "Failed to add Teams Private Chat Rehydration Message");
        }
    }

    /// <summary>
    /// Converts a Message Object of type <seealso cref="ChannelMessage.Message"/> to an
    /// <seealso cref="InternalChatMessage"/> object that is recognised by the ExportMessage call.
    /// </summary>
    /// <param name="chatMessage"></param>
    /// <param name="by"></param>
    /// <returns></returns>
    private InternalChatMessage MapChatMessageToInternalChatMessage(ChannelMessage.Message chatMessage, string by, string chatId = null)
    {
        // Sender address and display name are both resolved against the cached tenant users.
        var fromEmailAddress = O365UserEmailResolver.GetFromEmail(chatMessage, _graph.Users.AllUsers, _configuration);
        var displayName = O365UserEmailResolver.GetDisplayName(chatMessage, _graph.Users.AllUsers, _configuration);

        // Process reactions
        var reactions = new Dictionary<string, string>();
        if (chatMessage.Reactions != null)
        {
            foreach (var reaction in chatMessage.Reactions)
            {
                string key = $"{reaction.User.Id}:{reaction.User.DisplayName}";
                reactions[key] = reaction.ReactionType;
            }
        }

        // Process attachments
        List<ChatAttachment> attachments = [];

        var msgAttachments = chatMessage.Attachments;
        if (msgAttachments is not null)
        {
            // Only attachments whose ContentType is exactly "reference" (case-sensitive) are
            // carried over, each with just its id, name and content type.
            var actmnt = msgAttachments.Where(attachment => "reference".Equals(attachment.ContentType)).ToList();
            actmnt.ForEach(attachment =>
            {
                attachments.Add(new ChatAttachment
                {
                    Id = attachment.Id,
                    Name = attachment.Name,
                    ContentType = attachment.ContentType,
                });
            });
        }

        var body = O365GroupHelper.GetBodyContent(chatMessage, _graph.Users.AllUsers, _configuration);

        // Process hosted contents
        var hostedContents = new List<Core.InternalObjects.HostedContent>();
        // Hosted contents are copied field by field into the internal type, keeping their bytes
        // and additional data.
        chatMessage.HostedContents?.ForEach(content =>
        {
            hostedContents.Add(new Core.InternalObjects.HostedContent
            {
                AdditionalData = content.AdditionalData,
                ContentBytes = content.ContentBytes,
                ContentType = content.ContentType
            });
        });

        // Check reaction users for ids and resolve to email
        ConvertMessageReactionUserIdToEmail(chatMessage);

        // Check mentions for resolve to email
        ConvertMessageMentionUserIdToEmail(chatMessage);

        // Reaction and mention user ids on the source message are rewritten to emails before
        // Reactions and Mentions are copied here, so the result carries emails wherever the id
        // resolved. Missing dates become the epoch time, a missing ReplyToId becomes empty, and
        // ConversationId falls back to the message's own id.
        var result = new InternalChatMessage
        {
            Id = chatMessage.Id,
            Subject = chatMessage.Subject ?? string.Empty,
            Body = body,
            CreatedDateTime = chatMessage.CreatedDateTime?.UtcDateTime ?? DateTimeUtility.EpochTime,
            LastModified = chatMessage.LastModifiedDateTime?.UtcDateTime ?? DateTimeUtility.EpochTime,
            FromUserEmail = fromEmailAddress,
            FromUserDisplayName = displayName,
            ReplyToId = chatMessage.ReplyToId ?? "",
            ChannelId = by,
            Attachments = attachments,
            ConversationId = chatId ?? chatMessage.Id,

            Reactions = chatMessage.Reactions == null ? [] : chatMessage.Reactions.ToList(),
            Mentions = chatMessage.Mentions == null ? [] : chatMessage.Mentions.ToList(),

            HostedContents = hostedContents
        };

        return result;
    }

    /// <summary>
    /// Each reaction's user id is matched case-sensitively against every cached user's UniqueId. On
    /// a match, the id is replaced by that user's email on the shared message object. Ids with no
    /// match, or a match with no email, stay as they are.
    /// </summary>
    private void ConvertMessageReactionUserIdToEmail(ChannelMessage.Message chatMessage)
    {
        if (chatMessage.Reactions == null || chatMessage.Reactions.Any() is false) return;

        foreach (var reaction in chatMessage.Reactions)
        {
            if (reaction?.User?.Id is not null)
            {
                string email = _graph.Users.AllUsers.Values.FirstOrDefault(x => x?.UniqueId != null && x.UniqueId.Equals(reaction.User.Id))?.Email;

                if (!string.IsNullOrEmpty(email)) reaction.User.Id = email;
            }
        }
    }

    /// <summary>
    /// Works like the reaction conversion, but on each mention's mentioned user. A mention with any
    /// null link in that chain is left unchanged.
    /// </summary>
    private void ConvertMessageMentionUserIdToEmail(ChannelMessage.Message chatMessage)
    {
        if (chatMessage.Mentions is not null && chatMessage.Mentions.Any())
        {
            foreach (var mention in chatMessage.Mentions)
            {
                if (mention?.Mentioned?.User?.Id is not null)
                {
                    string email = _graph.Users.AllUsers.Values.FirstOrDefault(x => x?.UniqueId != null && x.UniqueId.Equals(mention.Mentioned.User.Id))?.Email;

                    if (!string.IsNullOrEmpty(email)) mention.Mentioned.User.Id = email;
                }
            }
        }
    }

    /// <summary>
    /// If the configuration requires us to export chat messages (processing within a migration only)
    /// and the user is a standard, shared, mailbox or service user AND process channels is true then process the chat messages.
    /// </summary>
    /// <param name="isChat">Our code determines this and has evaluated by the time we call this method. Continues execution if the message is not a chat message type.</param>
    /// <returns></returns>
    private bool ShouldExportChatEmails(string value, bool isChat)
    {
        // Chat-type messages always return false. Any other message returns true only for shared
        // mailbox, mailbox, standard and service users that process channels, when the export type
        // is Teams or Both. For example, a standard user with ProcessChannels and type Documents
        // gets false.
        if (isChat)
        {
            TeamMessageExporterLogger.Debug("Message Id [{value}] is considered a Teams chat type", value);
            return false;
        }

        return (_userConfiguration.ObjectType == Core.UserType.SharedMailbox
            || _userConfiguration.ObjectType == Core.UserType.Mailbox
            || _userConfiguration.ObjectType == Core.UserType.Standard
            || _userConfiguration.ObjectType == Core.UserType.ServiceUser)
        &&
        (
            // Same behaviour as User->TEAMS_CHANNEL_MESSAGES + COMBINED_VIEW
            _userConfiguration.ProcessChannels
            &&
            (
            _configuration.ExportChannelMessageType == Core.ExportChatMessage.Teams
            ||
            _configuration.ExportChannelMessageType == Core.ExportChatMessage.Both
            )
        );
    }

    /// <summary>
    /// Private channels or shared channels that do not have a sharepoint URL are additional drives under another parents drive.
    /// To keep going we want to continue exporting all of the other channels of the team.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="by"></param>
    /// <returns>True when the drive or channel has no sharepoint URL, is shared or private and ignoring is permitted</returns>
    private bool ShouldPermittedToIgnoreDriveChannel(InternalChannelFileSystemInfo item, bool by)
    {
        // All three conditions must hold: no destination web URL, a shared or private channel, and
        // a true flag.
        return string.IsNullOrEmpty(item.DestinationWebUrl) && item.IsSharedOrPrivate == true && by == true;
    }

    /// <summary>
    /// Teams direct migration always disables the document. Otherwise it requires one of five user
    /// types (shared mailbox, standard, service, migration or generated user), channel processing,
    /// and an export type of Documents or Both. Unlike the chat email check, this list includes
    /// migration and generated users and leaves out Mailbox.
    /// </summary>
    public static bool ShouldExportConversationDocument(Core.Configuration configuration, UserConfiguration userConfiguration)
    {
        if (configuration.TeamsDirectMigration)
        {
            return false;
        }

        return (userConfiguration.ObjectType == Core.UserType.SharedMailbox
            || userConfiguration.ObjectType == Core.UserType.Standard
            || userConfiguration.ObjectType == Core.UserType.ServiceUser
            || userConfiguration.ObjectType == Core.UserType.MigrationUser
            || userConfiguration.ObjectType == Core.UserType.GeneratedUser)
        &&
        (
            // Same behaviour as User->TEAMS_CHANNEL_MESSAGES + COMBINED_VIEW
            userConfiguration.ProcessChannels
            &&
            (
                configuration.ExportChannelMessageType == Core.ExportChatMessage.Documents
                ||
                configuration.ExportChannelMessageType == Core.ExportChatMessage.Both
            )
        );
    }

    /// <summary>
    /// Updates status during user caching process
    /// </summary>
    /// <param name="pageNum">Current page number</param>
    /// <param name="endOfResults">True if caching is complete</param>
    private void UpdateUserCacheStatus(int pageNum, bool endOfResults)
    {
        // For example, page 3 still loading shows "Get Tenant Users: [IN PROGRESS]: 3", and the
        // last page shows "[END]" instead.
        _userStatistics.UpdateStatus($"Get Tenant Users: {(endOfResults ? "[END]" : "[IN PROGRESS]")}: {pageNum}", MigrationState.Start);
    }
}
