namespace MelveVia.Migrate.Migration.Microsoft;

/// <summary>
///     This class contained constant values for Microsoft Graph Team Migration
/// </summary>
public static class Constants
{
    #region fake initial value for delta

    /// <summary>
    /// Fixed early UTC timestamp used as the starting point when no previous delta state exists, so
    /// the first run covers all earlier items.
    /// </summary>
    public const string DELTA_LAST_MODIFIED_DATE = "2002-01-01T00:00:00.000Z";

    public const string USERS_ODATA_BIND = "user@odata.bind";

    public const string MICROSOFT_GRAPH_AAD_USER_CONVERSATION_MEMBER = "#microsoft.graph.aadUserConversationMember";

    public const string PUBLIC_GROUP = "Public";

    /// <summary>
    ///     Microsoft Graph Api request URL Form element {"private","shared","standard"}
    /// </summary>
    public const string PRIVATE_CHANNEL = "private";

    public const string SHARED_CHANNEL = "shared";
    public const string STANDARD_CHANNEL = "standard";

    /// <summary>
    /// Format string; {0} takes the user id or principal name. CHAT_MEMBER_ID_FORMAT holds the same
    /// text.
    /// </summary>
    public const string USERS_V1 = "https://graph.microsoft.com/v1.0/users('{0}')";

    public const string EXCHANGE = "Office 365 Exchange Online";

    #region Conversation

    /// <summary>
    ///     Microsoft Graph constant value for dynamically provisioned Unified Groups
    /// </summary>
    public const string RESOURCE_PROVISION_OPTIONS = "resourceProvisioningOptions";

    /// <summary>
    ///     Microsoft Graph constant value for Team implemented on top of the Unified Group
    /// </summary>
    public const string RESOURCE_TEAM = "Team";

    /// <summary>
    ///     Microsoft Graph constant value for link to Team
    /// </summary>
    public const string REFERENCES = "References";

    public const string UNIFIED_GROUP = "Unified";

    #endregion

    #region Channel Messages

    /// <summary>
    /// Page size cap for channel message requests.
    /// </summary>
    public const int CHANNEL_MESSAGE_MAX_PAGE_SIZE = 50;

    #endregion

    #endregion

    /// <summary>
    /// 1000 ms × 60 × 3 = 180000 ms.
    /// </summary>
    public const int MAX_SLEEP_TIME = 1000 * 60 * 3; //max 3 minutes

    /// <summary>
    ///     Batch size is limited to 20 requests
    /// </summary>
    public const int BATCH_SIZE = 20;

    public const string USER_AGENT = "User-Agent";
    public const string OAUTH_TOKEN_SEGMENTS_URL = "/oauth2/token";

    public const string OFFICE365_GROUP_MEMBER = "Member";
    public const string OFFICE365_GROUP_OWNERS = "Owners";
    public const string CHAT_OWNER = "owner";
    public const string CLIENT_ID_PARAMETER = "client_id";
    public const string CLIENT_SECRET = "client_secret";
    public const string GRANT_TYPE_PARAMETER = "grant_type";
    public const string RESOURCE_PARAMETER = "resource";
    public const string GRANT_TYPE_REFRESH_TOKEN = "refresh_token";
    public const string IF_MATCH = "If-Match";
    public const string PREFER = "Prefer";
    public const string INCLUDE_UNKNOWN_ENUM_MEMBERS = "include-unknown-enum-members";
    /// <summary>
    /// Value for the Prefer header asking Graph to return immutable item ids.
    /// </summary>
    public const string PREFER_IMMUTABLE_ID = "IdType=\"ImmutableId\"";
    public const int MESSAGE_PAGE_SIZE = 1000;
    /// <summary>
    /// Keep the 1000 here equal to MESSAGE_PAGE_SIZE so the page size requested matches the one
    /// assumed.
    /// </summary>
    public const string PREFER_MAX_PAGE_SIZE = "odata.maxpagesize=1000";
    public const string CHAT_MEMBER_ID_FORMAT = "https://graph.microsoft.com/v1.0/users('{0}')";
    public const string AUTHORIZATION_HEADER_KEY = "Authorization";
    public const string MICROSOFT_GRAPH_CHANNEL_CREATION_MODE = "@microsoft.graph.channelCreationMode";
    public const string MICROSOFT_GRAPH_TEAM_CREATION_MODE = "@microsoft.graph.teamCreationMode";
    /// <summary>
    /// Value for the team and channel creation-mode annotations above, which creates them in
    /// migration mode so imported history can be written.
    /// </summary>
    public const string MIGRATION_MODE = "migration";
    public const string TEMPLATE_ODATA_BIND = "template@odata.bind";
    public const string HTTPS_GRAPH_MICROSOFT_COM_V1_TEAMS_TEMPLATES_STANDARD =
        "https://graph.microsoft.com/v1.0/teamsTemplates('standard')";
    public const string CHANNELS = "channels";
    public const string TEAM_OWNER = "owner";
    public const string TEAM_MEMBER = "member";

    /// <summary>
    /// Status prefix shown while a run waits on a shared cache.
    /// </summary>
    public const string HOLD_ICON = "\u23F8";

    /// <summary>
    /// Parent id Graph gives items at the top of a drive.
    /// </summary>
    public const string Root = "root";

    #region Calendar events requests

    public const string Prefer = "Prefer";
    public const string OutlookTimezone = "outlook.timezone=\"UTC\"";
    public const string Events = "outlook.body-content-type=\"html\"";
    public const string EventInstances = PREFER_MAX_PAGE_SIZE;
    public const string DateTimeFormatOffset = "yyyy-MM-ddTHH:mm:sszzz";
    public const string StartTime = "start";
    public const string EndTime = "end";
    public const string DateTime = "dateTime";
    public const string Start = "start";
    public const string End = "end";
    public const string Subject = "subject";
    public const string ICalUid = "iCalUId";
    public const string Importance = "importance";
    public const string IsAllDay = "isAllDay";
    public const string IsOrganizer = "isOrganizer";
    public const string CancelledOccurrences = "cancelledOccurrences";

    #endregion

    /// <summary>
    /// Ids under which the exporters keep their own values in the object cache.
    /// </summary>
    public static class MelveVia
    {
        /// <summary>
        /// The Graph object id of the exported user, kept for later delta syncs.
        /// </summary>
        public const string UserObjectId = "MsGraphUserObjectId";
    }
}
