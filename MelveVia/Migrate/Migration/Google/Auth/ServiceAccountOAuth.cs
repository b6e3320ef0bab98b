using System.Collections.Concurrent;
using System.Security.Claims;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Json;
using Newtonsoft.Json;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Google.Auth;

namespace MelveVia.Migrate.Migration.Google.Auth;

/// <summary>
/// Gets ID tokens for a target URL from a JSON service-account key and caches them for each
/// service-account key and normalized URL.
/// </summary>
public class ServiceAccountOAuth : IServiceAccountOAuth
{
    private static Logger logger = LogManager.GetLogger("ServiceAccountOAuth");
    private readonly ConcurrentDictionary<string, NamedTimestamp> tokenCache = new ConcurrentDictionary<string, NamedTimestamp>();

    /// <summary>
    /// Returns result.IdToken rather than an access token. Returns null when the key cannot be
    /// parsed or no response comes back.
    /// </summary>
    public async Task<string> GetAccessToken(string serviceAccountJSon, string apiUrl)
    {
        ThrowIf.Argument.IsEmpty(serviceAccountJSon, "serviceAccountJSon");
        ThrowIf.Argument.IsEmpty(apiUrl, "apiUrl");

        logger.Trace("Getting access token for {ApiUrl}. Checking cached token first", apiUrl);
        string cacheKey = CreateCacheKey(apiUrl) + "|" + StringUtil.SHA1(serviceAccountJSon);

        // Check cache first no MemoryStream needed if token is cached already
        if (tokenCache.TryGetValue(cacheKey, out var cacheEntry) && DateTime.UtcNow.AddSeconds(60) < cacheEntry.GetTimestamp())
        {
            logger.Trace("Found access token in cache -> use it");
            return cacheEntry.GetLabel();
        }

        // only create MemoryStream when actually needed parse service account credential
        using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(serviceAccountJSon));
        var credential = ServiceAccountCredential.FromServiceAccountData(stream);

        if (credential != null)
        {
            var assertion = CreateAssertion(credential, apiUrl);
            // The cancellation token is always None, so this request cannot be cancelled.
            var result = await new GoogleAssertionTokenRequest {Assertion = assertion}.ExecuteAsync(credential.HttpClient, credential.TokenServerUrl, CancellationToken.None, credential.Clock);

            if (result != null)
            {
                var token = result.IdToken;
                // Cache for 55 minutes (5 minutes buffer before expiry)
                tokenCache[cacheKey] = new NamedTimestamp(token, DateTime.UtcNow.AddMinutes(55));
                logger.Trace("Token generated");
                return token;
            }
        }

        return null;
    }

    /// <summary>
    /// "target_audience" asks for an ID token scoped to the URL. The subject and the issuer are
    /// both the service account.
    /// </summary>
    private string CreateAssertion(ServiceAccountCredential serviceAccount, string targetUri)
    {
        // https://developers.google.com/identity/protocols/OAuth2ServiceAccount
        // Create a SHA256 signature of the header and claim set.
        var now = serviceAccount.Clock.UtcNow;

        // Cache the conversion to Unix timestamp
        var unixTimestampNow = ConvertToUnixTimestamp(now);
        var unixTimestampHourLater = ConvertToUnixTimestamp(now.AddMinutes(60));

        var claims = new[]
                     {
                         new Claim("aud", "https://oauth2.googleapis.com/token"),
                         new Claim("sub", serviceAccount.Id),
                         new Claim("iat", unixTimestampNow.ToString()),
                         new Claim("exp", unixTimestampHourLater.ToString()),
                         new Claim("iss", serviceAccount.Id),
                         new Claim("target_audience", targetUri)
                     };

        var securityToken = new global::Microsoft.IdentityModel.Tokens.SigningCredentials(new global::Microsoft.IdentityModel.Tokens.RsaSecurityKey(serviceAccount.Key), "RS256");
        var token = new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(null, null, claims, null, null, securityToken);
        var jwtToken = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().WriteToken(token);

        return jwtToken;
    }

    // Helper method to convert DateTime to Unix timestamp
    private static long ConvertToUnixTimestamp(DateTime dateTime)
    {
        return (long)Math.Round((dateTime.ToUniversalTime() - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalSeconds);
    }

    /// <summary>
    /// Trimming and lowercasing make URLs that differ only in case or spacing share one cache
    /// entry.
    /// </summary>
    private static string CreateCacheKey(string apiUrl)
    {
        // Normalize URL for cache key use only SHA1 hash to save memory (40 bytes instead of variable-length URL)
        return StringUtil.SHA1(apiUrl.Trim().ToLower());
    }
}
