/*
 * Hands out Microsoft access tokens for Exchange Web Services, SharePoint and Graph. A cached
 * token is returned while it still has more than a minute of life; otherwise a new one is fetched
 * and written back to the cache. The constructor fixes the mode once: in Janus mode fetches go
 * through a requester resolved from DI, otherwise through the injected generator or
 * caller-supplied delegates. Each public method builds a cache key, then runs load, validity
 * check, fetch and save as one call to MutexLocker, or, for delegated Graph tokens in multi-server
 * runs, inside a Redis-backed global lock. Failures are rethrown wrapped in
 * ObtainTokenAccessException.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using NLog;

namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    public class MicrosoftTokenManager : IMicrosoftTokenManager
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(MicrosoftTokenManager));

        #region Members

        private readonly Configuration _configuration;
        private readonly IOAuthTokenGenerator _oAuthTokenGenerator;
        /// <summary>
        /// True when fetches go through _microsoftAccessTokenRequester; it is fixed at
        /// construction, and it also makes delegated Graph requests that miss the cache throw
        /// NotSupportedException.
        /// </summary>
        private readonly Boolean _isGraphJanusMode;
        /// <summary>
        /// Set only in Janus mode and null otherwise; every use of it sits behind a
        /// _isGraphJanusMode check.
        /// </summary>
        private readonly IMicrosoftAccessTokenRequester _microsoftAccessTokenRequester;
        private readonly IMicrosoftGraphTokenProvider _microsoftGraphTokenProvider;
        /// <summary>
        /// Created only when not in Janus mode and MultiServerMigration is on;
        /// GetGraphAccessTokenDelegated falls back to MutexLocker when it is null.
        /// </summary>
        private readonly IGlobalLockManager _globalLockManager;

        #endregion

        #region .Ctor

        public MicrosoftTokenManager(Configuration configuration, IOAuthTokenGenerator oAuthTokenGenerator,
            IMicrosoftGraphTokenProvider microsoftGraphTokenProvider)
        {
            _oAuthTokenGenerator = oAuthTokenGenerator ?? throw new ArgumentNullException(nameof(oAuthTokenGenerator));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _microsoftGraphTokenProvider =
                microsoftGraphTokenProvider ?? throw new ArgumentNullException(nameof(microsoftGraphTokenProvider));
            // Janus mode needs deprovisioning or coop to be on and certificate auth not explicitly
            // true. A null MaasSettings makes the ?. yield null, which is not true, so coop with
            // no MaaS settings still selects Janus mode.
            _isGraphJanusMode = (_configuration.IsDeprovisioningMode || _configuration.IsCoop) &&
                configuration.MaasSettings?.AuthBasedOnCertificate != true;
            if (_isGraphJanusMode)
            {
                Logger.Trace("Initializing MaaS token manager for token retrieval");
                // The requester comes from the DI container rather than the constructor; a null
                // resolution throws ObtainTokenAccessException, so Janus mode never runs without
                // it.
                _microsoftAccessTokenRequester = DIProvider.Resolve<IMicrosoftAccessTokenRequester>() ??
                    throw new ObtainTokenAccessException(
                        "Can not resolve dependency to IMicrosoftAccessTokenRequester.");
                // Returning here means Janus mode never creates the global lock manager and skips
                // the LGF trace.
                return;
            }
            else if (_configuration.MultiServerMigration)
            {
                _globalLockManager = new RedisLockManager(_configuration);
            }

            Logger.Trace("Initializing LGF token manager for token retrieval");
        }

        #endregion

        #region Public Members

        public string GetExchangeWebServicesAccessToken(AuthenticatedServiceConfiguration serviceConfig,
            bool isTestConnection = false)
        {
            ThrowIf.Argument.IsNull(serviceConfig, nameof(serviceConfig));
            try
            {
                var accessToken = string.Empty;
                var oAuthCache = new MicrosoftAccessTokenCache(_configuration);
                // A test connection bypasses the cache entirely: it always uses
                // _oAuthTokenGenerator, even in Janus mode, and does not save the token, so a
                // check never reads or writes a cached entry.
                if (isTestConnection)
                {
                    Logger.Trace("Get {tokenType} access token from Azure...",
                        MicrosoftAccessTokenType.ExchangeWebServices);
                    var microsoftAccessTokenData =
                        TaskHelper.ExecuteSyncTask(() => _oAuthTokenGenerator.GetExchangeTokenAsync(serviceConfig));
                    Logger.Trace("Access Token for {tokenType} successfully obtained and expires at : {expires}",
                        MicrosoftAccessTokenType.ExchangeWebServices,
                        microsoftAccessTokenData.ExpiredAtUtc);
                    return microsoftAccessTokenData.AccessToken;
                }

                Logger.Trace("Get {tokenType} access token from the cache or Azure ...",
                    MicrosoftAccessTokenType.ExchangeWebServices);
                // The generator derives the cache key from the service configuration; the same key
                // is also passed to MutexLocker below.
                var key = _oAuthTokenGenerator.TokenKey(serviceConfig);
                MutexLocker.LockAndExecute(() =>
                {
                    // A cache hit is accepted only if IsTokenValid confirms more than 60 seconds
                    // of life remain; otherwise the code falls through and fetches.
                    if (oAuthCache.Load(key) && IsTokenValid(oAuthCache))
                    {
                        Logger.Trace("Access Token found in the cache for key : {key} and expires at {expired}", key,
                            oAuthCache?.ExpiredAtUtc);
                        accessToken = oAuthCache.AccessToken;
                        return;
                    }

                    Logger.Trace("Access Token for {key} has not been found in the cache", key);

                    // Janus mode asks the requester for an ExchangeWebServices token with a null
                    // third argument; otherwise the generator is called as in the test path.
                    var oAuthResponse = _isGraphJanusMode
                        ? TaskHelper.ExecuteSyncTask(() =>
                            _microsoftAccessTokenRequester.GetAccessToken(_configuration.MaasSettings,
                                MicrosoftAccessTokenType.ExchangeWebServices, null))
                        : TaskHelper.ExecuteSyncTask(() => _oAuthTokenGenerator.GetExchangeTokenAsync(serviceConfig));
                    // An empty token is rejected before anything is cached, so this path never
                    // writes a blank token to the cache.
                    if (oAuthResponse == null || string.IsNullOrEmpty(oAuthResponse.AccessToken))
                    {
                        throw new ObtainTokenAccessException("Access token response is null or empty");
                    }

                    Logger.Trace("Access Token for {tokenType} successfully obtained and expires at : {expires}",
                        MicrosoftAccessTokenType.ExchangeWebServices, oAuthResponse.ExpiredAtUtc);
                    accessToken = oAuthResponse.AccessToken;
                    oAuthCache.Id = key;
                    oAuthCache.AccessToken = oAuthResponse.AccessToken;
                    oAuthCache.ExpiredAtUtc = oAuthResponse.ExpiredAtUtc;
                    // Saving inside the locked call with synchronous: true keeps the write in
                    // sequence with the load the next caller for this key performs.
                    oAuthCache.Save(synchronous: true);
                }, key);
                return accessToken;
            }
            catch (Exception ex)
            {
                // Every failure, including the ObtainTokenAccessException thrown above, is wrapped
                // again, with the outer message prefixed to the inner one.
                throw new ObtainTokenAccessException("Failed to obtain Exchange WebServices access token. " +
                    ex.Message, ex);
            }
        }

        public MicrosoftAccessTokenData GetSharePointAccessToken(
            Func<ObtainSharePointAccessTokenParameters, MicrosoftAccessTokenData> obtainAccessTokenFunc,
            ObtainSharePointAccessTokenParameters parameters)
        {
            ThrowIf.Argument.IsNull(parameters, nameof(parameters));
            try
            {
                Logger.Trace("Get {tokenType} access token from the cache or Azure ...",
                    MicrosoftAccessTokenType.Sharepoint);

                // BuildKey also rewrites parameters.SiteUrl to scheme and host when it is an
                // absolute URL, so the later log and the Janus request see the shortened value.
                var key = parameters.BuildKey();
                var result = new MicrosoftAccessTokenData();
                MutexLocker.LockAndExecute(() =>
                {
                    var oAuthCache = new MicrosoftAccessTokenCache(_configuration);
                    if (oAuthCache.Load(key) && IsTokenValid(oAuthCache))
                    {
                        Logger.Trace("Access Token found in the cache for siteUrl : {siteUrl} and expires at {expired}",
                            parameters.SiteUrl, oAuthCache?.ExpiredAtUtc);

                        result.AccessToken = oAuthCache.AccessToken;
                        // A null cached expiry would become DateTime.MinValue here, though
                        // IsTokenValid has already refused such entries.
                        result.ExpiredAtUtc = oAuthCache.ExpiredAtUtc.GetValueOrDefault();
                        result.Key = oAuthCache.Id;
                        return;
                    }

                    Logger.Trace("Access Token for {tokenKey} has not been found in the cache", key);

                    // In Janus mode the site URL is passed to the requester; otherwise the
                    // caller's delegate performs the fetch.
                    var oAuthResponse = _isGraphJanusMode
                        ? TaskHelper.ExecuteSyncTask(() =>
                            _microsoftAccessTokenRequester.GetAccessToken(_configuration.MaasSettings,
                                MicrosoftAccessTokenType.Sharepoint, parameters.SiteUrl))
                        : obtainAccessTokenFunc(parameters);
                    if (oAuthResponse == null || string.IsNullOrEmpty(oAuthResponse.AccessToken))
                    {
                        throw new ObtainTokenAccessException("Access token response is null or empty");
                    }

                    Logger.Trace("Access Token for {tokenType} successfully obtained and expires at : {expires} {siteUrl}",
                        MicrosoftAccessTokenType.Sharepoint, oAuthResponse.ExpiredAtUtc, parameters.SiteUrl);

                    result.AccessToken = oAuthResponse.AccessToken;
                    result.ExpiredAtUtc = oAuthResponse.ExpiredAtUtc;
                    // result.Key is the hashed key, matching the Id stored in the cache entry.
                    result.Key = key;

                    oAuthCache.Id = key;
                    oAuthCache.AccessToken = oAuthResponse.AccessToken;
                    oAuthCache.ExpiredAtUtc = oAuthResponse.ExpiredAtUtc;
                    oAuthCache.Save(synchronous: true);
                }, key);
                return result;
            }
            catch (Exception ex)
            {
                // GetBaseException surfaces the innermost message, unlike the other methods, which
                // use the caught exception's own message.
                throw new ObtainTokenAccessException($"Failed to obtain Sharepoint access token. {ex.GetBaseException().Message}",
                    ex);
            }
        }

        public MicrosoftAccessTokenData GetGraphAccessTokenApplication(
            Func<ObtainGraphAccessTokenParametersApplication, MicrosoftAccessTokenData> obtainAccessTokenFunc,
            ObtainGraphAccessTokenParametersApplication parameters)
        {
            ThrowIf.Argument.IsNull(parameters, nameof(parameters));

            try
            {
                var key = parameters.BuildKey();
                var result = new MicrosoftAccessTokenData();
                MutexLocker.LockAndExecute(() =>
                {
                    var oAuthCache = new MicrosoftAccessTokenCache(_configuration);
                    // A test connection deletes the cached entry first, so the load below misses
                    // and a fresh token is fetched and cached in its place.
                    if (parameters.IsTestConnection)
                    {
                        oAuthCache.Delete(key);
                    }

                    if (oAuthCache.Load(key) && IsTokenValid(oAuthCache))
                    {
                        Logger.Trace("Access Token found in the cache for key : {key} and expires at {expired} {permissionType}",
                            key, oAuthCache.ExpiredAtUtc, AzureApplicationPermissionType.Application);

                        result.AccessToken = oAuthCache.AccessToken;
                        result.ExpiredAtUtc = oAuthCache.ExpiredAtUtc.GetValueOrDefault();
                        result.Key = oAuthCache.Id;
                        return;
                    }

                    // Janus mode passes parameters.Scope as the requester's third argument;
                    // otherwise the caller's delegate performs the fetch.
                    var oAuthResponse = _isGraphJanusMode
                        ? TaskHelper.ExecuteSyncTask(() =>
                            _microsoftAccessTokenRequester.GetAccessToken(_configuration.MaasSettings,
                                MicrosoftAccessTokenType.Graph, parameters.Scope))
                        : obtainAccessTokenFunc(parameters);
                    if (oAuthResponse == null || string.IsNullOrEmpty(oAuthResponse.AccessToken))
                    {
                        throw new ObtainTokenAccessException("Access token response is null or empty");
                    }

                    // SaveToken fills both result and the cache entry from the response in one
                    // place.
                    SaveToken(result, oAuthResponse, key, oAuthCache);
                    Logger.Trace("Access Token for {tokenType} successfully obtained and expires at : {expires} {permissionType}",
                        MicrosoftAccessTokenType.Graph, oAuthResponse.ExpiredAtUtc, AzureApplicationPermissionType.Application);
                }, key);
                return result;
            }
            catch (Exception ex)
            {
                // Graph failures are logged here before wrapping; the Exchange and SharePoint
                // paths do not log.
                Logger.Error(ex);
                throw new ObtainTokenAccessException($"Failed to obtain {AzureApplicationPermissionType.Application} Graph access token. "
                    + ex.Message, ex);
            }
        }

        /// <summary>
        /// Copies token, expiry and key into the caller's result object, mirrors them into the
        /// cache entry with key as its Id, and saves synchronously; it mutates both arguments and
        /// returns nothing.
        /// </summary>
        private static void SaveToken(MicrosoftAccessTokenData result, MicrosoftAccessTokenData oAuthResponse, string key,
            MicrosoftAccessTokenCache oAuthCache)
        {
            result.AccessToken = oAuthResponse.AccessToken;
            result.ExpiredAtUtc = oAuthResponse.ExpiredAtUtc;
            result.Key = key;
            oAuthCache.Id = result.Key;
            oAuthCache.AccessToken = result.AccessToken;
            oAuthCache.ExpiredAtUtc = result.ExpiredAtUtc;
            oAuthCache.Save(synchronous: true);
        }

        public MicrosoftAccessTokenData GetGraphAccessTokenDelegated(
            Func<ObtainGraphAccessTokenParametersDelegated, MicrosoftGraphToken> obtainAccessTokenFunc,
            ObtainGraphAccessTokenParametersDelegated parameters, PlatformType platformType)
        {
            ThrowIf.Argument.IsNull(parameters, nameof(parameters));

            try
            {
                string? key = parameters.BuildKey();
                var result = new MicrosoftAccessTokenData();
                // The Redis lock is used only when multi-server migration is on and the lock
                // manager exists; in Janus mode the manager is null, so those runs use
                // MutexLocker.
                if (_configuration.MultiServerMigration && _globalLockManager != null)
                {
                    // Source and destination get separate lock names, since the same parameters
                    // produce the same key on both sides.
                    int migrationPlatformId = platformType ==
                        PlatformType.Source
                        ? _configuration.SourceConnectionId
                        : _configuration.DestinationConnectionId;

                    // For example, key abc on the destination side with DestinationConnectionId 12
                    // gives abc:12.
                    var redisMigrationPlatformKey = $"{key}:{migrationPlatformId}";
                    // The using block disposes the global lock once GetToken returns or throws.
                    using (GlobalLock gLock = _globalLockManager.AquireLock(new InternalDocument(), null,
                               _configuration.MigrationPlatform, redisMigrationPlatformKey, true))
                    {
                        result = GetToken(key, result, parameters, obtainAccessTokenFunc, platformType);
                    }
                }
                else
                {
                    MutexLocker.LockAndExecute(() =>
                    {
                        result = GetToken(key, result, parameters, obtainAccessTokenFunc, platformType);
                    }, key);
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw new ObtainTokenAccessException($"Failed to obtain {AzureApplicationPermissionType.Delegated} Graph access token. {ex.Message}", ex);
            }
        }

        #endregion

        /// <summary>
        /// A token counts as valid only if it is non-empty and expires more than 60 seconds after
        /// now, so it is not handed out just before expiry. For example, one expiring in 45 seconds
        /// fails because now plus 60 seconds is later. A missing expiry becomes DateTime.MinValue
        /// and always fails.
        /// </summary>
        private bool IsTokenValid(MicrosoftAccessTokenCache? oAuthCache)
        {
            if (oAuthCache != null && !string.IsNullOrEmpty(oAuthCache.AccessToken))
            {
                return DateTime.UtcNow.AddSeconds(60) < oAuthCache.ExpiredAtUtc.GetValueOrDefault();
            }

            return false;
        }

        /// <summary>
        /// Shared by both lock branches of GetGraphAccessTokenDelegated; it fills and returns the
        /// same result object it receives.
        /// </summary>
        private MicrosoftAccessTokenData GetToken(string? key, MicrosoftAccessTokenData result,
            ObtainGraphAccessTokenParametersDelegated? parameters,
            Func<ObtainGraphAccessTokenParametersDelegated, MicrosoftGraphToken> obtainAccessTokenFunc,
            PlatformType platformType)
        {
            var oAuthCache = new MicrosoftAccessTokenCache(_configuration);
            if (oAuthCache.Load(key) && this.IsTokenValid(oAuthCache))
            {
                Logger.Trace("Access Token found in the cache for key : {key} and expires at {expired} {permissionType}",
                    key, oAuthCache.ExpiredAtUtc, AzureApplicationPermissionType.Delegated);

                result.AccessToken = oAuthCache.AccessToken;
                result.ExpiredAtUtc = oAuthCache.ExpiredAtUtc.GetValueOrDefault();
                result.Key = oAuthCache.Id;
                return result;
            }


            // Delegated tokens have no Janus route: a cache hit still returns above, but a miss in
            // Janus mode throws.
            if (_isGraphJanusMode)
            {
                throw new NotSupportedException(
                    $"{AzureApplicationPermissionType.Delegated} Graph access token is not supported in this mode");
            }

            // The stored delegated token for this platform side and key supplies the refresh
            // token; with no stored entry there is nothing to refresh from, so it throws.
            var oAuthCacheResult = _microsoftGraphTokenProvider.GetToken(_configuration, platformType, key)
                ?? throw new ObtainTokenAccessException($"Could not found valid authentication information");
            // This writes onto the caller's parameters object, which the delegate then reads.
            parameters.RefreshToken = oAuthCacheResult.RefreshToken;
            var microsoftGraphToken = obtainAccessTokenFunc(parameters);

            // The new Graph token is stored through the provider before the access-token check
            // below, so the provider is updated even if the access token turns out empty.
            _microsoftGraphTokenProvider.SaveToken(_configuration, platformType, key, microsoftGraphToken);
            // Expiry is computed from ExpiresIn relative to now; for example, 3600 seconds gives a
            // time one hour ahead.
            var oAuthResponse = new MicrosoftAccessTokenData
            {
                AccessToken = microsoftGraphToken.AccessToken,
                ExpiredAtUtc = DateTime.UtcNow.AddSeconds(microsoftGraphToken.ExpiresIn)
            };

            if (oAuthResponse == null || string.IsNullOrEmpty(oAuthResponse.AccessToken))
            {
                throw new ObtainTokenAccessException(
                $"Unable to obtain {AzureApplicationPermissionType.Delegated} Microsoft Access Token. Access token response is null or empty");
            }

            SaveToken(result, oAuthResponse, key, oAuthCache);

            Logger.Trace("Access Token for {tokenType} successfully obtained and expires at : {expires} {permissionType}",
                MicrosoftAccessTokenType.Graph, oAuthResponse.ExpiredAtUtc, AzureApplicationPermissionType.Delegated);
            return result;
        }
    }
}
