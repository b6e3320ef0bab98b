/*
 * Gets Azure AD access tokens for SharePoint and Microsoft Graph, and builds authenticated
 * SharePoint CSOM client contexts. One constructor takes a SharePoint configuration resolver and
 * the other a Graph resolver. Methods that read the SharePoint resolver need the first
 * constructor, and methods that read the Graph resolver need the second, because the other field
 * stays null. Token requests go through MicrosoftTokenManager, which is given a callback from this
 * class (GetSharePointAccessToken, GetAccessTokenApplication or RefreshAccessTokenDelegated) that
 * does the actual MSAL or token-endpoint call. App-only tokens are checked for a Sites.Selected
 * role, and the result is stored in the shared IsSiteSelected flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using static MelveVia.Migrate.Common.ThrowIf;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common.Models;
using Microsoft.Identity.Client;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using RestSharp;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Authentication
{
    public class MicrosoftAuthenticationManager : IMicrosoftAuthenticationManager
    {
        #region Constants

        // v1.0 service root URLs for Microsoft Cloud deployments
        // https://learn.microsoft.com/en-us/graph/deployments
        public const string MICROSOFT_GRAPH_US_L4 = "https://graph.microsoft.us";
        public const string MICROSOFT_GRAPH_US_L5 = "https://dod-graph.microsoft.us";
        public const string MICROSOFT_GRAPH_GERMANY = "https://graph.microsoft.de";
        public const string MICROSOFT_GRAPH_CHINA = "https://microsoftgraph.chinacloudapi.cn";
        public const string MICROSOFT_GRAPH_GLOBAL = "https://graph.microsoft.com";

        /// <summary>
        /// Login hosts used as OAuth2 authority bases; GetMicrosoftOAuth2Endpoint picks one per
        /// AzureEnvironment, and the tenant is appended after a slash.
        /// </summary>
        public const string PRODUCTION = "https://login.windows.net";
        public const string GERMANY = "https://login.microsoftonline.de";
        public const string CHINA = "https://login.chinacloudapi.cn";
        public const string US_GOVERNMENT = "https://login.microsoftonline.us";
        public const string PPE = "https://login.windows-ppe.net";
        /// <summary>
        /// Fallback for any AzureEnvironment value the endpoint switch does not name.
        /// </summary>
        public const string DEFAULT = PRODUCTION;

        #endregion

        /// <summary>
        /// Set only by the SharePoint constructor; it stays null on instances built from a Graph
        /// resolver.
        /// </summary>
        protected IConfigurationResolver _configurationResolver;
        /// <summary>
        /// Set only by the Graph constructor; it stays null on instances built from a SharePoint
        /// resolver.
        /// </summary>
        protected IGraphConfigurationResolver _graphConfigurationResolver;
        /// <summary>
        /// Resolved from the configuration, but never set on the on-premise path, so every token
        /// method needs an online configuration.
        /// </summary>
        protected readonly IMicrosoftTokenManager MicrosoftTokenManager;
        private readonly AzureEnvironment _azureEnvironment;
        private readonly string _azureEnvironmentEndpoint;
        private readonly string _graphScope;
        /// <summary>
        /// Shared by all app-only token paths; once true it is kept, because
        /// IsSiteSelectedAccessToken returns true while the flag is already set.
        /// </summary>
        private bool _isSiteSelected = false;
        private readonly IRestClient _restClient;
        /// <summary>
        /// One handler is reused for decoding tokens; ReadJwtToken only parses and does not
        /// validate signatures.
        /// </summary>
        private readonly JwtSecurityTokenHandler _tokenHandler = new JwtSecurityTokenHandler();

        public MicrosoftAuthenticationManager(IConfigurationResolver configurationResolver)
        {
            ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
            _configurationResolver = configurationResolver;
            // On-premise SharePoint authenticates with network credentials, so the Azure
            // environment, endpoints, token manager and REST client are left unset here.
            if (configurationResolver.IsSharePointOnPremise)
            {
                return;
            }

            _azureEnvironment = configurationResolver.AzureEnvironment;
            // Order matters: the endpoint and scope read the AzureEnvironment property, which
            // returns the field assigned on the line above.
            _azureEnvironmentEndpoint = GetMicrosoftOAuth2Endpoint(AzureEnvironment);
            _graphScope = MicrosoftGraphScope(AzureEnvironment);
            MicrosoftTokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(_configurationResolver.Configuration);

            // The base is the login host plus a trailing slash, so relative resources such as
            // common/oauth2/v2.0/token are appended to it instead of replacing its last segment.
            var restClientOptions = new RestClientOptions(AzureEnvironmentEndpoint + "/");

            restClientOptions.UserAgent = VersionHelper.GetUserAgent();
            _restClient = RestClientFactory.CreateRestClient(restClientOptions);
        }

        /// <summary>
        /// There is no on-premise check here, so the Azure fields, token manager and REST client
        /// are always set up; _configurationResolver stays null.
        /// </summary>
        public MicrosoftAuthenticationManager(IGraphConfigurationResolver configurationResolver)
        {
            ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));

            _graphConfigurationResolver = configurationResolver;
            _azureEnvironment = configurationResolver.AzureEnvironment;
            _azureEnvironmentEndpoint = GetMicrosoftOAuth2Endpoint(AzureEnvironment);
            _graphScope = MicrosoftGraphScope(AzureEnvironment);
            MicrosoftTokenManager =
                MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(_graphConfigurationResolver.Configuration);

            var restClientOptions = new RestClientOptions(AzureEnvironmentEndpoint + "/");

            restClientOptions.UserAgent = VersionHelper.GetUserAgent();
            _restClient = RestClientFactory.CreateRestClient(restClientOptions);
        }

        public AzureEnvironment AzureEnvironment => _azureEnvironment;

        public string AzureEnvironmentEndpoint => _azureEnvironmentEndpoint;

        public string GraphScope => _graphScope;

        /// <summary>
        /// Token methods reassign this after each token, but the reassignment can only keep true or
        /// turn false into true.
        /// </summary>
        public bool IsSiteSelected
        {
            get => _isSiteSelected;
            set => _isSiteSelected = value;
        }

        public ClientContext GetNetworkCredentialAuthenticatedContext(string siteUrl)
        {
            // The returned context is not disposed here, so the caller owns it.
            ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

            var context = new ClientContext(siteUrl);

            // Uses the resolver's Credentials instead of a bearer token; this is the path the
            // on-premise constructor leaves usable.
            context.Credentials = _configurationResolver.Credentials;
            context.ExecutingWebRequest += Context_ExecutingWebRequest;

            return context;
        }

        private void Context_ExecutingWebRequest(object sender, WebRequestEventArgs e)
        {
            // Runs before every CSOM request this context sends and adds the throttling user agent
            // as a header.
            e.WebRequestExecutor.RequestHeaders.Add("User-Agent", VersionHelper.SharePointThrottleUserAgent());
        }

        /// <summary>
        /// ClientSecret is null, so GetSharePointAccessToken always takes the certificate branch
        /// and throws when no certificate path is configured. The private one-argument overload is
        /// passed as the function the token manager calls when it needs a new token.
        /// </summary>
        public MicrosoftAccessTokenData GetSharePointAccessToken(string siteUrl)
        {
            var parameters = new ObtainSharePointAccessTokenParameters
            {
                SiteUrl = siteUrl,
                ClientId = _configurationResolver.ClientId,
                ClientSecret = null,
                Tenant = _configurationResolver.Domain,
                Environment = AzureEnvironment,
                CertificatePassword = _configurationResolver.CertificatePassword,
                CertificatePath = _configurationResolver.CertificatePath
            };

            var microsoftAccessTokenData =
                MicrosoftTokenManager.GetSharePointAccessToken(GetSharePointAccessToken, parameters);
            // The flag is updated from whichever token the manager returns, whether newly acquired
            // or not.
            IsSiteSelected = IsSiteSelectedAccessToken(microsoftAccessTokenData.AccessToken);
            return microsoftAccessTokenData;
        }

        public MicrosoftAccessTokenData GetGraphAccessTokenApplication()
        {
            // Certificate-only parameters, with the Graph scope and resolver, mirror the
            // SharePoint path.
            var parameters = new ObtainGraphAccessTokenParametersApplication()
            {
                Scope = GraphScope,
                ClientId = _graphConfigurationResolver.ClientId,
                Tenant = _graphConfigurationResolver.Domain,
                Environment = AzureEnvironment,
                CertificatePassword = _graphConfigurationResolver.CertificatePassword,
                CertificatePath = _graphConfigurationResolver.CertificatePath,
            };

            var microsoftAccessTokenData = MicrosoftTokenManager.GetGraphAccessTokenApplication(
                o => GetAccessTokenApplication(o, _graphConfigurationResolver.Configuration),
                parameters);

            IsSiteSelected = IsSiteSelectedAccessToken(microsoftAccessTokenData.AccessToken);

            return microsoftAccessTokenData;
        }

        /// <summary>
        /// Delegated tokens are only refreshed here: the token manager receives
        /// RefreshAccessTokenDelegated as its callback, and this path never updates IsSiteSelected.
        /// </summary>
        public MicrosoftAccessTokenData GetGraphAccessTokenDelegated()
        {
            var parameters = new ObtainGraphAccessTokenParametersDelegated()
            {
                Scope = GraphScope,
                ClientId = _graphConfigurationResolver.ClientIdDelegated,
                ClientSecret = _graphConfigurationResolver.ClientSecretDelegated,
                Tenant = _graphConfigurationResolver.Domain,
                Environment = AzureEnvironment,
            };

            // The platform type is ExternalOneDrive only when Direction is Res2Per; every other
            // direction uses OneDrive.
            return MicrosoftTokenManager.GetGraphAccessTokenDelegated(
                RefreshAccessTokenDelegated,
                parameters,
                _graphConfigurationResolver.Direction != Direction.Res2Per
                    ? PlatformType.OneDrive
                    : PlatformType.ExternalOneDrive);
        }

        /// <summary>
        /// The environment defaults to Production regardless of the configured AzureEnvironment, so
        /// callers in other clouds must pass it explicitly.
        /// </summary>
        public ClientContext GetAzureADAppOnlyAuthenticatedCertificateContext(string siteUrl,
            AzureEnvironment environment = AzureEnvironment.Production)
        {
            var parameters = new ObtainSharePointAccessTokenParameters
            {
                SiteUrl = siteUrl,
                ClientId = _configurationResolver.ClientId,
                ClientSecret = null,
                Tenant = _configurationResolver.Domain,
                Environment = environment,
                CertificatePassword = _configurationResolver.CertificatePassword,
                CertificatePath = _configurationResolver.CertificatePath
            };

            return GetAzureADAppOnlyAuthenticatedCertificateContext(parameters);
        }

        private X509Certificate2 GetX509Certificate2(Configuration configuration, string certificatePath,
            string certificatePassword)
        {
            // A null password becomes empty. MachineKeySet keeps the private key in the machine
            // key store rather than the user profile, and Exportable allows the key to be
            // exported.
            return CertificateHelper.X509Certificate2(
                configuration,
                certificatePath,
                certificatePassword ?? string.Empty,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
        }

        private ClientContext GetAzureADAppOnlyAuthenticatedCertificateContext(
            ObtainSharePointAccessTokenParameters parameters)
        {
            // Created here and returned to the caller, who owns and disposes it.
            var context = new ClientContext(parameters.SiteUrl);
            context.DisableReturnValueCache = true;
            // The token is fetched inside the request handler, so every request the context sends
            // asks the token manager again and can pick up a renewed token. The context itself
            // never stores one.
            context.ExecutingWebRequest += (sender, e) =>
            {
                var microsoftAccessTokenData = MicrosoftTokenManager.GetSharePointAccessToken(
                    o => GetSharePointAccessToken(o, _configurationResolver.Configuration),
                    parameters);
                IsSiteSelected = IsSiteSelectedAccessToken(microsoftAccessTokenData.AccessToken);

                e.WebRequestExecutor.RequestHeaders["Authorization"] =
                    "Bearer " + microsoftAccessTokenData.AccessToken;
                e.WebRequestExecutor.WebRequest.UserAgent = VersionHelper.SharePointThrottleUserAgent();
            };

            // Carries this instance and the identity values so the retry handler can authenticate
            // again; the certificate path and password are not copied into it.
            var retryContext = new RetryContext
            {
                AuthenticationType = RetryAuthenticationType.AppOnlyCertificate,
                SiteUrl = parameters.SiteUrl,
                AuthenticationManager = this,
                ClientId = parameters.ClientId,
                Tenant = parameters.Tenant,
                Environment = parameters.Environment,
            };

            // The timeout comes from configuration and applies to each CSOM request made by this
            // context.
            context.RequestTimeout = _configurationResolver.Timeout;

            RetryHandler.SetupRetryContextWithExponentialBackOff(context, retryContext);

            return context;
        }

        /// <summary>
        /// Obtains a SharePoint access token using either a client secret or a certificate.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        /// <exception cref="SharePointMigrationException"></exception>
        public MicrosoftAccessTokenData GetSharePointAccessToken(ObtainSharePointAccessTokenParameters parameters, Configuration configuration)
        {
            // The key identifies this token in the token manager and is returned with the token.
            var key = parameters.BuildKey();
            var authority = string.Format(CultureInfo.InvariantCulture,
                "{0}/{1}",
                GetMicrosoftOAuth2Endpoint(parameters.Environment),
                parameters.Tenant);

            //See https://learn.microsoft.com/en-us/answers/questions/539423/obtain-access-token-from-certificate-using-adal-in.html
            var sharePointUri = new Uri(parameters.SiteUrl);
            var resourceId = sharePointUri.Scheme + "://" + sharePointUri.Host +
                             "/.default"; //Example: https://contoso.sharepoint.com/.default

            Task<AuthenticationResult> workTask;

            // A client secret wins when both a secret and a certificate are set; with neither, the
            // method throws before any network call.
            if (!string.IsNullOrEmpty(parameters.ClientSecret))
            {
                workTask = AcquireToken(
                    new Uri(authority),
                    resourceId,
                    parameters.ClientId,
                    parameters.ClientSecret);
            }
            else if (!string.IsNullOrEmpty(parameters.CertificatePath))
            {
                var certificate =
                    GetX509Certificate2(configuration, parameters.CertificatePath, parameters.CertificatePassword);

                workTask = AcquireToken(
                    new Uri(authority),
                    resourceId,
                    parameters.ClientId,
                    certificate);
            }
            else
            {
                throw new SharePointMigrationException("AddIn and certificate is not set.");
            }

            // Result blocks until MSAL finishes, and a failed acquisition surfaces as an
            // AggregateException wrapping the MSAL error.
            return new MicrosoftAccessTokenData()
            {
                AccessToken = workTask.Result.AccessToken,
                ExpiredAtUtc = workTask.Result.ExpiresOn.UtcDateTime,
                Key = key
            };
        }

        /// <summary>
        /// A new confidential client is built on each call, with the certificate as credential; the
        /// single .default scope asks for the app's granted permissions on that resource.
        /// </summary>
        private Task<AuthenticationResult> AcquireToken(Uri authority, string scope, string clientId,
            X509Certificate2 certificate)
        {
            // https://learn.microsoft.com/en-us/entra/identity-platform/msal-net-client-assertions
            return ConfidentialClientApplicationBuilder.Create(clientId)
                .WithCertificate(certificate)
                .WithAuthority(authority)
                .Build()
                .AcquireTokenForClient(new string[] { scope })
                .ExecuteAsync();
        }

        /// <summary>
        /// Client-secret variant; a null scope is passed as an empty string rather than as null.
        /// </summary>
        private Task<AuthenticationResult> AcquireToken(Uri authority, string scope, string clientId,
            string clientSecret)
        {
            // https://learn.microsoft.com/en-us/entra/identity-platform/msal-net-client-assertions
            return ConfidentialClientApplicationBuilder.Create(clientId)
                .WithClientSecret(clientSecret)
                .WithAuthority(authority)
                .Build()
                .AcquireTokenForClient(new string[] { scope ?? string.Empty })
                .ExecuteAsync();
        }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        private MicrosoftAccessTokenData GetAccessTokenApplication(
            ObtainGraphAccessTokenParametersApplication parameters, Configuration configuration)
        {
            var diagnostics = parameters;
            // The authority is the environment's login host, a slash, and the tenant, for example
            // PRODUCTION + "/" + tenant for Production.
            var authority = string.Format(CultureInfo.InvariantCulture,
                "{0}/{1}",
                GetMicrosoftOAuth2Endpoint(diagnostics.Environment),
                diagnostics.Tenant);

            var certificate =
                GetX509Certificate2(configuration, diagnostics.CertificatePath, diagnostics.CertificatePassword);

            // Runs the async MSAL call through the helper; a null result is treated as failure and
            // raised as ObtainTokenAccessException.
            var result = TaskHelper.ExecuteSyncTask<AuthenticationResult>(() =>
                AcquireToken(new Uri(authority), diagnostics.Scope, diagnostics.ClientId, certificate));

            if (result == null)
            {
                throw new ObtainTokenAccessException("Unable to retrieve result");
            }

            // This also updates the flag, so a freshly acquired token reached through
            // GetGraphAccessTokenApplication is checked here and again by the caller.
            IsSiteSelected = IsSiteSelectedAccessToken(result.AccessToken);

            return new MicrosoftAccessTokenData()
            {
                AccessToken = result.AccessToken,
                ExpiredAtUtc = result.ExpiresOn.UtcDateTime,
                Key = diagnostics.BuildKey()
            };
        }

        /// <summary>
        /// Germany and USGovernment both return the US government host, and unlisted values fall
        /// back to DEFAULT.
        /// </summary>
        private static string GetMicrosoftOAuth2Endpoint(AzureEnvironment environment)
        {
            switch (environment)
            {
                case AzureEnvironment.Production:
                    return PRODUCTION;
                case AzureEnvironment.PPE:
                    return PPE;
                case AzureEnvironment.China:
                    return CHINA;
                case AzureEnvironment.Germany:
                case AzureEnvironment.USGovernment:
                    return US_GOVERNMENT;
                default:
                    return DEFAULT;
            }
        }

        #region Converter Methods

        /// <summary>
        /// Converts a string to secureString password.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public static SecureString StringToSecurePassword(string password)
        {
            // Null and empty input both produce an empty SecureString.
            if (string.IsNullOrEmpty(password))
            {
                password = string.Empty;
            }

            var securePassword = new SecureString();
            foreach (var character in password)
            {
                securePassword.AppendChar(character);
            }

            // Made read-only so holders of the returned value cannot append to it.
            securePassword.MakeReadOnly();
            return securePassword;
        }

        /// <summary>
        /// Gets the scope of the Microsoft Graph endpoint by the parameter.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <returns></returns>
        public static string MicrosoftGraphScope(AzureEnvironment environment)
        {
            // See https://learn.microsoft.com/en-us/graph/deployments 
            switch (environment)
            {
                // Every case appends /.default. PPE shares the global Graph host, and USGovernment
                // uses the L4 host rather than L5.
                case AzureEnvironment.Production:
                case AzureEnvironment.PPE:
                    return MICROSOFT_GRAPH_GLOBAL + "/.default";
                case AzureEnvironment.China:
                    return MICROSOFT_GRAPH_CHINA + "/.default";
                case AzureEnvironment.Germany:
                    return MICROSOFT_GRAPH_GERMANY + "/.default";
                case AzureEnvironment.USGovernment:
                    return MICROSOFT_GRAPH_US_L4 + "/.default";
                default:
                    return MICROSOFT_GRAPH_GLOBAL + "/.default";
            }
        }

        #endregion Converter Methods

        /// <summary>
        /// Refresh token.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private MicrosoftGraphToken RefreshAccessTokenDelegated(ObtainGraphAccessTokenParametersDelegated parameters)
        {
            // A refresh needs a stored refresh token, so the method fails before any network call
            // when it is missing.
            if (string.IsNullOrEmpty(parameters.RefreshToken))
            {
                throw new ObtainTokenAccessException("No refresh_token is set");
            }

            // The request comes back through the out parameter so the error log below can include
            // it.
            var response = RefreshTokenDelegated(out RestRequest request, parameters);

            if (response == null)
            {
                throw new ObtainTokenAccessException("Unable to retrieve from response: no response received.");
            }

            // Only 200 OK is deserialised as a token; any other status is logged and its body read
            // as an OAuth error.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<MicrosoftGraphToken>(response.Content);
            }

            WebRequestHelper.LogRestError("Unable to retrieve from response.", request, response);

            var error = JsonConvert.DeserializeObject<GraphTokenError>(response.Content);

            // The server's error description is preferred; without one, a generic message naming
            // the key says the token must be acquired again.
            if (error != null && !string.IsNullOrEmpty(error.ErrorDescription))
            {
                throw new ObtainTokenAccessException(error.ErrorDescription ?? string.Empty);
            }

            throw new ObtainTokenAccessException("Cannot refresh the delegated token for " + parameters.BuildKey() +
                                                 ". Token needs to be reaquired.");
        }

        private RestResponse RefreshTokenDelegated(out RestRequest request,
            ObtainGraphAccessTokenParametersDelegated parameters)
        {
            // Always posts to the common tenant path relative to the REST client base, not to
            // parameters.Tenant; each value is added as an encoded form parameter.
            request = new RestRequest("common/oauth2/v2.0/token", Method.Post);
            request.AddParameter("scope", parameters.Scope, true);
            request.AddParameter("client_id", parameters.ClientId, true);
            request.AddParameter("client_secret", parameters.ClientSecret, true);
            request.AddParameter("grant_type", "refresh_token", true);
            request.AddParameter("refresh_token", parameters.RefreshToken, true);

            return _restClient.Execute(request);
        }

        /// <summary>
        /// Returns true when the flag is already set and false for an empty or unparsable token.
        /// Otherwise it returns true when any claim of type roles (case-sensitive) has the value
        /// Sites.Selected in any casing: roles [Sites.Read.All, sites.selected] gives true.
        /// </summary>
        public bool IsSiteSelectedAccessToken(string accessToken)
        {
            if (IsSiteSelected)
            {
                return true;
            }

            if (string.IsNullOrEmpty(accessToken))
            {
                return false;
            }

            try
            {
                var parsedJsonWebToken = _tokenHandler.ReadJwtToken(accessToken);
                return parsedJsonWebToken?.Claims?.Where(c => c.Type != null && c.Type.Equals("roles"))
                    .Any(r => "Sites.Selected".Equals(r.Value, StringComparison.OrdinalIgnoreCase)) == true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the entries of Configuration.GraphApplicationPermissions that the token's roles
        /// lack. Required [A, B, C] with roles [A, C] gives [B], and an empty list means every
        /// required permission is present.
        /// </summary>
        public List<string> GetGraphApplicationPermissionsFromToken()
        {
            var parameters = new ObtainGraphAccessTokenParametersApplication()
            {
                Scope = GraphScope,
                ClientId = _graphConfigurationResolver.ClientId,
                Tenant = _graphConfigurationResolver.Domain,
                Environment = AzureEnvironment,
                CertificatePassword = _graphConfigurationResolver.CertificatePassword,
                CertificatePath = _graphConfigurationResolver.CertificatePath,
            };

            // Goes through the token manager like GetGraphAccessTokenApplication but does not
            // reassign IsSiteSelected here; only the callback does so when a new token is
            // acquired.
            var token = MicrosoftTokenManager.GetGraphAccessTokenApplication(o =>
                GetAccessTokenApplication(o, _graphConfigurationResolver.Configuration), parameters);

            var permissions = GetGraphPermissions(token);

            var missingPermissions = Configuration.GraphApplicationPermissions.Except(permissions).ToList();

            return missingPermissions;
        }

        private List<string> GetGraphPermissions(MicrosoftAccessTokenData microsoftAccessTokenData)
        {
            // Null data or an empty token gives an empty list. A malformed token makes
            // ReadJwtToken throw, and nothing here catches it.
            if (string.IsNullOrEmpty(microsoftAccessTokenData?.AccessToken))
            {
                return new List<string>(0);
            }

            var parsedJsonWebToken = _tokenHandler.ReadJwtToken(microsoftAccessTokenData.AccessToken);
            // Role values are sorted alphabetically; duplicate roles are kept in this list.
            return parsedJsonWebToken
                ?.Claims
                ?.Where(c => c.Type != null && c.Type.Equals("roles"))
                .Select(claim => claim.Value)
                .OrderBy(r => r)
                .ToList() ?? new List<string>(0);
        }

        // Delegates to match ObtainSharePointAccessToken

        private MicrosoftAccessTokenData GetSharePointAccessToken(ObtainSharePointAccessTokenParameters parameters)
        {
            // These one-argument overloads match the callback shape the token manager expects, and
            // each supplies the configuration from its matching resolver.
            return GetSharePointAccessToken(parameters, _configurationResolver.Configuration);
        }


        private MicrosoftAccessTokenData GetAccessTokenApplication(ObtainGraphAccessTokenParametersApplication parameters)
        {
            return GetAccessTokenApplication(parameters, _graphConfigurationResolver.Configuration);
        }
    }
}
