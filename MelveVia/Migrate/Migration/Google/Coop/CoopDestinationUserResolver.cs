namespace MelveVia.Migrate.Migration.Google.Coop;

using BitFaster.Caching.Lru;
using MelveVia.Migrate.Common.DI.MaaS;
using NLog;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

/// <summary>
/// Resolves a Coop Profiling source identifier (e.g. work email) to its destination user
/// email via the <c>/api/status/{tenantId}/profiles/destinationUser/{identifier}</c>
/// endpoint, authenticating with an identity token obtained from the secret manager.
/// Resolved mappings are cached for 6 hours.
/// </summary>
public partial class CoopDestinationUserResolver : ICoopDestinationUserResolver
{
    /// <summary>
    /// This is shared by every instance in the process, because the cache below is static.
    /// </summary>
    private static readonly TimeSpan CacheDuration = TimeSpan.FromHours(6);
    private static readonly Logger Log = LogManager.GetLogger("CoopDestinationUserResolver");

    /// <summary>
    /// Process-wide cache of source identifier (per tenant) -> destination user email.
    /// Entries expire after <see cref="CacheDuration"/>.
    /// </summary>
    private static readonly ConcurrentTLru<string, string> SharedDestinationCache =
        new ConcurrentTLru<string, string>(1024, CacheDuration);

    private readonly ISecretManager _secretManager;
    private readonly IHttpClientFactory _httpClientFactory;

    /// <summary>
    /// Creates a new instance of <see cref="CoopDestinationUserResolver"/>.
    /// </summary>
    /// <param name="secretManager">MaaS secret manager used to fetch identity tokens.</param>
    /// <param name="httpClientFactory">Factory for creating HTTP clients.</param>
    public CoopDestinationUserResolver(ISecretManager secretManager, IHttpClientFactory httpClientFactory)
    {
        _secretManager = secretManager ?? throw new ArgumentNullException(nameof(secretManager));
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
    }

    /// <inheritdoc/>
    public CoopDestinationUserResolution ResolveDestinationUser(string backendServiceUrl, long tenantId, string identifier)
    {
        if (string.IsNullOrWhiteSpace(identifier))
        {
            return CoopDestinationUserResolution.NoMapping();
        }

        // A non-positive tenant id counts as Unavailable, not NoMapping, so the ACL entry fails
        // instead of being dropped.
        if (tenantId <= 0)
        {
            Log.Error("Invalid Coop tenant id ({TenantId}) resolving destination user for {Identifier}; treating as unavailable.", tenantId, identifier);
            return CoopDestinationUserResolution.Unavailable();
        }

        // The trailing slash is trimmed so that joining the path does not produce a double slash.
        string baseUrl = backendServiceUrl?.TrimEnd('/');
        if (string.IsNullOrEmpty(baseUrl))
        {
            Log.Error("Coop backend service URL not configured resolving destination user for {Identifier}; treating as unavailable.", identifier);
            return CoopDestinationUserResolution.Unavailable();
        }

        string cacheKey = $"{tenantId}:{identifier.ToLowerInvariant()}";

        // A cache hit skips the token fetch and the HTTP call entirely. Only Mapped answers are
        // ever stored, so a hit is always Mapped.
        if (SharedDestinationCache.TryGet(cacheKey, out string cachedEmail))
        {
            Log.Info("Resolved Coop destination user for {Identifier} (tenant {TenantId}) -> {DestinationEmail} (cached)", identifier, tenantId, cachedEmail);
            return CoopDestinationUserResolution.Mapped(cachedEmail);
        }

        // The identifier is escaped because an email may contain characters that are reserved in a
        // URL path.
        string endpoint = $"{baseUrl}/api/status/{tenantId}/profiles/destinationUser/{Uri.EscapeDataString(identifier)}";

        // This blocks the calling thread on the async fetch, because the method is synchronous.
        CoopDestinationUserResolution resolution = FetchDestinationUserAsync(endpoint, identifier, tenantId).GetAwaiter().GetResult();

        // NoMapping and Unavailable are never cached, so they are asked again on the next call. A
        // mapped answer lasts up to six hours, or until it is evicted from the 1024-entry LRU.
        if (resolution.Status == CoopResolutionStatus.Mapped && !string.IsNullOrEmpty(resolution.Email))
        {
            // Cache only authoritative answers keyed by the immutable source identifier.
            SharedDestinationCache.AddOrUpdate(cacheKey, resolution.Email);
            Log.Debug("Cached Coop destination user for {Identifier} (tenant {TenantId}) for {Hours}h", identifier, tenantId, CacheDuration.TotalHours);
        }

        return resolution;
    }

    /// <summary>
    /// Sends an authenticated GET request to the given endpoint.
    /// </summary>
    /// <param name="endpoint">Absolute URL to request.</param>
    /// <returns>The HTTP response.</returns>
    protected virtual async Task<HttpResponseMessage> SendRequestAsync(string endpoint)
    {
        // The token is requested for the exact endpoint URL. With an empty token the request goes
        // out without an Authorization header.
        string identityToken = await _secretManager.GetIdentityTokenAsync(endpoint).ConfigureAwait(false);

        HttpClient client = _httpClientFactory.CreateClient();
        using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, endpoint))
        {
            if (!string.IsNullOrEmpty(identityToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", identityToken);
            }

            // The response is not disposed here, so the caller owns it.
            return await client.SendAsync(request).ConfigureAwait(false);
        }
    }

    private sealed class DestinationUserPayload
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("email")]
        public string Email { get; set; }
    }
}

/// <summary>
/// Chooses what happens to an ACL entry when the destination user is resolved.
/// </summary>
public enum CoopAclAction
{
    UseDestination = 0,
    Skip = 1,
    Fail = 2
}

public interface ICoopDestinationUserResolver
{
    CoopDestinationUserResolution ResolveDestinationUser(string backendServiceUrl, long tenantId, string identifier);
}
