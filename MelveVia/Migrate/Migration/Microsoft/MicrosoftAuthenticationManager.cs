/*
 * Acquires Microsoft identity credentials for a migration tool and turns them into SharePoint
 * client contexts or Graph access tokens. One constructor serves SharePoint work, with an
 * on-premises branch that keeps only the resolver. The other constructor serves Graph work. Each
 * fills the sign-in endpoint, Graph scope, token manager and identity-service client from the
 * chosen Azure environment. Token requests go through the token manager, which is handed a
 * callback here that calls MSAL with a certificate or client secret, or posts a refresh-token
 * grant for delegated Graph access. Tokens obtained here are checked for a roles claim to set the
 * shared IsSiteSelected flag, and on-premises contexts use NTLM credentials plus a per-site URL
 * that is probed from the server and cached process-wide.
 */
using MelveVia.Migrate.Common;
using static MelveVia.Migrate.Common.ThrowIf;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using Microsoft.Identity.Client;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Configuration = MelveVia.Migrate.Migration.Core.Configuration;

namespace MelveVia.Migrate.Migration.Microsoft;

/// <summary>
/// Holds either an IConfigurationResolver or an IGraphConfigurationResolver, depending on which
/// constructor was used; the other field stays null, so each method only works on an instance built
/// with the resolver it reads.
/// </summary>
public class MicrosoftAuthenticationManager : IMicrosoftAuthenticationManager
{
    
    /// <summary>
    /// Graph base URLs, one per cloud; MicrosoftGraphScope picks among them, and the chosen one
    /// becomes GraphScope.
    /// </summary>
    public const string MICROSOFT_GRAPH_US_L4 = "https://graph.microsoft.us"; 
    public const string MICROSOFT_GRAPH_US_L5 = "https://dod-graph.microsoft.us"; 
    public const string MICROSOFT_GRAPH_GERMANY = "https://graph.microsoft.de"; 
    public const string MICROSOFT_GRAPH_CHINA = "https://microsoftgraph.chinacloudapi.cn";
    public const string MICROSOFT_GRAPH_GLOBAL = "https://graph.microsoft.com";

    /// <summary>
    /// Sign-in authority hosts; getAadInstanceByAzureEnvironment maps the environment to one of
    /// these, and the tenant is appended to form the MSAL authority.
    /// </summary>
    public const string PRODUCTION = "https://login.windows.net"; 
    public const string GERMANY = "https://login.microsoftonline.de";
    public const string CHINA = "https://login.chinacloudapi.cn"; 
    public const string US_GOVERNMENT = "https://login.microsoftonline.us";
    public const string PPE = "https://login.windows-ppe.net"; 
    public const string DEFAULT = "https://login.windows.net";
    
    protected IConfigurationResolver _configurationResolver;
    protected IGraphConfigurationResolver _graphConfigurationResolver;

    private readonly AzureEnvironment _azureEnvironment;
    private readonly string _azureEnvironmentEndpoint;
    private readonly string _microsoftGraphScope;
    private bool _isSiteSelected;
    /// <summary>
    /// Resolved from the configuration in the constructors and left null on the on-premises branch,
    /// so token methods only run on instances built for online use.
    /// </summary>
    protected readonly IMicrosoftTokenManager MicrosoftTokenManager;

    /// <summary>
    /// Its base URL is the authority endpoint plus "/IdentitySvc"; only the delegated Graph refresh
    /// request goes through it.
    /// </summary>
    private readonly IRestClient _identitySvcRestClient;

    /// <summary>
    /// Reused for every JWT parse in IsSiteSelectedAccessToken and
    /// getApplicationPermissionsFromAccessToken.
    /// </summary>
    private readonly JwtSecurityTokenHandler _jwtHandler = new();

