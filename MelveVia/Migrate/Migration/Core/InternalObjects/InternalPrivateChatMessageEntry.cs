namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    using System;

    /// <summary>
    /// Represents a private chat message entry for internal use, including sender information, message body, and
    /// creation date.
    /// </summary>
    /// <remarks>This class is typically used to model individual messages within a private chat session for
    /// internal processing or storage. It does not enforce any validation on content or state.</remarks>
    public class InternalPrivateChatMessageEntry
    {
        /// <summary>
        /// Every field stays null until set, because this class gives no defaults, unlike the
        /// stored entry class.
        /// </summary>
        private string _fromUserDisplayName;

        private string _fromUserEmail;

        private string _body;

        /// <summary>
        /// Null means the creation time is unknown; nothing here sets a fallback date.
        /// </summary>
        private DateTimeOffset? _createdDateTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalPrivateChatMessageEntry"/> class.
        /// </summary>
        public InternalPrivateChatMessageEntry()
        {
        }

        /// <summary>
        /// Gets or sets the display name of the user who sent the message.
        /// </summary>
        public string FromUserDisplayName
        {
            get { return _fromUserDisplayName; }
            set { _fromUserDisplayName = value; }
        }

        /// <summary>
        /// Gets or sets the email address of the user who sent the message.
        /// </summary>
        public string FromUserEmail
        {
            get { return _fromUserEmail; }
            set { _fromUserEmail = value; }
        }

        /// <summary>
        /// Gets or sets the message body content.
        /// </summary>
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }

        /// <summary>
        /// Gets or sets the date and time when the chat message was created.
        /// </summary>
        public DateTimeOffset? CreatedDateTime
        {
            get { return _createdDateTime; }
            set { _createdDateTime = value; }
        }
    }
}
