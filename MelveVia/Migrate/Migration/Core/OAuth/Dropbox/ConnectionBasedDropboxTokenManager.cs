/*
 * Supplies Dropbox access tokens for one stored connection, either straight from configuration or
 * through the OAuth flow with cached and persisted tokens. Initialize must run first, because it
 * loads the PKCE data and any saved token cache from the auth data repository, both keyed by the
 * connection id. GetToken takes a MutexLocker lock on a key. When the cached token is not usable,
 * it also takes a lock from the global lock manager, rereads the saved cache, requests a new token
 * only if one is still needed, and writes the merged cache back for later readers of the same
 * connection.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Models;
using cloud.solutions.Migration.Core.OAuth.Dropbox;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.Core.OAuth.Dropbox
{
    public class ConnectionBasedDropboxTokenManager : BaseDropboxTokenManager, IDropboxTokenManager
    {
        private readonly IGlobalLockManager _redisLockManager;

        private readonly IAuthDataRepository _authDataRepository;

        private readonly int _connectionId;

        public ConnectionBasedDropboxTokenManager(Configuration configuration,
            IAuthDataRepository authDataRepository, int connectionId)
            : base(configuration, "YOUR_DROPBOX_CLIENT_ID", configuration.DropboxAdminEmailExport)
        {
            _authDataRepository = authDataRepository ??
                                  throw new ArgumentNullException(nameof(authDataRepository));
            _connectionId = connectionId;
            _redisLockManager = new RedisLockManager(_configuration);
        }

        /// <summary>
        /// When no authorisation code is configured, the team member file access token from
        /// configuration is used and no OAuth request is made.
        /// </summary>
        public bool IsTeamMemberFileAccessToken => string.IsNullOrEmpty(_configuration.DropboxAuthorisationCodeExport);
        public string TeamMemberFileAccessToken => _configuration.DropboxTeamMemberFileAccessTokenExport;

        public string GetToken()
        {
            string token;
            if (!IsTeamMemberFileAccessToken)
            {
                // Built from the code and the PKCE values, and its key selects both locks used
                // below.
                var accessTokenParameters = new ObtainDropboxAccessTokenParameters(
                    _configuration.DropboxAuthorisationCodeExport,
                    DropboxPKCE.CodeVerifier,
                    DropboxPKCE.CodeChallenge);

                token = AquireTokenWithLock(accessTokenParameters);
            }
            else
            {
                token = TeamMemberFileAccessToken;
            }

            // If either path yields an empty token, an exception is thrown instead of returning
            // it.
            if (string.IsNullOrEmpty(token))
            {
                throw new DropboxExporterException("Could not retrieve dropbox access token for team SQL account!");
            }

            return token;
        }

        private static readonly Logger log = LogManager.GetLogger(nameof(ConnectionBasedDropboxTokenManager));

        private string AquireTokenWithLock(ObtainDropboxAccessTokenParameters accessTokenParameters)
        {
            try
            {
                var token = string.Empty;
                log.Trace($"Aquiring token for {nameof(ConnectionBasedDropboxTokenManager)}");
                var key = accessTokenParameters.BuildKey();
                // Checked in order: a valid cached token is reused, a missing cache or refresh
                // token triggers the authorisation-code exchange, and otherwise the refresh token
                // is used.
                MutexLocker.LockAndExecute(() =>
                {
                    if (!string.IsNullOrEmpty(DropboxOAuthCache?.AccessToken) && CheckCachedAccessTokenValid())
                    {
                        log.Trace($"Cached access token is valid until {DropboxOAuthCache.ExpiredAtUtc}, using this token.");
                        token = DropboxOAuthCache.AccessToken;
                    }
                    else if (DropboxOAuthCache == null || string.IsNullOrEmpty(DropboxOAuthCache.RefreshToken))
                    {
                        // Request with authorization_code
                        token = GetAndCacheAccessToken(true, key);
                    }
                    else
                    {
                        // Request with refresh_token
                        token = GetAndCacheAccessToken(false, key);
                    }
                }, key);

                return token;
            }
            catch (Exception ex)
            {
                // Any failure inside is rethrown as ObtainTokenAccessException, with the innermost
                // exception's message appended.
                throw new ObtainTokenAccessException("Error acquiring tokens. " + ex.GetBaseException().Message, ex);
            }
        }

        private string GetAndCacheAccessToken(bool isAuthorizationCode, string key)
        {
            // The lock on the same key is held across the read, the request and the write below.
            using (_redisLockManager.AquireLock(new InternalDocument(),
                       null, _configuration.MigrationPlatform, key, true))
            {
                // Rereading inside the lock picks up a token that another holder saved in the
                // meantime, which avoids a second request.
                ReadTokenFromCache();
                if (!string.IsNullOrEmpty(DropboxOAuthCache?.AccessToken) && CheckCachedAccessTokenValid())
                {
                    log.Trace($"Cached access token is valid until {DropboxOAuthCache.ExpiredAtUtc}, using this token.");
                    return DropboxOAuthCache.AccessToken;
                }

                var newCache = TokenRequest(isAuthorizationCode);

                // An existing cache keeps its refresh token and team id, and only the access token
                // and its lifetime are replaced.
                if (DropboxOAuthCache == null)
                {
                    DropboxOAuthCache = newCache;
                }
                else
                {
                    DropboxOAuthCache.AccessToken = newCache.AccessToken;
                    DropboxOAuthCache.ExpiresIn = newCache.ExpiresIn;
                }

                // Expiry is computed locally from ExpiresIn, so an ExpiresIn of 3600 puts the
                // expiry one hour from now.
                DropboxOAuthCache.ExpiredAtUtc = DateTime.UtcNow.AddSeconds(newCache.ExpiresIn);
                // An empty refresh token in the response never overwrites the stored one.
                if (!string.IsNullOrEmpty(newCache.RefreshToken))
                {
                    DropboxOAuthCache.RefreshToken = newCache.RefreshToken;
                }

                // Saved under the lower-cased base class name, which is the same identifier
                // ReadTokenFromCache reads.
                var entry = new AuthDataEntry
                {
                    ConnectionId = _connectionId,
                    Data = JsonConvert.SerializeObject(DropboxOAuthCache),
                    Identifier = nameof(BaseDropboxTokenManager).ToLowerInvariant()
                };

                _authDataRepository.InsertOrUpdate(entry);
                return DropboxOAuthCache.AccessToken;
            }
        }

        private void ReadTokenFromCache()
        {
            var entry = _authDataRepository.Get(_connectionId, nameof(BaseDropboxTokenManager).ToLowerInvariant());
            // Missing or empty data leaves the in-memory cache unchanged.
            if (!string.IsNullOrEmpty(entry?.Data))
            {
                DropboxOAuthCache = JsonConvert.DeserializeObject<DropboxOAuthCache>(entry.Data);
            }
        }

        public void Initialize()
        {
            // PKCE data is stored under the lower-cased property name for this connection.
            var entry = _authDataRepository.Get(_connectionId, nameof(DropboxPKCE).ToLowerInvariant());
            if (!string.IsNullOrEmpty(entry?.Data))
            {
                DropboxPKCE = JsonConvert.DeserializeObject<DropboxPKCE>(entry.Data);
            }

            // Without a code verifier the token exchange cannot be built, so initialization fails
            // here.
            if (string.IsNullOrEmpty(DropboxPKCE?.CodeVerifier))
            {
                throw new DropboxExporterException("Could not retrieve PKCE for team SQL account!");
            }

            // Loads any saved token, so GetToken can reuse it without a request.
            ReadTokenFromCache();
        }
    }
}
