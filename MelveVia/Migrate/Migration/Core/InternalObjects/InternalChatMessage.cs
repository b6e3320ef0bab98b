namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Chat Messages get strored inside Channels. They sometimes have answers
    /// </summary>
    public class InternalChatMessage : InternalBase
    {
        /// <summary>
        /// Stays null until set; it is the primary key used when the record is saved.
        /// </summary>
        private string _id;

        private string _channelId = string.Empty;

        private string _body = string.Empty;

        private string _subject = string.Empty;

        private string _replyToId = string.Empty;

        private string _conversationId = string.Empty;

        private string _fromUserEmail = string.Empty;

        private string _fromUserDisplayName = string.Empty;

        /// <summary>
        /// The collections start empty rather than null, so callers can add to them without a null
        /// check unless a setter replaces them with null.
        /// </summary>
        private List<ChatAttachment> _attachments = new List<ChatAttachment>();

        private List<ChannelMessage.Reaction> _reactions = new List<ChannelMessage.Reaction>();

        private List<ChannelMessage.Mention> _mentions = new List<ChannelMessage.Mention>();

        /// <summary>
        /// Defaults to the shared epoch value, so a message whose date was never set can be told
        /// apart from one with a real date.
        /// </summary>
        private DateTime _lastModified = Common.DateTimeUtility.EpochTime;

        private DateTimeOffset? _createdDateTime = Common.DateTimeUtility.EpochTime;

        /// <summary>
        /// Unlike the other collections this one has no initial list and stays null until assigned.
        /// </summary>
        private List<HostedContent> _hostedContents;

        private List<Common.StorageLocation> _messageLocation = new List<Common.StorageLocation>();

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalChatMessage"/> class.
        /// </summary>
        /// <param name="configuration">Class providing harding database connection, type of persistence, etc.</param>
        /// <param name="userId">User ID corresponding to the data directory of the user.</param>
        public InternalChatMessage(Configuration configuration, string userId)
            : base(configuration, userId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalChatMessage"/> class.
        /// </summary>
        public InternalChatMessage()
        {
        }

        /// <summary>
        /// Gets or sets the channel id of the message.
        /// </summary>
        public string ChannelId
        {
            get { return _channelId; }
            set { _channelId = value; }
        }

        /// <summary>
        /// Gets or sets the Body of the message.
        /// </summary>
        [Common.LongTextAttribute(true)]
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }

        /// <summary>
        /// Gets or sets the Subject of the message.
        /// </summary>
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        /// <summary>
        /// Gets or sets the Id of the message if it is a reply to a message.
        /// </summary>
        public string ReplyToId
        {
            get { return _replyToId; }
            set { _replyToId = value; }
        }

        /// <summary>
        /// Gets or sets the ConversationId of the message.
        /// </summary>
        public string ConversationId
        {
            get { return _conversationId; }
            set { _conversationId = value; }
        }

        /// <summary>
        /// Gets or sets the Email of the user who sent the message.
        /// </summary>
        public string FromUserEmail
        {
            get { return _fromUserEmail; }
            set { _fromUserEmail = value; }
        }

        /// <summary>
        /// Gets or sets the Display Name of the user who sent the message.
        /// </summary>
        public string FromUserDisplayName
        {
            get { return _fromUserDisplayName; }
            set { _fromUserDisplayName = value; }
        }

        /// <summary>
        /// Gets or sets the Attachments of the message.
        /// </summary>
        public List<ChatAttachment> Attachments
        {
            get { return _attachments; }
            set { _attachments = value; }
        }

        /// <summary>
        /// Gets or sets the reactions for the message.
        /// </summary>
        public List<ChannelMessage.Reaction> Reactions
        {
            get { return _reactions; }
            set { _reactions = value; }
        }

        /// <summary>
        /// Gets or sets the mentions for the message.
        /// </summary>
        public List<ChannelMessage.Mention> Mentions
        {
            get { return _mentions; }
            set { _mentions = value; }
        }

        /// <summary>
        /// Gets or sets the LastModified Date of the message.
        /// </summary>
        public DateTime LastModified
        {
            get { return _lastModified; }
            set { _lastModified = value; }
        }

        /// <summary>
        /// Gets or sets the CreatedDateTime of the message.
        /// </summary>
        public DateTimeOffset? CreatedDateTime
        {
            get { return _createdDateTime; }
            set { _createdDateTime = value; }
        }

        /// <summary>
        /// Gets or sets the list of storage locations associated with the message.
        /// </summary>
        public List<Common.StorageLocation> MessageLocation
        {
            get { return _messageLocation; }
            set { _messageLocation = value; }
        }

        /// <inheritdoc />
        [Common.PrimaryKeyAttribute(true, false, false)]
        public override string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets or sets a list of hosted contents within the message.
        /// </summary>
        /// <remarks>This property holds the hosted content associated with the message. Use this to
        /// retrieve or manage media or files embedded in the message payload.</remarks>
        public List<HostedContent> HostedContents
        {
            get { return _hostedContents; }
            set { _hostedContents = value; }
        }

        /// <summary>
        /// Serializes the InternalChatMessage
        /// </summary>
        /// <returns>The serialized InternalChatMessge Instance.</returns>
        public override string ToString()
        {
            // Serializes every public property, including the full body, attachments and hosted
            // contents, so the output can be large.
            return JsonConvert.SerializeObject(this);
        }
    }
}
