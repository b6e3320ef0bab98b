/*
 * Gets app-only OAuth access tokens for an Exchange resource by signing a client assertion with a
 * certificate. GetExchangeTokenAsync passes the configured ExchangeDomain to GetTokenAsync.
 * GetTokenAsync calls GetTokenAccessDataAsync, which looks up the tenant's token endpoint in the
 * login.microsoftonline.com metadata, cuts it down to a scheme/host/tenant authority and loads the
 * certificate. MSAL's confidential client then asks for the resource's "/.default" scope. The
 * result is wrapped with its UTC expiry and a SHA1 key from TokenKey, and the only shared state is
 * the token handler used for every assertion.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using Microsoft.Identity.Client;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.ExchangeWS.Credentials
{
    public class OAuthTokenGenerator : IOAuthTokenGenerator
    {
        /// <summary>
        /// One handler instance creates every client assertion this generator signs.
        /// </summary>
        private readonly JsonWebTokenHandler tokenHandler = new();

        public async Task<MicrosoftAccessTokenData> GetExchangeTokenAsync(AuthenticatedServiceConfiguration configuration)
        {
            return await GetTokenAsync(configuration, configuration.ExchangeDomain);
        }

        private async Task<MicrosoftAccessTokenData> GetTokenAsync(AuthenticatedServiceConfiguration configuration, string resource)
        {
            // Calling TokenKey with no resource gives the same key, because an empty resource
            // falls back to ExchangeDomain.
            var tokenKey = TokenKey(configuration, resource);

            var result = await GetTokenAccessDataAsync(configuration, resource, configuration.AppId);

            // A null result or an empty token throws instead of handing callers a token they
            // cannot use.
            if (result == null || string.IsNullOrEmpty(result.AccessToken))
            {
                throw new ObtainTokenAccessException("Token is empty");
            }

            return new MicrosoftAccessTokenData()
            {
                AccessToken = result.AccessToken,
                ExpiredAtUtc = result.ExpiresOn.UtcDateTime,
                Key = tokenKey
            };
        }

        public string TokenKey(AuthenticatedServiceConfiguration configuration, string resource = null)
        {
            if (string.IsNullOrEmpty(resource))
            {
                // по умолчанию нам нужен ResourceId для exchange
                resource = configuration.ExchangeDomain;
            }

            // The app name appears at both ends around resource, Domain, AppId, ExchangeDomain and
            // the ForServiceUser type, so changing any of these values, or their order, changes
            // every key.
            return StringUtil.SHA1($"{MicrosoftOAuthConst.APP_NAME}{resource}{configuration.Domain}{configuration.AppId}{configuration.ExchangeDomain}{MicrosoftAccessTokenType.ForServiceUser}{MicrosoftOAuthConst.APP_NAME}");
        }

        private async Task<AuthenticationResult> GetTokenAccessDataAsync(AuthenticatedServiceConfiguration configuration, string resource, string audience)
        {
            var tokenEndpoint = await ResolveAuthorityAsync(configuration.Domain);

            var cert = CertificateHelper.X509Certificate2(configuration.Configuration, configuration.CertificatePath, configuration.CertificatePassword);
            // AppId serves as the client id and as the issuer and subject of the assertion.
            return await GetAccessTokenAsync(new Uri(tokenEndpoint), resource, audience, cert);
        }

        private Task<AuthenticationResult> GetAccessTokenAsync(Uri authority, string resource, string audience, X509Certificate2 certificate)
        {
            // MSAL calls this delegate when it needs an assertion, and each call signs a new one
            // with a fresh jti.
            Func<AssertionRequestOptions, Task<string>> getClientSignedAssertion = _ => Task.FromResult(this.CreateClientAssertion(audience, authority, certificate));

            return ConfidentialClientApplicationBuilder.Create(audience)
                .WithAuthority(authority, true)
                .WithClientAssertion(getClientSignedAssertion)
                .Build()
                .AcquireTokenForClient(new[] { resource + "/.default" })
                .ExecuteAsync();
        }

        private string CreateClientAssertion(string audience, Uri authority, X509Certificate2 certificate)
        {
            var payload = new Dictionary<string, object>()
            {
                {"aud", $"{authority.OriginalString}oauth2/token"},
                {"iss", audience},
                {"jti", Guid.NewGuid().ToString()},
                {"sub", audience}
            };

            var tokenDescriptor = new SecurityTokenDescriptor()
            {
                Claims = payload,
                SigningCredentials = new X509SigningCredentials(certificate)
            };

            return this.tokenHandler.CreateToken(tokenDescriptor);
        }

        public async Task<Uri> GetTokenEndpoint(string domain)
        {
            var client = RestClientFactory.CreateRestClient(new RestClientOptions(new UriBuilder(Uri.UriSchemeHttps, "login.microsoftonline.com").Uri)
            {
                UserAgent = VersionHelper.GetUserAgent()
            });
            // The domain becomes the first path segment of the discovery request.
            var request = new RestRequest($"{domain}/.well-known/oauth-authorization-server");
            var response = await client.ExecuteAsync<AuthorityResponse>(request);
            // Any status other than 200 throws, naming the status, its description and the domain.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new ExchangeWSExporterException($"{response.StatusCode}, Reason: {response.StatusDescription}, Domain: {domain}. Cannot look up OpenID configuration document.");
            }

            return new Uri(response.Data.token_endpoint);
        }

        private async Task<string> ResolveAuthorityAsync(string domain)
        {
            var tokenEndpoint = await GetTokenEndpoint(domain);
            // Segments[0] is "/", so Segments[1] is the tenant with its trailing slash, such as
            // "abc/". An endpoint with no path gives an empty tenant and a host-only authority.
            var tenant = tokenEndpoint.Segments.Length > 1 ? tokenEndpoint.Segments[1] : string.Empty;

            return $"{tokenEndpoint.Scheme}://{tokenEndpoint.Host}/{tenant}";
        }
    }
}
