using MelveVia.Migrate.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    public class InternalSpaceMessage : InternalBase
    {
        /// <summary>
        /// The parameterless constructor leaves configuration and database access unset. It suits
        /// deserialization, not saving.
        /// </summary>
        public InternalSpaceMessage()
        {
        }
        public InternalSpaceMessage(Configuration configuration, string userId, IDbAccess dbAccess = null) : base(configuration, userId, dbAccess)
        {
        }

        /// <summary>
        /// Primary key of the stored message.
        /// </summary>
        [PrimaryKey(true)]
        public override string Id { get; set; }

        public string ThreadId { get; set; }

        /// <summary>
        /// Message text can exceed a normal column, so it is stored as long text.
        /// The same applies to FormattedText.
        /// </summary>
        [LongText(true)]
        public string Text { get; set; }

        [LongText(true)]
        public string FormattedText { get; set; }
        public string Sender { get; set; }

        public DateTimeOffset? CreatedDateTime { get; set; }

        public bool IsThreadReply { get; set; }

        /// <summary>
        /// Indexed because messages are looked up by the message they quote.
        /// </summary>
        [CreateIndex(true)]
        public string QuotedMessageId { get; set; }

        public List<InternalSpaceMessageAttachment> Attachments { get; set; }

        public List<InternalSpaceMessageAnnotation> Annotations { get; set; }

        public string GifUri { get; set; }
        /// <summary>
        /// Plain reaction strings, kept next to the structured Reactions list.
        /// </summary>
        public List<string> MessageReactions { get; set; }

        public List<InternalSpaceReaction> Reactions { get; set; }

        /// <summary>
        /// Indexed so that a user's messages can be queried.
        /// </summary>
        [CreateIndex(false)]
        public override string UserId { get; set; }

        public string SourceId { get; set; }
        public bool? IsAnonymous { get; set; }

        public SpaceUserTypeEnum Type { get; set; }
        public DateTime? QuotedMessageLastUpdateTime { get; set; }
    }

    public class InternalSpaceMessageAnnotation
    {
        public InternalSpaceMessageAnnotation()
        {
        }
        /// <summary>
        /// StartIndex and Length locate the annotated span inside Text.
        /// </summary>
        public AnnotationTypeEnum Type { get; set; }

        public int Length { get; set; }

        public int StartIndex { get; set; }

        public string SubType { get; set; }

        public string Uri { get; set; }

        public string Text { get; set; }
    }

    // MessageAttachment => https://developers.google.com/chat/api/reference/rest/v1/dms.messages.attachments#MessageAttachment
    public class InternalSpaceMessageAttachment
    {
        public string ResourceName { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; } // image/png: typically for google drive where as for application/vnd.google-apps.drive-sdk image/png where uploaded to the chat as a file
        public string Name { get; set; }  // This is the internal team bot url to download the file from beta chat => /v1beta1/{file=areas/*/messages/*/attachments/*}
        public SpaceAttachmentTypeEnum Source { get; set; }
    }

    /// Reference implementation for reactions.list.
    public class InternalSpaceReaction
    {
        public InternalSpaceReaction() { }
        public InternalSpaceEmoji Emoji { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The reactor's email is kept so the reaction can be recreated by the matching user in the
        /// target space.
        /// </summary>
        public string Email { get; set; } // email of the user that created the reaction (to be able to map and create the reaction in target space)
    }
}