    public MicrosoftAuthenticationManager(IConfigurationResolver configurationResolver)
    {
        Argument.IsNull(configurationResolver, nameof(configurationResolver));
        _configurationResolver = configurationResolver;

        // On-premises sites authenticate with NTLM credentials only, so the environment, scope,
        // token manager and REST client are not set up and keep their default values.
        if (configurationResolver.IsSharePointOnPremise)
        {
            return;
        }

        _azureEnvironment = configurationResolver.AzureEnvironment;
        _azureEnvironmentEndpoint = getAadInstanceByAzureEnvironment(AzureEnvironment);
        _microsoftGraphScope = MicrosoftGraphScope(AzureEnvironment);
        MicrosoftTokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(_configurationResolver.Configuration);

        var identitySvcClientOptions = new RestClientOptions(this.AzureEnvironmentEndpoint + "/IdentitySvc")
        {
            UserAgent = VersionHelper.GetUserAgent()
        };

        _identitySvcRestClient = RestClientFactory.CreateRestClient(identitySvcClientOptions);
    }
    
    /// <summary>
    /// In the Graph variant there is no on-premises branch, and _configurationResolver stays null,
    /// so the SharePoint token and context methods cannot be used on an instance built this way.
    /// </summary>
    public MicrosoftAuthenticationManager(IGraphConfigurationResolver configurationResolver)
    {
        Argument.IsNull(configurationResolver, nameof(configurationResolver));
        _graphConfigurationResolver = configurationResolver;

        _azureEnvironment = configurationResolver.AzureEnvironment;
        _azureEnvironmentEndpoint = getAadInstanceByAzureEnvironment(AzureEnvironment);
        _microsoftGraphScope = MicrosoftGraphScope(AzureEnvironment);
        MicrosoftTokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(_graphConfigurationResolver.Configuration);

        var identitySvcClientOptions = new RestClientOptions(this.AzureEnvironmentEndpoint + "/IdentitySvc")
        {
            UserAgent = VersionHelper.GetUserAgent()
        };

        _identitySvcRestClient = RestClientFactory.CreateRestClient(identitySvcClientOptions);
    }

    /// <summary>
    /// Lifetime of an entry in BrowseRootFactoryUrlCache; once 25 minutes have passed, the next
    /// caller probes the site again.
    /// </summary>
    private static readonly TimeSpan BrowseRootFactoryUrlTtl = TimeSpan.FromMinutes(25);

    /// <summary>
    /// Process-wide cache of the browse root URL per site, together with its expiry time.
    /// </summary>
    private static readonly ConcurrentDictionary<string, (string Url, DateTime ExpiresAtUtc)> BrowseRootFactoryUrlCache = new();

    /// <summary>
    /// Per-site lock object, so that only one probe runs at a time for a site.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object> BrowseRootFactoryUrlLocks = new();

    /// <summary>
    /// Captures an http or https URL that contains "/client_spsend.aspx?data=" and runs up to the
    /// next quote character; group 1 holds the whole URL.
    /// </summary>
    private static readonly Regex BrowseRootFactoryUrlRegex = new(
        @"(https?://[^""']+/client_spsend\.aspx\?data=[^""']+)",
        RegexOptions.Compiled);

    public AzureEnvironment AzureEnvironment => _azureEnvironment;

    public string AzureEnvironmentEndpoint => _azureEnvironmentEndpoint;

    public string GraphScope => _microsoftGraphScope;

    /// <summary>
    /// Also written by every token path in this class with the result of IsSiteSelectedAccessToken.
    /// </summary>
    public bool IsSiteSelected
    {
        get => _isSiteSelected;
        set => _isSiteSelected = value;
    }

