using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Google.Apis.HangoutsChat.v1.Data;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Google.Import.Spaces.Interfaces;
using NLog;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using Thread = Google.Apis.HangoutsChat.v1.Data.Thread;
using InternalChatMessage = MelveVia.Migrate.Migration.Core.InternalObjects.InternalChatMessage;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces
{
    /// <summary>
    /// Turns internal spaces, Teams channels, members and reactions into Chat API objects for
    /// import. Users outside the destination map are skipped by returning null, never by throwing.
    /// </summary>
    public class ImportSpaceMessageBuilder : IImportSpaceMessageBuilder
    {
        /// <summary>
        /// Accepted by the constructor and may be null, since the constructor parameter defaults to
        /// null.
        /// </summary>
        public IDbAccess _dbAccessInternalMessage;

        #region Private Member Variables

        private readonly Logger _logger = LogManager.GetLogger("ImportSpaceMessageBuilder");
        private readonly Configuration _configuration;
        private readonly string _userId;
        private readonly IInternalDocumentMappingRepository _documentMappingRepository;

        // Map to google supported reaction unicode
        private readonly Dictionary<string, string> _emojiMap = new()
        {
            // Default Emojis
            { "like", "👍" },
            { "angry", "😠" },
            { "sad", "☹️" },
            { "laugh", "😂" },
            { "heart", "❤️" },
            { "surprised", "😯" },
        };

        #endregion

        #region Constructor

        public ImportSpaceMessageBuilder(Configuration configuration, string userId, IInternalDocumentMappingRepository documentMappingRepository, IDbAccess dbAccessInternalMessage = null)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _userId = userId ?? throw new ArgumentNullException(nameof(userId));
            _dbAccessInternalMessage = dbAccessInternalMessage;
            _documentMappingRepository = documentMappingRepository;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Group chats are created as regular spaces. Details, external access and predefined
        /// permissions are applied only when the source type is already SPACE, not a converted
        /// group chat.
        /// </summary>
        public Space BuildSpace(InternalSpace internalSpace, bool importMode, InternalSpaceMessage firstInternalSpaceMessage)
        {
            ThrowIf.Argument.IsNull(internalSpace, nameof(internalSpace));

            var spaceTypeStr = internalSpace.SpaceType;
            if(spaceTypeStr == SpaceType.SPACE_CHAT_GROUP)
            {
                spaceTypeStr = SpaceType.SPACE;
            }

            var space = new Space
            {
                SpaceType = spaceTypeStr.ToString(),
                ImportMode = importMode
            };
            // This checks the original type, so a converted SPACE_CHAT_GROUP gets no description,
            // guidelines or permission preset.
            if (internalSpace.SpaceType == SpaceType.SPACE)
            {
                space.SpaceDetails = new SpaceDetails()
                {
                    Description = internalSpace.Description,
                    Guidelines = internalSpace.Guidelines,
                };

                // A missing setting counts as not allowed, so the flag is always set explicitly
                // for SPACE types.
                space.ExternalUserAllowed = internalSpace.ExternalUserAllowed ?? false;

                var predefinedPermissionSetting = GoogleChatSpacePermissionHelper.DeterminePredefinedPermissionForCreation(internalSpace.PermissionSettings);
                if (predefinedPermissionSetting != GoogleChatSpacePermissionHelper.PredefinedPermissionSettings.PREDEFINED_PERMISSION_SETTINGS_UNSPECIFIED)
                {
                    space.PredefinedPermissionSettings = predefinedPermissionSetting.ToString();
                }

                // Custom permission settings cannot be set at creation time

            }

            // Set the createTime to the origin createTime of the message (to preserve time ordering). 
            // Move the createTime back a little, because messages are never created with the exact same createTime
            if (importMode)
            {
                // A message without a timestamp falls back to the epoch, so the space is dated one
                // second before the epoch.
                if (firstInternalSpaceMessage != null)
                {
                    // For example, a first message at 10:00:00 gives a space create time of
                    // 09:59:59.
                    var createTime = (firstInternalSpaceMessage.CreatedDateTime ?? DateTimeUtility.EpochTime).AddSeconds(-1);
                    space.CreateTimeRaw = MelveVia.Migrate.Common.DateTimeUtility.ConvertDateTimeOffsetToTimestamp(createTime);
                }
                else
                {
                    // If no messages were exported then default to current date
                    var createTime = DateTimeOffset.UtcNow;
                    // Without a first message, the space is stamped with the time of import, not
                    // its origin.
                    space.CreateTimeRaw = DateTimeUtility.ConvertDateTimeOffsetToTimestamp(createTime);
                    _logger.Warn("Unable to set space create time. No messages found in space {spaceId}", internalSpace.Id);
                }
            }

            return space;
        }

        /// <summary>
        /// Same as the other overload, but sets DisplayName after the build so the caller's name
        /// always wins.
        /// </summary>
        public Space BuildSpace(InternalSpace internalSpace, string displayName, bool importMode, InternalSpaceMessage firstInternalSpaceMessage)
        {
            var space = BuildSpace(internalSpace, importMode, firstInternalSpaceMessage);
            space.DisplayName = displayName;
            return space;
        }

        public Space BuildSpaceFromTeamChannel(string userId, ChannelModel channel, bool importMode = true)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(channel, nameof(channel));

            // The display name is prefixed with the user id so that channels with the same name
            // from different users stay apart.
            var space = new Space
            {
                DisplayName = BuildSpaceDisplayName(userId, channel.DisplayName),

                SpaceDetails = new SpaceDetails()
                {
                    Description = channel.Description,
                    Guidelines = string.Empty
                },

                SpaceType = "SPACE",

                // CreateTime refers to when the space is migrated over.  User's want to know when the channel was in it's prior origin
                CreateTimeRaw = MelveVia.Migrate.Common.DateTimeUtility.ConvertDateTimeOffsetToTimestamp(channel.CreatedDateTime ?? DateTimeUtility.EpochTime),
                ImportMode = importMode
            };

            return space;
        }

        /// <summary>
        /// Builds a space message to be imported from a Teams message.
        /// </summary>
        /// <param name="internalChatMessage">The Teams message to convert.</param>
        /// <param name="documentRecords">The records for all the documents attached to the message.</param>
        /// <param name="cachedUsersEmailAndId">Dictionary of user emails to their IDs f0r processing reactions.</param>
        /// <param name="isBot">Determines if the message requires a sender header.</param>
        /// <param name="canCreateDrive">Whether the service account can create drive folders (for attachment uploads). PMA path uses SA, not user delegation.</param>
        /// <param name="threadId">The thread ID to add to the message.</param>
        public (Message Message, bool IncludesTruncatedText, string RemainderText) BuildSpaceMessageFromTeamsMessage(InternalChatMessage internalChatMessage, List<InternalDocumentRecord> documentRecords, IDictionary<string, string> cachedUsersEmailAndId, bool isBot, bool canCreateDrive, string threadId = null)
        {
            // Returns the message, whether it was cut, and the full untruncated text to upload.
            // The full text is null when nothing was cut.
            ThrowIf.Argument.IsNull(internalChatMessage, nameof(internalChatMessage));
            ThrowIf.Argument.IsNull(documentRecords, nameof(documentRecords));

            var finalText = TeamsToGoogleChatConverter.FormatTeamsChannelMessage(internalChatMessage, documentRecords, cachedUsersEmailAndId, _configuration);
            // Text is set here, then replaced below by the processed version, so this first value
            // never reaches the caller.
            var spaceMessage = new Message()
            {
                Text = finalText,
                CreateTimeRaw = MelveVia.Migrate.Common.DateTimeUtility.ConvertDateTimeOffsetToTimestamp((internalChatMessage.CreatedDateTime ?? DateTimeUtility.EpochTime)),
                Thread = new Thread
                {
                    Name = threadId ?? string.Empty
                }
            };

            // Prepend sender header if it's the bot message
            if (isBot)
            {
                // The header is added before the length check, so it counts toward the
                // 12000-character limit and survives truncation.
                finalText = PrependSenderToText(finalText, internalChatMessage.FromUserEmail);
            }

            // Handle text length limit and fallback to file upload if necessary
            var (processedText, needsTruncatedTextFile) = HandleTextLengthLimit(finalText, canCreateDrive);
            spaceMessage.Text = processedText;
            if (!needsTruncatedTextFile)
            {
                // Clearing the full text signals to the caller that there is nothing to upload.
                finalText = null;
            }

            return (spaceMessage, needsTruncatedTextFile, finalText);
        }

        private static string PrependSenderToText(string text, string fromUserEmail)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"*Original sender: {fromUserEmail}*");
            sb.AppendLine();
            sb.AppendLine(text);
            return sb.ToString();
        }

        /// <summary>
        /// Null, empty or text of up to 12000 characters passes through unchanged. Longer text
        /// keeps its first 11914 characters and gets a notice appended.
        /// </summary>
        private static (string ProcessedText, bool NeedsTruncatedTextFile) HandleTextLengthLimit(string text, bool canCreateDrive)
        {
            if (string.IsNullOrEmpty(text))
            {
                return (text, false);
            }

            // A message of exactly 12000 characters is not cut.
            if (text.Length <= 12000)
            {
                return (text, false);
            }

            // Leave room for the truncation notice
            var safeMessage = text.Substring(0, 11914);
            if (canCreateDrive)
            {
                // With the Drive notice the result is 11914 + 86 = 12000 characters. The shorter
                // notice gives 11914 + 48 = 11962.
                safeMessage += "\n\n--- Message truncated due to length limit. Full message uploaded to shared drive ---";
            }
            else
            {
                safeMessage += "\n\n--- Message truncated due to length limit ---";
            }

            return (safeMessage, true);
        }

        /// <summary>
        /// Builds a space member from a Teams member if its in the cached user list.
        /// </summary>
        /// <param name="destinationEmailsAndIds">A cached list of destination user emails and their IDs</param>
        /// <param name="userEmail">The Teams member email.</param>
        /// <param name="isManager">Determines if the member is a manager.</param>
        public Membership BuildSpaceMembershipFromTeamsMember(Configuration configuration, Dictionary<string, string> destinationEmailsAndIds, string userEmail, bool isManager)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(destinationEmailsAndIds, nameof(destinationEmailsAndIds));
            ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
            // isManager is a non-nullable bool, so this check can never fail.
            ThrowIf.Argument.IsNull(isManager, nameof(isManager));

            // The email is rewritten to the destination domain before lookup, so the cache keys
            // must use destination addresses.
            DomainReplacer.ReplaceDomainAddreses(ref userEmail, DomainReplacementType.CurrentUsers, configuration);

            // Members not found in the destination get null instead of an exception. Callers must
            // filter out nulls.
            if (!destinationEmailsAndIds.TryGetValue(userEmail, out var destId))
            {
                _logger.Warn("Space member: {userEmail} is not found in destination. Skipping.", userEmail);
                return null;
            }

            return new Membership
            {
                Member = new User
                {
                    Name = $"users/{destId}",
                    Type = "HUMAN"
                },
                Role = isManager == true ? "ROLE_MANAGER" : "ROLE_MEMBER"
            };
        }

        /// <summary>
        /// Converts Teams Reactions to Google Chat When creating a Message
        /// </summary>
        /// <param name="reaction">The reaction to create</param>
        /// <param name="cachedUsersEmailAndId">Dictionary of user emails to ids</param>
        public Reaction BuildMessageReaction(Configuration configuration, ChannelMessage.Reaction reaction, IDictionary<string, string> cachedUsersEmailAndId)
        {
            var internalReaction = reaction;
            if (internalReaction == null)
            {
                _logger.Trace("Reaction is null. Skipping reaction");
                return null;
            }

            if (cachedUsersEmailAndId == null)
            {
                _logger.Trace("Cached users email and id is null. Skipping reaction");
                return null;
            }

            // Map to emoji otherwise skip reaction
            if (_emojiMap.TryGetValue(internalReaction.ReactionType, out var convertedEmoji))
            {
                return buildReaction(configuration, internalReaction, cachedUsersEmailAndId, convertedEmoji);
            }
            else
            {
                convertedEmoji = _emojiMap.Values.FirstOrDefault(x => x?.Equals(internalReaction.ReactionType) ?? false);
                if (convertedEmoji != null)
                {
                    return buildReaction(configuration, internalReaction, cachedUsersEmailAndId, convertedEmoji);
                }
            }

            _logger.Error("Emoji not supported. Skipping reaction");
            return null;
        }

        private static Reaction buildReaction(Configuration configuration, ChannelMessage.Reaction internalReaction, IDictionary<string, string> cachedUsersEmailAndId, string convertedEmoji)
        {
            // A reaction without a user looks up an empty key, which normally misses and yields
            // null.
            var reactorId = internalReaction.User?.Id ?? String.Empty;
            DomainReplacer.ReplaceDomainAddreses(ref reactorId, DomainReplacementType.ReactionUsers, configuration);

            // The reactor is dropped when it is not present in the destination cache.
            if (!cachedUsersEmailAndId.TryGetValue(reactorId, out var discoveredUserId))
            {
                return null;
            }

            return new Reaction
            {
                Emoji = new Emoji
                {
                    Unicode = convertedEmoji
                },
                User = internalReaction.User == null ? null : new User
                {
                    Name = $"users/{discoveredUserId}",
                    Type = "HUMAN"
                },
            };
        }

        public string BuildSpaceDisplayName(string userId, string channelName)
        {
            return $"{userId}_{channelName}";
        }

        /// <summary>
        /// Used to tag messages as part of the migration.  Used for smarter subsequent delta runs.
        /// </summary>
        public string BuildSpaceMessageIdentifier(string messageId)
        {
            // Lowercased because the id is used as a client-assigned message id. The same source
            // id always yields the same tag, which lets delta runs recognise messages already
            // imported.
            var hash = StringUtil.MD5(messageId, false);
            var cloudMigrateId = $"client-MelveVia-{hash}";
            return cloudMigrateId.ToLower();
        }

        /// <summary>
        /// The text of a Google Chat message to post again: its formatted text (decoded from the
        /// backup markdown style) or else its plain text. A message posted by the bot in another
        /// user's name starts with the original sender's line.
        /// </summary>
        public string BuildMessageText(InternalSpaceMessage message, bool isBot)
        {
            ThrowIf.Argument.IsNull(message, nameof(message));
            var text = getSpaceHtmlMessage(message);
            if (!isBot)
            {
                return text;
            }

            return IncludeOriginalSenderInText(message.IsAnonymous, false, text, message.Sender, false, false, true);
        }

        private string getSpaceHtmlMessage(InternalSpaceMessage message)
        {
            if (!string.IsNullOrEmpty(message.FormattedText))
            {
                return decodeBackupMarkdownStyle(message.FormattedText);
            }
            else
            {
                return message.Text;
            }
        }

        /// <summary>
        /// Ensures that the text format for suspended user messages to google chat is correct.
        /// </summary>
        /// <param name="messageIsAnonymous">Whether the original message was sent anonymously.</param>
        /// <param name="isBotMessage">If the message is a bot message.</param>
        /// <param name="text">The text to format.</param>
        /// <param name="senderEmail">Original sender email.</param>
        /// <param name="hadAttachment">Whether the original message had attachments.</param>
        /// <param name="externalAttachment">Whether the original message had external attachments.</param>
        /// <param name="canCreateDrive">Whether google drive exists to attach overflow attachments.</param>
        /// <param name="fileLink">If an overflow file is created the link to the file.</param>
        /// <returns>Formatted text</returns>
        public string IncludeOriginalSenderInText(bool? messageIsAnonymous, bool isBotMessage, string text, string senderEmail, bool hadAttachment, bool externalAttachment, bool canCreateDrive, string fileLink = null)
        {
            // Lines are added in a fixed order: sender header, then text, then the attachment
            // section. The header appears only when a sender email is given.
            var sb = new StringBuilder();
            // If user doesn't exist in the destination domain, we need to mention the sender in the text
            if (!string.IsNullOrEmpty(senderEmail))
            {
                // Anonymous takes precedence over bot, and both hide the real email.
                if (messageIsAnonymous.HasValue && messageIsAnonymous.Value)
                {
                    sb.AppendLine($"*Original sender: Anonymous User*");
                }
                else if(isBotMessage)
                {
                    sb.AppendLine($"*Original sender: Bot*");
                }
                else
                {
                    sb.AppendLine($"*Original sender: {senderEmail}*");
                }

                sb.AppendLine();
            }

            // Append the original text
            if (!string.IsNullOrEmpty(text))
            {
                sb.AppendLine(text);
            }

            if(hadAttachment || externalAttachment)
            {
                // A Drive link is shown only for internal attachments with a link. External
                // attachments always show the missing note, even when a link exists.
                if (hadAttachment && !externalAttachment && !string.IsNullOrEmpty(fileLink))
                {
                    // Attachments were found and uploaded to Google Drive
                    sb.AppendLine("📎 *Attachments:*");
                    sb.AppendLine(fileLink);
                }
                else if(!canCreateDrive && !externalAttachment)
                {
                    // Drive service disabled or creds are disabled
                    sb.AppendLine("📎 *Attachments:*");
                    sb.AppendLine("Missing attachment");
                }
                else if(externalAttachment)
                {
                    sb.AppendLine("📎 *Attachments:*");
                    sb.AppendLine("Missing external/anonymous attachment");
                }

                return sb.ToString();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Appends attachment text of the uploaded file id.
        /// </summary>
        /// <param name="spaceMessage">Message to append the attachment section to.</param>
        /// <param name="destinationId">The destination file id.</param>
        /// <returns>The appended message.</returns>
        public string AppendAttachments(string spaceMessage, string destinationId)
        {
            // A blank line separates the attachment block from existing text, and is left out when
            // the message is empty.
            var message = new StringBuilder(spaceMessage);
            if (!string.IsNullOrEmpty(spaceMessage))
            {
                message.AppendLine();
            }

            message.AppendLine("📎 *Attachments:*");


            if (string.IsNullOrEmpty(destinationId))
            {
                message.AppendLine("Missing attachment");
            }
            else
            {
                message.AppendLine($"https://drive.google.com/file/d/{destinationId}/edit");
            }

            return message.ToString();
        }

        /// <summary>
        /// Moves whitespace found just inside ~ or _ markers to outside them. For example, "_ hi _"
        /// becomes " _hi_ ".
        /// </summary>
        private string decodeBackupMarkdownStyle(string text)
        {
            // Convert google chat formatting to standard markdown before storage
            return System.Text.RegularExpressions.Regex.Replace(text, @"([~_])(\s*)(.*?)(\s*)\1", "$2$1$3$1$4");
        }

        #endregion
    }
}
