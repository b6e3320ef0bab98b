using System.Threading;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Microsoft.Office365LinkParser
{
    public sealed partial class GraphSharingLinkResolver
    {
        /// <summary>
        /// Looks the link up in the cache (by the link without its query and fragment), else asks
        /// the Graph shares endpoint once and caches what it answers, a miss included. A link Graph
        /// cannot resolve, or a failed call, gives the shared unresolved instance.
        /// </summary>
        private bool TryResolveInternal(string sharingUrl, out SharingLinkResolution resolution)
        {
            resolution = _unresolved;
            if (string.IsNullOrWhiteSpace(sharingUrl))
            {
                return false;
            }

            var key = StripQueryAndFragment(sharingUrl.Trim());
            if (_cache.TryGet(key, out var cached))
            {
                resolution = cached;
                return !ReferenceEquals(cached, _unresolved);
            }

            Interlocked.Increment(ref _apiCalls);
            try
            {
                var item = _graphService.Shares.GetSharedDriveItem(sharingUrl);
                if (item?.Id != null)
                {
                    resolution = new SharingLinkResolution { ListItemUniqueId = item.Id, WebUrl = item.WebUrl ?? key };
                }
            }
            catch (Exception ex)
            {
                _log.Warn(ex, "Could not resolve sharing link (call {0})", _apiCalls);
                return false;
            }

            _cache.Set(key, resolution);
            return !ReferenceEquals(resolution, _unresolved);
        }
    }
}
