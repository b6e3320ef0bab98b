/*
 * Returns a licence's volume state from the cache provider when allowed. Otherwise it sends a GET
 * to the tracker's volume endpoint with the key, domain and type, then stores the parsed state for
 * five minutes. Refresh skips only the cache read, so the fresh result still replaces the stored
 * one.
 */
using System.Net;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using Newtonsoft.Json;
using ObbeNo.Common.Models.VolumeCap;
using RestSharp;

namespace ObbeNo.Domain.VolumeSizeValidator;

/// <summary>
/// Asks the licence tracker (<see cref="CommonGlobals.LICENSE_TRACKER"/>) for a licence's volume
/// state, as the engine's licence verifier reaches the tracker. Without
/// a tracker, or when it gives no state, the request is refused.
/// </summary>
public class VolumeCapRequester : IVolumeCapRequester
{
    private const string VolumeEndpoint = "v2/volume";
    private static readonly TimeSpan StateLifetime = TimeSpan.FromMinutes(5);

    private readonly ICacheProvider _cacheProvider;

    public VolumeCapRequester(ICacheProvider cacheProvider)
    {
        _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
    }

    public VolumeCapState GetVolumeState(VolumeCapRequestParameters parameters, bool refresh)
    {
        ArgumentNullException.ThrowIfNull(parameters);

        // The domain is not part of the key, so requests that differ only by domain share one
        // cached state.
        var cacheKey = $"VolumeCapState_{parameters.LicenseKey}_{parameters.LicenseType}";
        if (!refresh && _cacheProvider.Get<VolumeCapState>(cacheKey) is { } cached)
        {
            return cached;
        }

        if (string.IsNullOrEmpty(CommonGlobals.LICENSE_TRACKER))
        {
            throw new LicenseException("No licence tracker is set: the volume cap cannot be read.");
        }

        // A new client is built on each call and waits up to 60 seconds for the tracker.
        IRestClient tracker = RestClientFactory.CreateRestClient(new RestClientOptions(CommonGlobals.LICENSE_TRACKER!) { Timeout = TimeSpan.FromSeconds(60) });
        var request = new RestRequest(VolumeEndpoint, Method.Get);
        request.AddQueryParameter("key", parameters.LicenseKey);
        request.AddQueryParameter("domain", parameters.Domain);
        request.AddQueryParameter("type", parameters.LicenseType.ToString());
        var response = tracker.Execute(request);
        // A non-200 status or an empty body throws; when the status description is null, the
        // message shows the error message instead.
        if (response.StatusCode != HttpStatusCode.OK || string.IsNullOrEmpty(response.Content))
        {
            throw new LicenseException($"The licence tracker gave no volume state: {response.StatusDescription ?? response.ErrorMessage}");
        }

        // A body of "null" deserializes to null and throws instead of being cached.
        var state = JsonConvert.DeserializeObject<VolumeCapState>(response.Content)
                    ?? throw new LicenseException("The licence tracker gave an empty volume state.");
        _cacheProvider.Add(cacheKey, state, StateLifetime);
        return state;
    }
}
