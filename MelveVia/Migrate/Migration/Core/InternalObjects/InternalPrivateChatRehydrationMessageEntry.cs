namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    using MelveVia.Migrate.Common;
    using System;

    /// <summary>
    /// Represents a single message entry within a private chat rehydration operation, including its content,
    /// sender, and creation date.
    /// </summary>
    /// <remarks>Instances of this class are used to encapsulate individual messages when rebuilding or restoring private
    /// chat sessions. Each entry can include the message body, the sender's email, and optionally the date the message
    /// was created.</remarks>
    public class InternalPrivateChatRehydrationMessageEntry : InternalBase
    {
        /// <summary>
        /// Defaults to the shared epoch value; the parent Save always overwrites it with the source
        /// message date.
        /// </summary>
        private DateTimeOffset? _messageCreationDate = DateTimeUtility.EpochTime;

        private string _body = string.Empty;

        private string _emailFrom = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalPrivateChatRehydrationMessageEntry"/> class.
        /// </summary>
        /// <param name="configuration">Class providing harding database connection, type of persistence, etc.</param>
        /// <param name="userId">User ID corresponding to the data directory of the user.</param>
        public InternalPrivateChatRehydrationMessageEntry(Configuration configuration, string userId)
            : base(configuration, userId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalPrivateChatRehydrationMessageEntry"/> class.
        /// </summary>
        public InternalPrivateChatRehydrationMessageEntry()
        {
        }

        /// <summary>
        /// Gets or sets the nullable date and time offset of the message creation.
        /// </summary>
        public DateTimeOffset? MessageCreationDate
        {
            get { return _messageCreationDate; }
            set { _messageCreationDate = value; }
        }

        /// <summary>
        /// Gets or sets the body content of the message as a string.
        /// </summary>
        [LongTextAttribute(true)]
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }

        /// <summary>
        /// Gets or sets the email address of the message sender.
        /// </summary>
        public string EmailFrom
        {
            get { return _emailFrom; }
            set { _emailFrom = value; }
        }
    }
}
