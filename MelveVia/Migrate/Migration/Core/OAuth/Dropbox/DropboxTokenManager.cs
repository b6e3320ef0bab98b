/*
 * Hands out a Dropbox access token for export: either the team-member file access token held by
 * the token wrapper, or an OAuth token kept in an in-memory cache and in storage. Initialize loads
 * the PKCE values and the stored token from the wrapper. GetToken then builds a key from the
 * authorisation code and the PKCE values and, under a mutex named by that key, reuses the cached
 * token if it is still valid. Otherwise it takes a global lock, rereads storage, and requests and
 * saves a new token only if no valid one is found. DropboxOAuthCache is the state that all these
 * steps read and replace.
 */
using cloud.solutions.Migration.Core.OAuth.Dropbox;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Dropbox;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Services;
using NLog;
using System;

namespace MelveVia.Migrate.Migration.Core.OAuth.Dropbox
{
    public class DropboxTokenManager : BaseDropboxTokenManager, IDropboxTokenManager
    {
        private static readonly Logger Logger = LogManager.GetLogger("MelveVia.DropboxTokenManager");
        private readonly IGlobalLockManager _globalLockManager;
        /// <summary>
        /// Reads and writes the stored PKCE values and tokens, and also builds the lock manager, so
        /// a wrapper passed to the constructor replaces both.
        /// </summary>
        private IDropboxTokensWrapper _dropboxTokensWrapper;

        /// <summary>
        /// When true, GetToken skips OAuth entirely and returns TeamMemberFileAccessToken.
        /// </summary>
        public bool IsTeamMemberFileAccessToken => _dropboxTokensWrapper.IsTeamMemberFileAccessToken;

        public string TeamMemberFileAccessToken => _dropboxTokensWrapper.TeamMemberFileAccessToken;

        /// <summary>
        /// The base constructor runs first and sets _configuration and _adminEmail, which the
        /// default wrapper and the locking code below use.
        /// </summary>
        public DropboxTokenManager(Configuration configuration, string clientId, string adminEmail, IDropboxTokensWrapper dropboxTokensWrapper = null) : base(configuration, clientId, adminEmail)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(clientId, nameof(clientId));
            ThrowIf.Argument.IsEmpty(adminEmail, nameof(adminEmail));
            _dropboxTokensWrapper = dropboxTokensWrapper ?? new DropboxTokensWrapper(_configuration);
            // The lock manager comes from the wrapper, so a substitute wrapper also controls
            // locking.
            _globalLockManager = _dropboxTokensWrapper.BuildLockManager();
        }

        /// <summary>
        /// Must run before GetToken on the OAuth path, because GetToken reads
        /// DropboxPKCE.CodeVerifier and CodeChallenge.
        /// </summary>
        public void Initialize()
        {
            var tokens = _dropboxTokensWrapper.GetTokens();
            DropboxPKCE = tokens.DropboxPKCE;
            DropboxOAuthCache = tokens.DropboxOAuthCache;
        }

        /// <summary>
        /// Acquires a valid Dropbox access token.
        /// </summary>
        /// <returns>
        /// Returns the valid access token string.
        /// </returns>
        /// <exception cref="MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions.DropboxExporterException">
        /// Thrown when no access token could be acquired.
        /// </exception>
        /// <exception cref="MelveVia.Migrate.Migration.Core.CustomExceptions.ObtainTokenAccessException">
        /// Wraps inner exceptions like getting token from Dropbox.
        /// </exception>
        public string GetToken()
        {
            string token;
            // Takes the OAuth path unless the wrapper reports a team-member file access token.
            if (!IsTeamMemberFileAccessToken)
            {
                // Get key
                string key = ObtainDropboxAccessTokenParameters.BuildKey(
                    _configuration.DropboxAuthorisationCodeExport,
                    DropboxPKCE.CodeVerifier,
                    DropboxPKCE.CodeChallenge
                    );
                // The key names the mutex and is logged as the reason for a token request, so
                // calls with the same code and PKCE values are serialised.
                token = GetAccessTokenLoop(key);

                if (string.IsNullOrEmpty(token))
                {
                    throw new DropboxExporterException("DROPBOX_AUTHORISATION_CODE_EXPORT is missing or invalid");
                }
            }
            else
            {
                Logger.Trace("else if unprotected export member");
                token = TeamMemberFileAccessToken;
            }

            // Also covers the team-member path, where an empty token from the wrapper would
            // otherwise be returned.
            if (string.IsNullOrEmpty(token))
            {
                throw new DropboxExporterException("DROPBOX_AUTHORISATION_CODE_EXPORT is missing or invalid");
            }

            return token;
        }

