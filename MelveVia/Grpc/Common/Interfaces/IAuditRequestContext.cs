namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Context about the current HTTP request (client IP and User-Agent).
    /// Populated by the gRPC interceptor before controller action invocation.
    /// </summary>
    public interface IAuditRequestContext
    {
        /// <summary>
        /// Gets the client IP address.
        /// HttpIpAddressInterceptor will set this value.
        /// </summary>
        string IpAddress { get; }

        /// <summary>
        /// Gets the User-Agent header value.
        /// HttpUserAgentInterceptor will set this value.
        /// </summary>
        string UserAgent { get; }
    }
}
