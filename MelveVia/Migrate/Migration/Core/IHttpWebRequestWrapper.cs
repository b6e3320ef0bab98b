using System.Collections.Generic;
using System.IO;
using System.Net;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// A web request as HttpWebRequestWrapper exposes it, so that callers can be handed another
    /// one.
    /// </summary>
    public interface IHttpWebRequestWrapper
    {
        System.Uri Uri { get; }

        long From { get; set; }

        long To { get; set; }

        string Method { get; set; }

        string UserAgent { get; set; }

        bool KeepAlive { get; set; }

        string ContentType { get; set; }

        int Timeout { get; set; }

        WebHeaderCollection Headers { get; set; }

        Stream GetRequestStream();

        void AddRange(long from, long to);

        IHttpWebResponseWrapper GetResponse();
    }

    /// <summary>
    /// Creates a web request with its method, range, headers and timeout set.
    /// </summary>
    public interface IHttpWebRequestWrapperFactory
    {
        IHttpWebRequestWrapper GetHttpWebRequestWrapper(System.Uri uri, string method, bool keepAlive, long from, long to,
            WebHeaderCollection headers, List<string> allowedHeaders, int timeout);
    }

    /// <summary>
    /// The response of an IHttpWebRequestWrapper.
    /// </summary>
    public interface IHttpWebResponseWrapper
    {
        HttpStatusCode StatusCode { get; }

        Stream GetResponseStream();

        string GetContent();
    }
}
