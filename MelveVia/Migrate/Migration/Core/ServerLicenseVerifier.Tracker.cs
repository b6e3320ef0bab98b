using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core.LicenseV2;
using Newtonsoft.Json;
using RestSharp;

namespace MelveVia.Migrate.Migration.Core;

public partial class ServerLicenseVerifier
{
    private static readonly TimeSpan LicenseDataLifetime = TimeSpan.FromMinutes(10);

    private static string LicenseCacheKey(string key) => "LicenseData_" + key;

    /// <summary>
    /// The licence data cached for the key, or null when none is cached.
    /// </summary>
    private DomainLicenseData? GetLicenseDataFromDispatcher(string key)
    {
        return _cacheProvider.Get<DomainLicenseData>(LicenseCacheKey(key));
    }

    /// <summary>
    /// Reads the domain's licence data from the licence tracker and caches it for a while. Without
    /// a tracker, or when the tracker does not answer with data, nothing is cached, so the check
    /// that follows refuses the migration.
    /// </summary>
    private void EnsureLicenseDataCached(Configuration configuration, string key)
    {
        if (GetLicenseDataFromDispatcher(key) != null || string.IsNullOrEmpty(CommonGlobals.LICENSE_TRACKER))
        {
            return;
        }

        IRestClient tracker = RestClientFactory.CreateRestClient(new RestClientOptions(CommonGlobals.LICENSE_TRACKER!)
        {
            UserAgent = VersionHelper.GetUserAgent(),
            Timeout = TimeSpan.FromMilliseconds(60000)
        });
        RestRequest request = new(DataEndpoint, Method.Get);
        request.AddQueryParameter("key", key);
        request.AddQueryParameter("domain", configuration.SubscriberDomain);
        RestResponse response = tracker.Execute(request);
        if (response.StatusCode != HttpStatusCode.OK || string.IsNullOrEmpty(response.Content))
        {
            Logger.Warn("The licence tracker gave no licence data for domain {0}: {1}", configuration.SubscriberDomain, response.StatusDescription ?? response.ErrorMessage);
            return;
        }

        var licenseData = JsonConvert.DeserializeObject<DomainLicenseData>(response.Content);
        if (licenseData != null)
        {
            _cacheProvider.Add(LicenseCacheKey(key), licenseData, LicenseDataLifetime);
        }
    }

    /// <summary>
    /// Consumes a licence for the user's migration at the licence tracker; without a tracker the
    /// licence cannot be consumed and the migration is refused.
    /// </summary>
    private void ConsumeUserLicense(Configuration configuration, string userId, string stableId)
    {
        if (string.IsNullOrEmpty(CommonGlobals.LICENSE_TRACKER))
        {
            throw new LicenseException(CommonStrings.LicenseActivationErrorWarning);
        }

        PostDataToDispatcher(new UserLicArg
        {
            Key = configuration.LicenseKey,
            Domain = configuration.SubscriberDomain,
            UserId = userId,
            StableId = stableId,
            Source = configuration.MigrationPlatformExport.ToString(),
            Destination = configuration.MigrationPlatformImport.ToString()
        });
    }
}
