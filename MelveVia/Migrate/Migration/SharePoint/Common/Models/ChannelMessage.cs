/*
 * Models a page of messages as returned in Graph JSON, bound with System.Text.Json attributes.
 * OdataNextLink and Messages carry the page-level fields, and the nested types describe one
 * message with its sender, body, attachments, hosted content, mentions and reactions. A few
 * properties have no JSON name and carry data beyond the mapped JSON, such as replies and
 * addresses.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common.Models
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    public class ChannelMessage
    {
        /// <summary>
        /// Holds the OData next-page link. It is null on the last page or when the response has no
        /// such property.
        /// </summary>
        [JsonPropertyName("@odata.nextLink")]
        public string OdataNextLink { get; set; }

        [JsonPropertyName("value")]
        public List<Message> Messages { get; set; }

        public class Application
        {
            /// <summary>
            /// Typed as object, so System.Text.Json binds the value as a JsonElement rather than as
            /// a string or number.
            /// </summary>
            [JsonPropertyName("id")]
            public object Id { get; set; }

            [JsonPropertyName("displayName")]
            public string DisplayName { get; set; }

            [JsonPropertyName("applicationIdentityType")]
            public string ApplicationIdentityType { get; set; }
        }

        public class Attachment
        {
            [JsonPropertyName("id")]
            public string Id { get; set; }

            [JsonPropertyName("contentType")]
            public string ContentType { get; set; }

            [JsonPropertyName("contentUrl")]
            public string ContentUrl { get; set; }

            [JsonPropertyName("content")]
            public string Content { get; set; }

            [JsonPropertyName("name")]
            public string Name { get; set; }

            [JsonPropertyName("thumbnailUrl")]
            public string ThumbnailUrl { get; set; }
        }

        public class Body
        {
            [JsonPropertyName("contentType")]
            public string ContentType { get; set; }

            [JsonPropertyName("content")]
            public string Content { get; set; }
        }

        public class From
        {
            [JsonPropertyName("application")]
            public Application Application { get; set; }

            [JsonPropertyName("device")]
            public object Device { get; set; }

            [JsonPropertyName("conversation")]
            public object Conversation { get; set; }

            [JsonPropertyName("user")]
            public User User { get; set; }
        }

        public class HostedContent
        {

            /// <summary>
            /// Starts as an empty dictionary, so it is not null on a new instance. It has no
            /// JsonExtensionData attribute, so unknown JSON properties are not collected into it.
            /// </summary>
            public Dictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();

            /// <summary>
            /// System.Text.Json reads a byte array from a Base64-encoded JSON string.
            /// </summary>
            [JsonPropertyName("contentBytes")]
            public byte[] ContentBytes { get; set; }

            [JsonPropertyName("contentType")]
            public string ContentType { get; set; }
        }

        public class Mention
        {
            /// <summary>
            /// Expects a JSON number, or null, unless the serializer's number handling also accepts
            /// quoted numbers.
            /// </summary>
            [JsonPropertyName("id")]
            public int? Id { get; set; }

            [JsonPropertyName("mentionText")]
            public string MentionText { get; set; }

            [JsonPropertyName("mentioned")]
            public Mentioned Mentioned { get; set; }
        }

        /// <summary>
        /// Has the same shape as From, except that Application is a plain object here rather than
        /// the Application class.
        /// </summary>
        public class Mentioned
        {
            [JsonPropertyName("application")]
            public object Application { get; set; }

            [JsonPropertyName("device")]
            public object Device { get; set; }

            [JsonPropertyName("conversation")]
            public object Conversation { get; set; }

            [JsonPropertyName("user")]
            public User User { get; set; }
        }

        public class Message
        {
            [JsonPropertyName("id")]
            public string Id { get; set; }

            [JsonPropertyName("chatId")]
            public string ChatId { get; set; }

            [JsonPropertyName("replyToId")]
            public string ReplyToId { get; set; }

            [JsonPropertyName("etag")]
            public string Etag { get; set; }

            [JsonPropertyName("messageType")]
            public string MessageType { get; set; }

            /// <summary>
            /// The timestamps are nullable, so a missing or null JSON value leaves them null
            /// instead of failing or defaulting to MinValue.
            /// </summary>
            [JsonPropertyName("createdDateTime")]
            public DateTimeOffset? CreatedDateTime { get; set; }

            [JsonPropertyName("lastModifiedDateTime")]
            public DateTimeOffset? LastModifiedDateTime { get; set; }

            [JsonPropertyName("deletedDateTime")]
            public DateTimeOffset? DeletedDateTime { get; set; }

            [JsonPropertyName("subject")]
            public string Subject { get; set; }

            [JsonPropertyName("summary")]
            public object Summary { get; set; }

            [JsonPropertyName("importance")]
            public string Importance { get; set; }

            [JsonPropertyName("locale")]
            public string Locale { get; set; }

            [JsonPropertyName("policyViolation")]
            public object PolicyViolation { get; set; }

            [JsonPropertyName("from")]
            public From From { get; set; }

            [JsonPropertyName("body")]
            public Body Body { get; set; }

            [JsonPropertyName("attachments")]
            public List<Attachment> Attachments { get; set; }

            /// <summary>
            /// Has no JsonPropertyName, so System.Text.Json matches it by its C# name, subject to
            /// whatever naming policy and case handling the serializer options set.
            /// </summary>
            public List<HostedContent> HostedContents { get; set; }

            [JsonPropertyName("mentions")]
            public List<Mention> Mentions { get; set; }

            [JsonPropertyName("reactions")]
            public List<Reaction> Reactions { get; set; }


            /// <summary>
            /// Holds nested Message instances of this same type, so replies form a tree. Like
            /// HostedContents and ToAddresses, it has no JSON name mapping.
            /// </summary>
            public List<Message> ReplyMessages {get;set;}

            public List<string> ToAddresses { get; set; }
        }

        public class Reaction
        {
            [JsonPropertyName("reactionType")]
            public string ReactionType { get; set; }

            [JsonPropertyName("createdDateTime")]
            public DateTimeOffset? CreatedDateTime { get; set; }

            [JsonPropertyName("user")]
            public User User { get; set; }
        }

        public class User
        {
            [JsonPropertyName("id")]
            public string Id { get; set; }

            [JsonPropertyName("displayName")]
            public string DisplayName { get; set; }

            [JsonPropertyName("userIdentityType")]
            public string UserIdentityType { get; set; }
        }
    }
}
