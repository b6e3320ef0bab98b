namespace MelveVia.Migrate.Migration.Core
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    /// <summary>
    /// One channel of a team; in this file it is referenced only as an entry of Team.Channels.
    /// </summary>
    public class Channel
    {
        private string odataType;

        private string id;

        private string displayName;

        private string description;

        private bool? isFavoriteByDefault;

        private string email;

        private string webUrl;

        private string membershipType;

        private List<ChannelMember> channelMembers;

        private DateTimeOffset? createdDateTime;

        /// <summary>
        /// The public parameterless constructor lets System.Text.Json create an instance before it
        /// fills the properties from the JSON; the same holds for the empty constructors of the
        /// other classes.
        /// </summary>
        public Channel()
        {
        }

        [JsonPropertyName("@odata.type")]
        public string OdataType { get => this.odataType; set => this.odataType = value; }

        [JsonPropertyName("id")]
        public string Id { get => this.id; set => this.id = value; }

        [JsonPropertyName("displayName")]
        public string DisplayName { get => this.displayName; set => this.displayName = value; }

        [JsonPropertyName("description")]
        public string Description { get => this.description; set => this.description = value; }

        [JsonPropertyName("isFavoriteByDefault")]
        public bool? IsFavoriteByDefault { get => this.isFavoriteByDefault; set => this.isFavoriteByDefault = value; }

        [JsonPropertyName("email")]
        public string Email { get => this.email; set => this.email = value; }

        [JsonPropertyName("webUrl")]
        public string WebUrl { get => this.webUrl; set => this.webUrl = value; }

        [JsonPropertyName("membershipType")]
        public string MembershipType { get => this.membershipType; set => this.membershipType = value; }

        /// <summary>
        /// The C# name differs from the JSON key: this list reads and writes "members", so code
        /// that looks for a Members property will not find it. It stays null when the key is absent
        /// and is never created empty here.
        /// </summary>
        [JsonPropertyName("members")]
        public List<ChannelMember> ChannelMembers { get => this.channelMembers; set => this.channelMembers = value; }

        /// <summary>
        /// Nullable so that a missing timestamp stays null; System.Text.Json reads and writes
        /// DateTimeOffset as an ISO 8601 string that keeps the offset.
        /// </summary>
        [JsonPropertyName("createdDateTime")]
        public DateTimeOffset? CreatedDateTime { get => this.createdDateTime; set => this.createdDateTime = value; }
    }

    /// <summary>
    /// One member entry of a channel, which can also render itself as JSON text through ToString.
    /// </summary>
    public class ChannelMember
    {
        private string odataType;

        private string userOdataBind;

        private string id;

        /// <summary>
        /// Declared as an interface; when reading, System.Text.Json fills it with a
        /// List&lt;string&gt;.
        /// </summary>
        private System.Collections.Generic.IList<string> roles;

        private string displayName;

        private string userId;

        private string email;

        public ChannelMember()
        {
        }

        [JsonPropertyName("@odata.type")]
        public string OdataType { get => this.odataType; set => this.odataType = value; }

        [JsonPropertyName("user@odata.bind")]
        public string UserOdataBind { get => this.userOdataBind; set => this.userOdataBind = value; }

        [JsonPropertyName("id")]
        public string Id { get => this.id; set => this.id = value; }

        [JsonPropertyName("roles")]
        public System.Collections.Generic.IList<string> Roles { get => this.roles; set => this.roles = value; }

        [JsonPropertyName("displayName")]
        public string DisplayName { get => this.displayName; set => this.displayName = value; }

        [JsonPropertyName("userId")]
        public string UserId { get => this.userId; set => this.userId = value; }

        [JsonPropertyName("email")]
        public string Email { get => this.email; set => this.email = value; }

        /// <summary>
        /// Serializes with default options because none are passed: keys come from the attributes
        /// above, follow declaration order, null properties are written out as null rather than
        /// omitted, and the text is not indented. Nothing here refers back to a Channel, so
        /// serialization cannot loop.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize<ChannelMember>(this);
        }
    }

    /// <summary>
    /// Fun-feature switches, read and written under "funSettings"; GiphyContentRating is a plain
    /// string, so the model accepts any rating text and checks none.
    /// </summary>
    public class FunSettings
    {
        private bool? allowGiphy;

        private string giphyContentRating;

        private bool? allowStickersAndMemes;

        private bool? allowCustomMemes;

        public FunSettings()
        {
        }

        [JsonPropertyName("allowGiphy")]
        public bool? AllowGiphy { get => this.allowGiphy; set => this.allowGiphy = value; }

        [JsonPropertyName("giphyContentRating")]
        public string GiphyContentRating { get => this.giphyContentRating; set => this.giphyContentRating = value; }

        [JsonPropertyName("allowStickersAndMemes")]
        public bool? AllowStickersAndMemes { get => this.allowStickersAndMemes; set => this.allowStickersAndMemes = value; }

        [JsonPropertyName("allowCustomMemes")]
        public bool? AllowCustomMemes { get => this.allowCustomMemes; set => this.allowCustomMemes = value; }
    }

    /// <summary>
    /// Guest permissions under "guestSettings"; its two keys share names with the first two of
    /// MemberSettings but are a separate object with separate values.
    /// </summary>
    public class GuestSettings
    {
        private bool? allowCreateUpdateChannels;

        private bool? allowDeleteChannels;

        public GuestSettings()
        {
        }

        [JsonPropertyName("allowCreateUpdateChannels")]
        public bool? AllowCreateUpdateChannels { get => this.allowCreateUpdateChannels; set => this.allowCreateUpdateChannels = value; }

        [JsonPropertyName("allowDeleteChannels")]
        public bool? AllowDeleteChannels { get => this.allowDeleteChannels; set => this.allowDeleteChannels = value; }
    }

    /// <summary>
    /// An app to install with the team, given only by its OData binding string and carrying no
    /// other fields.
    /// </summary>
    public class InstalledApp
    {
        private string teamsAppOdataBind;

        public InstalledApp()
        {
        }

        [JsonPropertyName("teamsApp@odata.bind")]
        public string TeamsAppOdataBind { get => this.teamsAppOdataBind; set => this.teamsAppOdataBind = value; }
    }

    /// <summary>
    /// Permissions for ordinary members under "memberSettings"; each switch is three-state, where
    /// null means the key was absent or held null.
    /// </summary>
    public class MemberSettings
    {
        private bool? allowCreateUpdateChannels;

        private bool? allowDeleteChannels;

        private bool? allowAddRemoveApps;

        private bool? allowCreateUpdateRemoveTabs;

        private bool? allowCreateUpdateRemoveConnectors;

        public MemberSettings()
        {
        }

        [JsonPropertyName("allowCreateUpdateChannels")]
        public bool? AllowCreateUpdateChannels { get => this.allowCreateUpdateChannels; set => this.allowCreateUpdateChannels = value; }

        [JsonPropertyName("allowDeleteChannels")]
        public bool? AllowDeleteChannels { get => this.allowDeleteChannels; set => this.allowDeleteChannels = value; }

        [JsonPropertyName("allowAddRemoveApps")]
        public bool? AllowAddRemoveApps { get => this.allowAddRemoveApps; set => this.allowAddRemoveApps = value; }

        [JsonPropertyName("allowCreateUpdateRemoveTabs")]
        public bool? AllowCreateUpdateRemoveTabs { get => this.allowCreateUpdateRemoveTabs; set => this.allowCreateUpdateRemoveTabs = value; }

        [JsonPropertyName("allowCreateUpdateRemoveConnectors")]
        public bool? AllowCreateUpdateRemoveConnectors { get => this.allowCreateUpdateRemoveConnectors; set => this.allowCreateUpdateRemoveConnectors = value; }
    }

    /// <summary>
    /// Message editing, deletion and mention switches under "messagingSettings", with the same
    /// null-for-absent rule as the other settings classes.
    /// </summary>
    public class MessagingSettings
    {
        private bool? allowUserEditMessages;

        private bool? allowUserDeleteMessages;

        private bool? allowOwnerDeleteMessages;

        private bool? allowTeamMentions;

        private bool? allowChannelMentions;

        public MessagingSettings()
        {
        }

        [JsonPropertyName("allowUserEditMessages")]
        public bool? AllowUserEditMessages { get => this.allowUserEditMessages; set => this.allowUserEditMessages = value; }

        [JsonPropertyName("allowUserDeleteMessages")]
        public bool? AllowUserDeleteMessages { get => this.allowUserDeleteMessages; set => this.allowUserDeleteMessages = value; }

        [JsonPropertyName("allowOwnerDeleteMessages")]
        public bool? AllowOwnerDeleteMessages { get => this.allowOwnerDeleteMessages; set => this.allowOwnerDeleteMessages = value; }

        [JsonPropertyName("allowTeamMentions")]
        public bool? AllowTeamMentions { get => this.allowTeamMentions; set => this.allowTeamMentions = value; }

        [JsonPropertyName("allowChannelMentions")]
        public bool? AllowChannelMentions { get => this.allowChannelMentions; set => this.allowChannelMentions = value; }
    }

    /// <summary>
    /// Root of the payload; serializing it walks into the channels, each channel's members, every
    /// settings object and the installed apps, and any of these left null is written as null.
    /// </summary>
    public class Team
    {
        private string templateOdataBind;

        private string[] ownersODataBind;

        private string[] membersODataBind;

        private string visibility;

        private string displayName;

        private string description;

        private List<Channel> channels;

        private MemberSettings memberSettings;

        private GuestSettings guestSettings;

        private FunSettings funSettings;

        private MessagingSettings messagingSettings;

        private System.Collections.Generic.IList<InstalledApp> installedApps;

        public Team()
        {
        }

        /// <summary>
        /// The template is given as an OData binding string, like the owners and members below.
        /// </summary>
        [JsonPropertyName("template@odata.bind")]
        public string TemplateOdataBind { get => this.templateOdataBind; set => this.templateOdataBind = value; }

        [JsonPropertyName("owners@odata.bind")]
        public string[] OwnersODataBind { get => this.ownersODataBind; set => this.ownersODataBind = value; }

        [JsonPropertyName("members@odata.bind")]
        public string[] MembersODataBind { get => this.membersODataBind; set => this.membersODataBind = value; }

        [JsonPropertyName("visibility")]
        public string Visibility { get => this.visibility; set => this.visibility = value; }

        [JsonPropertyName("displayName")]
        public string DisplayName { get => this.displayName; set => this.displayName = value; }

        [JsonPropertyName("description")]
        public string Description { get => this.description; set => this.description = value; }

        [JsonPropertyName("channels")]
        public List<Channel> Channels { get => this.channels; set => this.channels = value; }

        [JsonPropertyName("memberSettings")]
        public MemberSettings MemberSettings { get => this.memberSettings; set => this.memberSettings = value; }

        [JsonPropertyName("guestSettings")]
        public GuestSettings GuestSettings { get => this.guestSettings; set => this.guestSettings = value; }

        [JsonPropertyName("funSettings")]
        public FunSettings FunSettings { get => this.funSettings; set => this.funSettings = value; }

        [JsonPropertyName("messagingSettings")]
        public MessagingSettings MessagingSettings { get => this.messagingSettings; set => this.messagingSettings = value; }

        /// <summary>
        /// Like ChannelMember.Roles, declared as an interface and filled with a
        /// List&lt;InstalledApp&gt; when read; null when the key is absent.
        /// </summary>
        [JsonPropertyName("installedApps")]
        public System.Collections.Generic.IList<InstalledApp> InstalledApps { get => this.installedApps; set => this.installedApps = value; }
    }
}
