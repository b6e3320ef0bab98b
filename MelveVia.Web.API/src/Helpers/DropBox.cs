namespace MelveVia.Web.API.Helpers
{
    // Inside MelveVia.Web.API.Helpers the helpers' Constants class (Helpers/Constants.cs) hides
    // the MelveVia.Web.API.Constants namespace, so the Dropbox values are one of its groups.
    public static partial class Constants
    {
    /// <summary>
    /// The Dropbox OAuth values the web API's connection helper reads.
    /// </summary>
    public static class DropBox
    {
        /// <summary>The app key, the same one the Dropbox export's token managers use.</summary>
        public const string ClientId = "YOUR_DROPBOX_CLIENT_ID";

        /// <summary>
        /// No redirect: Dropbox shows the authorization code to the user, who enters it in the
        /// connection's settings.
        /// </summary>
        public const string RedirectUri = "";

        /// <summary>
        /// The AuthData identifier the PKCE data is saved under; the worker's
        /// ConnectionBasedDropboxTokenManager reads it by the name of DropboxPKCE.
        /// </summary>
        public const string AuthDataDropBox = nameof(MelveVia.Migrate.Migration.Core.DropboxPKCE);
    }
}
}
