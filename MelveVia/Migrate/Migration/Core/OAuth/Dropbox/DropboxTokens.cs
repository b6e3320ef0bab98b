/*
 * Mutable holder for the Dropbox PKCE values and the cached OAuth token; it validates nothing, and
 * both values stay at their defaults until they are set.
 */
namespace MelveVia.Migrate.Migration.Core.OAuth.Dropbox
{
    public class DropboxTokens : IDropboxTokens
    {
        private DropboxPKCE _dropboxPKCE;

        private DropboxOAuthCache _dropboxOAuthCache;

        public DropboxTokens()
        {

        }

        public DropboxPKCE DropboxPKCE { get => _dropboxPKCE; set => _dropboxPKCE = value; }

        public DropboxOAuthCache DropboxOAuthCache { get => _dropboxOAuthCache; set => _dropboxOAuthCache = value; }
    }
}
