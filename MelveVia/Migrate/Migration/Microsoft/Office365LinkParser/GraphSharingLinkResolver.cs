using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Microsoft.Graph.Models;
using System;

namespace MelveVia.Migrate.Migration.Microsoft.Office365LinkParser
{
    /// <summary>
    /// Resolver backed by MS Graph shares endpoint with bounded cache.
    /// </summary>
    public sealed partial class GraphSharingLinkResolver : ISharingLinkResolver
    {
        private static readonly NLog.Logger _log = NLog.LogManager.GetLogger("GraphSharingLinkResolver");
        /// <summary>
        /// A shared empty instance, so unresolved lookups don't allocate. It must not be mutated.
        /// </summary>
        private static readonly SharingLinkResolution _unresolved = new SharingLinkResolution();

        private readonly IGraphService _graphService;
        private readonly BoundedLru<string, SharingLinkResolution> _cache;
        /// <summary>
        /// Call counter. The field is non-volatile, so concurrent updates need Interlocked to stay
        /// accurate.
        /// </summary>
        private int _apiCalls;

        /// <summary>
        /// Initializes a new instance of the GraphSharingLinkResolver class.
        /// </summary>
        /// <remarks>The GraphSharingLinkResolver is typically used to resolve sharing links by
        /// leveraging the provided graph service. Ensure that the graph service is properly configured before passing
        /// it to the constructor to avoid runtime issues.</remarks>
        /// <param name="graphService">The graph service used to interact with OneDrive shares.</param>
        public GraphSharingLinkResolver(IGraphService graphService) : this(graphService, 5000) { }

        /// <summary>
        /// Initializes a new instance of the GraphSharingLinkResolver class with a specified cache capacity.
        /// </summary>
        /// <param name="graphService">The graph service.</param>
        /// <param name="cacheCapacity">The cache capacity.</param>
        public GraphSharingLinkResolver(IGraphService graphService, int cacheCapacity)
        {
            ThrowIf.Argument.IsNull(graphService, nameof(graphService));
            _graphService = graphService;
            // The cache capacity bounds memory. Least recently used entries are evicted once it is
            // full.
            _cache = new BoundedLru<string, SharingLinkResolution>(cacheCapacity);
        }

        /// <summary>
        /// Attempts to resolve the specified sharing URL.
        /// </summary>
        /// <param name="sharingUrl">URL to resolve.</param>
        /// <param name="resolution">out result.</param>
        /// <returns>True if the sharing URL could be resolved.</returns>
        public bool TryResolve(string sharingUrl, out SharingLinkResolution resolution)
        {
            return TryResolveInternal(sharingUrl, out resolution);
        }

        /// <summary>
        /// Cuts at the first '?' or '#', whichever comes first, so "a/b?x#y" becomes "a/b". Null
        /// input throws.
        /// </summary>
        private static string StripQueryAndFragment(string raw)
        {
            var q = raw.IndexOfAny(new[] { '?', '#' });
            return q < 0 ? raw : raw.Substring(0, q);
        }
    }
}
