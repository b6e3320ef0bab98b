/*
 * Base for Dropbox token managers. It validates constructor arguments, holds the PKCE data and the
 * token cache that subclasses load, decides whether a cached access token is still usable, and
 * sends the token request. TokenRequest reads DropboxPKCE and, for refreshes, DropboxOAuthCache,
 * so subclasses must fill those first.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions;
using MelveVia.Migrate.Migration.Dropbox.Export;
using Newtonsoft.Json;
using NLog;
using RestSharp;
using System;
using System.Net;

namespace MelveVia.Migrate.Migration.Core.OAuth.Dropbox
{
    public abstract class BaseDropboxTokenManager
    {
        protected readonly Configuration _configuration;
        protected readonly string _adminEmail;
        protected readonly string _clientId;

        protected BaseDropboxTokenManager(Configuration configuration, string clientId, string adminEmail)
        {
            // An empty client id or admin email is rejected before anything is stored.
            ThrowIf.Argument.IsEmpty(clientId, nameof(clientId));
            ThrowIf.Argument.IsEmpty(adminEmail, nameof(adminEmail));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _clientId = clientId;
            _adminEmail = adminEmail;
        }

        public bool CheckCachedAccessTokenValid()
        {
            // A null cache passes a null token and a null expiry, which count as invalid.
            return CheckCachedAccessTokenValid(DropboxOAuthCache?.AccessToken, DropboxOAuthCache?.ExpiredAtUtc);
        }

        public DropboxPKCE DropboxPKCE { get; protected set; }

        public DropboxOAuthCache DropboxOAuthCache { get; protected set; }

        protected bool CheckCachedAccessTokenValid(string accessToken, DateTime? expiredAtUtc)
        {
            // Requires at least 60 seconds of validity left, so an expiry 30 seconds away counts
            // as expired. A null expiry makes the comparison false.
            return !string.IsNullOrEmpty(accessToken) && DateTime.UtcNow.AddSeconds(60) < expiredAtUtc;
        }

        protected DropboxOAuthCache TokenRequest(bool isAuthorizationCode)
        {
            var client = RestClientFactory.CreateRestClient(new RestClientOptions { UserAgent = VersionHelper.GetUserAgent() });
            var request = new RestRequest("https://api.dropboxapi.com/2/team/data/obtain_access_token", Method.Post);
            // Read for both grant types, so DropboxPKCE must already be set.
            var codeVerifier = DropboxPKCE.CodeVerifier;

            // A refresh uses the cached refresh token. Otherwise the configured authorisation code
            // is exchanged together with the PKCE verifier.
            if (!isAuthorizationCode)
            {
                request.AddParameter("grant_type", "refresh_token");
                request.AddParameter("refresh_token", DropboxOAuthCache.RefreshToken);
            }
            else
            {
                request.AddParameter("code", _configuration.DropboxAuthorisationCodeExport);
                request.AddParameter("grant_type", "authorization_code");
                request.AddParameter("code_verifier", codeVerifier);
            }

            request.AddParameter("client_id", _clientId);
            var response = client.Execute(request);

            if (response == null)
            {
                throw new DropboxExporterException("Could not validate OAuth Token! RestClient is down!");
            }

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var tokenData = JsonConvert.DeserializeObject<DropboxOAuthCache>(response.Content);
                if (!isAuthorizationCode)
                {
                    // refresh requests will not include an updated refresh token
                    tokenData.RefreshToken = DropboxOAuthCache.RefreshToken;
                    // The team id is also carried over from the current cache.
                    tokenData.TeamId = DropboxOAuthCache.TeamId;
                }
                return tokenData;
            }

            // A non-OK response is logged. Then the error description from the body is thrown if
            // it parses, or a generic message if it does not.
            WebRequestHelper.LogRestError("Could not validate OAuth Token!", request, response);
            var expTokenException = JsonConvert.DeserializeObject<TokenRequestError>(response.Content);
            throw new DropboxExporterException(expTokenException != null ? expTokenException.ErrorDescription : "Could not validate OAuth Token!");
        }
    }
}
