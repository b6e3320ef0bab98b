/*
 * Reads and stores Dropbox OAuth state for the configured export admin, and obtains new tokens
 * from Dropbox's /oauth2/token endpoint. Stored tokens and PKCE data go through
 * DropboxDatabaseHelper, keyed by DropboxAdminEmailExport. TokenRequest posts a refresh-token or
 * authorization-code grant and returns the deserialized token on HTTP 200; on any other status it
 * logs the response and throws DropboxExporterException.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Models;
using Newtonsoft.Json;
using RestSharp;
using System.Net;

namespace MelveVia.Migrate.Migration.Dropbox.Services
{
    public class DropboxTokensWrapper : IDropboxTokensWrapper
    {
        #region Fields
        private readonly Configuration _configuration;
        #endregion

        public DropboxTokensWrapper(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            _configuration = configuration;

            // Every stored-token lookup below is keyed on this email, so an empty value is
            // rejected up front.
            ThrowIf.Argument.IsEmpty(_configuration.DropboxAdminEmailExport, nameof(_configuration.DropboxAdminEmailExport));
        }

        #region IDropboxTokensWrapper

        public IDropboxTokens GetTokens()
        {
            return new DropboxTokens()
            {
                DropboxOAuthCache = DropboxDatabaseHelper.GetToken(_configuration, _configuration.DropboxAdminEmailExport),
                DropboxPKCE = DropboxDatabaseHelper.GetDropboxPKCE(_configuration, _configuration.DropboxAdminEmailExport),
            };
        }
        /// <summary>
        /// With no authorization code configured, the wrapper reports team-member file access token
        /// mode; any non-empty code switches that mode off.
        /// </summary>
        public bool IsTeamMemberFileAccessToken => string.IsNullOrEmpty(_configuration.DropboxAuthorisationCodeExport);
        public string TeamMemberFileAccessToken => _configuration.DropboxTeamMemberFileAccessTokenExport;
        /// <summary>
        /// Stores the token under the caller-supplied email, which need not match the
        /// DropboxAdminEmailExport that GetToken reads.
        /// </summary>
        public void SaveToken(string email, DropboxOAuthCache token)
        {
            DropboxDatabaseHelper.SaveToken(_configuration, email, token);
        }

        public DropboxOAuthCache GetToken()
        {
            return DropboxDatabaseHelper.GetToken(_configuration, _configuration.DropboxAdminEmailExport);
        }

        public DropboxOAuthCache TokenRequest(string adminEmail, string refreshToken, string teamId, string codeVerifier, string clientId, bool isAuthorizationCode = false)
        {
            RestClient client = new RestClient(new RestClientOptions("https://api.dropboxapi.com") { UserAgent = VersionHelper.GetUserAgent() });

            var request = new RestRequest("/oauth2/token", Method.Post);

            // The refresh grant sends the caller's refresh token. The code branch instead sends
            // the configured authorization code with the PKCE verifier, so refreshToken is unused
            // there.
            if (!isAuthorizationCode)
            {
                request.AddParameter("grant_type", "refresh_token");
                request.AddParameter("refresh_token", refreshToken);
            }
            else
            {
                request.AddParameter("code", _configuration.DropboxAuthorisationCodeExport);
                request.AddParameter("grant_type", "authorization_code");
                request.AddParameter("code_verifier", codeVerifier);
            }
            request.AddParameter("client_id", clientId);
            var response = client.Execute(request);

            if (response is null)
            {
                throw new DropboxExporterException("RestResponse was null");
            }

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var data = JsonConvert.DeserializeObject<DropboxOAuthCache>(response.Content);

                // On a refresh, the caller's refresh token and team id overwrite whatever the
                // response carried, so the returned cache keeps them for the next refresh.
                if (!isAuthorizationCode)
                {
                    data.RefreshToken = refreshToken;
                    data.TeamId = teamId;
                }

                return data;
            }

            WebRequestHelper.LogRestError("DropboxOAuthCacheRequest", request, response);

            // Falls back to a generic message when the body deserializes to null, for example when
            // the body is empty.
            var error = JsonConvert.DeserializeObject<TokenRequestError>(response.Content);

            throw new DropboxExporterException(error is null ? "AUTHENTICATION ERROR" : error.ErrorDescription);
        }
        public IGlobalLockManager BuildLockManager()
        {
            if (!_configuration.MultiServerMigration)
            {
                return new GlobalLockManager();
            }

            return new RedisLockManager(_configuration);
        }
        #endregion
    }
}
