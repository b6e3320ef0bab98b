/*
 * Builds and sends authenticated HTTP requests to the Oracle service and returns the response body
 * as a string. Both Execute overloads run the request inside the retry executer, with a
 * precomputed basic-auth header, an optional content type and a UTF-8 body. _ProcessWebRequest
 * accepts a few success codes and reads the body. Any other status, whether returned or raised
 * through a WebException, goes to _ProcessError, which always throws. Unauthorized, forbidden,
 * server-error and timeout statuses throw OracleCommunicationExporterException directly, and every
 * other failing status is wrapped in NonRetryableException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public class OracleCommunicationsWebRequestHelper : IOracleCommunicationsWebRequestHelper
    {
        private static Logger _logger = LogManager.GetLogger(nameof(OracleCommunicationsWebRequestHelper));
        private readonly Core.Configuration _configuration;
        private readonly string _basicAuthHeaderAdmin;
        private readonly IRetryExecuter _executer;

        public OracleCommunicationsWebRequestHelper(Core.Configuration configuration, string username, string password)
        {
            _configuration = configuration;
            // Computed once per instance so each request reuses the same header value. The
            // credentials are joined with the colon constant, encoded as ASCII and then as Base64.
            _basicAuthHeaderAdmin = Constants.OraclePubIpKeyAuthorization + Convert.ToBase64String(Encoding.ASCII.GetBytes(username + Constants.Colon + password));
            _executer = new RetryExecuterBase();
        }

        public string Execute(string actionInfo, string url, string method, string contentType = null, string payLoad = null)
        {
            return Execute(actionInfo, url, null, method, contentType, payLoad);
        }

        public string Execute(string actionInfo, string url, Dictionary<string, string> queryStringParams, string method, string contentType = null, string payLoad = null)
        {
            // The lambda builds a new HttpWebRequest on each call, so every attempt the executer
            // makes gets its own request object.
            return _executer.Execute(() =>
            {
                // A URL whose scheme does not create an HttpWebRequest returns null instead of
                // throwing.
                if (WebRequest.Create(url + _QueryString(queryStringParams)) is not HttpWebRequest request)
                {
                    return null;
                }

                if (!_configuration.ValidateSSLCertificates)
                {
                    request.ServerCertificateValidationCallback = (_, _, _, _) => true;
                }

                request.Headers.Add(Constants.OracleHttpAuthHeader, _basicAuthHeaderAdmin);
                request.UserAgent = VersionHelper.GetUserAgent();
                request.PreAuthenticate = true;
                request.Method = method;
                request.KeepAlive = true;

                if (!string.IsNullOrEmpty(contentType))
                {
                    request.ContentType = contentType;
                }

                // Only a null payload skips the body. An empty string still sets Content-Length to
                // zero.
                if (payLoad != null)
                {
                    _AddPayloadToHttpRequest(payLoad, request);
                }

                if (_logger.IsTraceEnabled)
                {
                    _logger.Trace("{Mode} Http Request {@Url} => {@Payload}", request.Method, request.RequestUri, payLoad);
                }

                return _ProcessWebRequest(request, actionInfo);
            }, actionInfo, null, false);
        }

        private void _AddPayloadToHttpRequest(string payload, WebRequest request)
        {
            if (payload != null)
            {
                var data = Encoding.UTF8.GetBytes(payload);
                request.ContentLength = data.Length;

                // For an empty payload the Content-Length is already 0, so the request stream is
                // never opened.
                if (payload.Length <= 0)
                {
                    return;
                }

                using var writer = new BinaryWriter(request.GetRequestStream());
                writer.Write(data);
                writer.Flush();
            }
        }

        private string _QueryString(Dictionary<string, string> queryString)
        {
            if (queryString == null || queryString.Count == 0)
            {
                return string.Empty;
            }

            // Keys and values are URL-encoded one by one, so a key "a b" is sent as "a+b" and a
            // value "x&y" as "x%26y", and neither can break the pair separators.
            return Constants.Questionmark + string.Join(Constants.Ampersand, queryString.Select(pair => WebUtility.UrlEncode(pair.Key) + Constants.EqualSign + WebUtility.UrlEncode(pair.Value)));
        }

        private string _ProcessWebRequest(WebRequest request, string info)
        {
            try
            {
                using var response = request.GetResponse() as HttpWebResponse;
                // A 204 NoContent, for example, is not in this list and ends as a
                // NonRetryableException through _ProcessError.
                if (!new[] { HttpStatusCode.OK, HttpStatusCode.Created, HttpStatusCode.Accepted, HttpStatusCode.MultiStatus }.Contains(response.StatusCode))
                {
                    return _ProcessError(request, response.StatusCode, null);
                }

                string content;
                using (var streamReader = new StreamReader(response.GetResponseStream() ?? throw new InvalidOperationException()))
                {
                    content = streamReader.ReadToEnd();
                }

                if (_logger.IsTraceEnabled)
                {
                    _logger.Trace("{Mode} Received Http Response {@Url} => {@Payload}", request.Method, request.RequestUri, content);
                }

                return content;
            }
            catch (WebException ex)
            {
                // HttpWebRequest raises WebException for error statuses. When an HTTP response is
                // attached, its status is handled like a non-success status above. Failures with
                // no HTTP response, such as connection errors, are rethrown.
                if (ex.Response is not HttpWebResponse response)
                {
                    throw ex;
                }

                return _ProcessError(request, response.StatusCode, ex);
            }
        }

        private string _ProcessError(WebRequest request, HttpStatusCode statusCode, WebException ex)
        {
            _logger.Trace("Error during execution of webrequest- url:{Url} Status:{Status} Exception: {Exception}", request.RequestUri.AbsoluteUri, statusCode, ex?.Message);

            // Only these four statuses throw the exporter exception unwrapped. A 404 NotFound, for
            // example, falls through to the NonRetryableException below.
            var failures = new[] { HttpStatusCode.Unauthorized, HttpStatusCode.Forbidden, HttpStatusCode.InternalServerError, HttpStatusCode.RequestTimeout };
            var exception = new OracleCommunicationExporterException($"Failed to process http request, StatusCode: {statusCode}", ex);

            if (failures.Contains(statusCode))
            {
                throw exception;
            }

            throw new NonRetryableException(exception);
        }
    }
}
