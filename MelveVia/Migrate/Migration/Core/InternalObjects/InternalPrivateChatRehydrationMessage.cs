namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Migration.Core.Enums;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents an internal message used to rehydrate private chat sessions, including chat metadata and a collection
    /// of message entries.
    /// </summary>
    public class InternalPrivateChatRehydrationMessage : InternalBase
    {
        /// <summary>
        /// Stores the maximum number of private chat rehydration messages.
        /// </summary>
        public const int PRIVATE_CHAT_REHYDRATION_MESSAGES_COUNT = 10;

        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(Resources.loggingLoggerName);

        private string _chatName = string.Empty;

        private TeamsPrivateChatType _chatType = TeamsPrivateChatType.Unknown;

        /// <summary>
        /// Defaults to the shared epoch value instead of null until a real creation date is set.
        /// </summary>
        private DateTimeOffset? _chatCreationDate = DateTimeUtility.EpochTime;

        private string _emailFolderName;

        private List<string> _conversationMemberEmails = new List<string>();

        /// <summary>
        /// Filled by Save with the ids of the entries that were stored, oldest first; the container
        /// points to its entries through this list.
        /// </summary>
        private List<string> _messageIDs = new List<string>();

        /// <summary>
        /// Keyed by message id; Dictionary.Add throws on a key that is already present.
        /// </summary>
        private Dictionary<string, IInternalMailMessage> _messageEntries = new Dictionary<string, IInternalMailMessage>();

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalPrivateChatRehydrationMessage"/> class.
        /// </summary>
        /// <param name="configuration">Class providing harding database connection, type of persistence, etc.</param>
        /// <param name="userId">User ID corresponding to the data directory of the user.</param>
        public InternalPrivateChatRehydrationMessage(Configuration configuration, string userId)
            : base(configuration, userId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalPrivateChatRehydrationMessage"/> class.
        /// </summary>
        public InternalPrivateChatRehydrationMessage()
        {
        }

        /// <summary>
        /// Gets or sets the name of the chat for display and organization purposes.
        /// </summary>
        public string ChatName
        {
            get { return _chatName; }
            set { _chatName = value; }
        }

        /// <summary>
        /// Gets or sets the chat type. Default is "Unknown".
        /// </summary>
        public TeamsPrivateChatType ChatType
        {
            get { return _chatType; }
            set { _chatType = value; }
        }

        /// <summary>
        /// Gets or sets the date and time when the chat was created, expressed as a nullable DateTimeOffset.
        /// </summary>
        public DateTimeOffset? ChatCreationDate
        {
            get { return _chatCreationDate; }
            set { _chatCreationDate = value; }
        }

        /// <summary>
        /// Gets or sets the name of the folder used to store related email messages.
        /// </summary>
        public string EmailFolderName
        {
            get { return _emailFolderName; }
            set { _emailFolderName = value; }
        }

        /// <summary>
        /// Gets or sets the collection of email addresses for all participants in the conversation.
        /// </summary>
        public List<string> ConversationMemberEmails
        {
            get { return _conversationMemberEmails; }
            set { _conversationMemberEmails = value; }
        }

        /// <summary>
        /// Gets or sets the collection of message IDs associated with the chat message.
        /// </summary>
        public List<string> MessageIDs
        {
            get { return _messageIDs; }
            set { _messageIDs = value; }
        }

        /// <summary>
        /// Retrieves the collection of message entries, organized as a dictionary keyed by message ID.
        /// </summary>
        /// <returns>A dictionary containing message entries, where each key is a unique message ID and each value is the
        /// corresponding message entry.</returns>
        public Dictionary<string, IInternalMailMessage> GetMessageEntries()
        {
            return this._messageEntries;
        }

        /// <summary>
        /// Adds a new internal mail message entry to the collection, ensuring that only the most recent messages are
        /// retained if the total exceeds the limit.
        /// </summary>
        /// <remarks>If the collection already holds
        /// <c>PRIVATE_CHAT_REHYDRATION_MESSAGES_COUNT</c> entries, the oldest message is replaced only when the new
        /// message is newer than that oldest one.</remarks>
        /// <param name="internalMessage">The message entry to add.</param>
        public void AddMessageEntry(IInternalMailMessage internalMessage)
        {
            // A null message is ignored without logging.
            if (internalMessage == null)
            {
                return;
            }

            string messageId = internalMessage.Id;

            // the limit has not been reached yet
            if (this._messageEntries.Count < PRIVATE_CHAT_REHYDRATION_MESSAGES_COUNT)
            {
                _logger.Trace(Resources.fileManagerInternalMessagesNotSet, messageId);
                this._messageEntries.Add(messageId, internalMessage);
            }
            else
            {
                // limit the entries to the maximum count
                List<KeyValuePair<string, IInternalMailMessage>> oldestInternalMessages = this._messageEntries
                    .OrderByDescending(c => c.Value.EmailDate)
                    .ToList();

                // At the limit a new message is taken only when it is newer than the oldest kept
                // entry; then the oldest one is dropped so the count stays at the limit.
                if (oldestInternalMessages.Last().Value?.EmailDate < internalMessage.EmailDate)
                {
                    this._messageEntries.Remove(oldestInternalMessages.Last().Key);
                    this._messageEntries.Add(messageId, internalMessage);
                }
            }
        }

        /// <summary>
        /// Saves the current state of the private chat rehydration message to the database, including all associated
        /// message entries.
        /// </summary>
        /// <remarks>Message entries with an empty body are not persisted.</remarks>
        /// <returns><see langword="true"/> if the message is successfully saved; otherwise, <see
        /// langword="false"/>.</returns>
        public override bool Save()
        {
            bool result = false;

            try
            {
                // Sorts by date so entries are stored, and their ids added to MessageIDs, oldest
                // first.
                Dictionary<string, IInternalMailMessage> sortedMessageEntries = this._messageEntries.OrderBy(c => c.Value.EmailDate).ToDictionary(c => c.Key, c => c.Value);

                // Save all message entries first, oldest first
                foreach (KeyValuePair<string, IInternalMailMessage> channelMessagePair in sortedMessageEntries)
                {
                    var channelMessage = channelMessagePair.Value;

                    // Entries with a null or empty body are neither stored nor listed in
                    // MessageIDs.
                    if (!string.IsNullOrEmpty(channelMessage.Body))
                    {
                        var bContainer = new InternalPrivateChatRehydrationMessageEntry(this._configuration, UserId)
                        {
                            Id = channelMessage.Id,
                            Body = channelMessage.Body,
                            EmailFrom = channelMessage.From,
                            MessageCreationDate = channelMessage.EmailDate,
                        };

                        // Only ids of entries that were stored are added, so MessageIDs never
                        // points to a missing entry.
                        if (bContainer.Save())
                        {
                            MessageIDs.Add(channelMessage.Id);
                        }
                    }
                }

                // Save the container now that the message id references are available
                result = base.Save();
            }
            catch (Exception ex)
            {
                _logger.Trace(ex, Resources.exceptionLogEntry);
                result = false;
            }

            return result;
        }
    }
}
