/*
 * Rewrites outgoing requests to googleapis.com so that Drive v2 file calls and any permissions
 * call carry enforceExpansiveAccess=true. It runs as an HTTP execute interceptor, changes the
 * request URI in place before the request is sent, and completes synchronously.
 */
using Google.Apis.Http;
using NLog;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Google
{
    public class ExpansiveAccessInterceptor : IHttpExecuteInterceptor
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ExpansiveAccessInterceptor));

        public Task InterceptAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string url = request.RequestUri.ToString();
            
            if (!url.Contains("googleapis.com"))
                return Task.CompletedTask;

            bool isFileEndpoint = url.Contains("/drive/v2/files/");
            // This matches "/permissions" anywhere in a googleapis.com URL, not only under the
            // Drive file path.
            bool isPermission = url.Contains("/permissions");

            // The containment check keeps the parameter from being added twice, and leaves any
            // value already present untouched.
            if ((isFileEndpoint || isPermission) && !url.Contains("enforceExpansiveAccess"))
            {
                // Example: .../files/abc becomes .../files/abc?enforceExpansiveAccess=true, while
                // .../files/abc?fields=id becomes
                // .../files/abc?fields=id&enforceExpansiveAccess=true.
                string separator = url.Contains("?") ? "&" : "?";
                request.RequestUri = new System.Uri(url + separator + "enforceExpansiveAccess=true");
                _logger.Trace("Expansive Access Interceptor applied: {RequestUri}", request.RequestUri);
            }

            return Task.CompletedTask;
        }
    }
}
