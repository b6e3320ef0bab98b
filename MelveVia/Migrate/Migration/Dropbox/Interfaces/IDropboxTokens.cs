/*
 * Groups the stored Dropbox PKCE data with the cached OAuth token.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Dropbox.Interfaces
{
    public interface IDropboxTokens
    {
        DropboxPKCE DropboxPKCE { get; set; }
        DropboxOAuthCache DropboxOAuthCache { get; set; }
    }
}
