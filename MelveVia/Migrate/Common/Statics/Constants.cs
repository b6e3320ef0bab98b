namespace MelveVia.Migrate.Common.Statics
{
    /// <summary>
    /// Names of stores kept beside the migration data.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The store the Microsoft Graph device-flow sign-in state is kept in.
        /// </summary>
        public const string MSGRAPH_DEVICE_OAUTH_CACHE_FILENAME = "MSGraphDeviceOAuthCache";
    }
}
