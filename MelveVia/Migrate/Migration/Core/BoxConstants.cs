namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Values of the Box API: the JWT token request (audience and form fields), the id of the root
    /// folder and the path separator.
    /// </summary>
    public static class BoxConstants
    {
        public const string BOX_API_POST_REQUEST_AUDIENCE = "https://api.box.com/oauth2/token";
        public const string BOX_API_GRANTTYPE_KEY = "grant_type";
        public const string BOX_API_GRANTTYPE_VALUE = "urn:ietf:params:oauth:grant-type:jwt-bearer";
        public const string BOX_API_ASSERTIONTYPE_KEY = "assertion";
        public const string BOX_API_CLIENTID_KEY = "client_id";
        public const string BOX_API_CLIENTSECRET_KEY = "client_secret";
        public const string RootFolderId = "0";
        public const string FolderSeparator = "/";
    }
}
