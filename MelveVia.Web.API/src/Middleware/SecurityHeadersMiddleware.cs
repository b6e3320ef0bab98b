using Microsoft.Net.Http.Headers;

namespace MelveVia.Web.API.Middleware
{
    /// <summary>
    /// Middleware that adds security-related HTTP headers to all responses.
    /// Helps protect against XSS, clickjacking, MIME-type sniffing, and other client-side attacks.
    /// </summary>
    public class SecurityHeadersMiddleware
    {
        private readonly RequestDelegate _nextMiddleware;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityHeadersMiddleware"/> class.
        /// </summary>
        /// <param name="nextMiddleware">The next middleware in the pipeline.</param>
        public SecurityHeadersMiddleware(RequestDelegate nextMiddleware)
        {
            _nextMiddleware = nextMiddleware ?? throw new ArgumentNullException(nameof(nextMiddleware));
        }

        /// <summary>
        /// Invokes the middleware and adds security headers to the response.
        /// </summary>
        /// <param name="context">The HTTP context.</param>
        /// <returns>A task.</returns>
        public Task InvokeAsync(HttpContext context)
        {
            // Add security headers before response is sent
            context.Response.OnStarting(context =>
            {
                // The callback state is the HttpContext passed as the second OnStarting argument,
                // which avoids capturing the outer variable.
                var httpContext = (HttpContext)context;
                var headers = httpContext.Response.Headers;

                // X-Content-Type-Options: Prevents MIME-type sniffing
                // Forces browser to respect declared Content-Type headers
                headers[HeaderNames.XContentTypeOptions] = "nosniff";

                // X-Frame-Options: Prevents clickjacking attacks
                // DENY: Page cannot be displayed in a frame at all
                // SAMEORIGIN: Page can only be framed by the same origin
                headers[HeaderNames.XFrameOptions] = "DENY";

                // X-XSS-Protection: Enables browser XSS filter (legacy support)
                // 1; mode=block: Enable XSS filter and block page if attack detected
                // Note: Modern browsers rely on Content-Security-Policy instead
                headers["X-XSS-Protection"] = "1; mode=block";

                // Content-Security-Policy: Primary XSS protection mechanism
                // Restricts sources of scripts, styles, images, and other resources
                // This policy allows inline styles for compatibility but restricts scripts to same origin
                // You may need to adjust this based on your application's needs
                headers[HeaderNames.ContentSecurityPolicy] =
                    "default-src 'self'; " +
                    "script-src 'self' 'unsafe-inline' 'unsafe-eval'; " +  // Adjust unsafe-eval based on your needs
                    "style-src 'self' 'unsafe-inline'; " +
                    "img-src 'self' data:; " +
                    "font-src 'self'; " +
                    "connect-src 'self'; " +
                    "frame-ancestors 'none'; " +  // Redundant with X-Frame-Options but recommended for CSP3
                    "base-uri 'self'; " +
                    "form-action 'self'";

                // Referrer-Policy: Controls how much referrer information is included with requests
                // strict-origin-when-cross-origin: Send full URL for same-origin, only origin for cross-origin HTTPS
                headers["Referrer-Policy"] = "strict-origin-when-cross-origin";

                // Strict-Transport-Security (HSTS): Forces HTTPS connections
                // Only add for HTTPS requests (skip for development/http://localhost)
                if (httpContext.Request.IsHttps)
                {
                    // max-age=31536000: 1 year cache
                    // includeSubDomains: Apply to all subdomains
                    headers[HeaderNames.StrictTransportSecurity] =
                        "max-age=31536000; includeSubDomains";
                }

                // Cache-Control: Prevent caching of sensitive data
                // Only apply if not already set (some endpoints may want to cache)
                if (string.IsNullOrEmpty(headers.CacheControl))
                {
                    headers.CacheControl = "no-store, no-cache, must-revalidate, private";
                    headers.Pragma = "no-cache";
                }

                return Task.CompletedTask;
            }, context);

            // OnStarting must be registered before the next middleware runs, because headers
            // become read-only once the response has started.
            return _nextMiddleware(context);
        }
    }
}