    public ClientContext GetNetworkCredentialAuthenticatedContext(string siteUrl)
    {
        Argument.IsEmpty(siteUrl, nameof(siteUrl));

        // The cast throws if the resolver's credentials are not a NetworkCredential; this method
        // is the on-premises NTLM path.
        var spNetworkCredential = (NetworkCredential)_configurationResolver.Credentials;

        var credentialCache = new CredentialCache
        {
            { new Uri(siteUrl), "NTLM", spNetworkCredential }
        };

        // Resolved once here, before the context exists, so a failed probe surfaces from this call
        // rather than from a later request.
        var browseRootFactoryUrl = LookupBrowseRootFactoryUrl(siteUrl, credentialCache);

        var ctx = new ClientContext(siteUrl)
        {
            Credentials = credentialCache,
        };

        // Runs before every request the context sends, reapplying the NTLM credentials and headers
        // to each new web request.
        ctx.ExecutingWebRequest += (_, wrea) =>
        {
            wrea.WebRequestExecutor.WebRequest.Credentials = credentialCache;
            wrea.WebRequestExecutor.WebRequest.PreAuthenticate = true;
            // PreAuthenticate sends credentials on the first request. Connection sharing lets an
            // NTLM-authenticated connection be reused, and the group name below keeps that reuse
            // within one domain and user.
            wrea.WebRequestExecutor.WebRequest.UnsafeAuthenticatedConnectionSharing = true;

            // Example: domain "CORP" and user "svc" give the connection group "app-CORP\svc".
            wrea.WebRequestExecutor.WebRequest.ConnectionGroupName = @"app-" + spNetworkCredential.Domain + @"\" + spNetworkCredential.UserName;

            // Each request carries the probed URL and the "f" value in these two headers.
            wrea.WebRequestExecutor.RequestHeaders["X-FORMS_BASED_AUTH_RETURN_URL"] = browseRootFactoryUrl;
            wrea.WebRequestExecutor.RequestHeaders["X-FORMS_BASED_AUTH_ACCEPTED"] = @"f";
        };

        return ctx;
    }

    /// <summary>
    /// Returns the browse-root URL for <paramref name="siteUrl"/>. The site is probed once
    /// and the result is cached for the TTL; a per-site lock keeps concurrent callers from
    /// probing the same site at the same time.
    /// Throws when the probe fails or its response holds no matching URL.
    /// </summary>
    private static string LookupBrowseRootFactoryUrl(string siteUrl, CredentialCache credentialCache)
    {
        var authority = siteUrl.ToLowerInvariant().TrimEnd('/');

        // Fast path: already cached and within TTL.
        if (BrowseRootFactoryUrlCache.TryGetValue(authority, out var existing) &&
            existing.ExpiresAtUtc > DateTime.UtcNow)
        {
            return existing.Url;
        }

        // Double-checked: the cache is read again under the per-site lock because another thread
        // may have filled it while this one waited.
        lock (BrowseRootFactoryUrlLocks.GetOrAdd(authority, _ => new object()))
        {
            if (BrowseRootFactoryUrlCache.TryGetValue(authority, out existing) &&
                existing.ExpiresAtUtc > DateTime.UtcNow)
            {
                return existing.Url;
            }

            // The probe posts to this page under the site, using the NTLM credential cache, and
            // asks for HTML.
            var probeUrl = siteUrl + "/_layouts/15/Unp4vURLGen.aspx";
            var probeClient = RestClientFactory.CreateRestClient(new RestClientOptions(probeUrl)
            {
                Credentials = credentialCache,
                PreAuthenticate = true
            });
            var probeRequest = new RestRequest("", Method.Post);
            probeRequest.AddHeader("Accept", "text/html");
            var response = probeClient.Execute(probeRequest);
            // A failed probe throws and caches nothing, so the next caller probes again.
            if (!response.IsSuccessful)
            {
                throw new InvalidOperationException(
                    $"Unp4vURLGen.aspx probe failed: {response.StatusCode}: {response.ErrorMessage}");
            }

            var html = response.Content ?? string.Empty;
            var match = BrowseRootFactoryUrlRegex.Match(html);
            if (match.Success)
            {
                var url = match.Groups[1].Value;
                // Stored with an absolute UTC expiry; both read paths ignore the entry once that
                // time has passed.
                BrowseRootFactoryUrlCache[authority] = (url, DateTime.UtcNow.Add(BrowseRootFactoryUrlTtl));
                return url;
            }

            // Keeps the exception message short: a response longer than 500 characters is cut to
            // its first 500 plus an ellipsis.
            var head = html.Length > 500 ? html[..500] + "\u2026" : html;
            throw new InvalidOperationException(
                "Unp4vURLGen.aspx returned no client_spsend.aspx match. First 500 chars of response: " + head);
        }
    }

