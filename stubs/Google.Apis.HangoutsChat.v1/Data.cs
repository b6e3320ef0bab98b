// Stands in for the data classes of the Google Chat API client (package Google.Apis.HangoutsChat.v1), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.HangoutsChat.v1.Data;

/// <summary>
/// Plain data classes that Json.NET fills from Chat API JSON and writes back to it; each carries an
/// ETag, implements IDirectResponseSchema and types its nested objects as further classes. The real
/// client names the JSON field of every data property in a JsonProperty attribute, but here only
/// the time fields carry one. The JSON names of the other properties therefore depend on the naming
/// rule of whichever serializer reads them.
/// </summary>
public class Space : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    public virtual string DisplayName { get; set; }

    public virtual string SpaceType { get; set; }

    public virtual string SpaceHistoryState { get; set; }

    public virtual string SpaceThreadingState { get; set; }

    public virtual string PredefinedPermissionSettings { get; set; }

    public virtual bool? ImportMode { get; set; }

    public virtual bool? ExternalUserAllowed { get; set; }

    [Newtonsoft.Json.JsonProperty("createTime")]
    public virtual string CreateTimeRaw { get; set; }

    public virtual SpaceDetails SpaceDetails { get; set; }

    public virtual AccessSettings AccessSettings { get; set; }

    public virtual PermissionSettings PermissionSettings { get; set; }

    public virtual string ETag { get; set; }
}

public class SpaceDetails : IDirectResponseSchema
{
    public virtual string Description { get; set; }

    public virtual string Guidelines { get; set; }

    public virtual string ETag { get; set; }
}

public class AccessSettings : IDirectResponseSchema
{
    public virtual string AccessState { get; set; }

    public virtual string Audience { get; set; }

    public virtual string ETag { get; set; }
}

public class PermissionSettings : IDirectResponseSchema
{
    public virtual PermissionSetting ManageMembersAndGroups { get; set; }

    public virtual PermissionSetting ModifySpaceDetails { get; set; }

    public virtual PermissionSetting ToggleHistory { get; set; }

    public virtual PermissionSetting UseAtMentionAll { get; set; }

    public virtual PermissionSetting ManageApps { get; set; }

    public virtual PermissionSetting ManageWebhooks { get; set; }

    public virtual PermissionSetting ReplyMessages { get; set; }

    public virtual PermissionSetting PostMessages { get; set; }

    public virtual string ETag { get; set; }
}

public class PermissionSetting : IDirectResponseSchema
{
    public virtual bool? ManagersAllowed { get; set; }

    public virtual bool? MembersAllowed { get; set; }

    public virtual string ETag { get; set; }
}

public class Message : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    public virtual string Text { get; set; }

    public virtual string FormattedText { get; set; }

    public virtual string ClientAssignedMessageId { get; set; }

    public virtual bool? ThreadReply { get; set; }

    [Newtonsoft.Json.JsonProperty("createTime")]
    public virtual string CreateTimeRaw { get; set; }

    /// <summary>CreateTimeRaw read and written as a time.</summary>
    [Newtonsoft.Json.JsonIgnore]
    public virtual DateTimeOffset? CreateTimeDateTimeOffset
    {
        get => DateTimeOffset.TryParse(CreateTimeRaw, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var value) ? value : null;
        set => CreateTimeRaw = value?.ToString("yyyy-MM-ddTHH:mm:ss.fffK", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The real Message keeps lastUpdateTime as the string LastUpdateTimeRaw and derives a
    /// JsonIgnore'd LastUpdateTimeDateTimeOffset from it. Here the DateTimeOffset itself is mapped
    /// to the JSON field, so Json.NET converts the timestamp on read and there is no
    /// LastUpdateTimeRaw member.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("lastUpdateTime")]
    public virtual DateTimeOffset? LastUpdateTimeDateTimeOffset { get; set; }

    public virtual User Sender { get; set; }

    public virtual Thread Thread { get; set; }

    public virtual IList<Attachment> Attachment { get; set; }

    public virtual IList<Annotation> Annotations { get; set; }

    public virtual IList<AttachedGif> AttachedGifs { get; set; }

    public virtual IList<CardWithId> CardsV2 { get; set; }

    public virtual IList<EmojiReactionSummary> EmojiReactionSummaries { get; set; }

    public virtual QuotedMessageMetadata QuotedMessageMetadata { get; set; }

    public virtual string ETag { get; set; }
}

public class Thread : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    public virtual string ETag { get; set; }
}

public class User : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    public virtual string Type { get; set; }

    public virtual bool? IsAnonymous { get; set; }

    public virtual string ETag { get; set; }
}

public class Attachment : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    public virtual string ContentName { get; set; }

    public virtual string ContentType { get; set; }

    public virtual string Source { get; set; }

    public virtual AttachmentDataRef AttachmentDataRef { get; set; }

    public virtual DriveDataRef DriveDataRef { get; set; }

    public virtual string ETag { get; set; }
}

public class DriveDataRef : IDirectResponseSchema
{
    public virtual string DriveFileId { get; set; }

    public virtual string ETag { get; set; }
}

public class AttachmentDataRef : IDirectResponseSchema
{
    public virtual string ResourceName { get; set; }

    public virtual string ETag { get; set; }
}

public class AttachedGif : IDirectResponseSchema
{
    public virtual string Uri { get; set; }

    public virtual string ETag { get; set; }
}

