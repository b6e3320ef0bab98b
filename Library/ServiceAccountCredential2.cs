/*
 * Attaches an OAuth bearer token to outgoing Google API HTTP requests and renews it when it lapses
 * or when a request comes back 401. Initialize registers the same instance as both an execute
 * interceptor and an unsuccessful-response handler on a ConfigurableHttpClient. Before each
 * request, InterceptAsync checks the cached token. If it is missing or past Expiry, the token is
 * refreshed either through a shared token helper under a named mutex or directly from the selected
 * token requester. Reads and replacements of the cached token go through GetToken and SetToken
 * under one lock object.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Google.Auth;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Http;

internal sealed class ServiceAccountCredential2 : IGoogleHttpHandler, IHttpExecuteInterceptor, IHttpUnsuccessfulResponseHandler, IConfigurableHttpClientInitializer
{
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("CustomerServiceAccountCredential");

    private readonly ServiceAccountCredentialArguments serviceAccountCredentialArguments;

    private readonly IGoogleAccessTokenRequester ServiceAccountCredentialRequester;

    /// <summary>
    /// Guards reads and replacement of the _token reference.
    /// </summary>
    private readonly object _Token_lock = new object();

    private GDataTokenResponse _token;

    public ServiceAccountCredential2(ServiceAccountCredentialArguments arguments)
    {
        serviceAccountCredentialArguments =
            arguments ?? throw new ArgumentNullException(nameof(arguments));
        AccessMethod = new BearerToken.AuthorizationHeaderAccessMethod();
        // A null MaasSettings makes this comparison false, so the DI-resolved requester is used.
        if (arguments.MaasSettings?.AuthBasedOnCertificate == true)
        {
            _logger.Trace($"Using certificate.p12 based authentication method");
            ServiceAccountCredentialRequester = new CertificateBasedGoogleAccessTokenRequester();
        }
        else
        {
            ServiceAccountCredentialRequester = MelveVia.Migrate.Common.DI.DIProvider.Resolve<IGoogleAccessTokenRequester>();
        }

        // A local run overrides whichever requester was picked above; otherwise the certificate
        // requester is used only when DI returned null.
        if (ServiceAccountCredentialRequester == null || LocalGoogleAccessTokenRequester.IsLocalRun)
        {
            // Against the local stand-ins no sign-in service is reached, whatever is registered:
            // the token is local.
            ServiceAccountCredentialRequester = LocalGoogleAccessTokenRequester.IsLocalRun
                ? new LocalGoogleAccessTokenRequester()
                : new CertificateBasedGoogleAccessTokenRequester();
        }
    }

    /// <summary>
    /// The access method used to pass the access token. Default value is an Authorization Header.
    /// </summary>
    private IAccessMethod AccessMethod { get; set; }

    public string GetUserAgent()
    {
        // The user id doubles as the user agent string.
        return serviceAccountCredentialArguments.UserId;
    }

    /// <summary>
    /// The token information of the current access token.
    /// </summary>
    public GDataTokenResponse GetToken()
    {
        lock (_Token_lock)
        {
            return _token;
        }
    }

    public void SetToken(GDataTokenResponse token)
    {
        lock (_Token_lock)
        {
            _token = token;
        }
    }


    #region IConfigurableHttpClientInitializer implementation

    public void Initialize(ConfigurableHttpClient httpClient)
    {
        httpClient.MessageHandler.AddExecuteInterceptor(this);
        httpClient.MessageHandler.AddUnsuccessfulResponseHandler(this);
    }

    #endregion

    #region IHttpExecuteInterceptor implementation

    public async Task InterceptAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Expiry already includes the 60-second margin applied at fetch time, so a token with
        // ExpiresInSeconds 3600 counts as expired here after 3540 seconds.
        if (GetToken() is null || DateTime.UtcNow >= GetToken().Expiry)
        {
            _logger.Trace("Token has expired, trying to get a new one.");
            // Passing true lets the shared-helper path run when a helper is configured. A false
            // result can only come from RefreshAccessTokenWithLock, because the direct path
            // returns true or throws.
            if (!await TryRefreshAccessTokenAsync(cancellationToken, true).ConfigureAwait(false))
            {
                throw new InvalidOperationException(
                    "The access token has expired but we can't refresh it");
            }
        }

        AccessMethod.Intercept(request, GetToken().AccessToken);
    }

    #endregion

    #region IHttpUnsuccessfulResponseHandler implementation

    public async Task<bool> HandleResponseAsync(HandleUnsuccessfulResponseArgs args)
    {
        if (args.Response.StatusCode == HttpStatusCode.Unauthorized)
        {
            // Delays according to the failed-try count, with the bounds 500 and 30000, before
            // deciding whether to retry.
            RetryHelper.Backoff(args.CurrentFailedTry, 500, 30000);
            bool sameAccessToken = false;
            if (GetToken() is not null)
            {
                // Refresh only if the rejected request carried the current token; if another
                // worker already replaced it, returning true retries with the current token and
                // skips a second fetch for the same 401.
                sameAccessToken = GetToken().AccessToken == AccessMethod.GetAccessToken(args.Request);
                if (!sameAccessToken)
                {
                    return true;
                }
            }

            // With no cached token, sameAccessToken stays false, so a 401 that arrives before any
            // token exists is not retried. Passing false skips the shared helper and fetches a new
            // token directly.
            if (sameAccessToken && await TryRefreshAccessTokenAsync(args.CancellationToken, false).ConfigureAwait(false))
            {
                return true;
            }
        }        

        return false;
    }
    

    #endregion

    private async Task<bool> TryRefreshAccessTokenAsync(CancellationToken cancellationToken,
        bool retryOnGetAccessToken)
    {
        // Only the call from InterceptAsync can reach the shared-helper path.
        if (retryOnGetAccessToken && serviceAccountCredentialArguments.GoogleTokenHelper != null)
        {
            return RefreshAccessTokenWithLock();
        }

        await GetAccessTokenAndExpiryInformation(cancellationToken);

        return true;
    }

    private bool RefreshAccessTokenWithLock()
    {
        // The id is built from the user id and the space-joined scopes, so credentials for the
        // same user and scope set share one mutex name; scopes ["a","b"] become "a b".
        var tokenId = serviceAccountCredentialArguments.GoogleTokenHelper.BuildHashedTokenId(
            serviceAccountCredentialArguments.UserId,
            string.Join(" ", serviceAccountCredentialArguments.Scopes));
        _logger.Trace("Using lock {TokenId}", tokenId);

        //Apply locker for accessing shared token
        return MutexLocker.LockAndExecute(() =>
        {
            var token = serviceAccountCredentialArguments.GoogleTokenHelper.GetToken(
                serviceAccountCredentialArguments.UserId,
                string.Join(" ", serviceAccountCredentialArguments.Scopes));
            if (token != null)
            {
                // The helper's token is copied into the cache, either as a new object or by
                // updating the existing one in place.
                if (GetToken() == null)
                {
                    SetToken(new GDataTokenResponse()
                    {
                        Expiry = token.Expiry,
                        AccessToken = token.Token
                    });
                }
                else
                {
                    GetToken().Expiry = token.Expiry;
                    GetToken().AccessToken = token.Token;
                }
            }

            if (GetToken() != null)
            {
                // A token from the helper or cache is reused only if it stays valid for more than
                // 60 more seconds; otherwise a fresh one is fetched while the mutex is still held.
                if (DateTime.UtcNow.AddSeconds(60.0) < GetToken().Expiry)
                {
                    // Use the token created by the other parallel thread
                    _logger.Trace("Using cached token: {TokenId}. Expiry: {TokenExpiry}",
                        tokenId, GetToken().Expiry);
                    return true;
                }
            }
            // Blocks synchronously because the delegate is not async; cancellation is not
            // available on this path.
            GetAccessTokenAndExpiryInformation(default(CancellationToken)).Wait();

            return true;
        }, tokenId, -1);
    }

    private async Task GetAccessTokenAndExpiryInformation(CancellationToken cancellationToken)
    {
        // The requester chosen in the constructor does the actual token request.
        var requestTokenResponse = await this.ServiceAccountCredentialRequester.GetAccessToken(
            serviceAccountCredentialArguments,
            cancellationToken);

        SetToken(new GDataTokenResponse()
        {
            AccessToken = requestTokenResponse.AccessToken,
            ExpiresInSeconds = requestTokenResponse.ExpiresInSeconds,
            Expiry = DateTime.UtcNow.AddSeconds(
                (requestTokenResponse.ExpiresInSeconds - 60).Value), //Safety margin of 60 seconds
            Issued = requestTokenResponse.IssuedUtc,
            RefreshToken = requestTokenResponse.RefreshToken,
            Scope = requestTokenResponse.Scope,
            TokenType = requestTokenResponse.TokenType
        });

        // Runs after every direct fetch, including the one inside the mutex path, passing the user
        // id, space-joined scopes, token and the margin-adjusted expiry.
        serviceAccountCredentialArguments.Notifier?.Invoke(
            serviceAccountCredentialArguments.UserId,
            StringUtil.GetListString(serviceAccountCredentialArguments.Scopes, " "),
            GetToken().AccessToken,
            GetToken().Expiry);

        _logger.Trace("New access token was received successfully");
    }
}