    /// <summary>
    /// The token manager receives these parameters and a callback to the two-argument overload,
    /// which acquires a fresh token when invoked; ClientSecret is null, so that overload takes its
    /// certificate branch.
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

        var tokenData = MicrosoftTokenManager.GetSharePointAccessToken(p => GetSharePointAccessToken(p, _configurationResolver.Configuration), parameters);

        // Refreshes the site-selected flag from whichever token the manager returned.
        IsSiteSelected = IsSiteSelectedAccessToken(tokenData.AccessToken);
        return tokenData;
    }

    public MicrosoftAccessTokenData GetGraphAccessTokenApplication()
    {
        var parameters = new ObtainGraphAccessTokenParametersApplication
        {
            Scope = GraphScope,
            ClientId = _graphConfigurationResolver.ClientId,
            Tenant = _graphConfigurationResolver.Domain,
            Environment = AzureEnvironment,
            CertificatePassword = _graphConfigurationResolver.CertificatePassword,
            CertificatePath = _graphConfigurationResolver.CertificatePath
        };

        // The callback acquires an app-only Graph token with the certificate and also updates
        // IsSiteSelected when it runs.
        var tokenData = MicrosoftTokenManager.GetGraphAccessTokenApplication(
            p => getMicrosoftAccessTokenDataSyncFromAadApplication(p, _graphConfigurationResolver.Configuration),
            parameters);

        IsSiteSelected = IsSiteSelectedAccessToken(tokenData.AccessToken);
        return tokenData;
    }

    public MicrosoftAccessTokenData GetGraphAccessTokenDelegated()
    {
        // Delegated access uses a separate client id and secret, and a refresh token that the
        // token manager supplies in p.
        var parameters = new ObtainGraphAccessTokenParametersDelegated
        {
            Scope = GraphScope,
            ClientId = _graphConfigurationResolver.ClientIdDelegated,
            ClientSecret = _graphConfigurationResolver.ClientSecretDelegated,
            Tenant = _graphConfigurationResolver.Domain,
            Environment = AzureEnvironment
        };

        // The platform passed to the token manager is Microsoft365 when the Graph resolver's
        // direction is Destination, and SharePoint otherwise.
        return MicrosoftTokenManager.GetGraphAccessTokenDelegated(p =>
        {
            // A refresh token is required, because the request below is a refresh_token grant.
            if (string.IsNullOrEmpty(p.RefreshToken))
            {
                throw new ObtainTokenAccessException("Refresh token is missing");
            }

            var response = executeMicrosoftGraphDelegatedRequest(out var restRequest, p);
            if (response is null)
            {
                throw new ObtainTokenAccessException("Failed to obtain token");
            }

            // Only status 200 counts as success, and its body is read as a MicrosoftGraphToken.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<MicrosoftGraphToken>(response.Content);
            }

            WebRequestHelper.LogRestError("Failed to obtain Microsoft Graph delegated token", restRequest, response);
            // For any other status the body is read as a GraphTokenError. Its description becomes
            // the message when present; otherwise a generic message carries the parameters' key.
            var error = JsonConvert.DeserializeObject<GraphTokenError>(response.Content);
            if (error != null && !string.IsNullOrEmpty(error.ErrorDescription))
            {
                throw new ObtainTokenAccessException(error.ErrorDescription ?? string.Empty);
            }

            throw new ObtainTokenAccessException("Failed to obtain Microsoft Graph token for '" + p.BuildKey() + "'");
        }, parameters, _graphConfigurationResolver.Direction == Direction.Destination ? PlatformType.Microsoft365 : PlatformType.SharePoint);
    }

    /// <summary>
    /// Builds the authority from the environment argument, which defaults to Default, not from the
    /// instance's AzureEnvironment.
    /// </summary>
    public ClientContext GetAzureADAppOnlyAuthenticatedCertificateContext(string siteUrl, AzureEnvironment environment = AzureEnvironment.Default)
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

        return setClientContextWithCertificate(parameters);
    }

    private X509Certificate2 CertificateX509Certificate2(Configuration configuration, string certificatePath, string certificatePassword)
    {
        // MachineKeySet stores the private key in the machine key store, and Exportable allows
        // that key to be exported.
        return CertificateHelper.X509Certificate2(configuration, certificatePath, certificatePassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
    }

    private ClientContext setClientContextWithCertificate(ObtainSharePointAccessTokenParameters parameters)
    {
        var ctx = new ClientContext(parameters.SiteUrl)
        {
            DisableReturnValueCache = true
        };

        // The token is fetched through the token manager on every request, so the context uses
        // whatever the manager currently returns, and the site-selected flag is refreshed each
        // time.
        ctx.ExecutingWebRequest += (_, wrea) =>
        {
            var tokenData = MicrosoftTokenManager.GetSharePointAccessToken(p => GetSharePointAccessToken(p, _configurationResolver.Configuration), parameters);

            IsSiteSelected = IsSiteSelectedAccessToken(tokenData.AccessToken);

            wrea.WebRequestExecutor.RequestHeaders["Authorization"] = $"Bearer {tokenData.AccessToken}";
            // Every request also gets the SharePoint throttle user agent.
            wrea.WebRequestExecutor.WebRequest.UserAgent = VersionHelper.SharePointThrottleUserAgent();
        };

        // The settings bundle the session type, this manager and the token parameters. They are
        // stored on the context under "credentialPreference" for code that reads the context
        // later.
        var settings = new MigrationSettings();
        settings.SetSession(MigrationSession.AppsOnly);
        settings.SetTenantId(parameters.SiteUrl);
        settings.SetAuthManager(this);
        settings.SetClientId(parameters.ClientId);
        settings.SetAccountName(parameters.Tenant);
        settings.SetEnvironment(parameters.Environment);

        ctx.RequestTimeout = _configurationResolver.Timeout;
        ctx.StaticObjects["credentialPreference"] = settings;

        return ctx;
    }

    /// <summary>
    /// A client secret takes precedence over a certificate; with neither, the method throws
    /// SharePointMigrationException.
    /// </summary>
    public MicrosoftAccessTokenData GetSharePointAccessToken(ObtainSharePointAccessTokenParameters parameters, Configuration configuration)
    {
        Task<AuthenticationResult> authenticationResultTask;
        var authority = $"{getAadInstanceByAzureEnvironment(parameters.Environment)}/{parameters.Tenant}";
        var uri = new Uri(parameters.SiteUrl);
        var resource = $"{uri.Scheme}://{uri.Host}/";
        var key = parameters.BuildKey();
        if (!string.IsNullOrEmpty(parameters.ClientSecret))
        {
            authenticationResultTask = AuthenticateWithClientSecret(new Uri(authority), resource, parameters.ClientId, parameters.ClientSecret);
        }
        else if (!string.IsNullOrEmpty(parameters.CertificatePath))
        {
            var certificate = CertificateX509Certificate2(configuration, parameters.CertificatePath, parameters.CertificatePassword);
            authenticationResultTask = AuthenticateWithCertificate(new Uri(authority), resource, parameters.ClientId, certificate);
        }
        else
        {
            throw new SharePointMigrationException("Please, provide valid clientSecret or certificatePath");
        }

        // Reading Result blocks until MSAL finishes; a failed acquisition surfaces from Result as
        // an AggregateException.
        return new MicrosoftAccessTokenData
        {
            AccessToken = authenticationResultTask.Result.AccessToken,
            ExpiredAtUtc = authenticationResultTask.Result.ExpiresOn.UtcDateTime,
            Key = key
        };
    }

    /// <summary>
    /// Builds a new confidential client on each call and requests the resource's ".default" scope,
    /// which covers the permissions statically granted to the app for that resource.
    /// </summary>
    private Task<AuthenticationResult> AuthenticateWithCertificate(Uri authority, string resource, string clientId, X509Certificate2 certificate)
    {
        return ConfidentialClientApplicationBuilder
            .Create(clientId)
            .WithCertificate(certificate)
            .WithAuthority(authority)
            .Build()
            .AcquireTokenForClient(new string[] { resource + ".default" })
            .ExecuteAsync();
    }

    /// <summary>
    /// Same as the certificate variant, but authenticates with a client secret.
    /// </summary>
    private Task<AuthenticationResult> AuthenticateWithClientSecret(Uri authority, string resource, string clientId, string clientSecret)
    {
        return ConfidentialClientApplicationBuilder
            .Create(clientId)
            .WithClientSecret(clientSecret)
            .WithAuthority(authority)
            .Build()
            .AcquireTokenForClient(new string[] { resource + ".default" })
            .ExecuteAsync();
    }

    private MicrosoftAccessTokenData getMicrosoftAccessTokenDataSyncFromAadApplication(ObtainGraphAccessTokenParametersApplication parameters, Configuration configuration)
    {
        var authority = $"{getAadInstanceByAzureEnvironment(parameters.Environment)}/{parameters.Tenant}";
        var cert = CertificateX509Certificate2(configuration, parameters.CertificatePath, parameters.CertificatePassword);
        // Here the Graph base URL acts as the resource, so the requested scope becomes the Graph
        // URL followed by "/.default".
        var authenticationResult = TaskHelper.ExecuteSyncTask(() => AuthenticateWithCertificate(new Uri(authority), parameters.Scope.TrimEnd('/') + "/", parameters.ClientId, cert));
        if (authenticationResult is null)
        {
            throw new ObtainTokenAccessException("Failed to obtain token");
        }

        IsSiteSelected = IsSiteSelectedAccessToken(authenticationResult.AccessToken);
        return new MicrosoftAccessTokenData
        {
            AccessToken = authenticationResult.AccessToken,
            ExpiredAtUtc = authenticationResult.ExpiresOn.UtcDateTime,
            Key = parameters.BuildKey()
        };
    }


    /// <summary>
    /// Both US Government levels share one sign-in host, and any value not listed falls back to the
    /// global host.
    /// </summary>
    private static string getAadInstanceByAzureEnvironment(AzureEnvironment environment)
        => environment switch
        {
            AzureEnvironment.Default => PRODUCTION,
            AzureEnvironment.China => CHINA,
            AzureEnvironment.USGovernmentL4 => US_GOVERNMENT,
            AzureEnvironment.USGovernmentL5 => US_GOVERNMENT,
            AzureEnvironment.PPE => PPE,
            _ => PRODUCTION
        };

    /// <summary>
    /// PPE and any unlisted environment use the global Graph URL.
    /// </summary>
    public static string MicrosoftGraphScope(AzureEnvironment environment)
        => environment switch
        {
            AzureEnvironment.Default => MICROSOFT_GRAPH_GLOBAL,
            AzureEnvironment.PPE => MICROSOFT_GRAPH_GLOBAL,
            AzureEnvironment.China => MICROSOFT_GRAPH_CHINA,
            AzureEnvironment.USGovernmentL4 => MICROSOFT_GRAPH_US_L4,
            AzureEnvironment.USGovernmentL5 => MICROSOFT_GRAPH_US_L5,
            _ => MICROSOFT_GRAPH_GLOBAL
        };

    /// <summary>
    /// Posts a refresh_token grant with scope and client credentials to the identity service;
    /// restRequest is handed back so the caller can log it next to a failed response.
    /// </summary>
    private RestResponse executeMicrosoftGraphDelegatedRequest(out RestRequest restRequest, ObtainGraphAccessTokenParametersDelegated parameters)
    {
        restRequest = new RestRequest("common/oauth2/tokenM", Method.Post);
        restRequest.AddParameter("scope", parameters.Scope, true);
        restRequest.AddParameter("client_id", parameters.ClientId, true);
        restRequest.AddParameter("client_secret", parameters.ClientSecret, true);
        restRequest.AddParameter("grant_type", "refresh_token");
        restRequest.AddParameter("refresh_token", parameters.RefreshToken, true);

        return _identitySvcRestClient.Execute(restRequest);
    }

    /// <summary>
    /// Checks whether the access token carries the site-selected role claim.
    /// </summary>
    /// <param name="accessToken">JWT access token.</param>
    /// <returns>True if already marked as site-selected or the token holds the claim; false if the token cannot be read.</returns>
    public bool IsSiteSelectedAccessToken(string accessToken)
    {
        // Once the flag is set, tokens are no longer parsed; every caller here writes this result
        // back, so the flag stays true for the instance.
        if(_isSiteSelected)
            return true;
        if (string.IsNullOrEmpty(accessToken))
            return false;

        try
        {
            // Reads the token without validating its signature; any parse failure is caught below
            // and yields false.
            var jwtToken = _jwtHandler.ReadJwtToken(accessToken);

            // True only when some claim of type "roles" has the value "RW", compared without
            // regard to case.
            return jwtToken?.Claims
                ?.Where(claim => claim.Type.Equals("roles"))
                .Any(claim => "RW".Equals(claim.Value, StringComparison.OrdinalIgnoreCase)) == true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Reads Microsoft Graph application permissions granted in the access token
    /// and compares them with the required ones.
    /// </summary>
    /// <returns>Required application permissions that the token does not hold.</returns>
    public List<string> GetGraphApplicationPermissionsFromToken()
    {
        var parameters = new ObtainGraphAccessTokenParametersApplication
        {
            Scope = GraphScope,
            ClientId = _graphConfigurationResolver.ClientId,
            Tenant = _graphConfigurationResolver.Domain,
            Environment = AzureEnvironment,
            CertificatePassword = _graphConfigurationResolver.CertificatePassword,
            CertificatePath = _graphConfigurationResolver.CertificatePath
        };

        var tokenData = MicrosoftTokenManager.GetGraphAccessTokenApplication(
            p => getMicrosoftAccessTokenDataSyncFromAadApplication(p, _graphConfigurationResolver.Configuration),
            parameters);

        var currentApplicationPermission = getApplicationPermissionsFromAccessToken(tokenData);

        // Set difference of required permissions minus granted roles, with duplicates dropped. For
        // example, required A, B and C with roles B give A and C, and an empty list means every
        // required permission is present.
        return Configuration.GraphApplicationPermissions.Except(currentApplicationPermission).ToList();
    }

    /// <summary>
    /// Reads Microsoft Graph application permissions (roles) from the JWT access token.
    /// </summary>
    /// <param name="tokenData">Access token payload from AAD.</param>
    /// <returns>App permission values from the JWT <c>roles</c> claims, sorted.</returns>
    private List<string> getApplicationPermissionsFromAccessToken(MicrosoftAccessTokenData tokenData)
    {
        // A null tokenData or an empty token yields an empty list, so the caller reports every
        // required permission as missing.
        if (string.IsNullOrEmpty(tokenData?.AccessToken))
        {
            return new List<string>();
        }

        // Unlike IsSiteSelectedAccessToken, this has no catch, so a malformed token throws to the
        // caller.
        var jwtToken = _jwtHandler.ReadJwtToken(tokenData.AccessToken);

        return jwtToken?.Claims
            ?.Where(claim => claim.Type.Equals("roles"))
            .Select(claim => claim.Value)
            .OrderBy(role => role)
            .ToList()
               ?? new List<string>();
    }
}