public class QuotedMessageMetadata : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    /// <summary>
    /// As in Message above, lastUpdateTime maps straight to a DateTimeOffset here, where the real
    /// class keeps a LastUpdateTimeRaw string behind it.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("lastUpdateTime")]
    public virtual DateTimeOffset? LastUpdateTimeDateTimeOffset { get; set; }

    public virtual string ETag { get; set; }
}

public class Annotation : IDirectResponseSchema
{
    public virtual string Type { get; set; }

    public virtual int? StartIndex { get; set; }

    public virtual int? Length { get; set; }

    public virtual UserMentionMetadata UserMention { get; set; }

    public virtual SlashCommandMetadata SlashCommand { get; set; }

    public virtual RichLinkMetadata RichLinkMetadata { get; set; }

    public virtual string ETag { get; set; }
}

public class UserMentionMetadata : IDirectResponseSchema
{
    public virtual string Type { get; set; }

    public virtual User User { get; set; }

    public virtual string ETag { get; set; }
}

public class SlashCommandMetadata : IDirectResponseSchema
{
    public virtual string Type { get; set; }

    public virtual long? CommandId { get; set; }

    public virtual string CommandName { get; set; }

    public virtual bool? TriggersDialog { get; set; }

    public virtual string ETag { get; set; }
}

public class RichLinkMetadata : IDirectResponseSchema
{
    public virtual string RichLinkType { get; set; }

    public virtual string Uri { get; set; }

    public virtual string ETag { get; set; }
}

public class CardWithId : IDirectResponseSchema
{
    public virtual string CardId { get; set; }

    public virtual GoogleAppsCardV1Card Card { get; set; }

    public virtual string ETag { get; set; }
}

public class GoogleAppsCardV1Card : IDirectResponseSchema
{
    public virtual IList<GoogleAppsCardV1Section> Sections { get; set; }

    public virtual string ETag { get; set; }
}

public class GoogleAppsCardV1Section : IDirectResponseSchema
{
    public virtual IList<GoogleAppsCardV1Widget> Widgets { get; set; }

    public virtual string ETag { get; set; }
}

public class GoogleAppsCardV1Widget : IDirectResponseSchema
{
    public virtual GoogleAppsCardV1DecoratedText DecoratedText { get; set; }

    public virtual GoogleAppsCardV1TextParagraph TextParagraph { get; set; }

    public virtual string ETag { get; set; }
}

public class GoogleAppsCardV1DecoratedText : IDirectResponseSchema
{
    public virtual string Text { get; set; }

    public virtual string BottomLabel { get; set; }

    public virtual string ETag { get; set; }
}

public class GoogleAppsCardV1TextParagraph : IDirectResponseSchema
{
    public virtual string Text { get; set; }

    public virtual string ETag { get; set; }
}

public class EmojiReactionSummary : IDirectResponseSchema
{
    public virtual Emoji Emoji { get; set; }

    public virtual string ETag { get; set; }
}

public class Emoji : IDirectResponseSchema
{
    public virtual string Unicode { get; set; }

    public virtual CustomEmoji CustomEmoji { get; set; }

    public virtual string ETag { get; set; }
}

public class CustomEmoji : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    public virtual string Uid { get; set; }

    public virtual string EmojiName { get; set; }

    public virtual string TemporaryImageUri { get; set; }

    public virtual CustomEmojiPayload Payload { get; set; }

    public virtual string ETag { get; set; }
}

public class CustomEmojiPayload : IDirectResponseSchema
{
    public virtual string FileContent { get; set; }

    public virtual string Filename { get; set; }

    public virtual string ETag { get; set; }
}

public class Reaction : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    public virtual User User { get; set; }

    public virtual Emoji Emoji { get; set; }

    public virtual string ETag { get; set; }
}

public class Membership : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    public virtual string Role { get; set; }

    public virtual string State { get; set; }

    public virtual User Member { get; set; }

    public virtual Group GroupMember { get; set; }

    [Newtonsoft.Json.JsonProperty("createTime")]
    public virtual string CreateTimeRaw { get; set; }

    public virtual string ETag { get; set; }
}

public class Group : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    public virtual string ETag { get; set; }
}

public class ListSpacesResponse : IDirectResponseSchema
{
    public virtual IList<Space> Spaces { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class SearchSpacesResponse : IDirectResponseSchema
{
    public virtual IList<Space> Spaces { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class ListMessagesResponse : IDirectResponseSchema
{
    public virtual IList<Message> Messages { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class ListReactionsResponse : IDirectResponseSchema
{
    public virtual IList<Reaction> Reactions { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class ListMembershipsResponse : IDirectResponseSchema
{
    public virtual IList<Membership> Memberships { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class ListCustomEmojisResponse : IDirectResponseSchema
{
    public virtual IList<CustomEmoji> CustomEmojis { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class SetUpSpaceRequest : IDirectResponseSchema
{
    public virtual Space Space { get; set; }

    public virtual IList<Membership> Memberships { get; set; }

    public virtual string ETag { get; set; }
}

public class UploadAttachmentRequest : IDirectResponseSchema
{
    public virtual string Filename { get; set; }

    public virtual string ETag { get; set; }
}

public class UploadAttachmentResponse : IDirectResponseSchema
{
    public virtual AttachmentDataRef AttachmentDataRef { get; set; }

    public virtual string ETag { get; set; }
}

public class Media : IDirectResponseSchema
{
    public virtual string ResourceName { get; set; }

    public virtual string ETag { get; set; }
}

public class Empty : IDirectResponseSchema
{
    public virtual string ETag { get; set; }
}
