/*
 * Reads and saves OAuth cache entries through DropboxDatabaseHelper, keyed by the admin export
 * email from the shared Configuration, and picks a lock manager depending on whether the migration
 * runs across multiple servers.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Interfaces;

namespace MelveVia.Migrate.Migration.Dropbox
{
    public class DropboxTokensWrapper : IDropboxTokensWrapper
    {
        private readonly Configuration _configuration;

        /// <summary>
        /// Checks for null before reading any property. A missing admin export email throws here,
        /// so later lookups always have a key.
        /// </summary>
        public DropboxTokensWrapper(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            _configuration = configuration;

            ThrowIf.Argument.IsEmpty(_configuration.DropboxAdminEmailExport, "Dropbox Admin Email");
        }

        /// <summary>
        /// Makes two separate database reads, one for the token and one for the PKCE data, with no
        /// locking between them.
        /// </summary>
        public IDropboxTokens GetTokens()
        {
            // Check the OAuth cache for an existing token.
            var accessToken = DropboxDatabaseHelper.GetToken(_configuration, _configuration.DropboxAdminEmailExport);

            var pkce = DropboxDatabaseHelper.GetDropboxPKCE(_configuration,
                _configuration.DropboxAdminEmailExport);

            return new DropboxTokens() { DropboxOAuthCache = accessToken, DropboxPKCE = pkce };
        }

        public DropboxOAuthCache GetToken()
        {
            return DropboxDatabaseHelper.GetToken(_configuration, _configuration.DropboxAdminEmailExport);
        }

        /// <summary>
        /// Saves under the given email, which need not be the admin email that GetToken reads back.
        /// </summary>
        public void SaveToken(string email, DropboxOAuthCache token)
        {
            DropboxDatabaseHelper.SaveToken(_configuration, email, token);
        }

        /// <summary>
        /// Returns true when no authorisation code is configured, so an empty or null code selects
        /// the file access token path.
        /// </summary>
        public bool IsTeamMemberFileAccessToken => string.IsNullOrEmpty(_configuration.DropboxAuthorisationCodeExport);
        public string TeamMemberFileAccessToken => _configuration.DropboxTeamMemberFileAccessTokenExport;

        /// <summary>
        /// When MultiServerMigration is false, returns a GlobalLockManager; otherwise returns a
        /// RedisLockManager built from the configuration.
        /// </summary>
        public IGlobalLockManager BuildLockManager()
        {
            if (_configuration.MultiServerMigration == false)
            {
                return new GlobalLockManager();
            }
            else
            {
                return new RedisLockManager(_configuration);
            }
        }
    }
}
