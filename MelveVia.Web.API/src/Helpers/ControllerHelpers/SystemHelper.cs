/*
 * Supplies product information and help links to the web API. Product settings combine the app
 * version, the environment's development flag, a SignalR hub URL built from the caller's scheme
 * and host, and a configured widget key. Help links are fetched remotely: a HEAD request reads the
 * ETag, and the links cached in memory are returned when it matches; otherwise a GET downloads
 * them. Non-empty results are cached with their ETag. On any failure the code falls back to the
 * last cached remote links, then to the embedded JSON resource (itself cached), and finally to a
 * response holding only the default base URL.
 */
using System.Reflection;
using System.Text.Json;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Models.System;
using MelveVia.Web.API.Settings;
using MelveVia.Migrate.Common;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ObbeNo.Common.Utils;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

public class SystemHelper : ISystemHelper
{
    private readonly IWebHostEnvironment _environment;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IMemoryCache _memoryCache;
    private readonly ILogger<SystemHelper> _logger;
    private readonly SystemSettings _systemSettings;

    public SystemHelper(
        IWebHostEnvironment environment,
        IHttpClientFactory httpClientFactory,
        IMemoryCache memoryCache,
        ILogger<SystemHelper> logger,
        IOptions<SystemSettings> systemSettingsOptions)
    {
        _environment = environment ?? throw new ArgumentNullException(nameof(environment));
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _systemSettings = systemSettingsOptions?.Value ?? throw new ArgumentNullException(nameof(systemSettingsOptions));
    }

    /// <summary>
    /// The hub URL is the scheme, "://", the request host and the relative hub path joined in that
    /// order, so it follows whatever host the caller used.
    /// </summary>
    public async Task<ProductSettingsModel> GetProductSettings(string requestScheme, string requestHost)
    {
        ProductSettingsModel productSettings = new ProductSettingsModel
        {
            Version = VersionHelper.GetAppVersion().ToString(),
            IsDevMode = _environment.IsDevelopment(),
            HubUrlSignalR = requestScheme +
                            Uri.SchemeDelimiter +
                            requestHost +
                            Endpoints.GetSyncProcessHubRelative(),
            ZendeskKey = _systemSettings.ZendeskWidgetKey,
        };

        // Nothing is awaited asynchronously; the already built model is simply wrapped in a
        // completed ValueTask.
        return await ValueTask.FromResult(productSettings);
    }

    public async Task<GetHelpLinksResponse> GetHelpLinks()
    {
        try
        {
            using HttpClient httpClient = _httpClientFactory.CreateClient();
            // A new GUID on every call keeps intermediate caches from answering; the same URL is
            // reused for the GET below.
            string sourceUrlHeadWithCacheBuster = $"{_systemSettings.KbLinksSourceUrl}?v={Guid.NewGuid()}";
            using HttpRequestMessage headRequest = new HttpRequestMessage(HttpMethod.Head, sourceUrlHeadWithCacheBuster);
            using HttpResponseMessage headResponse = await httpClient.SendAsync(headRequest);

            if (!headResponse.IsSuccessStatusCode)
            {
                _logger.LogError("Failed to HEAD Help links. HTTP Code = {StatusCode}", headResponse.StatusCode);
                return GetFinalHelpLinksResponse();
            }

            // Only the first ETag value is used, and a missing header gives null.
            string? responseEtag = headResponse.Headers
                .TryGetValues("ETag", out IEnumerable<string>? etagHeaderValues)
                ? etagHeaderValues.FirstOrDefault()
                : null;

            // The cached links are reused only when the server's ETag equals the stored
            // Generation; a null ETag always forces the full GET.
            if (responseEtag != null &&
                _memoryCache.TryGetValue(CachingIds.HelpLinksEtag, out HelpLinksCacheEntry? cachedEtagEntry) &&
                cachedEtagEntry != null &&
                cachedEtagEntry.Generation == responseEtag)
            {
                return cachedEtagEntry.Response;
            }

            // Get actual content with cache buster and stream when unchanged content is not detected.
            using HttpResponseMessage response = await httpClient.GetAsync(
                sourceUrlHeadWithCacheBuster,
                HttpCompletionOption.ResponseHeadersRead);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError("Failed to get Help links. HTTP Code = {StatusCode}", response.StatusCode);
                return GetFinalHelpLinksResponse();
            }

            // ResponseHeadersRead lets the body be deserialized straight from the stream as it
            // arrives.
            await using Stream responseBody = await response.Content.ReadAsStreamAsync();
            GetHelpLinksResponse? links = await JsonSerializer.DeserializeAsync<GetHelpLinksResponse>(
                responseBody,
                SystemTextJsonOptions.CamelCase);

            // A null Links property passes this check (null != 0), so only an explicitly empty
            // list is rejected.
            if (links is not null && links.Links?.Count != 0)
            {
                HelpLinksCacheEntry cacheEntry = new HelpLinksCacheEntry
                {
                    Generation = responseEtag,
                    Response = links,
                };
                // An entry stored with a null ETag can never match the shortcut above, but it
                // still serves as the first fallback in GetFinalHelpLinksResponse.
                _memoryCache.Set(CachingIds.HelpLinksEtag, cacheEntry, TimeSpan.FromHours(_systemSettings.CacheExpirationHours));

                return links;
            }

            return GetFinalHelpLinksResponse();
        }
        catch (Exception exc)
        {
            _logger.LogError(exc, "Unexpected exception while getting Help links");
            return GetFinalHelpLinksResponse();
        }
    }

    private GetHelpLinksResponse GetDefaultHelpLinksResponse()
    {
        return new GetHelpLinksResponse
        {
            BaseUrl = _systemSettings.DefaultKbBaseUrl,
        };
    }

    /// <summary>
    /// Fallback order: the last remotely fetched links, then the embedded resource links.
    /// </summary>
    private GetHelpLinksResponse GetFinalHelpLinksResponse()
    {
        if (_memoryCache.TryGetValue(CachingIds.HelpLinksEtag, out HelpLinksCacheEntry? cachedData) && cachedData != null)
        {
            return cachedData.Response;
        }

        return GetCachedHelpLinksResponse();
    }

    private GetHelpLinksResponse GetCachedHelpLinksResponse()
    {
        // The embedded resource is parsed once and cached under its own key, so repeated remote
        // failures do not reread the assembly.
        if (_memoryCache.TryGetValue(CachingIds.HelpLinksDefault, out GetHelpLinksResponse? cachedData) && cachedData is not null)
        {
            return cachedData;
        }

        try
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            using Stream? manifestResourceStream = assembly.GetManifestResourceStream(SystemConstants.HelpLinksJsonResource);

            // A missing resource, like a null parse result, yields the base-URL-only response,
            // which is not cached, so the next failure tries the resource again.
            if (manifestResourceStream is null)
            {
                return GetDefaultHelpLinksResponse();
            }

            GetHelpLinksResponse? response = JsonSerializer.Deserialize<GetHelpLinksResponse>(
                manifestResourceStream,
                SystemTextJsonOptions.CamelCase);
            if (response is null)
            {
                return GetDefaultHelpLinksResponse();
            }

            _memoryCache.Set(CachingIds.HelpLinksDefault, response, TimeSpan.FromHours(_systemSettings.CacheExpirationHours));
            return response;
        }
        catch (Exception exc)
        {
            _logger.LogError(exc, "Unexpected exception while getting embedded Help links");
            return GetDefaultHelpLinksResponse();
        }
    }
}
