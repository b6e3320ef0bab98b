/*
 * Converts between Teams channel messages and internal mail messages in both directions, and
 * assembles the short "rehydration" summaries that stand in for long private chats. Outbound, a
 * channel message becomes a mail whose inline data-URI images are turned into related parts, with
 * folder, flag and threading headers set. Inbound, a mail is accepted only if it carries a Teams
 * context header, and its reply id and document-reference attachments are then parsed back out of
 * the body and headers. Rehydration output embeds a hidden identifier in its footer that
 * ParsePrivateChatRehydrationMessageIdentifier later reads back, so the footer template and that
 * regex must change together.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using static MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.Teams;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.Common.Models;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using Newtonsoft.Json;
using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Message = MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Message;
using MessageAttachment = MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Attachment;
using User = MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.User;
using HtmlAgilityPack;
using NLog;
using InternalPrivateChatRehydrationMessage = MelveVia.Migrate.Migration.Core.InternalObjects.InternalPrivateChatRehydrationMessage;
using InternalPrivateChatRehydrationMessageEntry = MelveVia.Migrate.Migration.Core.InternalObjects.InternalPrivateChatRehydrationMessageEntry;
using TeamsPrivateChatDetails = global::MelveVia.Migrate.Migration.Microsoft.Models.Teams.TeamsPrivateChatDetails;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

public partial class TeamMessageBuilder : ITeamMessageBuilder
{
    /// <summary>
    /// Its value is JSON holding the thread id and sender id, read by ParseTeamsContextHeader; a
    /// mail without it is not turned back into a channel message.
    /// </summary>
    public const string TEAM_CONTEXT_HEADER_NAME = "X-MS-Exchange-Organization-SupervisoryReview-TeamsContext";

    /// <summary>
    /// A mail may carry several of these headers, and each non-empty one becomes one attachment in
    /// ParseAttachments.
    /// </summary>
    public const string DOCUMENT_REFERENCE_HEADER_NAME = "Document-Reference";
        
    /// <summary>
    /// {0} is the number of message ids summarised, not the number of chunks produced.
    /// </summary>
    public const string PRIVATE_CHAT_REHYDRATION_MESSAGE_HEADER_TEMPLATE = "<div> ==================== Last {0} messages ========================</br>";

    public const string PRIVATE_CHAT_REHYDRATION_MESSAGE_LINE_TEMPLATE = "<p><b><i>From: '{0}' (Date: '{1}')<i></b>: <br/> {2}</p>";

    /// <summary>
    /// {0} is the mailbox folder name; {1} is the identifier, hidden in a display:none div so it
    /// survives in the body without being shown.
    /// </summary>
    public const string PRIVATE_CHAT_REHYDRATION_MESSAGE_FOOTER_TEMPLATE = "<br/>=== The whole conversation can be found in the Mailbox Folder: {0} === </div><div style=\"display:none\">{1}</div>";

    public const string BIG_MESSAGE_SEPARATOR = "<br/> ... <br/>";

    public const string MESSAGE_IDENTIFIER = "MelveViaPrivateChatMessage|";

    /// <summary>
    /// {0} is the latest entry id and {1} the rehydration message id; the parsing regex stops each
    /// id at '|' or '&lt;', so the closing div tag of the footer ends the second id.
    /// </summary>
    public const string MESSAGE_IDENTIFIER_TEMPLATE = "MelveViaPrivateChatMessage|{0}|{1}";

    public const int MAX_MESSAGE_SIZE_BYTES = 16000;

    /// <summary>
    /// Uses a 12-hour clock with an AM/PM designator and the current culture, so 14:05 on 3 March
    /// 2024 prints as "03-03-2024 02:05:00 PM".
    /// </summary>
    public const string MESSAGE_DATE_FORMAT = "dd-MM-yyyy hh:mm:ss tt";

    public const string BODY_TYPE_HTML = "text/html";
        
    public const string BODY_TYPE_TEXT = "text/plain";

    /// <summary>
    /// The names from here down are regex group names and must match the named groups in the
    /// patterns below.
    /// </summary>
    public const string REPLY_ID = "ReplyId";

    public const string QUOTE_ID = "QuoteId";

    public const string AUTHOR = "Author";

    public const string LATEST_MESSAGE_ENTRY_ID = "LatestEntryId";

    public const string REHYDRATION_MESSAGE_ID = "RehydrationMessageId";

    public const int MESSAGE_IDENTIFIER_LENGTH = 500;

    private readonly Logger _log = LogManager.GetLogger("O365GroupMigrator");
    /// <summary>
    /// Captures the data-message value of the element whose id is "ReplyId"; only whitespace may
    /// sit between the two attributes.
    /// </summary>
    private Regex _regexToParseReplyId = new Regex(@"id=""ReplyId""\s+data-message=""(?<ReplyId>[^""]+)""");
    /// <summary>
    /// Needs itemscope somewhere in the span and itemid as its last attribute, directly before
    /// '&gt;'.
    /// </summary>
    private Regex _regexToParseQuoteAuthorId = new Regex(@"<span[^>]+itemscope[^>]*itemid=""(?<Author>[^""]+)"">[^<]*</span>");
    /// <summary>
    /// Needs itemscope as the first attribute but lets other attributes follow itemid;
    /// ReplaceQuoteAuthor uses this looser form.
    /// </summary>
    private Regex _regexToParseQuoteAuthorId2 = new Regex(@"<span\s+itemscope[^>]*?itemid=""(?<Author>[^""]+)""[^>]*?>[^<]*</span>");
    /// <summary>
    /// The prefix is escaped because it contains '|', which is otherwise regex alternation.
    /// </summary>
    private Regex _regexToParsePrivateChatRehydrationMessageIdentifier = new Regex(
        Regex.Escape(MESSAGE_IDENTIFIER) + $@"(?<{LATEST_MESSAGE_ENTRY_ID}>[^|<]+)\|(?<{REHYDRATION_MESSAGE_ID}>[^|<]+)");


    public IInternalMailMessage BuildInternalMailFromChannelMessage(BuildChannelMessageArgs buildChannelMessageArg)
    {
        IInternalMailMessage im = MailMessageFactory.Create(buildChannelMessageArg.Configuration, buildChannelMessageArg.ImportUserId);
        // Id and MessageId both take the channel message id, so threading headers of later replies
        // can refer to it.
        im.Id = buildChannelMessageArg.Message.Id;
        //add the categories which will then turn into Outlook categories
        im.Categories = new List<ColoredCategory>{
            new(){Name=buildChannelMessageArg.ChannelName}
        };
        im.Subject = buildChannelMessageArg.Subject;
        im.FromAddress = buildChannelMessageArg.FromEmailAddress;
        im.MessageId = buildChannelMessageArg.Message.Id;
        if (buildChannelMessageArg.Message.CreatedDateTime != null)
        {
            im.EmailDate = buildChannelMessageArg.Message.CreatedDateTime.Value.UtcDateTime;
        }
        // Any importance other than "normal", including a null one, sets the flag.
        im.IsFlagged = !"normal".Equals(buildChannelMessageArg.Message.Importance, StringComparison.OrdinalIgnoreCase);
        // Recipients are joined with ';'; Trim(',') strips only commas at either end.
        im.AddMultipleTo(string.Join(';', buildChannelMessageArg.ToEmailAddress).Trim(','));
        var emailHtml = O365GroupHelper.BuildEmailChannelBody(
            buildChannelMessageArg.Message,
            buildChannelMessageArg.FromEmailAddress,
            buildChannelMessageArg.AllUsers,
            buildChannelMessageArg.Configuration,
            buildChannelMessageArg.UserConfiguration);

        // The body is parsed so that embedded images can be rewritten before it is stored.
        HtmlDocument doc = new HtmlDocument();
        doc.LoadHtml(emailHtml);

        // SelectNodes returns null rather than an empty set when nothing matches, hence the check.
        var images = doc.DocumentNode.SelectNodes("//img[contains(@src, 'data:image')]");
        if (images != null)
        {
            foreach (HtmlNode img in images)
            {
                string src = img.Attributes["src"].Value;
                string base64Match = "base64,";
                int base64StartIdx = src.IndexOf(base64Match, StringComparison.OrdinalIgnoreCase);
                // A data URI without a base64 marker is skipped and keeps its inline src.
                if (base64StartIdx == -1) continue;

                string base64Data = src.Substring(base64StartIdx + base64Match.Length);

                var ext = MimeTypeLookup.GetExtensionForMimeType(
                    StringUtil.GetMimeTypeFromBase64String(src));

                // Each image becomes a related part with a random file name; invalid base64 makes
                // FromBase64String throw out of this method.
                string cid = im.AddRelatedData(
                    $"{Guid.NewGuid()}{ext}",
                    Convert.FromBase64String(base64Data));

                // The src now points at the related part through its content id, so the mail no
                // longer carries the image inline.
                img.SetAttributeValue("src", $"cid:{cid}");
            }

            // The HTML is re-serialised only when images were found; otherwise the helper's string
            // is used unchanged.
            emailHtml = doc.DocumentNode.OuterHtml;
        }

        im.SetHtmlBody(emailHtml);

        if (!string.IsNullOrEmpty(buildChannelMessageArg.ChannelName))
        {
            // With top-level folder "Chats" and channel "General" the folder is "Chats/General";
            // without a top-level folder it is just "General".
            im.FolderName = string.IsNullOrEmpty(buildChannelMessageArg.Configuration.PrivateChatTopLevelFolderName) ?
                buildChannelMessageArg.ChannelName : $"{buildChannelMessageArg.Configuration.PrivateChatTopLevelFolderName}/{buildChannelMessageArg.ChannelName}";
        }
        else
        {
            // Messages without a channel name go to the inbox instead of a folder.
            im.IsInbox = true;
        }

        if (buildChannelMessageArg.References != null && buildChannelMessageArg.References.Count > 0)
        {
            //use the original message id of this reply message as an in-reply-to reference
            im.AddHeaderField("In-Reply-To", buildChannelMessageArg.References.First());
            //add all of the references as references in the header
            im.AddHeaderField2("References", string.Join(@" ", buildChannelMessageArg.References).Trim());
	    }
        return im;
    }

    public Message? BuildChannelMessageFromInternalMailMessage(
        Configuration configuration,
        string userId,
        IInternalMailMessage internalMailMessage)
    {
        // Read before the try so the catch can log which message failed.
        string messageId = internalMailMessage.MessageId;
        try
        {
            _log.Trace("Building TeamMessage from InternalMailMessage: {0}", messageId);
            var msg = new Message();
            var teamsContextHeader = ParseTeamsContextHeader(internalMailMessage);
            if (teamsContextHeader == null)
            {
                // Mails without a Teams context header are not Teams messages, so the caller gets
                // null.
                return null;
            }
            msg.Id = messageId;
            msg.ChatId = teamsContextHeader.ThreadId;
            msg.Subject = internalMailMessage.Subject;
            msg.CreatedDateTime = internalMailMessage.EmailDate;

            // Importance is not carried in the mail, so every rebuilt message is "normal".
            msg.Importance = "normal";

            msg.From = new From
            {
                User = new User
                {
                    Id = teamsContextHeader.SenderId,
                    DisplayName = internalMailMessage.FromName
                }
            };
            msg.ToAddresses = internalMailMessage.InternalToAddresses;
            msg.Body = new Body();
            if (internalMailMessage.HasHtmlBody())
            {
                msg.Body.Content = internalMailMessage.GetHtmlBody();
                msg.Body.ContentType = BODY_TYPE_HTML;
                // A reply id is only looked for in HTML bodies; plain-text messages never get a
                // ReplyToId.
                string replyToId = ParseReplyToId(msg.Body.Content);
                if (!string.IsNullOrEmpty(replyToId))
                {
                    msg.ReplyToId = replyToId;
                }
            }
            else
            {
                msg.Body.Content = internalMailMessage.GetPlainTextBody();
                msg.Body.ContentType = BODY_TYPE_TEXT;
            }
            msg.Attachments = ParseAttachments(configuration, userId, internalMailMessage);
            return msg;
        }
        catch (Exception e)
        {
            _log.Error(e, "Error building message for id {messageId}");
            // Any failure while building yields null, the same as a missing header.
            return null;
        }
    }
        
    public string ParseReplyToId(string htmlBody)
    {
        // Returns an empty string when the body has no ReplyId element.
        return ParseReplyPropertyFromHtmlBody(htmlBody, _regexToParseReplyId, REPLY_ID);
    }
        
    public string ParseQuoteAuthorId(string htmlBody)
    {
        // Returns an empty string when no itemscope span is found.
        return ParseReplyPropertyFromHtmlBody(htmlBody, _regexToParseQuoteAuthorId, AUTHOR);
    }

    /// <summary>
    /// Returns an empty string, not the original body, when no author is found or parsing fails, so
    /// callers must treat empty as "unchanged".
    /// </summary>
    public string ReplaceQuoteAuthor(string htmlBody, string domainReplacedUserName)
    {
        string newHtmlBody = string.Empty;
        try
        {
            string authorId = ParseReplyPropertyFromHtmlBody(htmlBody, _regexToParseQuoteAuthorId2, AUTHOR);
            if (!string.IsNullOrEmpty(authorId))
            {
                // Replaces every occurrence of the author id in the body, not only the one inside
                // the span.
                newHtmlBody = htmlBody.Replace(authorId, domainReplacedUserName);    
            }
        }
        catch (Exception e)
        {
            _log.Error(e, "Error parsing teams context header {internalMailMessage.Id}");
        }
        return newHtmlBody;
    }
        
    public TeamsContextHeader? ParseTeamsContextHeader(IInternalMailMessage internalMailMessage)
    {
        _log.Trace("Parsing {0} for {1}", TEAM_CONTEXT_HEADER_NAME, internalMailMessage.Id);
        try
        {
            var teamsContextHeaderJson = internalMailMessage.GetHeaderField(TEAM_CONTEXT_HEADER_NAME);
            if (string.IsNullOrEmpty(teamsContextHeaderJson))
            {
                _log.Trace("No {0} found for {1}", TEAM_CONTEXT_HEADER_NAME, internalMailMessage.Id);
                return null;
            }

            // A body that deserialises to null throws on the next line and lands in the catch,
            // which returns null.
            var teamsContextHeader = JsonConvert.DeserializeObject<TeamsContextHeader>(teamsContextHeaderJson);
            if (Guid.TryParse(teamsContextHeader.SenderId, out var parsedGuid))
            {
                // Normalises GUID sender ids to lowercase hyphenated form, so "{ABCD...}" becomes
                // "abcd..."; ids that are not GUIDs are kept as they are.
                teamsContextHeader.SenderId = parsedGuid.ToString();
            }

            return teamsContextHeader;
        }
        catch (Exception e)
        {
            _log.Error(e, "Error parsing teams context header {TEAM_CONTEXT_HEADER_NAME}", TEAM_CONTEXT_HEADER_NAME);
            return null;
        }
    }

    public List<MessageAttachment> ParseAttachments(Configuration configuration, string userId,
        IInternalMailMessage internalMailMessage)
    {
        var allAttachments = new List<MessageAttachment>();
        // Headers are walked by index because GetHeaderField returns only one value and several
        // Document-Reference headers may exist.
        for (var headerFieldCounter = 0; headerFieldCounter < internalMailMessage.NumHeaderFields; headerFieldCounter++)
        {
            if (string.Equals(internalMailMessage.GetHeaderFieldName(headerFieldCounter), DOCUMENT_REFERENCE_HEADER_NAME, StringComparison.InvariantCultureIgnoreCase))
            {
                var documentReferences = internalMailMessage.GetHeaderFieldValue(headerFieldCounter);
                if (!string.IsNullOrEmpty(documentReferences))
                {
                    // Split always returns at least one item, so a non-empty value always produces
                    // an attachment.
                    var referenceObjects = documentReferences.Split(';');
                    if (referenceObjects.Any())
                    {
                        // For "ref-1;Name=a.docx;Type=file" this gives ContentUrl "ref-1", Name
                        // "a.docx" and ContentType "file"; without a Type item the type stays
                        // "reference".
                        var attachmentToAdd = new MessageAttachment
                        {
                            ContentUrl = referenceObjects[0], // IdsOrURL
                            ContentType = "reference"
                        };
                        foreach (var refObj in referenceObjects)
                        {
                            // A plain substring test, so the first item is checked too and a key
                            // such as "FileName=" also matches.
                            if (refObj.Contains("Name="))
                            {
                                var fileName = GetPropertyValue(refObj, '=');
                                attachmentToAdd.Name = fileName;
                            }
                            if (refObj.Contains("Type="))
                            {
                                var type = GetPropertyValue(refObj, '=');
                                attachmentToAdd.ContentType = type;
                            }
                        }
                        // See if the attachment is already in the export as an internal document
                        InternalDocumentRecord? existingDoc = GetAttachmentDocument(configuration, userId, attachmentToAdd.Name,
                            attachmentToAdd.ContentUrl);
                        if (existingDoc != null)
                        {
                            // When a document record comes back, its source id becomes the
                            // attachment id; otherwise Id stays unset.
                            attachmentToAdd.Id = existingDoc.SourceId;
                        }
                        allAttachments.Add(attachmentToAdd);
                    }
                }
            }
        }
        return allAttachments;
    }

    public InternalPrivateChatRehydrationMessage BuildPrivateChatRehydrationMessageExport(
        TeamsPrivateChatDetails chatDetails,
        IDictionary<string, UserGroupDetailed> allSourceUsers)
    {
        ThrowIf.Argument.IsNull(chatDetails, nameof(chatDetails));
        ThrowIf.Argument.IsNull(allSourceUsers, nameof(allSourceUsers));

        InternalPrivateChatRehydrationMessage message = new InternalPrivateChatRehydrationMessage();
        // Both names point at the same object.
        InternalPrivateChatRehydrationMessage exportMessage = message;
        exportMessage.Id = chatDetails.ChatId;
        // Created before the try so that, on failure, the returned message still has a list
        // holding the emails collected so far.
        exportMessage.ConversationMemberEmails = new List<string>();

        try
        {
            exportMessage.ChatCreationDate = chatDetails.ChatCreationDate;
            exportMessage.ChatName = chatDetails.ChatName;
            exportMessage.ChatType = chatDetails.ChatType;
            // We only send emails of users to the worker
            foreach (var participant in chatDetails.Participants)
            {
                // Only directory-user members are considered, and those without a user id or a
                // resolvable email are skipped.
                if (participant is AadUserConversationMember aadUserConversationMember)
                {
                    var uniqueId = aadUserConversationMember.UserId;

                    if (string.IsNullOrEmpty(uniqueId))
                    {
                        continue;
                    }

                    var email = TeamsUserResolver.ResolveUserEmailByUniqueId(uniqueId, allSourceUsers);
                    if (!string.IsNullOrEmpty(email))
                    {
                        exportMessage.ConversationMemberEmails.Add(email);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Errors while collecting participants are logged and swallowed, so the chat still
            // exports with a partial or empty email list.
            _log.Warn(e, "Migration will continue without the participants Emails.");
        }

        return exportMessage;
    }

    public string BuildPrivateChatRehydrationMessageLine(InternalPrivateChatRehydrationMessageEntry internalMailMessage)
    {
        string strDate;
        string messageLine;
        try
        {
            // A missing creation date gives a null string, which string.Format renders as empty
            // text.
            strDate = internalMailMessage.MessageCreationDate?.ToString(MESSAGE_DATE_FORMAT);
            messageLine = string.Format(PRIVATE_CHAT_REHYDRATION_MESSAGE_LINE_TEMPLATE, internalMailMessage.EmailFrom, strDate, internalMailMessage.Body);
        }
        catch (Exception e)
        {
            _log.Error(e);
            // An empty string signals failure; BuildPrivateChatRehydrationMessageImport aborts
            // when it sees one.
            return string.Empty;
        }

        return messageLine;
    }

    /*
     * Due to some memory issues on processing an infinity of private chat messages
     * we decided to export the messages to mailboxes before import and only a small
     * sample of messages under a rehydration message (See Import within the worker)
     * will be imported.
     */
    public List<string> BuildPrivateChatRehydrationMessageImport(
        IInternalObjectLoader loader,
        string rehydrationMessageId,
        List<string> messageIds,
        string emailFolderName,
        Configuration configuration,
        string userId,
        IDictionary<string, UserGroupDetailed> allUsers,
        int maxMessageLength = 16000)
    {
        // rehydrationMessageId must be non-empty, while the other arguments only need to be
        // non-null.
        ThrowIf.Argument.IsEmpty(rehydrationMessageId, nameof(rehydrationMessageId));
        ThrowIf.Argument.IsNull(messageIds, nameof(messageIds));
        ThrowIf.Argument.IsNull(emailFolderName, nameof(emailFolderName));
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(userId, nameof(userId));
        ThrowIf.Argument.IsNull(allUsers, nameof(allUsers));

        if (!messageIds.Any())
        {
            // No ids means no output, not a header-only message.
            return new List<string>();
        }

        try
        {
            StringBuilder sb = new StringBuilder();
            /*
             * We switch the email from to an actual username
             */
            foreach (var messageId in messageIds)
            {
                // Entries load in list order, which is the order their lines appear in the output.
                var emailMessage = loader.Load<InternalPrivateChatRehydrationMessageEntry>(
                    messageId,
                    configuration,
                    userId);
                /*
                 * If any body fails to load we need to start the migration again,
                 * because we cannot deliver complete rehydration messages.
                 */
                if (emailMessage == null)
                {
                    // The load is all or nothing, so one missing entry discards the whole result.
                    return new List<string>();
                }

                var melveViaUsername = TeamsUserResolver.ResolveUserNameByEmail(configuration, emailMessage.EmailFrom, allUsers, true);

                if (string.IsNullOrEmpty(melveViaUsername))
                {
                    // Falls back to the raw email when no username can be resolved.
                    melveViaUsername = emailMessage.EmailFrom;
                }

                emailMessage.EmailFrom = melveViaUsername;

                var messageLine = BuildPrivateChatRehydrationMessageLine(emailMessage);
                if (string.IsNullOrEmpty(messageLine))
                {
                    _log.Error("Private chat rehydration message line is empty.");
                    return new List<string>();
                }

                // Every line, the last included, is followed by the separator before splitting.
                sb.Append(messageLine);
                sb.Append(BIG_MESSAGE_SEPARATOR);
            }

            // The concatenated text is split into pieces of maxMessageLength; the header, footer
            // and separators added below make pieces longer than that limit.
            var messagesContainer = StringUtil.SplitString(sb.ToString(), maxMessageLength);
            if (messagesContainer != null && messagesContainer.Any())
            {
                /*
                 * Add rehydration header with message id reference
                 */
                var messageIdentifierValue = string.Format(MESSAGE_IDENTIFIER_TEMPLATE, messageIds.Last(), rehydrationMessageId);
                var rehydrationHeader = string.Format(PRIVATE_CHAT_REHYDRATION_MESSAGE_HEADER_TEMPLATE, messageIds.Count);
                var rehydrationFooter = string.Format(PRIVATE_CHAT_REHYDRATION_MESSAGE_FOOTER_TEMPLATE, emailFolderName, messageIdentifierValue);
                // With a single piece the header and footer both land on it.
                messagesContainer[0] = rehydrationHeader + messagesContainer[0];
                messagesContainer[^1] = messagesContainer[^1] + rehydrationFooter;
            }

            // With three pieces the result is header+part+separator, part+separator, part+footer;
            // empty pieces get no separator.
            if (messagesContainer is {Count : > 1})
            {
                /*
                 * Only the last message has the footer message,
                 * to avoid confusion, the others will have this separator
                 */
                for (int i = 0; i < messagesContainer.Count - 1; i++)
                {
                    if (!string.IsNullOrEmpty(messagesContainer[i]))
                    {
                        messagesContainer[i] = messagesContainer[i] + BIG_MESSAGE_SEPARATOR;
                    }
                }
            }

            return messagesContainer;
        }
        catch (Exception e)
        {
            _log.Error(e, "Error building private chat rehydration message to be exported");
            return new List<string>();
        }
    }

    public InternalPrivateChatRehydrationMessageEntry? LoadRehydrationMessageEntry(string messageId, Configuration configuration, string userId)
    {
        var loadedMessageEntry = new InternalPrivateChatRehydrationMessageEntry(configuration, userId);
        // Null means the entry could not be loaded for this configuration and user.
        if (!loadedMessageEntry.Load(messageId))
        {
            return null;
        }

        return loadedMessageEntry;
    }

    public PrivateChatRehydrationMessageIdentifier? ParsePrivateChatRehydrationMessageIdentifier(string messageBody)
    {
        PrivateChatRehydrationMessageIdentifier? messageIdentifier = null;
        if (string.IsNullOrEmpty(messageBody))
        {
            return null;
        }

        try
        {
            // Only the first identifier in the body is used;
            // "MelveViaPrivateChatMessage|e42|r7</div>" gives entry id "e42" and rehydration id
            // "r7".
            var matches = _regexToParsePrivateChatRehydrationMessageIdentifier.Match(messageBody);
            if (matches.Success)
            {
                var messageEntryId = matches.Groups[LATEST_MESSAGE_ENTRY_ID].Value;
                var rehydrationMessageId = matches.Groups[REHYDRATION_MESSAGE_ID].Value;

                _log.Trace($"messageEntryId={messageEntryId}, rehydrationMessageId={rehydrationMessageId}");
                if (string.IsNullOrEmpty(messageEntryId) || string.IsNullOrEmpty(rehydrationMessageId))
                {
                    return null;
                }

                messageIdentifier = new PrivateChatRehydrationMessageIdentifier
                {
                    LatestMessageEntryId = messageEntryId,
                    RehydrationMessageId = rehydrationMessageId
                };
            }
        }
        catch (Exception e)
        {
            _log.Error(e, "Error parsing private chat rehydration message identifier.");
            return null;
        }


        // Null when the body holds no identifier.
        return messageIdentifier;
    }

    private string GetPropertyValue(string propertyLine, char splitter)
    {
        try
        {
            var properties = propertyLine.Split(splitter);
            // Only a single splitter gives a value: "Name=a.docx" yields "a.docx", while
            // "Name=a=b.docx" yields an empty string.
            if (properties != null && properties.Length == 2)
            {
                return properties[1];
            }
        }
        catch (Exception e)
        {
            _log.Warn(e, "Error splitting reference line: {propertyLine}", propertyLine);
        }
        return string.Empty;
    }

    private string ParseReplyPropertyFromHtmlBody(string htmlBody, Regex regex, string definitionName)
    {
        string propertyValue = "";
        try
        {
            Match matches = regex.Match(htmlBody);
            // Indexing a group name the regex lacks returns an unsuccessful group with an empty
            // value, so the result is then empty, not an error.
            if (matches.Success && matches.Groups != null && matches.Groups[definitionName] != null)
            {
                propertyValue = matches.Groups[definitionName].Value;
            }
        }
        catch (Exception e)
        {
            _log.Warn(e, "Error parsing teams context header");
        }
        return propertyValue;
    }
}
