/*
 * Shared string and number constants for Microsoft Graph, Teams, Planner and Azure AD sign-in
 * requests. They cover OData type names and bind keys, HTTP header names, OAuth form field names,
 * and URL templates whose {0} slot the caller fills with string.Format.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// O365 Group constants.
/// </summary>
public static class O365GroupConstants
{
    public const string GRAPH_BASE_URL = "https://graph.microsoft.com";

    public const string OWNERS_ODATA_BIND = "owners@odata.bind";

    public const string USERS_ODATA_BIND = "user@odata.bind";

    public const string MICROSOFT_TEAMS_CORE_CHANNEL = "#Microsoft.Teams.Core.channel";

    public const string MICROSOFT_GRAPH_AAD_USER_CONVERSATION_MEMBER = "#microsoft.graph.aadUserConversationMember";

    public const string PUBLIC_GROUP = "Public";

    public const string UNKNOWN_FUTURE_VALUE_CHANNEL = "unknownFutureValue";

    public const string STANDARD_CHANNEL = "standard";

    /// <summary>
    /// Relative template with a {0} segment for the caller to format in. The two full templates
    /// below are this same path behind a fixed login host.
    /// </summary>
    public const string OPEN_ID = "/{0}/.well-known/openid-configuration";

    public const string OPENID_CONFIGURATION_URL_US = "https://login.microsoftonline.us/{0}/.well-known/openid-configuration";

    public const string OPENID_CONFIGURATION_URL_COM = "https://login.microsoftonline.com/{0}/.well-known/openid-configuration";

    /// <summary>
    /// Joined at compile time from GRAPH_BASE_URL, the v1.0 users segment and a single-quoted {0}
    /// slot. Formatting it with a user key gives a URL for one Graph user.
    /// </summary>
    public const string USERS_V1 = $"{GRAPH_BASE_URL}/v1.0/users('" + @"{0}')";

    public const string EXCHANGE = "Office 365 Exchange Online";

    public const string RESOURCE_PROVISION_OPTIONS = "resourceProvisioningOptions";

    public const string RESOURCE_TEAM = "Team";

    public const string CONVERSATION_PRIORITY = "normal";

    public const string IN_REPLY_TO_EMAIL = "In-Reply-To";

    public const string REFERENCES = "References";

    public const int CHANNEL_MESSAGE_MAX_PAGE_SIZE = 50;

    public const string AUTHENTICATION_SCHEME_NAME = "bearer";

    public const string USER_AGENT = "User-Agent";

    public const string OAUTH_TOKEN_SEGMENTS_URL = "/oauth2/token";

    public const string APPLICATION_JSON = "application/json";

    public const string OFFICE365_GROUP_MEMBER = "Member";

    public const string OFFICE365_GROUP_OWNERS = "Owners";

    /// <summary>
    /// GOOGLE_GROUP_OWNER and CHANNEL_OWNER differ only in letter case. An ordinal comparison tells
    /// them apart, but an ignore-case comparison treats them as equal.
    /// </summary>
    public const string GOOGLE_GROUP_OWNER = "Owner";

    public const string CHANNEL_OWNER = "owner";

    public const string DEFAULT_CHANNEL_GENERAL = "General";

    /// <summary>
    /// Holds the OAuth 2.0 authorization-code response value. AUTHORISATION_CODE below is the
    /// matching value sent under GRANT_TYPE_PARAMETER when the code is exchanged for a token.
    /// </summary>
    public const string AUTHORISATION_TYPE_PARAMETER = "code";

    public const string CLIENT_ID_PARAMETER = "client_id";

    public const string CLIENT_SECRET_PARAMETER = "client_secret";

    public const string GRANT_TYPE_PARAMETER = "grant_type";

    public const string RESOURCE_PARAMETER = "resource";

    /// <summary>
    /// If-Match carries an ETag for conditional updates, which Planner PATCH requests require.
    /// Prefer asks the service for optional behaviour.
    /// </summary>
    public const string IF_MATCH = "If-Match";

    public const string PREFER = "Prefer";

    public const string HTTPS_LOGIN_MICROSOFTONLINE_COM = "https://login.microsoftonline.com";

    public const string CLIENT_REDIRECT_URI_PARAMETER = "redirect_uri";

    public const string AUTHORISATION_CODE = "authorization_code";

    public const string AUTHORIZATION_HEADER_KEY = "Authorization";

    public const string CHANNELS = "channels";

    public const string MICROSOFT_GRAPH_TEAMS_TAB = "microsoft.graph.teamsTab";

    public const string TEAMS_APP_ODATA_BIND = "teamsApp@odata.bind";

    public const string MICROSOFT_GRAPH_PLANNER_CHECK_LIST_ITEM = "microsoft.graph.plannerChecklistItem";

    public const string USER_IDENTITY_ODATA_TYPE = "microsoft.graph.identity";

    public const string MICROSOFT_GRAPH_PLANNER_ASSIGNMENT = "#microsoft.graph.plannerAssignment";
}
