using System.IO;
using System.Linq;
using System.Net;

namespace MelveVia.Migrate.Migration.Core
{
    public class HttpWebRequestWrapper : IHttpWebRequestWrapper
    {
        private readonly HttpWebRequest _httpWebRequest;
        private readonly System.Uri _uri;
        /// <summary>
        /// From and To only record the requested range. The Range header itself is set through
        /// AddRange.
        /// </summary>
        private long _to;
        private long _from;
        
        public HttpWebRequestWrapper(System.Uri url)
        {
            _uri = url;
            // WebRequest.Create must return an HttpWebRequest for this cast to work, so the URI
            // has to use http or https.
            _httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
        }

        public System.Uri Uri => _uri;
        public long To
        {
            get => _to;
            set => _to = value;
        }

        public Stream GetRequestStream()
        {
            return _httpWebRequest.GetRequestStream();
        }

        public string Method
        {
            get => _httpWebRequest.Method;
            set => _httpWebRequest.Method = value;
        }
        public string UserAgent
        {
            get => _httpWebRequest.UserAgent;
            set => _httpWebRequest.UserAgent = value;
        }

        public void AddRange(long from, long to)
        {
            _httpWebRequest.AddRange(from, to);
        }

        public bool KeepAlive
        {
            get => _httpWebRequest.KeepAlive;
            set => _httpWebRequest.KeepAlive = value;
        }

        public string ContentType
        {
            get => _httpWebRequest.ContentType;
            set => _httpWebRequest.ContentType = value;
        }

        public long From
        {
            get => _from;
            set => _from = value;
        }

        public int Timeout
        {
            get => _httpWebRequest.Timeout;
            set => _httpWebRequest.Timeout = value;
        }
        public WebHeaderCollection Headers
        {
            get => _httpWebRequest.Headers;
            set => _httpWebRequest.Headers = value;
        }
        
        public IHttpWebResponseWrapper GetResponse()
        {
            // The response wrapper takes ownership of the WebResponse and does not dispose it.
            return new HttpWebResponseWrapper(_httpWebRequest.GetResponse());
        }
    }
    
    /// <summary>
    /// Wrapper object for a HttpWebRequestWrapper instance. Uses a factory pattern for interfacing with a HttpWebRequestWrapper.
    /// </summary>
    public class HttpWebRequestWrapperFactory : IHttpWebRequestWrapperFactory
    {
        /// <summary>
        /// The field is overwritten on each call and holds only the most recently created request.
        /// </summary>
        private  IHttpWebRequestWrapper _httpWebRequest; //Maintain a reference to the wrapped object

        /// <summary>
        /// Gets a new instance of IHttpWebRequestWrapper using a factory pattern.
        /// </summary>
        /// <param name="uri">The endpoint that will be used with the request.</param>
        /// <param name="method">The http method.</param>
        /// <param name="keepAlive">Flags whether the HttpWebRequest should keep the connection alive.</param>
        /// <param name="from">Specifies the from byte of the requested range.</param>
        /// <param name="to">Specifies the to byte of the requested range.</param>
        /// <param name="headers">HttpWebRequest headers to include in the webrequest.</param>
        /// <param name="timeout">Specifies how long the HttpWebRequest will wait before timing out.</param>
        /// <param name="allowedHeaders">Names of the headers that may be copied to the request.</param>
        /// <returns>A wrapped HttpWebRequest with specified properties</returns>
        public IHttpWebRequestWrapper GetHttpWebRequestWrapper(System.Uri uri, string method, bool keepAlive, long from, long to, WebHeaderCollection headers, List<string> allowedHeaders, int timeout)
        {
            //Create an instance of the wrapped object and initialize its properties

            _httpWebRequest = new HttpWebRequestWrapper(uri)
            {
                KeepAlive = keepAlive,
                Method = method,
                From = from,
                To = to,
                Timeout = timeout,
            };

            //Copy the allowed headers onto the request
            foreach (var key in headers.AllKeys.Where(allowedHeaders.Contains))
            {
               _httpWebRequest.Headers.Add(key, headers[key]);
            }

            // This adds an inclusive byte Range header. For example, from 0 to 1023 requests the
            // first 1024 bytes.
            _httpWebRequest.AddRange(from, to);

            return _httpWebRequest;
        }
    }
}
