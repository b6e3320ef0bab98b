using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.Groups.Office365Group
{
    /// <summary>
    /// Channel Message
    /// </summary>
    public class ChannelMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelMessage" /> class.
        /// </summary>
        public ChannelMessage()
        {
        }

        /// <summary>
        ///  Gets or sets Messages Collections
        /// </summary>
        public List<Message> Messages { get; set; }

        /// <summary>
        /// ApplicationProperties
        /// </summary>
        public class Application
        {
            /// <summary>
            /// Newtonsoft.Json can build this type through its public parameterless constructor.
            /// Application.Id is typed object, so it keeps whatever JSON value arrives, whether a
            /// string, a number or null.
            /// </summary>
            public Application()
            {
            }

            /// <summary>
            /// Gets or sets Id
            /// </summary>
            public object Id { get; set; }

            /// <summary>
            /// Gets or sets DisplayName
            /// </summary>
            public string DisplayName { get; set; }

            /// <summary>
            /// Gets or sets ApplicationIdentityType
            /// </summary>
            public string ApplicationIdentityType { get; set; }
        }

        /// <summary>
        /// Attachment Properties
        /// </summary>
        public class Attachment
        {
            /// <summary>
            /// Attachment has no defaults, so every property stays null when the source JSON omits
            /// it. Readers must null-check Content and ContentUrl before use.
            /// </summary>
            public Attachment()
            {
            }

            /// <summary>
            /// Gets or sets Id
            /// </summary>
            public string Id { get; set; }

            /// <summary>
            /// Gets or sets ContentType
            /// </summary>
            public string ContentType { get; set; }

            /// <summary>
            /// Gets or sets ContentUrl
            /// </summary>
            public string ContentUrl { get; set; }

            /// <summary>
            /// Gets or sets Content
            /// </summary>
            public string Content { get; set; }

            /// <summary>
            /// Gets or sets Name
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets ThumbnailUrl
            /// </summary>
            public string ThumbnailUrl { get; set; }
        }

        /// <summary>
        /// Body Properties
        /// </summary>
        public class Body
        {
            /// <summary>
            /// Body has no defaults, so both ContentType and Content stay null when the source
            /// omits them.
            /// </summary>
            public Body()
            {
            }

            /// <summary>
            /// Gets or sets ContentType
            /// </summary>
            public string ContentType { get; set; }

            /// <summary>
            /// Gets or sets Content
            /// </summary>
            public string Content { get; set; }
        }

        /// <summary>
        /// From Properties
        /// </summary>
        public class From
        {
            /// <summary>
            /// Only Application and User are typed here, and Device and Conversation stay as raw
            /// objects. This differs from Mentioned, where Application is also left as object. Code
            /// that reads a sender should therefore not assume the same shape as a mentioned party.
            /// </summary>
            public From()
            {
            }

            /// <summary>
            /// Gets or sets Application
            /// </summary>
            public Application Application { get; set; }

            /// <summary>
            /// Gets or sets Device
            /// </summary>
            public object Device { get; set; }

            /// <summary>
            /// Gets or sets Conversation
            /// </summary>
            public object Conversation { get; set; }

            /// <summary>
            /// Gets or sets User
            /// </summary>
            public User User { get; set; }
        }

        /// <summary>
        /// HostedContent Properties
        /// </summary>
        public class HostedContent
        {
            /// <summary>
            /// This nested HostedContent is a separate type from the HostedContent in
            /// Migration.Core. Here ContentBytes has no default and is null until set, while the
            /// Core version starts as an empty array. Only AdditionalData is created up front. When
            /// serialized with Newtonsoft.Json, ContentBytes is written as a base64 string, so a
            /// 3-byte array becomes 4 characters.
            /// </summary>
            public HostedContent()
            {
            }

            /// <summary>
            /// Gets or sets AdditionalData
            /// </summary>
            public Dictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();

            /// <summary>
            /// Gets or sets ContentBytes
            /// </summary>
            public byte[] ContentBytes { get; set; }

            /// <summary>
            /// Gets or sets ContentType
            /// </summary>
            public string ContentType { get; set; }
        }

        /// <summary>
        /// Mention Properties
        /// </summary>
        public class Mention
        {
            /// <summary>
            /// Id is a nullable int, so a mention that arrives without an id keeps null rather than
            /// 0. A numeric id therefore cannot be used as a key without checking HasValue first.
            /// </summary>
            public Mention()
            {
            }

            /// <summary>
            /// Gets or sets Id
            /// </summary>
            public int? Id { get; set; }

            /// <summary>
            /// Gets or sets MentionText
            /// </summary>
            public string MentionText { get; set; }

            /// <summary>
            /// Gets or sets Mentioned
            /// </summary>
            public Mentioned Mentioned { get; set; }
        }

        /// <summary>
        /// Mentioned Properties
        /// </summary>
        public class Mentioned
        {
            /// <summary>
            /// Every party slot except User is left as object. A mention of an application or a
            /// device therefore arrives as raw JSON data and is not typed.
            /// </summary>
            public Mentioned()
            {
            }

            /// <summary>
            /// Gets or sets Application
            /// </summary>
            public object Application { get; set; }

            /// <summary>
            /// Gets or sets Device
            /// </summary>
            public object Device { get; set; }

            /// <summary>
            /// Gets or sets Conversation
            /// </summary>
            public object Conversation { get; set; }

            /// <summary>
            /// Gets or sets User
            /// </summary>
            public User User { get; set; }
        }

        /// <summary>
        /// Message Properties
        /// </summary>
        public class Message
        {
            #region Public Properties

            /// <summary>
            /// Gets or sets Id
            /// </summary>
            public string Id { get; set; }

            /// <summary>
            /// Gets or sets ChatId
            /// </summary>
            public string ChatId { get; set; }

            /// <summary>
            /// Gets or sets ReplyToId
            /// </summary>
            public string ReplyToId { get; set; }

            /// <summary>
            /// Gets or sets Etag
            /// </summary>
            public string Etag { get; set; }

            /// <summary>
            /// Gets or sets MessageType
            /// </summary>
            public string MessageType { get; set; }

            /// <summary>
            /// Gets or sets CreatedDateTime
            /// </summary>
            public DateTimeOffset? CreatedDateTime { get; set; }

            /// <summary>
            /// Gets or sets LastModifiedDateTime
            /// </summary>
            public DateTimeOffset? LastModifiedDateTime { get; set; }

            /// <summary>
            /// Gets or sets DeletedDateTime
            /// </summary>
            public DateTimeOffset? DeletedDateTime { get; set; }

            /// <summary>
            /// Gets or sets Subject
            /// </summary>
            public string Subject { get; set; }

            /// <summary>
            /// Gets or sets Summary
            /// </summary>
            public object Summary { get; set; }

            /// <summary>
            /// Gets or sets Importance
            /// </summary>
            public string Importance { get; set; }

            /// <summary>
            /// Gets or sets Locale
            /// </summary>
            public string Locale { get; set; }

            /// <summary>
            /// Gets or sets PolicyViolation
            /// </summary>
            public object PolicyViolation { get; set; }

            /// <summary>
            /// Gets or sets From
            /// </summary>
            public From From { get; set; }

            /// <summary>
            /// Gets or sets Body
            /// </summary>
            public Body Body { get; set; }

            /// <summary>
            /// Gets or sets Attachments
            /// </summary>
            public List<Attachment> Attachments { get; set; }

            /// <summary>
            /// Gets or sets HostedContents
            /// </summary>
            public List<HostedContent> HostedContents { get; set; }

            /// <summary>
            /// Gets or sets Mentions
            /// </summary>
            public List<Mention> Mentions { get; set; }

            /// <summary>
            /// Gets or sets Reactions
            /// </summary>
            public List<Reaction> Reactions { get; set; }

            /// <summary>
            /// Gets or sets ReplyMessages
            /// </summary>
            public List<Message> ReplyMessages { get; set; }

            /// <summary>
            /// Gets or sets ToAddresses
            /// </summary>
            public List<string> ToAddresses { get; set; }

            #endregion Public Properties
        }

        /// <summary>
        /// Reaction Properties
        /// </summary>
        public class Reaction
        {
            /// <summary>
            /// CreatedDateTime is nullable and User has no default. A reaction can therefore arrive
            /// with no time or no user, and callers must allow for both.
            /// </summary>
            public Reaction()
            {
            }

            /// <summary>
            /// Gets or sets ReactionType
            /// </summary>
            public string ReactionType { get; set; }

            /// <summary>
            /// Gets or sets CreatedDateTime
            /// </summary>
            public DateTimeOffset? CreatedDateTime { get; set; }

            /// <summary>
            /// Gets or sets User
            /// </summary>
            public User User { get; set; }
        }

        /// <summary>
        /// User Properties
        /// </summary>
        public class User
        {
            /// <summary>
            /// User is shared by From, Mentioned and Reaction, so any change to it affects all
            /// three places.
            /// </summary>
            public User()
            {
            }

            /// <summary>
            /// Gets or sets Id
            /// </summary>
            public string Id { get; set; }

            /// <summary>
            /// Gets or sets DisplayName
            /// </summary>
            public string DisplayName { get; set; }

            /// <summary>
            /// Gets or sets UserIdentityType
            /// </summary>
            public string UserIdentityType { get; set; }
        }
    }
}
