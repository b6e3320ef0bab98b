/*
 * Shared constants for the web API: user-facing error messages, claim and session key names,
 * configuration key paths in Section:Key form, cache key templates, authentication scheme names,
 * rate-limit and lockout numbers, and an RDC file template. They are const, so each value is
 * compiled into every caller. Changing one therefore needs a rebuild of each assembly that reads
 * it, or that assembly keeps the old value.
 */
namespace MelveVia.Web.API.Common
{
    public static class WebConstants
    {
        public const string BAD_REQUEST_MESSAGE = "A Bad Request has occurred.";

        public const string UNAUTHORIZED_EXCEPTION = "Authentication failed";

        /// <summary>
        /// This message begins with the full UNAUTHORIZED_EXCEPTION text, so a prefix match on that
        /// text also matches the locked-user case.
        /// </summary>
        public const string UNAUTHORIZED_USER_LOCKED = "Authentication failed. User is locked.";

        public const string CUSTOMER_ID = "CustomerId";

        public const string SESSION_ID = "SessionId";

        /// <summary>
        /// USER_ID and CLAIM_ID both hold "Id"; editing only one makes lookups that rely on them
        /// diverge.
        /// </summary>
        public const string USER_ID = "Id";

        public const string REFRESH_TOKEN_KEY = "refreshToken";

        public const string STORAGE_ZENROVO_URL = "https://storage.googleapis.com/zenrovo/"; 
        public const string CLAIM_ID = "Id";

        /// <summary>
        /// These keys are read from configuration, where the colon separates the JWT section from
        /// the key name.
        /// </summary>
        public const string JWT_REFRESH_TOKEN_RETENTION = "JWT:RefreshTokenRetention";
        public const string TOKEN_EXPIRATION_MINUTES = "JWT:AccessTokenExpiration";
        public const string REFRESH_TOKEN_EXPIRATION = "JWT:RefreshTokenExpiration";

        /// <summary>
        /// Unlike the templates further down, this cache key is fixed and takes no argument.
        /// </summary>
        public const string CACHE_KEY = "migration_service_communication_failed";
        /// <summary>
        /// These keys all sit under the ApplicationConfig section.
        /// </summary>
        public const string SERVICE_TIMEOUT = "ApplicationConfig:ServiceTimeout";
        public const string MAX_COUNT_OF_TIMEOUT_CALLS = "ApplicationConfig:MaxCountOfTimeoutCalls";
        public const string IGNORE_FAILED_SERVICE_TIMEOUT = "ApplicationConfig:IgnoreFailedServiceTimeout";

        /// <summary>
        /// Only ASCII letters, digits and the five symbols - . _ @ + are listed. A space or an
        /// accented letter, for example, falls outside this set.
        /// </summary>
        public const string ALLOWED_USERNAME_CHARACTERS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._@+";

        public const string SERVICE_AUTH_SCHEME = "ServiceAuth";
        public const string FLAMINGO_AUTH_SCHEME = "FlamingoAuth";

        public const int DEFAULT_LOCKOUT_TIME_SPAN = 60;

        public const int MAX_FAILED_ACCESS_ATTEMPTS = 5;

        public const string AUTH_RATE_LIMIT_POLICY = "auth";
        /// <summary>
        /// The permit limit and window keys sit under the ApiSettings section, next to plain
        /// integer values of the same names with a DEFAULT_ prefix.
        /// </summary>
        public const string AUTH_RATE_LIMIT_PERMIT_LIMIT = "ApiSettings:AuthRateLimitPermitLimit";
        public const string AUTH_RATE_LIMIT_WINDOW_SECONDS = "ApiSettings:AuthRateLimitWindowSeconds";
        public const int DEFAULT_AUTH_RATE_LIMIT_PERMIT_LIMIT = 10;
        public const int DEFAULT_AUTH_RATE_LIMIT_WINDOW_SECONDS = 60;

        public const string CONNECTION_STRING_NAME = "SqlConnection";
        public const string DUMMY_PASSWORD_NEW_USER = "PLACEHOLDER_Password1!";

        public const string TEAM_DRIVES = "/Team Drives";

        /// <summary>
        /// If used as a cookie Path, browsers send that cookie only with requests under
        /// /api/account.
        /// </summary>
        public const string REFRESH_TOKEN_COOKIES_PATH = "/api/account";

        /// <summary>
        /// TOKEN_USE_CLAIM is a claim name and TOKEN_USE_SIGNALR_HUB is a value that can be stored
        /// under it.
        /// </summary>
        public const string TOKEN_USE_CLAIM = "token_use";

        public const string TOKEN_USE_SIGNALR_HUB = "signalr_hub";

        public const int HUB_TOKEN_EXPIRATION_SECONDS = 60;

        public const string MAIN_HUB_PATH = "/mainHub";


        /// <summary>
        /// These are composite-format templates: string.Format(CACHE_MIGRATION_ITEMS_KEY, 42)
        /// yields "cached_items_42", so each argument gets its own cache entry.
        /// </summary>
        public const string CACHE_MIGRATION_ITEMS_KEY = "cached_items_{0}";
        public const string CACHE_IMPORT_ITEMS_STATE_KEY = "import_migration_state_{0}";
        public const string CACHE_IS_ANY_O365_CONFIGURATION_IN_PROJECT = "o365_config_{0}";

        /// <summary>
        /// Template for the RDC file
        /// </summary>
        public const string RDCTEMPLATE = @"
        screen mode id:i:2
        use multimon:i:0
        desktopwidth:i:1920
        desktopheight:i:1080
        session bpp:i:32
        winposstr:s:0,1,2365,112,3165,712
        compression:i:1
        keyboardhook:i:2
        audiocapturemode:i:0
        videoplaybackmode:i:1
        connection type:i:7
        networkautodetect:i:1
        bandwidthautodetect:i:1
        displayconnectionbar:i:1
        enableworkspacereconnect:i:0
        disable wallpaper:i:0
        allow font smoothing:i:0
        allow desktop composition:i:0
        disable full window drag:i:1
        disable menu anims:i:1
        disable themes:i:0
        disable cursor setting:i:0
        bitmapcachepersistenable:i:1
        audiomode:i:0
        redirectprinters:i:1
        redirectcomports:i:0
        redirectsmartcards:i:1
        redirectclipboard:i:1
        redirectposdevices:i:0
        autoreconnection enabled:i:1
        authentication level:i:2
        prompt for credentials:i:0
        negotiate security layer:i:1
        remoteapplicationmode:i:0
        alternate shell:s:
        shell working directory:s:
        gatewayhostname:s:
        gatewayusagemethod:i:4
        gatewaycredentialssource:i:4
        gatewayprofileusagemethod:i:0
        promptcredentialonce:i:0
        gatewaybrokeringtype:i:0
        use redirection server name:i:0
        rdgiskdcproxy:i:0
        kdcproxyname:s:";
    }
}
