/*
 * Builds a single HTML page showing a Teams channel's conversations, plus the InternalDocument
 * record under which that page is imported. CreateFile loads each conversation's stored chat
 * messages through DbAccessFactory and renders root posts with GetPost and replies with GetReply.
 * It then splices each conversation's replies into its post markup and fills an embedded HTML
 * template with the result. The private helpers supply attachment links, reaction counts, sender
 * initials and anchor rewriting. Each loaded message gets a success or failure item result as it
 * is processed, and the method returns null instead of throwing when there is nothing to render or
 * a step outside a single message fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using HtmlAgilityPack;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public class Office365ConversationBuilder
    {
        /// <summary>
        /// Same value that CreateFile compares attachment content types against; only attachments
        /// of this type become links in the page.
        /// </summary>
        public const string FILE_CHAT_MESSAGE = "reference";
        public const string QUOTE_CHAT_MESSAGE = "messageReference";
        public const string DOCUMENT_LIBRARY_NAME_KEY = "DocumentLibraryNameKey";
        public const string DOCUMENT_LIBRARY_ID_KEY = "DocumentLibraryIdKey";
        /// <summary>
        /// Text put into the template's message placeholder when the configuration does not record
        /// document ids; otherwise that placeholder is emptied.
        /// </summary>
        public const string RECORD_DOCUMENT_IDS_WARNING_MESSAGE = "Record Document Ids has not been enabled. This must be enabled to add links to documents";
        private static readonly Logger logger = LogManager.GetLogger(nameof(Office365ConversationBuilder));
        /// <summary>
        /// A single space, used to split a display name into words when building the initials shown
        /// in each message header.
        /// </summary>
        private static readonly char[] delimiterChars = { ' ' };

        public const string IS_LAST_TEAMS_CHANNEL_TO_PROCESS = "IsLastTeamsChannelToProcess";
        public const string IS_CHANNEL_EXPORT_COMPLETE = "IsChannelExportComplete";

        /// <summary>
        /// The document a channel's conversation is imported as: an HTML file named after the
        /// channel, in a folder named after the channel's document library, found again by the
        /// channel's id (its id and its original location).
        /// </summary>
        public static InternalDocument CreateConversationDocument(Configuration configuration, string importUserName, string channelId,
            string channelName, string documentLibraryId, string documentLibraryName, List<AclItem> acl)
        {
            // The hash mixes the channel id with the current tick count, so repeated calls for one
            // channel normally get different hashes. Created and LastModified read the clock
            // separately and need not be identical.
            return new InternalDocument(configuration, importUserName)
            {
                Id = channelId,
                OriginalLocation = channelId,
                OriginalUriLocation = channelId,
                Title = channelName + ".html",
                FileName = channelName + ".html",
                Extension = ".html",
                MimeType = "text/html",
                FolderNames = new List<string> { documentLibraryName },
                ParentFolders = new List<string> { documentLibraryId },
                AclList = acl ?? new List<AclItem>(),
                Created = DateTime.UtcNow,
                LastModified = DateTime.UtcNow,
                Hash = StringUtil.SHA1(channelId + "_" + DateTime.UtcNow.Ticks),
            };
        }

        /// <summary>
        /// Handles the generation and construction of a specified HTML file with content to import that represents the Microsoft Teams Channel.
        /// </summary>        
        public static byte[] CreateFile(Configuration configuration, IUserStatistics userStatistics, string channelId, string channelName, List<string> conversationIds, string importUserName)
        {
            // Stays null on every early or failing return; only a fully rendered page sets it.
            byte[] bytes = null;
            InternalChatMessage chatMessage = null;
            string fileContent = string.Empty;

            try
            {
                // A channel with no conversation ids yields null rather than an empty page, so
                // callers must treat null as nothing to import.
                if (conversationIds == null || conversationIds.Count == 0)
                {
                    logger.Debug($"No messages found on channel. ChannelId: '{channelId}', ChannelName: '{channelName}'");
                    return bytes;
                }

                // Collects the rendered HTML of all conversations in input order; it ends up in
                // the template's conversations placeholder.
                StringBuilder sourceConversationsLinks = new StringBuilder();
                // These counters span every conversation and are only written to the debug log at
                // the end.
                int totalMigratedAttachments = 0;
                int totalNotMigratedAttachments = 0;

                // Load the conversation and create file blob in memory.
                var dbAccess = DbAccessFactory.Create(configuration, typeof(InternalChatMessage), importUserName, true);

                foreach (var conversationId in conversationIds)
                {
                    // Entries are filtered on three fields at once: the import user, this channel
                    // and the current conversation id.
                    var conversationMessages = dbAccess.GetEntries(new Dictionary<string, object>
                    {
                        { nameof(chatMessage.FromUserImportAddress), importUserName},
                        { nameof(chatMessage.ChannelId), channelId},
                        { nameof(chatMessage.ConversationId), conversationId }
                    }, false);

                    /*
                     * Group messages in the same thread and then add the replies
                     * https://microsoftgraph.github.io/microsoft-graph-toolkit/mgt-message-list/
                     */                    

                    var conversationStringBuilder = new StringBuilder();
                    // Replies are gathered apart from posts so they can be inserted into the post
                    // markup after all of the conversation's messages are read, whatever order the
                    // entries come back in.
                    var replyMessagesStringBuilder = new StringBuilder();

                    // Tracks whether the Replies heading has already been written; it is reset for
                    // each conversation.
                    var isConversationCreated = false;
                    for (var currentConversationMessage = 0; currentConversationMessage < conversationMessages.Count(); currentConversationMessage++)
                    {
                        // Built before the try block so the catch can record the failure against
                        // this message object; each entry gets a fresh instance.
                        chatMessage = new InternalChatMessage(configuration, importUserName);
                        try
                        {
                            // Load returns false when the record id is not found; such entries are
                            // logged and skipped without any item result.
                            if (chatMessage.Load(conversationMessages[currentConversationMessage].Id))
                            {
                                var attachmentsStringBuilder = new StringBuilder();
                                // Process atachments
                                if (chatMessage.Attachments != null && chatMessage.Attachments.Count > 0)
                                {
                                    foreach (var attachment in chatMessage.Attachments)
                                    {
                                        InternalDocumentRecord lookupMigratedDocument = null;

                                        // Only attachments whose content type is exactly reference
                                        // are listed; any other attachment type is left out of the
                                        // page.
                                        if (!string.IsNullOrEmpty(attachment.ContentType) && "reference".Equals(attachment.ContentType))
                                        {
                                            // Looks up the attachment id among documents already
                                            // migrated, to choose between a link to the
                                            // destination and the placeholder form.
                                            lookupMigratedDocument = InternalDocumentRecord.TryFindExistingMigratedDocument(configuration, importUserName, attachment.Id);

                                            if (lookupMigratedDocument != null)
                                            {
                                                // A found document links to its destination
                                                // location; if that location is empty,
                                                // GetDocumentLink still falls back to the OneDrive
                                                // placeholder form.
                                                attachmentsStringBuilder.AppendWindowsEndOfLine(GetDocumentLink(lookupMigratedDocument.Name, lookupMigratedDocument.DestinationLocation));
                                                totalMigratedAttachments += 1;
                                            }
                                            else
                                            {
                                                // For an attachment that has not been migrated, the
                                                // name is written with the store-link placeholder
                                                // and the unmigrated counter goes up.
                                                attachmentsStringBuilder.AppendWindowsEndOfLine(GetDocumentLink(attachment.Name));
                                                totalNotMigratedAttachments += 1;
                                            }
                                        }
                                    }
                                }

                                // Process the comments
                                if (!"root_0".Equals(chatMessage.ReplyToId))
                                {
                                    // The Replies heading is written once, before the first reply
                                    // of this conversation; conversations without replies get no
                                    // heading.
                                    if (!isConversationCreated)
                                    {
                                        replyMessagesStringBuilder.AppendWindowsEndOfLine("<h3>Replies</h3>");
                                        isConversationCreated = true;
                                    }
                                    // Any message whose ReplyToId is not root_0 is rendered as a
                                    // reply; a message with exactly that value becomes a post.
                                    replyMessagesStringBuilder.AppendWindowsEndOfLine(GetReply(chatMessage, attachmentsStringBuilder.ToString()));
                                }
                                else
                                {
                                    conversationStringBuilder.AppendWindowsEndOfLine(GetPost(chatMessage, attachmentsStringBuilder.ToString()));
                                }
                                // Success is recorded only after the message's HTML has been
                                // appended.
                                ItemResult.SaveChatMessageImportResult(configuration, userStatistics, chatMessage.Id, importUserName, "Success", null, ItemResult.RESULT_SUCCESS);
                            }
                            else
                            {
                                logger.Debug($"Conversation record not found, skipping. ConversationId '{conversationMessages[currentConversationMessage].Id}'");
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure in one message is logged and recorded as a failed item
                            // result, and the loop continues with the next entry.
                            logger.Error(e, "However we will continue with other conversations. Error : {0}", e.Message);
                            ItemResult.SaveChatMessageImportResult(configuration, userStatistics, chatMessage.Id, importUserName, "Error", e, ItemResult.RESULT_FAILURE);
                        }
                        finally
                        {
                            chatMessage = null;
                        }
                    }

                    // GetPost ends every post with this exact marker text. Replacing it removes
                    // the marker and puts the conversation's whole reply block in its place, so a
                    // conversation without replies just loses the marker. When a conversation has
                    // several root posts, each post's marker receives the same reply block.
                    sourceConversationsLinks.AppendWindowsEndOfLine(conversationStringBuilder.ToString().Replace("</td></table><table border='1' width='100%'><tr><td style='padding:10px'>", replyMessagesStringBuilder.ToString()));
                }

                var recordIdWarningMessages = string.Empty;
                if (!configuration.RecordDocumentIds)
                {
                    recordIdWarningMessages = RECORD_DOCUMENT_IDS_WARNING_MESSAGE;
                }

                logger.Debug($"Total Atachments migrated: '{totalMigratedAttachments}', total attachments not migrated {totalNotMigratedAttachments}, total {totalMigratedAttachments + totalNotMigratedAttachments}");
                // The page template is an embedded resource of this assembly. If it cannot be
                // found, the stream is null, the StreamReader constructor throws, and the outer
                // catch turns that into a null result.
                using (System.IO.Stream resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("MelveVia.Migrate.Migration.Core.OneDriveSharePoint.SourceFiles.TeamsChannelViewTemplate.html"))
                using (System.IO.StreamReader reader = new System.IO.StreamReader(resourceStream))
                {
                    fileContent = reader.ReadToEnd();
                }
                // Placeholders are replaced one after another. The channel name is HTML-encoded,
                // while the team name and the conversation markup go in as they are. The date is
                // the current UTC time in the current culture's default format.
                fileContent = fileContent.Replace("MESSAGE_PLACEHOLDER", recordIdWarningMessages).Replace("CHANNEL_NAME_PLACEHOLDER", WebUtility.HtmlEncode(channelName))
                .Replace("TEAM_NAME_PLACEHOLDER", configuration.ExchangeWsDomainNameExport).Replace("DATE_TIME_PLACEHOLDER", DateTime.UtcNow.ToString())
                .Replace("SOURCE_CONVERSATIONS_PLACEHOLDER", sourceConversationsLinks.ToString());

                // Encoding.UTF8.GetBytes writes no byte order mark, so the returned bytes are
                // plain UTF-8 text.
                bytes = System.Text.Encoding.UTF8.GetBytes(fileContent);
            }
            catch (Exception e)
            {
                // Any failure outside a single message, such as a database or template error, is
                // logged and returns null; item results already saved for earlier messages remain.
                logger.Error(e, "However we will continue with other conversations. Error : {0}", e.Message);
                return bytes;
            }

            return bytes;
        }

        /// <summary>
        /// MessageList - https://microsoftgraph.github.io/microsoft-graph-toolkit/mgt-message-list/
        /// </summary>        
        private static string GetPost(InternalChatMessage chatMessage, string attachments)
        {
            // Renders a root post in this order: a header with the sender's initials, then name,
            // creation time and reaction counts, then the subject, then the body and an optional
            // attachments cell. Reactions and FromUserDisplayName are both dereferenced, so a null
            // in either throws and is caught by CreateFile's per-message catch.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendWindowsEndOfLine("<table border='1' width='100%'><tr><td style='padding:10px;background-color: #F1F1F1;border: 1.0pt #2e3440;'>");
            stringBuilder.AppendWindowsEndOfLine("<table width='100%' cellpadding='4' cellspacing='0' border='0' style='max-width:100%;font-size:8pt;font-family:Segoe UI, Tahoma, Arial, sans-serif;'>");
            // Initials come from GetEmailNameFromDisplayName, so the name Ada King Lovelace shows
            // as AKL, and they are HTML-encoded like the other user text.
            stringBuilder.AppendWindowsEndOfLine($"<tr><td><font style='font-size:8pt;font-family:Segoe UI, Arial, sans-serif;color:#666666;'>{WebUtility.HtmlEncode(GetEmailNameFromDisplayName(chatMessage.FromUserDisplayName, delimiterChars))}</font></td>");
            stringBuilder.AppendWindowsEndOfLine("</tr>");
            stringBuilder.AppendWindowsEndOfLine("</tr>");
            stringBuilder.AppendWindowsEndOfLine("</table>");
            stringBuilder.AppendWindowsEndOfLine("<table width='100%' cellpadding='4' cellspacing='0' border='0' style='max-width:100%;font-size:8pt;font-family:Segoe UI, Tahoma, Arial, sans-serif;'>");
            stringBuilder.AppendWindowsEndOfLine("<tr>");
            stringBuilder.AppendWindowsEndOfLine($"<td valign=bottom><font style='font-size:8pt;font-family:Segoe UI, Arial, sans-serif;color:#666666;'>{WebUtility.HtmlEncode(chatMessage.FromUserDisplayName)}</font></td>");
            stringBuilder.AppendWindowsEndOfLine($"<td valign=bottom><font style='font-size:8pt;font-family:Segoe UI, Arial, sans-serif;color:#666666;'>{chatMessage.CreatedDateTime.ToString()}</font></td>");            
            stringBuilder.AppendWindowsEndOfLine($"<td valign=bottom><font style='font-size:8pt;font-family:Segoe UI, Arial, sans-serif;color:#666666;'>{GetReactions(chatMessage.Reactions.Select(r => r.ReactionType).ToList())}</font></td>");
            stringBuilder.AppendWindowsEndOfLine("</tr>");
            stringBuilder.AppendWindowsEndOfLine($"<td valign=bottom><font style='font-size:8pt;font-family:Segoe UI, Arial, sans-serif;color:#666666;'>{WebUtility.HtmlEncode(chatMessage.Subject)}</font></td>");
            stringBuilder.AppendWindowsEndOfLine("</table>");
            stringBuilder.AppendWindowsEndOfLine("<table border='1' width='100%'>");
            stringBuilder.AppendWindowsEndOfLine("<tr>");
            // The body is already HTML, so it is not encoded; only its anchors are rebuilt and the
            // share-link token is removed.
            stringBuilder.AppendWindowsEndOfLine($"<td style='border-top: 1px dashed #BDBDBD;border-left: 2px dashed #FFFFFF; padding: 15px 15px 15px 15px;font-family:Segoe UI, Arial, sans-serif;color:#1D1D1D;font-size:9pt;'>{GetRemovedMasterDocumentLocationFromShareLink(chatMessage.Body)}</td>");
            // The attachments cell appears only when CreateFile produced at least one reference
            // attachment entry for this message.
            if (!string.IsNullOrEmpty(attachments))
            {
                stringBuilder.AppendWindowsEndOfLine($"<td valign=bottom>");
                stringBuilder.AppendWindowsEndOfLine($"<p>Attachments:</p>");
                stringBuilder.AppendWindowsEndOfLine($"{attachments}");
                stringBuilder.AppendWindowsEndOfLine($"</td>");
            }            
            // This exact text is the marker that CreateFile replaces with the replies; changing it
            // here without changing the literal there leaves the replies out of the page.
            stringBuilder.AppendWindowsEndOfLine("</td></table><table border='1' width='100%'><tr><td style='padding:10px'>");
            stringBuilder.AppendWindowsEndOfLine("</tr>");
            stringBuilder.AppendWindowsEndOfLine("</table>");
            stringBuilder.AppendWindowsEndOfLine("<hr/>");
            stringBuilder.AppendWindowsEndOfLine("</td></tr></table>");
            return stringBuilder.ToString();
        }

        private static string GetReply(InternalChatMessage chatMessage, string attachments)
        {
            // Renders a reply like a post but with no subject row, inside an outer table whose
            // narrow first cell of non-breaking spaces indents it. It emits no marker, so replies
            // never receive nested replies.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendWindowsEndOfLine("<table border=0 width='100%'><tr><td width='9px' style='padding:0px;border: 1.0pt #2e3440;'>");
            stringBuilder.AppendWindowsEndOfLine("&nbsp;&nbsp;&nbsp;");
            stringBuilder.AppendWindowsEndOfLine("</td>");
            stringBuilder.AppendWindowsEndOfLine("<td style='padding:10px;background-color: #F1F1F1;border: 1.0pt #2e3440;'>");
            stringBuilder.AppendWindowsEndOfLine("<table width='100%' cellpadding='4' cellspacing='0' border='0' style='max-width:100%;font-size:8pt;font-family:Segoe UI, Tahoma, Arial, sans-serif;'>");
            stringBuilder.AppendWindowsEndOfLine("<tr>");
            stringBuilder.AppendWindowsEndOfLine($"<td><font style='font-size:8pt;font-family:Segoe UI, Arial, sans-serif;color:#666666;'>{WebUtility.HtmlEncode(GetEmailNameFromDisplayName(chatMessage.FromUserDisplayName, delimiterChars))}</font></td>");
            stringBuilder.AppendWindowsEndOfLine("</tr>");
            stringBuilder.AppendWindowsEndOfLine("</tr>");
            stringBuilder.AppendWindowsEndOfLine("</table>");
            stringBuilder.AppendWindowsEndOfLine("<table width='100%' cellpadding='4' cellspacing='0' border='0' style='max-width:100%;font-size:8pt;font-family:Segoe UI, Tahoma, Arial, sans-serif;'>");
            stringBuilder.AppendWindowsEndOfLine("<tr>");
            stringBuilder.AppendWindowsEndOfLine($"<td><font style='font-size:8pt;font-family:Segoe UI, Arial, sans-serif;color:#666666;'>{WebUtility.HtmlEncode(chatMessage.FromUserDisplayName)}</font></td>");
            stringBuilder.AppendWindowsEndOfLine($"<td><font style='font-size:8pt;font-family:Segoe UI, Arial, sans-serif;color:#666666;'>{chatMessage.CreatedDateTime.ToString()}</font></td>");            
            stringBuilder.AppendWindowsEndOfLine($"<td valign=bottom><font style='font-size:8pt;font-family:Segoe UI, Arial, sans-serif;color:#666666;'>{GetReactions(chatMessage.Reactions.Select(r => r.ReactionType).ToList())}</font></td>");
            stringBuilder.AppendWindowsEndOfLine("</tr>");
            stringBuilder.AppendWindowsEndOfLine("</table>");
            stringBuilder.AppendWindowsEndOfLine("<table border='1' width='100%'>");
            stringBuilder.AppendWindowsEndOfLine("<tr>");
            stringBuilder.AppendWindowsEndOfLine($"<td style='border-top: 1px dashed #BDBDBD;border-left: 2px dashed #FFFFFF; padding: 15px 15px 15px 15px;font-family:Segoe UI, Arial, sans-serif;color:#1D1D1D;font-size:9pt;'>{GetRemovedMasterDocumentLocationFromShareLink(chatMessage.Body)}</td>");
            if (!string.IsNullOrEmpty(attachments))
            {
                stringBuilder.AppendWindowsEndOfLine($"<td valign=bottom>");
                stringBuilder.AppendWindowsEndOfLine($"<p>Attachments:</p>");
                stringBuilder.AppendWindowsEndOfLine($"{attachments}");
                stringBuilder.AppendWindowsEndOfLine($"</td>");
            }            
            stringBuilder.AppendWindowsEndOfLine("</tr>");
            stringBuilder.AppendWindowsEndOfLine("</table>");
            stringBuilder.AppendWindowsEndOfLine("<hr/>");
            stringBuilder.AppendWindowsEndOfLine("</td></tr></table>");
            return stringBuilder.ToString();
        }      

        /// <summary>
        /// There are three outcomes. With addLink false, only the encoded name is written. With a
        /// destination, the result is an anchor, so name a&amp;b.docx and location x/y give an
        /// anchor to x/y whose text is a&amp;amp;b.docx. With no destination, the encoded name is
        /// followed by the OneDrive store-link placeholder token.
        /// </summary>
        private static string GetDocumentLink(string fileName, string destinationLocation, bool addLink)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (addLink)
            {
                if (!string.IsNullOrEmpty(destinationLocation))
                {
                    // Make link to Document or sharepoint file
                    stringBuilder.AppendWindowsEndOfLine($"<a href='{WebUtility.HtmlEncode(destinationLocation)}'>{WebUtility.HtmlEncode(fileName)}</a>");
                }
                else
                {
                    // Make link to OneDrive File
                    stringBuilder.AppendWindowsEndOfLine($"{WebUtility.HtmlEncode(fileName)}@STORE_LINK_PLACEHOLDER_FOR_ONEDRIVE_FILE@");
                }                
            }
            else
            {
                stringBuilder.AppendWindowsEndOfLine(WebUtility.HtmlEncode(fileName));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Counts identical reaction strings and lists them least frequent first, each as
        /// value-count, and ties keep the order in which each value first appeared. For like,
        /// heart, like the result is heart-1 then Like-2. Only the exact lowercase like is
        /// capitalised, and a null or empty list gives an empty string.
        /// </summary>
        private static string GetReactions(List<string> reactions)
        {
            StringBuilder stringBuilder = new StringBuilder();

            if (reactions != null)
            {
                var reactionsCount = reactions
                    .GroupBy(x => x)
                    .Select(group => new { Value = group.Key, Count = group.Count() })
                    .OrderBy(x => x.Count);

                foreach (var reaction in reactionsCount)
                {
                    var value = reaction.Value;
                    if ("like".Equals(value))
                    {
                        value = "Like";
                    }
                    stringBuilder.AppendWindowsEndOfLine($"{WebUtility.HtmlEncode(value)}-{reaction.Count}");
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Takes the first character of each space-separated word. RemoveEmptyEntries drops the
        /// empty pieces that repeated spaces produce, so Append never reads a zero-length word. Ada
        /// Lovelace gives AL, an empty name gives an empty string, and a null name throws.
        /// </summary>
        private static string GetEmailNameFromDisplayName(string displayName, char[] delimiterChars)
        {            
            StringBuilder stringBuilder = new StringBuilder();
            displayName.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(x => stringBuilder.Append(x, 0, 1));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Somewhere in the HTML files there is a variable @REMOVED_EXCHANGE_MAILBOX_DOCUMENT_LOCATION_FROM_SHARE_LINK@ that is added. This is so that during document import it will add the current sourceDocumentId.
        /// 
        /// "Remove" it from the object sincewe dont need it and it messed up the HTML rendering.
        /// </summary>
        private static string GetRemovedMasterDocumentLocationFromShareLink(string CompleteWebUrl)
        {
            // Null or empty input skips both steps and is returned unchanged.
            if (!string.IsNullOrEmpty(CompleteWebUrl))
            {
                HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                doc.LoadHtml(CompleteWebUrl);

                IEnumerable<HtmlNode> withHrefAnchors = doc.DocumentNode.Descendants("a");

                if (withHrefAnchors != null && withHrefAnchors.Count() > 0)
                {
                    HtmlNode temp;
                    // The anchors are copied to a list first, because replacing nodes while
                    // enumerating Descendants would change the tree being walked.
                    List<HtmlNode> allLinks = withHrefAnchors.ToList();

                    foreach (HtmlNode node in allLinks)
                    {
                        if (node.Attributes.Contains("href"))
                        {
                            // Each anchor with an href is rebuilt with that href alone: its other
                            // attributes are dropped and its inner HTML is kept. The href is
                            // de-entitized before encoding, so a?x=1&amp;y=2 comes out the same
                            // instead of being encoded twice, and quotes inside it are encoded so
                            // they cannot end the attribute early.
                            temp = HtmlAgilityPack.HtmlNode.CreateNode("<a href=\"" + WebUtility.HtmlEncode(HtmlEntity.DeEntitize(node.GetAttributeValue("href", string.Empty))) + "\">" + node.InnerHtml + "</a>");
                            node.ParentNode.ReplaceChild(temp, node);
                        }
                    }
                }

                CompleteWebUrl = doc.DocumentNode.OuterHtml;
            }

            if (!string.IsNullOrEmpty(CompleteWebUrl))
            {
                // Removes every occurrence of the share-link token from the rewritten body.
                CompleteWebUrl = CompleteWebUrl.Replace("@REMOVED_EXCHANGE_MAILBOX_DOCUMENT_LOCATION_FROM_SHARE_LINK@", string.Empty);
            }

            return CompleteWebUrl;
        }      

        /// <summary>
        /// Used for attachments that have not been migrated; with no destination it always yields
        /// the name followed by the OneDrive placeholder.
        /// </summary>
        private static string GetDocumentLink(string fileName)
        {
            return GetDocumentLink(fileName, null, true);
        }

        private static string GetDocumentLink(string fileName, string destinationLocation)
        {
            return GetDocumentLink(fileName,destinationLocation, true);
        }        
    }
}