        private string GetAccessTokenLoop(string key)
        {
            try
            {
                Logger.Trace("Retrieving Access Token from DB, if not available request new one");
                // We lock the token queue so that there can only ever be one instance grabbing an access token.
                MutexLocker.LockAndExecute(() =>
                {
                    // A valid in-memory token means no storage read and no request are needed.
                    if (CheckCachedAccessTokenValid())
                    {
                        Logger.Trace<DateTime?>("Using cached Access Token from DB, expires at (UTC) <{0}>", DropboxOAuthCache?.ExpiredAtUtc);
                    }
                    else
                    {
                        Logger.Trace<string>("Cached Access Token expired or does not exist, we request new one with reason => <{0}>", key);
                        
                        // With no refresh token cached, the request is flagged as using the
                        // authorisation code; otherwise the cached refresh token and team id are
                        // passed along.
                        if (string.IsNullOrEmpty(DropboxOAuthCache?.RefreshToken))
                        {
                            ObtainAccessToken(true, string.Empty, string.Empty, key);
                        }
                        else
                        {
                            ObtainAccessToken(false, DropboxOAuthCache?.RefreshToken, DropboxOAuthCache?.TeamId, key);
                        }

                        // After a request or a storage reuse, an empty token means the attempt
                        // failed.
                        if (string.IsNullOrEmpty(DropboxOAuthCache?.AccessToken))
                        {
                            throw new ObtainTokenAccessException("Access token could not be retrieved");
                        }
                    }
                }, key, -1);
                
                return DropboxOAuthCache?.AccessToken;
            }
            catch (Exception exception)
            {
                // Any failure, including the one thrown above, is rewrapped with the innermost
                // exception's message, so callers see ObtainTokenAccessException rather than the
                // original type.
                throw new ObtainTokenAccessException("Call to get Dropbox Token has failed, inner error : " + exception.GetBaseException().Message, exception);
            }
        }

        /// <summary>
        /// Chooses the global lock scope and then runs the locked fetch; the using block disposes
        /// the lock when the fetch returns or throws.
        /// </summary>
        private void ObtainAccessToken(bool authorizationCodeProvided, string refreshToken, string teamId, string reason)
        {
            Logger.Trace("Call GetAccessTokenLoop to retrieve or create new access token");

            // In multi-server mode the lock is built on an empty InternalDocument with the reason
            // key; otherwise it is built from the configuration and the admin email.
            if (_configuration.MultiServerMigration)
            {
                using (GlobalLock globalMutex = _globalLockManager.AquireLock(new InternalDocument(), null, _configuration.MigrationPlatform, reason, true))
                {
                    ObtainAccessTokenLocked(teamId, refreshToken, reason, authorizationCodeProvided);
                }
            }
            else
            {
                using (GlobalLock globalMutex = _globalLockManager.AquireLock(new InternalDocument(_configuration, _adminEmail), null, _configuration.MigrationPlatform, _adminEmail, false))
                {
                    ObtainAccessTokenLocked(teamId, refreshToken, reason, authorizationCodeProvided);
                }
            }
        }

        private void ObtainAccessTokenLocked(string teamId, string refreshToken, string reason, bool authorizationCodeProvided)
        {
            // Storage is reread after taking the lock, so a token saved by an earlier holder of
            // the lock is reused and no second request is made.
            var authTokenCache = _dropboxTokensWrapper.GetToken();

            if (CheckCachedAccessTokenValid(authTokenCache?.AccessToken, authTokenCache?.ExpiredAtUtc))
            {
                Logger.Trace<string, DateTime?>("Using cached Dropbox access token <{0}>, expires at (UTC) <{1}>", reason, authTokenCache?.ExpiredAtUtc);

                DropboxOAuthCache = authTokenCache;
                return;
            }

            if (authorizationCodeProvided)
            {
                Logger.Trace<string>("Require new Access Token from Dropbox using Authorization Code. Reason => <{0}>", reason);
            }
            else
            {
                Logger.Trace<string>("Require new Access Token from Dropbox using Refresh Token. Reason => <{0}>", reason);
            }

            var token = TokenRequest(authorizationCodeProvided);
            // Converts the relative lifetime to an absolute UTC expiry; for example, ExpiresIn
            // 14400 at 10:00 UTC gives 14:00 UTC.
            token.ExpiredAtUtc = DateTime.UtcNow.AddSeconds(token.ExpiresIn);
            // The token is saved under the admin email before the in-memory cache is replaced.
            _dropboxTokensWrapper.SaveToken(_adminEmail, token);

            DropboxOAuthCache = token;

            Logger.Trace<DateTime>("Got new Dropbox access token, expired at <{0}>", token.ExpiredAtUtc);
        }
    }
}
