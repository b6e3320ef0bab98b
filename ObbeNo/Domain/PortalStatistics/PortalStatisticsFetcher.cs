/*
 * Returns a licence key's statistics from a per-key cache, or on a miss with one GET to the
 * tracker. The parsed result is cached for ten minutes. Every failure throws LicenseException and
 * caches nothing, so the next call tries the tracker again.
 */
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using Newtonsoft.Json;
using RestSharp;

namespace ObbeNo.Domain.PortalStatistics;

/// <summary>
/// Reads a licence's domain statistics from the licence tracker's statistics endpoint
/// (<see cref="ServerLicenseVerifier.TrackerStatsEndpoint"/> of <see cref="CommonGlobals.LICENSE_TRACKER"/>),
/// kept for a while per key. Without a tracker, or when it gives none, the statistics are refused.
/// </summary>
public class PortalStatisticsFetcher : IPortalStatisticsFetcher
{
    private static readonly TimeSpan StatisticsLifetime = TimeSpan.FromMinutes(10);

    private readonly ICacheProvider _cacheProvider;

    public PortalStatisticsFetcher(ICacheProvider cacheProvider)
    {
        _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
    }

    public PortalStatistics GetPortalStatistics(string? licenseKey)
    {
        // A null or empty key throws ArgumentException before the cache is touched.
        ArgumentException.ThrowIfNullOrEmpty(licenseKey);

        // The key "ABC" is cached as "PortalStatistics_ABC", so each licence has its own entry.
        var cacheKey = "PortalStatistics_" + licenseKey;
        if (_cacheProvider.Get<PortalStatistics>(cacheKey) is { } cached)
        {
            return cached;
        }

        // This check follows the cache lookup, so cached statistics are still returned while no
        // tracker is set.
        if (string.IsNullOrEmpty(CommonGlobals.LICENSE_TRACKER))
        {
            throw new LicenseException("No licence tracker is set: the portal statistics cannot be read.");
        }

        // A new client is built on every miss, and one request may wait up to sixty seconds.
        IRestClient tracker = RestClientFactory.CreateRestClient(new RestClientOptions(CommonGlobals.LICENSE_TRACKER!) { Timeout = TimeSpan.FromSeconds(60) });
        var request = new RestRequest(ServerLicenseVerifier.TrackerStatsEndpoint, Method.Get);
        request.AddQueryParameter("key", licenseKey);
        var response = tracker.Execute(request);
        // Anything but 200 with a body throws. The message falls back to ErrorMessage when there
        // is no status description, as after a transport failure.
        if (response.StatusCode != HttpStatusCode.OK || string.IsNullOrEmpty(response.Content))
        {
            throw new LicenseException($"The licence tracker gave no statistics: {response.StatusDescription ?? response.ErrorMessage}");
        }

        // A body of JSON null deserializes to null and is refused rather than cached.
        var statistics = JsonConvert.DeserializeObject<PortalStatistics>(response.Content)
                         ?? throw new LicenseException("The licence tracker gave empty statistics.");
        _cacheProvider.Add(cacheKey, statistics, StatisticsLifetime);
        return statistics;
    }
}
