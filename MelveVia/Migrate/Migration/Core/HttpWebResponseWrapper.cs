/*
 * Wraps a WebResponse so that its status code, stream and body text can be read through
 * IHttpWebResponseWrapper.
 */
using System.IO;
using System.Net;

namespace MelveVia.Migrate.Migration.Core
{
    public class HttpWebResponseWrapper : IHttpWebResponseWrapper
    {
        private readonly WebResponse _webResponse;

        public HttpWebResponseWrapper(WebResponse webResponse)
        {
            _webResponse = webResponse;
        }

        /// <summary>
        /// The cast throws if the wrapped response is not an HttpWebResponse.
        /// </summary>
        public HttpStatusCode StatusCode => ((HttpWebResponse)_webResponse).StatusCode;

        public Stream GetResponseStream()
        {
            return _webResponse.GetResponseStream();
        }

        public string GetContent()
        {
            // Disposing the reader also closes the response stream, so GetContent can be called
            // only once per response.
            using var reader = new StreamReader(_webResponse.GetResponseStream()!);
            return reader.ReadToEnd();
        }
    }
}
