/*
 * Sends HttpWebRequest GET, byte GET, PUT and POST calls, each built with a fresh CredentialCache
 * and retried by calling itself with a higher retryCount, and also sets up the process-wide proxy,
 * certificate validation and NTLM. One static cookie collection, filled from GET responses, is
 * shared by every instance and sent again on later GET and PUT requests. An instance holds the
 * Configuration, used for POST timeouts and hash settings, and an optional access token for POSTs.
 * GetEncryptedHashStream buffers and hashes a body and raises HashedStreamException on a mismatch.
 * The HandleException overloads treat that exception as final and map HTTP statuses and
 * Retry-After to retry decisions.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Net.Security;
using MelveVia.Migrate.Common;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Linq;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public class WebRequestHelper
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(WebRequestHelper));
        /// <summary>
        /// Shared by every instance and thread. A GET or byte GET whose response carries at least
        /// one cookie replaces the whole collection. GET, byte GET and PUT copy it into a new
        /// CookieContainer for each request, and POST neither sends nor stores it.
        /// </summary>
        private static CookieCollection _cookies;
        public const int HTTP_STATUS_TOO_MANY_REQUESTS = 429;
        public const int HTTP_STATUS_CLIENT_CLOSED_REQUEST = 499;
        public const int NO_RETRY = int.MaxValue;
        public const string RETRY_AFTER_HEADER = "Retry-After";

        /// <summary>
        /// Supplies GMailTimeout for POST timeouts, and the migration platform and import type used
        /// by GetEncryptedHashStream. The constructor stores it without a null check.
        /// </summary>
        private readonly Configuration _configuration;
        /// <summary>
        /// Read once when the type initialises. Only MakePutRequest sends it, through UserAgent;
        /// the other requests call VersionHelper.GetUserAgent again for each request.
        /// </summary>
        private static string _userAgent = VersionHelper.GetUserAgent();
        private string _accessToken;

        /// <summary>
        /// Constructor
        /// </summary>
        public WebRequestHelper(Configuration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Static constructor to set default web proxy handling
        /// </summary>
        static WebRequestHelper()
        {
            //set up the default number of connections per end point to accommodate the threads in the thread pool
            ServicePointManager.DefaultConnectionLimit = 1000;
        }

        public static string UserAgent
        {
            get { return _userAgent; }
        }

        private static void SetUserAgent(string userAgent)
        {
            _userAgent = userAgent;
        }

        /// <summary>
        /// When non-empty, MakePostRequest sends it as a Bearer value in a header named AccessToken
        /// and switches pre-authentication off. The GET and PUT methods ignore it.
        /// </summary>
        public string AccessToken
        {
            get { return _accessToken; }
            set { _accessToken = value; }
        }

        /// <summary>
        /// Builds a connection group name from the credentials without exposing them
        /// </summary>
        private static string GetConnectionGroupName(string userName, string password)
        {
            // Hashes the joined credentials with SHA-256 and hex-encodes the result, so requests
            // with the same pair share a connection group and the group name never holds the plain
            // text. Null user and password join to an empty string, so all anonymous requests
            // share one group. The pairs "ab"/"c" and "a"/"bc" also give the same name.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(userName + password)));
        }

        /// <summary>
        /// Sets the default web proxy based on options
        /// </summary>
        /// <param name="configuration"></param>
        public static void SetDefaultWebProxy(Configuration configuration)
        {
            // Set default web proxy, if any, from configuration file
            if (configuration.DefaultProxy == ProxyType.Default)
            {
                // WIF-110 - Force proxy to load, the registry settings are designed to be loaded and cached on application load but since we have confirmed that
                // they can't make any changes while we are running, we force proxies to load here
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
            }
            else if (configuration.DefaultProxy == ProxyType.Custom)
            {
                // Custom proxying needs an address. Any ProxyType other than Default or Custom
                // leaves WebRequest.DefaultWebProxy as it is.
                if (string.IsNullOrEmpty(configuration.ProxyAddress))
                {
                    throw new ConfigurationException($"No proxy address was entered for the '{ProxyType.Custom}' proxy type");
                }

                var proxy = new WebProxy(configuration.ProxyAddress);
                // Credentials are attached only when both user name and password are non-empty. If
                // either is missing, the proxy is used without credentials.
                if (!string.IsNullOrEmpty(configuration.ProxyUserName) &&
                    !string.IsNullOrEmpty(configuration.ProxyPassword))
                {
                    proxy.Credentials = new NetworkCredential(configuration.ProxyUserName,
                                                              configuration.ProxyPassword);
                }

                // Replaces the process-wide default proxy, so it affects every later request
                // created through WebRequest.Create, not only those from this class.
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        /// <summary>
        /// Sets the SSL validation options from the input options
        /// </summary>
        /// <param name="configuration"></param>
        public static void SetSSLValidation(Configuration configuration)
        {
            SetSSLValidation(configuration.ValidateSSLCertificates);
        }

        /// <summary>
        /// Sets the SSL validation options from the input options
        /// </summary>
        public static void SetSSLValidation(bool validateSsl)
        {
            // Only false changes anything: the callback then accepts every server certificate for
            // the whole process. Passing true leaves whatever callback is already set in place.
            if (!validateSsl)
            {
                ServicePointManager.ServerCertificateValidationCallback = (s, ce, ch, ssl) => true;
            }
        }

        /// <summary>
        /// Setup NTLM authentication for a request
        /// </summary>
        public static void ConfigureNtlmAuthentication(HttpWebRequest request, string url, ICredentials credentials)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            ThrowIf.Argument.IsEmpty(url, nameof(url));

            // A credentials object that is not a NetworkCredential becomes null here, and the
            // connection group name below then has empty domain and user parts.
            var networkCredentials = credentials as NetworkCredential;

            var credentialCache = new CredentialCache
            {
                { new Uri(url), "NTLM", networkCredentials }
            };

            request.Credentials = credentialCache;
            request.PreAuthenticate = true;

            // Share our connection with everyone connecting to this host. We don't use a connection pool so there isn't a lot of overhead with connection storms
            request.UnsafeAuthenticatedConnectionSharing = true;
            request.ConnectionGroupName = "NTLM" + networkCredentials?.Domain + @"\" + networkCredentials?.UserName;
        }

        /// <summary>
        /// A GET of a public URL: no credentials, the connection kept alive, retried as the full form retries.
        /// </summary>
        public string MakeGetRequest(string url)
        {
            // Passes an empty prefix, null credentials and retry count 0, so nothing is put in the
            // credential cache and up to six attempts are made.
            return MakeGetRequest(url, string.Empty, null, null, true, 0);
        }

        /// <summary>
        /// Builds and sends one GET and returns the body as text. On any exception it calls itself
        /// with retryCount + 1, so a first call with 0 makes at most six attempts (counts 0 to 5),
        /// with no pause between them, before the last exception is rethrown.
        /// </summary>
        public string MakeGetRequest(string url, string prefix, string userName, string password, bool keepAlive, int retryCount, string domain = null)
        {
            try
            {
                var cache = new CredentialCache();
                var uri = new Uri(url);
                var preAuthenticate = false;
                var unsafeAuthenticatedConnectionSharing = false;

                // A non-empty domain selects NTLM for the exact URL and takes precedence over
                // Basic. The user name and password are then used even if they are empty.
                if (!string.IsNullOrEmpty(domain))
                {
                    cache.Add(new Uri(url), "NTLM", new NetworkCredential(userName, password, domain));
                    unsafeAuthenticatedConnectionSharing = true;
                    preAuthenticate = true;
                }
                else if(!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    var urlPrefix = uri.Scheme + "://" + uri.Host + ":" + uri.Port + prefix;
                    cache.Add(new Uri(urlPrefix), "Basic", new NetworkCredential(userName, password));
                    preAuthenticate = true;
                }

                // A new container for each request, filled from the shared static cookie
                // collection once one has been stored.
                var cookieContainer = new CookieContainer();
                if (_cookies != null)
                {
                    cookieContainer.Add(_cookies);
                }

                var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.UserAgent = VersionHelper.GetUserAgent();
                // Set for every request, including anonymous ones; GetConnectionGroupName shows
                // how the credentials map to a group.
                httpRequest.ConnectionGroupName = GetConnectionGroupName(userName, password);
                httpRequest.Credentials = cache;
                httpRequest.Method = "GET";
                if (preAuthenticate) httpRequest.PreAuthenticate = true;
                if (unsafeAuthenticatedConnectionSharing) httpRequest.UnsafeAuthenticatedConnectionSharing = true;
                httpRequest.CookieContainer = cookieContainer;
                // NTLM requests are always kept alive so the authenticated connection can be
                // reused; otherwise the caller's keepAlive applies.
                httpRequest.KeepAlive = unsafeAuthenticatedConnectionSharing || keepAlive;

                using (var httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    // Only a response that carries cookies replaces the stored collection. A
                    // response without cookies keeps the earlier ones for later requests.
                    if (httpResponse.Cookies.Count > 0)
                    {
                        _cookies = httpResponse.Cookies;
                    }

                    using (var stream = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        var result = stream.ReadToEnd();
                        
                        // GetResponse does not automatically close the connection unlike GetResponseStream and ReadToEnd
                        // https://stackoverflow.com/questions/1849852/webresponse-getresponsestream-leaves-connections-open
                        httpResponse.Close();

                        return result;
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows once retryCount has passed 4. This catch also takes errors raised
                // before anything is sent, such as an invalid URL in new Uri, so those are
                // attempted six times as well.
                if (retryCount > 4) throw;
                return MakeGetRequest(url, prefix, userName, password, keepAlive, retryCount + 1, domain);
            }
        }

        /// <summary>
        /// Uses the same request setup as the Basic path of MakeGetRequest, without NTLM. It
        /// returns the raw body bytes and is retried the same way, up to retryCount 5.
        /// </summary>
        public byte[] MakeGetRequestBytes(string url, string prefix, string userName, string password, bool keepAlive, int retryCount)
        {
            try
            {
                var cache = new CredentialCache();
                var uri = new Uri(url);
                var preAuthenticate = false;
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    var urlPrefix = uri.Scheme + "://" + uri.Host + ":" + uri.Port + prefix;
                    cache.Add(new Uri(urlPrefix), "Basic", new NetworkCredential(userName, password));
                    preAuthenticate = true;
                }

                var cookieContainer = new CookieContainer();
                if (_cookies != null)
                {
                    cookieContainer.Add(_cookies);
                }

                var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.UserAgent = VersionHelper.GetUserAgent();
                httpRequest.ConnectionGroupName = GetConnectionGroupName(userName, password);
                httpRequest.Credentials = cache;
                httpRequest.Method = "GET";
                if (preAuthenticate) httpRequest.PreAuthenticate = true;
                httpRequest.CookieContainer = cookieContainer;
                httpRequest.KeepAlive = keepAlive;

                using (var httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    if (httpResponse.Cookies.Count > 0)
                    {
                        _cookies = httpResponse.Cookies;
                    }

                    using (var stream = httpResponse.GetResponseStream())
                    {                        
                        // A known length lets the body be read into an array of exactly that size,
                        // and a length of 0 gives an empty array. A length of -1 means none was
                        // sent, and the body is then copied through a MemoryStream.
                        if (httpResponse.ContentLength >= 0)
                        {
                            var buffer = new byte[httpResponse.ContentLength];
                            StreamExtensions.FillBufferFromStream(stream, buffer, 0);
                            return buffer;
                        }
                        using (var stream2 = new MemoryStream())
                        {
                            stream.CopyTo(stream2);
                            return stream2.ToArray();
                        }
                    }
                }
                    
            }
            catch (Exception)
            {
                if (retryCount > 4) throw;
                return MakeGetRequestBytes(url, prefix, userName, password, keepAlive, retryCount + 1);
            }
        }

        /// <summary>
        /// Makes a HTTP PUT request
        /// </summary>
        /// <param name="url">The URL to make a request to</param>
        /// <param name="headers">A list of header KVP to send with request</param>
        /// <param name="prefix">The auth path to set credentials against</param>
        /// <param name="userName">The username to send auth with</param>
        /// <param name="password">The password to send auth with</param>
        /// <param name="keepAlive">Whether or not to try and keep the connection alive</param>
        /// <param name="retryCount">the current retry count</param>
        /// <returns></returns>
        public string MakePutRequest(string url, List<string> headers, string prefix, string userName, string password, bool keepAlive, int retryCount)
        {
            try
            {
                var cache = new CredentialCache();

                var uri = new Uri(url);
                var preAuthenticate = false;
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    var urlPrefix = uri.Scheme + "://" + uri.Host + ":" + uri.Port + prefix;
                    cache.Add(new Uri(urlPrefix), "Basic", new NetworkCredential(userName, password));
                    preAuthenticate = true;
                }

                var cookieContainer = new CookieContainer();
                if (_cookies != null)
                {
                    cookieContainer.Add(_cookies);
                }

                var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.UserAgent = VersionHelper.GetUserAgent();
                httpRequest.ContentType = "text/xml";
                // The PUT sends an empty text/xml body. ContentLength must be set before
                // GetRequestStream is called, and the empty write below keeps the body at zero
                // bytes.
                httpRequest.ContentLength = 0;
                httpRequest.Method = "PUT";
                httpRequest.KeepAlive = keepAlive;
                // Overwrites the value set a few lines above with the static UserAgent read when
                // the type initialised.
                httpRequest.UserAgent = UserAgent;
                httpRequest.ConnectionGroupName = GetConnectionGroupName(userName, password);
                httpRequest.Credentials = cache;
                if (preAuthenticate) httpRequest.PreAuthenticate = true;
                httpRequest.CookieContainer = cookieContainer;

                // Add any extra headers we've specified to this PUT request
                foreach (var header in headers)
                {
                    // Each entry is one whole header in name:value form, as
                    // WebHeaderCollection.Add(string) expects.
                    httpRequest.Headers.Add(header);
                }

                using (var wrStream = new StreamWriter(httpRequest.GetRequestStream()))
                {
                    wrStream.Write(string.Empty);
                }

                // Unlike the GET methods, cookies on the PUT response are not stored back into the
                // shared collection.
                using (var webResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    using (var httpStream = new StreamReader(webResponse.GetResponseStream()))
                    {
                        return httpStream.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                // Same retry limit as the GET methods: at most six attempts from a first
                // retryCount of 0.
                if (retryCount > 4) throw;
                return MakePutRequest(url, headers, prefix, userName, password, keepAlive, retryCount + 1);
            }
        }

        /// <summary>
        /// Makes a HTTP POST request to the specified URL.
        /// </summary>
        /// <remarks>
        /// It is up to callers to set the Content-Type.
        /// </remarks>
        /// <param name="url"></param>
        /// <param name="contentType"></param>
        /// <param name="request"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="authMethod"></param>
        /// <param name="autoRedirect"></param>
        /// <param name="finalRedirectUrl"></param>
        /// <param name="keepAlive"></param>
        /// <param name="retryCount"></param>
        /// <returns></returns>
        public string MakePostRequest(string url, string contentType, string request, string userName, string password, string authMethod, bool autoRedirect, ref string finalRedirectUrl, bool keepAlive, int retryCount)
        {
            try
            {
                var httpRequest = (HttpWebRequest) WebRequest.Create(url);
                httpRequest.UserAgent = VersionHelper.GetUserAgent();
                httpRequest.ContentType = contentType;
                // ContentLength is the UTF-8 byte count, not the character count: "é" is one
                // character but two bytes. It matches what the StreamWriter below sends, since a
                // StreamWriter over a stream writes UTF-8 without a byte order mark by default.
                httpRequest.ContentLength = Encoding.UTF8.GetByteCount(request);
                httpRequest.Method = "POST";
                httpRequest.KeepAlive = keepAlive;
                httpRequest.AllowAutoRedirect = autoRedirect;
                // The request timeout and the stream read/write timeout both come from
                // GMailTimeout, in milliseconds.
                httpRequest.Timeout = _configuration.GMailTimeout;
                httpRequest.ReadWriteTimeout = _configuration.GMailTimeout;
                
                var cache = new CredentialCache();
                var uri = new Uri(url);

                var preAuthenticate = false;
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    // Unlike GET and PUT, credentials are registered for the exact URL with the
                    // caller's authMethod.
                    cache.Add(uri, authMethod, new NetworkCredential(userName, password));
                    preAuthenticate = true;
                }

                httpRequest.Credentials = cache;
                if (preAuthenticate) httpRequest.PreAuthenticate = true;

                // A set access token adds a header named AccessToken and turns PreAuthenticate
                // off, even when credentials were cached above.
                if (!string.IsNullOrEmpty(AccessToken))
                {
                    httpRequest.Headers["AccessToken"] = "Bearer " + AccessToken;
                    httpRequest.PreAuthenticate = false;
                }

                using (var wrStream = new StreamWriter(httpRequest.GetRequestStream()))
                {
                    wrStream.Write(request);
                }

                using (var webResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    //If strict response checking is on, we have to check the response for a redirect here.
                    if (!autoRedirect)
                    {
                        //if it's a 302 please call this method recursively.
                        if (webResponse.StatusCode == HttpStatusCode.Found)
                        {
                            // A 302 reaches here only because AllowAutoRedirect is false. The
                            // Location is recorded and the same body is posted there again with
                            // retry count 0, so each hop in a chain gets its own six attempts and
                            // finalRedirectUrl ends at the last hop.
                            finalRedirectUrl = webResponse.Headers["Location"];
                            try
                            {
                                return MakePostRequest(webResponse.Headers["Location"], contentType, request, userName,
                                                       password, authMethod, false, ref finalRedirectUrl, keepAlive, 0);
                            }
                            catch (Exception ex)
                            {
                                // An exception from following the redirect is logged and rethrown.
                                // The outer catch then takes it and sends the original POST again
                                // under the outer retry count.
                                Logger.Warn(ex, "The redirect url was null for:" + ex.Message);
                                throw;
                            }
                        }
                        else
                        {
                            // With auto-redirect off, any status other than 302 means the
                            // requested URL was the final one.
                            finalRedirectUrl = url;
                        }
                    }

                    using (var httpStream = new StreamReader(webResponse.GetResponseStream()))
                    {
                        return httpStream.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                // Retries with retryCount + 1 and the same finalRedirectUrl reference. With
                // autoRedirect true, the method never writes finalRedirectUrl.
                if (retryCount > 4) throw;
                return MakePostRequest(url, contentType, request, userName, password, authMethod,
                                                       autoRedirect, ref finalRedirectUrl, keepAlive, retryCount + 1);
            }
        }

        public string MakePostRequestXml(string url, string request, bool keepAlive, int retryCount)
        {
            string finalRedirectUrl = null; // We aren't interested in resolved redirects
            // No credentials are passed, so the Basic method is never registered, but a set
            // AccessToken still applies.
            return MakePostRequest(url, "text/xml", request, null, null, "Basic", true, ref finalRedirectUrl, keepAlive, retryCount);
        }

        /// <summary>
        /// Verifies response hash, by reading the stream. To prevent reading the stream and checking the hash, 
        /// one can enter an empty value for the hash fields in the xml body
        /// </summary>
        /// <param name="document">The document whose hashes are checked and updated</param>
        /// <param name="responseStream">Stream received from the server(rest service)</param>
        /// <param name="tempFile">Optional temporary file to buffer the stream in</param>
        /// <param name="ignoreHashesNotMatch">Whether a hash mismatch is only logged</param>
        /// <returns></returns>
        public Stream GetEncryptedHashStream(InternalDocument document, Stream responseStream, string tempFile, bool ignoreHashesNotMatch = false)
        {
            IHashedStream hashedStream = null;

            try
            {
                // A temp file path selects a file-backed wrapper; otherwise the whole body is
                // buffered in memory. Both hash with the algorithm chosen from the configured
                // migration platform and import type.
                if (!string.IsNullOrEmpty(tempFile))
                {
                    hashedStream = new HashedResettableCryptoStreamWrapper(tempFile, FileHashUtils.GetType(_configuration.MigrationPlatform), FileHashUtils.GetImportType(_configuration));
                }
                else
                {
                    hashedStream = new HashedMemoryStreamWrapper(FileHashUtils.GetType(_configuration.MigrationPlatform), FileHashUtils.GetImportType(_configuration));
                }

                // Reads the entire response into the wrapper, hashing as it writes, then rewinds
                // so the caller reads from the start.
                responseStream.CopyTo(hashedStream.Stream);
                hashedStream.Stream.Seek(0, SeekOrigin.Begin);

                // If we have enabled incremental migration then our hash based on the migration params will by definition not match the hashes
                // we see on the files
                if (!string.IsNullOrEmpty(document.SourceContentHash) && document.SourceContentHash != hashedStream.SourceHash)
                {
                    // The check runs only when the document carries a source hash; an empty one
                    // skips it. On a mismatch, ignoreHashesNotMatch only logs a warning and goes
                    // on. Otherwise a HashedStreamException is thrown, which HandleException
                    // treats as not retryable.
                    if (ignoreHashesNotMatch)
                    {
                        Logger.Warn("Hash from migration body({0}) did not match hash in header({1}). Did you enable incremental migration? If not, it likely means extraction & upload will not work, and this file will be skipped.", document.SourceContentHash, hashedStream.SourceHash);
                    }
                    else
                    {
                        throw new HashedStreamException("The hash from the migration body (" + document.SourceContentHash + ") did not match the hash in the body (" + hashedStream.SourceHash, hashedStream.SourceHash);
                    }
                }

                // Records the hash computed on the buffered content so the document carries it
                // onward; this runs even after an ignored mismatch.
                document.DestinationContentHash = hashedStream.DestinationHash;
                // The caller owns the returned stream and must dispose it; on success it is not
                // closed here.
                return hashedStream.Stream;
            }
            catch (Exception ex)
            {
                // Any failure, including the mismatch exception, disposes the partly filled stream
                // and rethrows the original exception. A failure while disposing is only logged.
                Logger.Warn(ex, "An exception occurred while opening the hashed stream {0}", ex.Message);
                // Make sure the stream get cleaned up
                if (hashedStream != null && hashedStream.Stream != null)
                {
                    try
                    {
                        hashedStream.Stream.Dispose();
                    }
                    catch (Exception exception)
                    {
                        Logger.Warn(exception, "Exception disposing stream after handling another exception " + exception.Message);
                    }
                }
                throw;
            }
        }

        public static string GetResponseString(HttpWebResponse ws)
        {
            StreamReader sr = null;
            try
            {
                // Only a Content-Encoding of gzip, compared ignoring case, is decompressed; any
                // other value is read as plain text.
                sr = ws.GetResponseHeader("Content-Encoding").Equals("gzip", StringComparison.InvariantCultureIgnoreCase)
                    ? new StreamReader(new GZipStream(ws.GetResponseStream(), CompressionMode.Decompress))
                    : new StreamReader(ws.GetResponseStream());
                return sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                Logger.Warn("GetResponseString caught an exception {0}", ex.Message);
                throw;
            }
            finally
            {
                // Disposing the reader also disposes the response or GZip stream it wraps.
                sr?.Dispose();
            }
        }

        public static bool IsHashedStreamException(Exception ex)
        {
            // Checks the exception and its direct inner exception only, so a HashedStreamException
            // nested two levels deep is not detected.
            return ex is HashedStreamException || ex.InnerException is HashedStreamException;
        }

        /// <summary>
        /// Reads the full response body, logs it at trace level with the request id and returns it.
        /// An empty body throws NonRetryableException, while errors from GetResponse propagate
        /// unchanged.
        /// </summary>
        public static string ThrowIfEmptyResponse(HttpWebRequest request, Guid requestId, Logger logger)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            ThrowIf.Argument.IsNull(requestId, nameof(requestId));

            var responseText = String.Empty;

            using (var webResponse = request?.GetResponse())
            {
                using (var httpStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    responseText = httpStream.ReadToEnd();
                }
            }

            logger?.Trace("[{0}] Response {1}", requestId, responseText);

            if (string.IsNullOrEmpty(responseText))
            {
                throw new NonRetryableException($"No data returned for request {requestId}");
            }

            return responseText;
        }

        /// <summary>
        /// Determines if we can retry after this exception or not
        /// </summary>
        public static bool HandleException(Exception ex, Action refreshToken = null)
        {
            // https://stackoverflow.com/questions/1278168/check-which-httpstatus-is-thrown-in-a-webexception

            if (ex is WebException wex && wex.Response != null)
            {
                var responseMessage = (HttpWebResponse)wex.Response;
                // Only WebExceptions that carry a response reach this status switch. Those without
                // one, such as a timeout or a name-resolution failure, fall through and end as
                // retryable.
                switch (responseMessage.StatusCode)
                {
                    case HttpStatusCode.Unauthorized: // 401
                        // A 401 is retried only when a refresh callback is supplied. The callback
                        // runs before true is returned, so the next attempt can use a new token.
                        if (refreshToken == null)
                        {
                            return false;
                        }

                        refreshToken.Invoke();
                        return true;

                    case (HttpStatusCode)HTTP_STATUS_TOO_MANY_REQUESTS: // 429
                    case (HttpStatusCode)HTTP_STATUS_CLIENT_CLOSED_REQUEST: // 499
                    case HttpStatusCode.InternalServerError: // 500
                    case HttpStatusCode.BadGateway: // 502
                    case HttpStatusCode.ServiceUnavailable: // 503
                    case HttpStatusCode.GatewayTimeout: // 504
                    // Status 505 is grouped with the transient server errors.
                    case HttpStatusCode.HttpVersionNotSupported:
                        var retryAfter = responseMessage.GetResponseHeader(RETRY_AFTER_HEADER);
                        if (string.IsNullOrEmpty(retryAfter))
                        {
                            return true;
                        }

                        // Only a whole number of seconds is honoured. An HTTP-date or any other
                        // text logs a warning and retries without a wait.
                        if (!int.TryParse(retryAfter, out var retry))
                        {
                            Logger.Warn("could not parse Retry-After from header value");
                            return true;
                        }

                        Logger.Trace("HTTP Status {0}, Retry-After {1}", "TooManyRequests", retryAfter);
                        // Throws instead of returning, so the caller receives the wait in
                        // milliseconds: Retry-After 30 becomes RetryAfterTimeException(30000). The
                        // trace label is always TooManyRequests, whatever the actual status.
                        throw new RetryAfterTimeException(retry * 1000);

                    default:
                        // Any other status with a response, such as 400, 403 or 404, is not
                        // retried.
                        return false;
                }
            }

            if (IsHashedStreamException(ex))
            {
                // Stream hash error
                return false;
            }

            // Everything else, including WebExceptions without a response, is treated as
            // retryable.
            return true;
        }

        /// <summary>
        /// Determines if we can retry after this exception or not
        /// </summary>
        public static bool HandleException(System.Net.Http.HttpResponseMessage httpResponseMessage, Action refreshToken = null)
        {
            // Same mapping as the WebException overload, applied to an HttpClient response. It has
            // no hashed-stream check and no fallback for other failures.
            switch (httpResponseMessage.StatusCode)
            {
                case HttpStatusCode.Unauthorized: // 401
                    if (refreshToken == null)
                    {
                        return false;
                    }

                    refreshToken.Invoke();
                    return true;

                case (HttpStatusCode)HTTP_STATUS_TOO_MANY_REQUESTS: // 429
                case (HttpStatusCode)HTTP_STATUS_CLIENT_CLOSED_REQUEST: // 499
                case HttpStatusCode.InternalServerError: // 500
                case HttpStatusCode.BadGateway: // 502
                case HttpStatusCode.ServiceUnavailable: // 503
                case HttpStatusCode.GatewayTimeout: // 504
                case HttpStatusCode.HttpVersionNotSupported:
                    if (!httpResponseMessage.Headers.TryGetValues(RETRY_AFTER_HEADER, out var retryAfters))
                    {
                        return true;
                    }

                    // Only the first Retry-After value is used.
                    var retryAfter = retryAfters?.FirstOrDefault();
                    if (string.IsNullOrEmpty(retryAfter))
                    {
                        return true;
                    }

                    if (!int.TryParse(retryAfter, out var retry))
                    {
                        Logger.Warn("could not parse Retry-After from header value");
                        return true;
                    }

                    Logger.Trace("HTTP Status {0}, Retry-After {1}", "TooManyRequests", retryAfter);
                    throw new RetryAfterTimeException(retry * 1000);

                default:
                    // Any status outside the listed codes, including success codes such as 200,
                    // returns false.
                    return false;
            }
        }
        public static void LogRestError(string type, RestSharp.RestRequest request, RestSharp.RestResponse response)
        {
            // Builds one line of semicolon-separated name:value pairs from the request parameters,
            // leaving out nameless ones and any named Authorization in any letter case. A second
            // line holds the type label, response URL, status and body.
            var builder = new StringBuilder();

            // Only report not authorization values. Its not good practice to log these

            if (request?.Parameters != null)
            {                builder.AppendLine(string.Join(";", request.Parameters.Where(c => c.Name != null && !c.Name.Equals("Authorization", StringComparison.OrdinalIgnoreCase)).Select(c => $"{c.Name}:{c.Value ?? string.Empty}")
                    .ToArray()));
            }
            
            if (response != null)
            {
                builder.AppendLine($"{type}-Url {response.ResponseUri} httpResponse.StatusCode {response.StatusCode} {Environment.NewLine}{response.Content}");
            }

            // Logs at error level with the response's ErrorException, which is null when the
            // response or its exception is absent.
            Logger.Error(response?.ErrorException, builder.ToString());
        }
    }
}
