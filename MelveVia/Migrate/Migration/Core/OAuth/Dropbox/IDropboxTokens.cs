using MelveVia.Migrate.Migration.Core;

#nullable enable

namespace MelveVia.Migrate.Migration.Core.OAuth.Dropbox
{
    /// <summary>Dropbox PKCE secrets vs short-lived access tokens.</summary>

    public interface IDropboxTokens
    {
        /// <summary>
        /// Holds the PKCE secret alongside the cached access token.
        /// </summary>
        DropboxPKCE DropboxPKCE { get; set; }
        DropboxOAuthCache DropboxOAuthCache { get; set; }
    }
}
