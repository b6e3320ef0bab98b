/*
 * Data shapes for a paged JSON list of chat or channel messages, read and written with
 * System.Text.Json. The outer type holds one page: the messages from "value" and the
 * "@odata.nextLink" URL for the next page. A caller follows that link until it comes back null.
 * The nested classes mirror the message payload: sender, body, attachments, mentions, reactions,
 * and users or applications. Nested HostedContent hides the namespace-level type of the same name
 * inside this class. No collection has an initializer, so every list stays null when its key is
 * absent from the JSON.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    /// <summary>
    /// No member is initialized, so a page that has neither key deserializes with both properties
    /// null.
    /// </summary>
    public class ChannelMessage
    {
        /// <summary>
        /// Backs OdataNextLink and holds the continuation URL exactly as received.
        /// </summary>
        private string odaataNextLink;
        private List<Message> messages;

        public ChannelMessage()
        {
        }

        /// <summary>
        /// The OData paging link. It is null on the last page, which is how a caller knows to stop
        /// requesting further pages.
        /// </summary>
        [JsonPropertyName("@odata.nextLink")]
        public string OdataNextLink
        {
            get
            {
                return odaataNextLink;
            }
            set
            {
                odaataNextLink = value;
            }
        }

        /// <summary>
        /// OData wraps collection results in a "value" array, so this maps that array onto
        /// Messages.
        /// </summary>
        [JsonPropertyName("value")]
        public List<Message> Messages
        {
            get
            {
                return messages;
            }
            set
            {
                messages = value;
            }
        }

        /// <summary>
        /// Describes an application that acted as a sender.
        /// </summary>
        public class Application
        {
            /// <summary>
            /// Typed as object, so System.Text.Json puts any non-null JSON value here as a
            /// JsonElement. Callers must check its ValueKind rather than cast it to string.
            /// </summary>
            private object id;
            private string displayName;
            /// <summary>
            /// Read verbatim from "applicationIdentityType". No enum mapping is applied, so any
            /// string the payload carries is kept.
            /// </summary>
            private string applicationIdentityType;

            public Application()
            {
            }

            [JsonPropertyName("id")]
            public object Id
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            [JsonPropertyName("displayName")]
            public string DisplayName
            {
                get
                {
                    return displayName;
                }
                set
                {
                    displayName = value;
                }
            }

            [JsonPropertyName("applicationIdentityType")]
            public string ApplicationIdentityType
            {
                get
                {
                    return applicationIdentityType;
                }
                set
                {
                    applicationIdentityType = value;
                }
            }
        }

        /// <summary>
        /// One attachment entry of a message. Every field is a raw string from JSON, and none is
        /// checked or resolved.
        /// </summary>
        public class Attachment
        {
            private string id;
            private string contentType;
            private string contentUrl;
            /// <summary>
            /// Holds the "content" string as received. The shown code never parses or decodes it.
            /// </summary>
            private string content;
            private string name;
            /// <summary>
            /// A null thumbnail URL simply means the key was absent or null in the payload.
            /// </summary>
            private string thumbnailUrl;

            public Attachment()
            {
            }

            [JsonPropertyName("id")]
            public string Id
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            // Mimetype
            [JsonPropertyName("contentType")]
            public string ContentType
            {
                get
                {
                    return contentType;
                }
                set
                {
                    contentType = value;
                }
            }

            // Remote path to the file
            [JsonPropertyName("contentUrl")]
            public string ContentUrl
            {
                get
                {
                    return contentUrl;
                }
                set
                {
                    contentUrl = value;
                }
            }

            [JsonPropertyName("content")]
            public string Content
            {
                get
                {
                    return content;
                }
                set
                {
                    content = value;
                }
            }

            [JsonPropertyName("name")]
            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                }
            }

            [JsonPropertyName("thumbnailUrl")]
            public string ThumbnailUrl
            {
                get
                {
                    return thumbnailUrl;
                }
                set
                {
                    thumbnailUrl = value;
                }
            }
        }

        /// <summary>
        /// The message body. ContentType says how Content is formatted, so a consumer should check
        /// it before treating Content as HTML or plain text.
        /// </summary>
        public class Body
        {
            private string contentType;
            private string content;

            public Body()
            {
            }

            [JsonPropertyName("contentType")]
            public string ContentType
            {
                get
                {
                    return contentType;
                }
                set
                {
                    contentType = value;
                }
            }

            [JsonPropertyName("content")]
            public string Content
            {
                get
                {
                    return content;
                }
                set
                {
                    content = value;
                }
            }
        }

        /// <summary>
        /// The sender of a message. Only Application and User have concrete types; device and
        /// conversation are kept as raw JSON.
        /// </summary>
        public class From
        {
            private Application application;
            /// <summary>
            /// Device and conversation are object-typed, so a non-null value arrives as a
            /// JsonElement and is not interpreted.
            /// </summary>
            private object device;
            private object conversation;
            /// <summary>
            /// User is the nested User class, so its id, display name and identity type are bound
            /// through that class's property names.
            /// </summary>
            private User user;

            public From()
            {
            }

            [JsonPropertyName("application")]
            public Application Application
            {
                get
                {
                    return application;
                }
                set
                {
                    application = value;
                }
            }

            [JsonPropertyName("device")]
            public object Device
            {
                get
                {
                    return device;
                }
                set
                {
                    device = value;
                }
            }

            [JsonPropertyName("conversation")]
            public object Conversation
            {
                get
                {
                    return conversation;
                }
                set
                {
                    conversation = value;
                }
            }

            [JsonPropertyName("user")]
            public User User
            {
                get
                {
                    return user;
                }
                set
                {
                    user = value;
                }
            }
        }

        /// <summary>
        /// Because this class is nested, the name HostedContent used inside Message resolves here
        /// and not to the namespace-level HostedContent. Moving either type changes which one
        /// binds.
        /// </summary>
        public class HostedContent
        {
            /// <summary>
            /// Starts as an empty dictionary. It has no JsonExtensionData attribute, so unknown
            /// JSON keys are not gathered here; it is handled only as an ordinary property named
            /// AdditionalData.
            /// </summary>
            private Dictionary<string, object> additionalData = new Dictionary<string, object>();
            /// <summary>
            /// System.Text.Json reads and writes byte[] as a Base64 string. For example, the bytes
            /// 1, 2, 3 travel as "AQID". The field stays null until it is assigned.
            /// </summary>
            private byte[] contentBytes;
            private string contentType;

            public HostedContent()
            {
            }

            public Dictionary<string, object> AdditionalData
            {
                get
                {
                    return additionalData;
                }
                set
                {
                    additionalData = value;
                }
            }

            [JsonPropertyName("contentBytes")]
            public byte[] ContentBytes
            {
                get
                {
                    return contentBytes;
                }
                set
                {
                    contentBytes = value;
                }
            }

            [JsonPropertyName("contentType")]
            public string ContentType
            {
                get
                {
                    return contentType;
                }
                set
                {
                    contentType = value;
                }
            }
        }

        /// <summary>
        /// One mention inside a message body. MentionText is the visible text, and Mentioned says
        /// who or what was mentioned.
        /// </summary>
        public class Mention
        {
            /// <summary>
            /// Nullable, so a missing or null "id" leaves it null. Under default serializer
            /// options, a quoted number such as "0" makes deserialization throw JsonException.
            /// </summary>
            private int? id;
            private string mentionText;
            private Mentioned mentioned;

            public Mention()
            {
            }

            [JsonPropertyName("id")]
            public int? Id
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            [JsonPropertyName("mentionText")]
            public string MentionText
            {
                get
                {
                    return mentionText;
                }
                set
                {
                    mentionText = value;
                }
            }

            [JsonPropertyName("mentioned")]
            public Mentioned Mentioned
            {
                get
                {
                    return mentioned;
                }
                set
                {
                    mentioned = value;
                }
            }
        }

        /// <summary>
        /// Has the same shape as From, except that Application is a raw object here rather than the
        /// Application class. A mentioned application's details therefore come through only as a
        /// JsonElement.
        /// </summary>
        public class Mentioned
        {
            private object application;
            private object device;
            private object conversation;
            private User user;

            public Mentioned()
            {
            }

            [JsonPropertyName("application")]
            public object Application
            {
                get
                {
                    return application;
                }
                set
                {
                    application = value;
                }
            }

            [JsonPropertyName("device")]
            public object Device
            {
                get
                {
                    return device;
                }
                set
                {
                    device = value;
                }
            }

            [JsonPropertyName("conversation")]
            public object Conversation
            {
                get
                {
                    return conversation;
                }
                set
                {
                    conversation = value;
                }
            }

            [JsonPropertyName("user")]
            public User User
            {
                get
                {
                    return user;
                }
                set
                {
                    user = value;
                }
            }
        }

        /// <summary>
        /// One chat or channel message. Replies can nest recursively through ReplyMessages.
        /// </summary>
        public class Message
        {
            private string id;
            private string chatId;
            private string replyToId;
            private string etag;
            private string messageType;
            /// <summary>
            /// The three timestamps are nullable, so a missing or null key leaves them null.
            /// DeletedDateTime is null for a message that has not been deleted.
            /// </summary>
            private DateTimeOffset? createdDateTime;
            private DateTimeOffset? lastModifiedDateTime;
            private DateTimeOffset? deletedDateTime;
            private string subject;
            /// <summary>
            /// Summary and PolicyViolation are object-typed and arrive as JsonElement when present.
            /// Nothing in these types reads their structure.
            /// </summary>
            private object summary;
            private string importance;
            private string locale;
            private object policyViolation;
            private From from;
            private Body body;
            /// <summary>
            /// These lists start null and stay null when the key is missing, so consumers must
            /// check for null before iterating.
            /// </summary>
            private List<Attachment> attachments;
            private List<HostedContent> hostedContents;
            private List<Mention> mentions;
            private List<Reaction> reactions;
            private List<Message> replyMessages;
            private List<string> toAddresses;

            public Message()
            {
            }

            [JsonPropertyName("id")]
            public string Id
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            [JsonPropertyName("chatId")]
            public string ChatId
            {
                get
                {
                    return chatId;
                }
                set
                {
                    chatId = value;
                }
            }

            [JsonPropertyName("replyToId")]
            public string ReplyToId
            {
                get
                {
                    return replyToId;
                }
                set
                {
                    replyToId = value;
                }
            }

            [JsonPropertyName("etag")]
            public string Etag
            {
                get
                {
                    return etag;
                }
                set
                {
                    etag = value;
                }
            }

            [JsonPropertyName("messageType")]
            public string MessageType
            {
                get
                {
                    return messageType;
                }
                set
                {
                    messageType = value;
                }
            }

            [JsonPropertyName("createdDateTime")]
            public DateTimeOffset? CreatedDateTime
            {
                get
                {
                    return createdDateTime;
                }
                set
                {
                    createdDateTime = value;
                }
            }

            [JsonPropertyName("lastModifiedDateTime")]
            public DateTimeOffset? LastModifiedDateTime
            {
                get
                {
                    return lastModifiedDateTime;
                }
                set
                {
                    lastModifiedDateTime = value;
                }
            }

            [JsonPropertyName("deletedDateTime")]
            public DateTimeOffset? DeletedDateTime
            {
                get
                {
                    return deletedDateTime;
                }
                set
                {
                    deletedDateTime = value;
                }
            }

            [JsonPropertyName("subject")]
            public string Subject
            {
                get
                {
                    return subject;
                }
                set
                {
                    subject = value;
                }
            }

            [JsonPropertyName("summary")]
            public object Summary
            {
                get
                {
                    return summary;
                }
                set
                {
                    summary = value;
                }
            }

            [JsonPropertyName("importance")]
            public string Importance
            {
                get
                {
                    return importance;
                }
                set
                {
                    importance = value;
                }
            }

            [JsonPropertyName("locale")]
            public string Locale
            {
                get
                {
                    return locale;
                }
                set
                {
                    locale = value;
                }
            }

            [JsonPropertyName("policyViolation")]
            public object PolicyViolation
            {
                get
                {
                    return policyViolation;
                }
                set
                {
                    policyViolation = value;
                }
            }

            [JsonPropertyName("from")]
            public From From
            {
                get
                {
                    return from;
                }
                set
                {
                    from = value;
                }
            }

            [JsonPropertyName("body")]
            public Body Body
            {
                get
                {
                    return body;
                }
                set
                {
                    body = value;
                }
            }

            [JsonPropertyName("attachments")]
            public List<Attachment> Attachments
            {
                get
                {
                    return attachments;
                }
                set
                {
                    attachments = value;
                }
            }

            /// <summary>
            /// Has no JsonPropertyName, so the serializer uses the name HostedContents under
            /// whatever naming policy the options set. Under default options, a camelCase
            /// "hostedContents" key does not bind.
            /// </summary>
            public List<HostedContent> HostedContents
            {
                get
                {
                    return hostedContents;
                }
                set
                {
                    hostedContents = value;
                }
            }

            [JsonPropertyName("mentions")]
            public List<Mention> Mentions
            {
                get
                {
                    return mentions;
                }
                set
                {
                    mentions = value;
                }
            }

            [JsonPropertyName("reactions")]
            public List<Reaction> Reactions
            {
                get
                {
                    return reactions;
                }
                set
                {
                    reactions = value;
                }
            }

            /// <summary>
            /// Has no JsonPropertyName either, so it is bound, if at all, under the name
            /// ReplyMessages. It can also be filled by code after deserializing, to nest replies
            /// under their parent message.
            /// </summary>
            public List<Message> ReplyMessages
            {
                get
                {
                    return replyMessages;
                }
                set
                {
                    replyMessages = value;
                }
            }

            /// <summary>
            /// A plain list of address strings with no JSON name mapping. It stays null unless the
            /// payload has a matching key or a caller assigns it.
            /// </summary>
            public List<string> ToAddresses
            {
                get
                {
                    return toAddresses;
                }
                set
                {
                    toAddresses = value;
                }
            }
        }

        /// <summary>
        /// One reaction on a message: its type string, when it was made, and the user who reacted.
        /// </summary>
        public class Reaction
        {
            private string reactionType;
            private DateTimeOffset? createdDateTime;
            private User user;

            public Reaction()
            {
            }

            [JsonPropertyName("reactionType")]
            public string ReactionType
            {
                get
                {
                    return reactionType;
                }
                set
                {
                    reactionType = value;
                }
            }

            [JsonPropertyName("createdDateTime")]
            public DateTimeOffset? CreatedDateTime
            {
                get
                {
                    return createdDateTime;
                }
                set
                {
                    createdDateTime = value;
                }
            }

            [JsonPropertyName("user")]
            public User User
            {
                get
                {
                    return user;
                }
                set
                {
                    user = value;
                }
            }
        }

        /// <summary>
        /// A user as it appears in the sender, mention and reaction payloads. All three fields are
        /// raw strings.
        /// </summary>
        public class User
        {
            private string id;
            private string displayName;
            private string userIdentityType;

            public User()
            {
            }

            [JsonPropertyName("id")]
            public string Id
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            [JsonPropertyName("displayName")]
            public string DisplayName
            {
                get
                {
                    return displayName;
                }
                set
                {
                    displayName = value;
                }
            }

            [JsonPropertyName("userIdentityType")]
            public string UserIdentityType
            {
                get
                {
                    return userIdentityType;
                }
                set
                {
                    userIdentityType = value;
                }
            }
        }
    }
}
