/*
 * Creates and caches Dropbox SDK clients for export work and supplies the Polly retry policy used
 * around Dropbox calls. The constructor builds one HttpClient shared by all instances. It
 * initializes the token manager before it configures the policy and fetches a token, then builds a
 * team client. TeamClient and Client(...) rebuild clients from a fresh token when the cached
 * access token is no longer valid, except in team member file access token mode. MainPolicy
 * retries only exceptions that ExceptionFilter accepts, waiting either the rate-limit retry-after
 * value or an exponential backoff based on SLEEP_TIME.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using Dropbox.Api;
using Dropbox.Api.Auth;
using Dropbox.Api.Common;
using NLog;
using Polly;

namespace MelveVia.Migrate.Migration.Dropbox.Services
{
        public abstract class DropboxService
    {
        /// <summary>
        /// Base delay in milliseconds for the backoff 400 * 1.3^attempt, e.g. attempt 1 waits 520
        /// ms and attempt 3 waits about 879 ms.
        /// </summary>
        public const int SLEEP_TIME = 400;

        private static readonly Logger Logger =
            LogManager.GetLogger(Common.Constants.EXPORT_DROPBOX_LOGGER_NAME);

        protected readonly Core.Configuration Configuration;
        private readonly DropboxClientConfig _clientConfig;

        /// <summary>
        /// Per-member user clients keyed by GetClientId; reads and writes happen under
        /// ClientsLockObject.
        /// </summary>
        private readonly ConcurrentDictionary<string, DropboxClient> _clients = new ConcurrentDictionary<string, DropboxClient>();
        private DropboxTeamClient _teamClient;

        /// <summary>
        /// Static and shared by every instance; the first constructed instance creates it, and its
        /// timeout comes from that instance's DropboxTimeoutExport.
        /// </summary>
        protected static System.Net.Http.HttpClient HttpClient;
        private IDropboxTokenManager _tokenManager;
        private Policy _policy;
        public Policy MainPolicy => _policy;

        /// <summary>
        /// Static locks, so TeamClient and Client calls are serialized across all instances, not
        /// just within one.
        /// </summary>
        private static readonly object TeamClientLockObject = new object();
        private static readonly object ClientsLockObject = new object();

        protected DropboxService(IDropboxServiceInitArgs dropboxServiceInitArgs)
        {
            ThrowIf.Argument.IsNull(dropboxServiceInitArgs, nameof(dropboxServiceInitArgs));
            ThrowIf.Argument.IsNull(dropboxServiceInitArgs.Configuration, nameof(dropboxServiceInitArgs.Configuration));
            Configuration = dropboxServiceInitArgs.Configuration;
            if (HttpClient == null)
            {
                var httpClient = HttpClientFactory.Create(new LoggingHandler(Configuration, new RetryExecuterBase(
                    new ObbeNo.Common.Utils.RetryExecuterConfiguration())));
                httpClient.Timeout = TimeSpan.FromMilliseconds(Configuration.DropboxTimeoutExport);
                HttpClient = httpClient;
            }
            // MaxRetriesOnError is 0 so the SDK does not retry on its own and retry decisions are
            // left to MainPolicy.
            _clientConfig = new DropboxClientConfig(VersionHelper.GetUserAgent())
            {
                HttpClient = HttpClient,
                MaxRetriesOnError = 0
            };
            _tokenManager = dropboxServiceInitArgs.TokenManager;
            // Initialize must run first: ConfigRetryRequestPolicy's filter and GetToken both read
            // the token manager.
            _tokenManager.Initialize();
            ConfigRetryRequestPolicy(dropboxServiceInitArgs);
            var dropboxToken = GetToken();

            // Team member file access token mode needs a non-empty token; the other mode needs an
            // authorization code and a PKCE code verifier before the team client is built from the
            // token.
            if (_tokenManager.IsTeamMemberFileAccessToken)
            {
                if (string.IsNullOrEmpty(_tokenManager.TeamMemberFileAccessToken))
                {
                    throw new DropboxExporterException("TeamMemberFileAccessToken is null or empty.");
                }

                _teamClient = new DropboxTeamClient(dropboxToken, _clientConfig);
            }
            else
            {
                if (string.IsNullOrEmpty(Configuration.DropboxAuthorisationCodeExport))
                {
                    throw new DropboxExporterException("DropboxAuthorisationCode is null or empty.");
                }

                if (string.IsNullOrEmpty(_tokenManager.DropboxPKCE?.CodeVerifier))
                {
                    throw new DropboxExporterException("Use PCKE: '_tokenManager.DropboxPKCE?.CodeVerifier' is null or whitespace.");
                }

                _teamClient = new DropboxTeamClient(dropboxToken, _clientConfig);
            }
        }

        public DropboxTeamClient TeamClient
        {
            get
            {
                lock (TeamClientLockObject)
                {
                    // In file access token mode the team client is never replaced; otherwise an
                    // invalid cached token causes a new team client to be built from a freshly
                    // obtained token.
                    if (!_tokenManager.IsTeamMemberFileAccessToken
                        && !_tokenManager.CheckCachedAccessTokenValid())
                    {
                        Logger.Trace($"Token expires at UTC {_tokenManager.DropboxOAuthCache?.ExpiredAtUtc}");
                        _teamClient = new DropboxTeamClient(GetToken(), _clientConfig);
                    }

                    return _teamClient;
                }
            }
        }

        /// <summary>
        /// Returns the cached client for the computed key while the token is valid; otherwise it
        /// drops the entry and builds a new client from TeamClient, which may itself refresh the
        /// token.
        /// </summary>
        public DropboxClient Client(MigrationContext migrationContext)
        {
            var identifier = GetClientId(migrationContext.TeamMemberId, migrationContext, migrationContext.PathRoot);

            lock (ClientsLockObject)
            {
                if (_clients.TryGetValue(identifier, out var dropboxClient))
                {
                    if (_tokenManager.IsTeamMemberFileAccessToken || _tokenManager.CheckCachedAccessTokenValid())
                    {
                        Logger.Trace($"Token is still valid. Client will be served from cache. Key:{identifier}");
                        return dropboxClient;
                    }
                    else
                    {
                        Logger.Trace($"Token is not valid. Key:{identifier}");
						// Removing the stale entry lets the TryAdd calls below store a client
						// built from the refreshed team client.
						_clients.TryRemove(identifier, out var _);
                    }
                }

                Logger.Trace($"Will try to add new client to cache with Id:{identifier}");

                // Only a namespace path root is applied with WithPathRoot; root, home or other
                // path roots change the cache key but the client is built as in the branch without
                // a path root.
                if(migrationContext.PathRoot != null && migrationContext.PathRoot.IsNamespaceId) {
                    // TeamClient takes TeamClientLockObject while ClientsLockObject is held, so
                    // the locks are acquired in that order.
                    _clients.TryAdd(identifier,
                        migrationContext.Context == Context.AsAdmin
                            ? TeamClient.AsAdmin(migrationContext.TeamMemberId).WithPathRoot(migrationContext.PathRoot)
                            : TeamClient.AsMember(migrationContext.TeamMemberId).WithPathRoot(migrationContext.PathRoot)
                    );
                } else if(migrationContext.Context != Context.Unset) {
                    _clients.TryAdd(identifier,
                        migrationContext.Context == Context.AsAdmin
                            ? TeamClient.AsAdmin(migrationContext.TeamMemberId)
                            : TeamClient.AsMember(migrationContext.TeamMemberId)
                    );
                }

                // If Context is Unset and there is no namespace path root, nothing was added and
                // this indexer throws KeyNotFoundException.
                return _clients[identifier];
            }
        }

        /// <summary>
        /// With no path root the key is member id plus Context, e.g. "m1:AsMember". Otherwise it
        /// uses migrationContext's own string form plus the path root kind and, for a namespace id
        /// or root, its value, e.g. "m1:{migrationContext}:IsNamespaceId:{namespace id}".
        /// </summary>
        private static string GetClientId(string teamMemberId, MigrationContext migrationContext, PathRoot pathRoot)
        {
            if (pathRoot == null)
            {
                return $"{teamMemberId}:{migrationContext.Context}";
            }
            else if (pathRoot.IsNamespaceId)
            {
                return $"{teamMemberId}:{migrationContext}:{nameof(pathRoot.IsNamespaceId)}:{pathRoot.AsNamespaceId.Value}";
            }
            
            else if (pathRoot.IsRoot)
            {
                return $"{teamMemberId}:{migrationContext}:{nameof(pathRoot.IsRoot)}:{pathRoot.AsRoot.Value}";
            }
            else if (pathRoot.IsOther)
            {
                return $"{teamMemberId}:{migrationContext}:{nameof(pathRoot.IsOther)}";
            }
            else if (pathRoot.IsHome)
            {
                return $"{teamMemberId}:{migrationContext}:{nameof(pathRoot.IsHome)}";
            }
            else 
            {
                return $"{teamMemberId}:{migrationContext}";
            }
        }

        //Used in RetryDelegate
        public static void LogError(Exception exception, TimeSpan? timespan, int retryCount, Polly.Context context)
        {
            // A null delay is logged as "<NULL>" rather than an empty string.
            var time = timespan != null ? timespan.ToString() : "<NULL>";
            // SourceId comes from the Polly context data; when it is missing, FindContextInfoByKey
            // returns null and the concatenation adds nothing.
            Logger.Error(exception,
                $"Call failed {context.CorrelationId}:" + FindContextInfoByKey(context, "SourceId")
                                                 + " waiting: " + time + " retryCount: " + retryCount + " - OpKey" + context.OperationKey + " - PolicyKey" + context
                                                     .PolicyKey + " Inner Exception: " + exception?.InnerException
                                                     ?.Message);
        }
        /// <summary>
        /// Returns null for an empty key, a null context or a key not present in the context.
        /// </summary>
        private static object FindContextInfoByKey(Polly.Context context, string key)
        {
            if (!string.IsNullOrEmpty(key) && context != null)
            {
                if (context.TryGetValue(key, out var val))
                {
                    return val;
                }
            }

            return null;
        }

        /// <summary>
        /// Returning true tells the policy to retry. Most paths return false, and an invalid access
        /// token throws out of the filter instead of returning.
        /// </summary>
        private bool ExceptionFilter(Exception e)
        {
            if (e != null)
            {
                Logger.Error(e, "HandlerExceptionError! {BaseException}", e.GetBaseException());
                // Only one level of AggregateException is unwrapped, and only its first inner
                // exception is examined.
                if (e is AggregateException aggregateException) {
					e = aggregateException.InnerException;
				}

				if (e is DropboxException dropboxException)
                {
                    Logger.Error("DropboxException: {DropboxException}", dropboxException);

                    if (dropboxException is HttpException httpException1)
                    {
                        Logger.Error(httpException1,
                            $"HttpException in DropboxService occured with Status Code {httpException1.StatusCode} RequestUri {httpException1.RequestUri} Message {httpException1.Message}");
                        // HTTP failures are classified solely by status code through
                        // ShouldRetryForHttpStatusCode.
                        return ShouldRetryForHttpStatusCode((HttpStatusCode) httpException1.StatusCode);
                    }

                    if (dropboxException is AuthException authException)
                    {
                        // In file access token mode auth errors are never retried and never
                        // escalated to an exception.
                        if (_tokenManager.IsTeamMemberFileAccessToken)
                        {
                            return false;
                        }

                        Logger.Error(authException,
                            $"HttpException in DropboxService occured with Message: {authException.Message} ErrorResponse {authException.ErrorResponse}");
                        if (authException.ErrorResponse.IsInvalidAccessToken)
                        {
                            Logger.Trace("Invalid_Token!");
                            // Throwing here leaves the filter with an exception, so an invalid
                            // token ends the call rather than being retried.
                            throw new DropboxExporterException("DropboxAuthorisationCode is null or empty.");
                        }
                        return false;
                    }

                    if (dropboxException is RateLimitException)
                    {
                        return true;
                    }

                    if (dropboxException is RetryException)
                    {
                        return true;
                    }

                    // Async job and group poll errors are retried only when Dropbox reports an
                    // internal error.
                    if (dropboxException is ApiException<global::Dropbox.Api.Async.PollError> pollError)
                    {
                        return pollError.ErrorResponse.IsInternalError;
                    }

                     if (dropboxException is ApiException<global::Dropbox.Api.Team.GroupsPollError> groupsPollError)
                    {
                        return groupsPollError.ErrorResponse.IsInternalError;
                    }

                    if (dropboxException is ApiException<RateLimitError>)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Retries 403, 429, 499, 500, 502, 503, 504 and 505. 413 is logged and not retried, and
        /// any other status is not retried.
        /// </summary>
        private static bool ShouldRetryForHttpStatusCode(HttpStatusCode httpStatusCode)
        {
            switch (httpStatusCode)
            {
                case HttpStatusCode.Forbidden:
                case HttpStatusCode.TooManyRequests:
                case (HttpStatusCode)499:
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.BadGateway:
                case HttpStatusCode.ServiceUnavailable:
                case HttpStatusCode.GatewayTimeout:
                case HttpStatusCode.HttpVersionNotSupported:
                    return true;
                case HttpStatusCode.RequestEntityTooLarge:
                    Logger.Error("Webhook. Payload to large");
                    return false;
                default:
                    return false;
            }
        }
        private void ConfigRetryRequestPolicy(IDropboxServiceInitArgs dropboxServiceInitArgs)
        {
            // WaitAndRetry allows MaxRetryCount retries after the first attempt, so a call can run
            // up to MaxRetryCount + 1 times. The delegate computes each wait and LogError records
            // each retry.
            _policy = Policy.Handle<Exception>(ExceptionFilter).WaitAndRetry(
                dropboxServiceInitArgs.MaxRetryCount,
                (retryAttempt, exception, context) =>
                {
                    // This unwraps the same AggregateException level that ExceptionFilter unwraps,
                    // so the delay is computed from the same exception that the filter classified.
                    if (exception is AggregateException) {
						exception = exception.InnerException;
					}

					// A RateLimitException is recognized either directly or one level inside
					// another exception; the inner one takes precedence when both exist.
					if (exception is RateLimitException || exception?.InnerException is RateLimitException)
                    {
                        var rateLimitException = exception as RateLimitException;
                        if (exception?.InnerException is RateLimitException exceptionInnerException)
                        {
                            rateLimitException = exceptionInnerException;
                        }
                        // Without an error response there is no retry-after hint, so the
                        // exponential backoff is used.
                        if (rateLimitException?.ErrorResponse == null) return TimeSpan.FromMilliseconds(SLEEP_TIME * Math.Pow(1.3, retryAttempt));
                        var errorResponse =
                            rateLimitException.ErrorResponse as global::Dropbox.Api.Auth.RateLimitError;

                        // RetryAfter is parsed through its string form as seconds, e.g. a
                        // RetryAfter of 5 waits 5 s. If parsing fails, the code falls through to
                        // the backoff below.
                        if (double.TryParse(errorResponse?.RetryAfter.ToString(), out double until))
                        {
                            Logger.Trace("Dropbox Exception RateLimitException with Error Response {until}", until);
                            return TimeSpan.FromSeconds(until);
                        }
                    }

                    // This backoff is used when the exception is not rate limiting or no
                    // retry-after value could be read.
                    return TimeSpan.FromMilliseconds(SLEEP_TIME * Math.Pow(1.3, retryAttempt));
                },
                (exception, timeSpan, retryCount, context) => { LogError(exception, timeSpan, retryCount, context); });
        }

        /// <summary>
        /// Used by the constructor and by TeamClient whenever a team client is rebuilt.
        /// </summary>
        protected string GetToken()
        {
            return _tokenManager.GetToken();
        }
    }
}
