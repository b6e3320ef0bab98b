using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Groups.Office365Group;

namespace MelveVia.Migrate.Migration.Core
{
    using Newtonsoft.Json;

    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The chat message DataObject.
    /// </summary>
    public class InternalChatMessage : InternalBase
    {
        #region Fields

        /// <summary>
        /// The identifier.
        /// </summary>
        private string identifier;

        /// <summary>
        /// Unlike the other lists in this class, hostedContents has no initializer and stays null
        /// until set. ToString then writes HostedContents as null rather than as an empty array.
        /// HostedContent here is the Migration.Core type, whose ContentBytes default to an empty
        /// array.
        /// </summary>
        private List<HostedContent> hostedContents;

        /// <summary>
        /// The channel identifier.
        /// </summary>
        private string channelId = string.Empty;

        /// <summary>
        /// The body.
        /// </summary>
        private string body = string.Empty;

        /// <summary>
        /// The subject.
        /// </summary>
        private string subject = string.Empty;

        /// <summary>
        /// The replyTo Identifier.
        /// </summary>
        private string replyToId = string.Empty;

        /// <summary>
        /// The conversation Identifier.
        /// </summary>
        private string conversationId = string.Empty;

        /// <summary>
        /// The from User email.
        /// </summary>
        private string fromUserEmail = string.Empty;

        /// <summary>
        /// The from User Display Name.
        /// </summary>
        private string fromUserDisplayName = string.Empty;

        /// <summary>
        /// The attachments.
        /// </summary>
        private List<ChatAttachment> attachments = new List<ChatAttachment>();

        /// <summary>
        /// The reactions.
        /// </summary>
        private List<ChannelMessage.Reaction> reactions = new List<ChannelMessage.Reaction>();

        /// <summary>
        /// The mentions.
        /// </summary>
        private List<ChannelMessage.Mention> mentions = new List<ChannelMessage.Mention>();

        /// <summary>
        /// The last modified
        /// </summary>
        private DateTime lastModified = DateTimeUtility.EpochTime;

        /// <summary>
        /// The value starts at DateTimeUtility.EpochTime rather than null. It is null only when a
        /// caller sets it to null, so an unset value cannot be told apart from the epoch by a null
        /// check.
        /// </summary>
        private DateTimeOffset? createdDateTime = DateTimeUtility.EpochTime;

        /// <summary>
        /// blobLocation of the message than can be retrieved
        /// </summary>
        private List<StorageLocation> messageLocation = new List<StorageLocation>();
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:InternalChatMessage" /> class.
        /// </summary>
        public InternalChatMessage(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:InternalChatMessage" /> class.
        /// </summary>
        public InternalChatMessage()
        {
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the channel identifier.
        /// </summary>
        public string ChannelId
        {
            // The setters in this class accept null. The string.Empty and empty-list defaults
            // therefore hold only until a caller assigns something else.
            get => this.channelId;
            set => this.channelId = value;
        }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>The body.</value>
        [LongText(true)]
        public string Body
        {
            get => this.body;
            set => this.body = value;
        }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>The subject.</value>
        public string Subject
        {
            get => this.subject;
            set => this.subject = value;
        }

        /// <summary>
        /// Gets or sets the replyTo Identifier.
        /// </summary>
        /// <value>The replyTo Identifier.</value>
        public string ReplyToId
        {
            get => this.replyToId;
            set => this.replyToId = value;
        }

        /// <summary>
        /// Gets or sets the conversation Identifier.
        /// </summary>
        /// <value>The conversation Identifier.</value>
        public string ConversationId
        {
            get => this.conversationId;
            set => this.conversationId = value;
        }

        /// <summary>
        /// Gets or sets the from User email.
        /// </summary>
        /// <value>The from User email.</value>
        public string FromUserEmail
        {
            get => this.fromUserEmail;
            set => this.fromUserEmail = value;
        }

        private string fromUserImportAddress;

        /// <summary>
        /// Gets or sets the import address of the user the message is stored for, which
        /// Office365ConversationBuilder selects a channel's messages by. Until set it reads as the
        /// record's UserId, the user the message was created for, and is stored as such.
        /// </summary>
        public string FromUserImportAddress
        {
            get => this.fromUserImportAddress ?? this.UserId;
            set => this.fromUserImportAddress = value;
        }

        /// <summary>
        /// Gets or sets the from User Display Name.
        /// </summary>
        /// <value>The from User Display Name.</value>
        public string FromUserDisplayName
        {
            get => this.fromUserDisplayName;
            set => this.fromUserDisplayName = value;
        }

        /// <summary>
        /// Gets or sets the attachments.
        /// </summary>
        /// <value>The attachments.</value>
        public List<ChatAttachment> Attachments
        {
            // The getter returns the stored list itself, not a copy. Adding to Attachments changes
            // this message directly.
            get => this.attachments;
            set => this.attachments = value;
        }

        /// <summary>
        /// Gets or sets the reactions.
        /// </summary>
        /// <value>The reactions.</value>
        public List<ChannelMessage.Reaction> Reactions
        {
            get => this.reactions;
            set => this.reactions = value;
        }

        /// <summary>
        /// Gets or sets the mentions.
        /// </summary>
        /// <value>The mentions.</value>
        public List<ChannelMessage.Mention> Mentions
        {
            get => this.mentions;
            set => this.mentions = value;
        }

        /// <summary>
        /// Gets or sets the last modified.
        /// </summary>
        /// <value>The last modified.</value>
        public DateTime LastModified
        {
            // LastModified is a plain DateTime and defaults to DateTimeUtility.EpochTime, while
            // CreatedDateTime is a DateTimeOffset. Compare the two only after bringing them to a
            // common offset.
            get => this.lastModified;
            set => this.lastModified = value;
        }

        /// <summary>
        /// Gets or sets the created date time.
        /// </summary>
        public DateTimeOffset? CreatedDateTime
        {
            get => this.createdDateTime;
            set => this.createdDateTime = value;
        }

        /// <summary>
        /// Message Location.
        /// </summary>
        public List<StorageLocation> MessageLocation
        {
            // MessageLocation starts as an empty list, so "not yet stored anywhere" means an empty
            // list rather than null.
            get => this.messageLocation;
            set => this.messageLocation = value;
        }
        #endregion

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        /// <returns></returns>
        [PrimaryKey(true, false, false)]
        public override string Id
        {
            // Id is the primary key through the PrimaryKey attribute. The backing field has no
            // default, so Id is null until a caller sets it.
            get => this.identifier;
            set => this.identifier = value;
        }

        /// <summary>
        /// Gets or sets the hosted contents.
        /// </summary>
        /// <value>The hosted contents.</value>
        public List<HostedContent> HostedContents
        {
            get => this.hostedContents;
            set => this.hostedContents = value;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // ToString serializes every public property, including those inherited from
            // InternalBase, the full Body and all hosted content bytes. For a message with large
            // embedded content, the string can be very large.
            return JsonConvert.SerializeObject(this);
        }
    }
}
