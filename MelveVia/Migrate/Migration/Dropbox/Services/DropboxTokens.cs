/*
 * Plain settable holder filled by DropboxTokensWrapper.GetTokens with the export admin's stored
 * PKCE data and OAuth cache.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;

namespace MelveVia.Migrate.Migration.Dropbox.Services
{
    public class DropboxTokens : IDropboxTokens
    {

        #region IDropboxTokens
        public DropboxPKCE DropboxPKCE { get; set; }
        public DropboxOAuthCache DropboxOAuthCache { get; set; }
        #endregion

    }
}
