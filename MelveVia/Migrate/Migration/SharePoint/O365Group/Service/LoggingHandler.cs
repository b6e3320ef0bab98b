/*
 * Wraps each outgoing HTTP request in the injected retry executer before passing it down the
 * handler chain. Successful responses return untouched; failed status codes are returned too,
 * after an optional trace of the response, the request text with its bearer token masked by
 * OmitSensitiveData, and the request body. Exceptions are logged with any response body and
 * rethrown for the retry executer to handle.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Service
{
    public class LoggingHandler : DelegatingHandler
    {
        private static readonly Logger logger = NLog.LogManager.GetLogger("Request");
        private readonly Configuration _configuration;
        private readonly IRetryExecuter retryExecuter;

        public LoggingHandler(Configuration configuration, IRetryExecuter retryExecuter)
        {
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsNull(retryExecuter, "retryExecuter");

            _configuration = configuration;
            this.retryExecuter = retryExecuter;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage httpRequest, CancellationToken cancellationToken)
        {
            // Exceptions rethrown from the lambda reach the retry executer, while a non-success
            // status code comes back as an ordinary result.
            var result = await retryExecuter.ExecuteAsync<HttpResponseMessage>(async () =>
            {
                HttpResponseMessage response = null;
                // New per attempt, linking that attempt's log lines.
                var requestIdentifier = Guid.NewGuid().ToString();
                try
                {
                    var requestBody = string.Empty;
                    response = await base.SendAsync(httpRequest, cancellationToken);
                    if (response.IsSuccessStatusCode)
                    {
                        return response;
                    }

                    // Failed responses are traced only when usage-level tracing and Graph request
                    // tracing are both on.
                    if (_configuration.TraceLevel == DebugLevel.Usage && _configuration.TraceMicrosoftGraphWebRequests)
                    {
                        if (httpRequest.Content != null)
                        {
                            var contentBytes = await httpRequest.Content.ReadAsByteArrayAsync();
                            requestBody = Encoding.Default.GetString(contentBytes);
                        }

                        // The request's text form includes its headers, so the bearer token is
                        // masked first.
                        var body = OmitSensitiveData(httpRequest.ToString());
                        logger.Trace(
                            "1903 OfficeGraph HTTP call. Request/Response Identifier: [{0}], Response: [{1}], Request: [{2}], RequestBody: [{3}]",
                            requestIdentifier,
                            response,
                            body,
                            requestBody);
                    }
                    return response;
                }
                catch (Exception e)
                {
                    string responseBody = null;
                    // response is still null if base.SendAsync threw, so a body is read only from
                    // a response that exists and has content.
                    if (response?.Content != null)
                    {
                        try
                        {
                            var contentBytes = await response.Content.ReadAsByteArrayAsync();
                            responseBody = Encoding.Default.GetString(contentBytes);
                        }
                        catch (Exception readException)
                        {
                            // A read failure is logged and swallowed so the original exception is
                            // still reported and rethrown.
                            logger.Error(
                                readException,
                                "1903 OfficeGraph HTTP call. Request/Response Identifier: [{0}], reading the response body in {1}() failed: {2}",
                                requestIdentifier,
                                nameof(SendAsync),
                                readException.Message);
                        }
                    }

                    logger.Error(
                        e,
                        "1903 OfficeGraph HTTP call. Request/Response Identifier: [{0}], Exception thrown on {1}(): {2}, ResponseBody: [{3}]",
                        requestIdentifier,
                        nameof(SendAsync),
                        e.Message,
                        responseBody);
                    throw;
                }
            }, nameof(SendAsync), null, false);

            return result;
        }

        /// <summary>
        /// Masks the token on each line containing "Authorization: Bearer ": it is the third
        /// space-separated word, so "Authorization: Bearer abc" yields "abc", and every "abc" on
        /// that line becomes "REMOVED".
        /// </summary>
        public static string OmitSensitiveData(string body)
        {
            string transformedBody;
            try
            {
                // Empty entries are dropped, so blank lines vanish from the rejoined text.
                var lines = body.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < lines.Length; i++)
                {
                    var line = lines[i];
                    if (line.Contains("Authorization: Bearer "))
                    {
                        var authKey = line.Trim(' ').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[2];
                        lines[i] = lines[i].Replace(authKey, "REMOVED");
                    }
                }

                transformedBody = string.Join("\n", lines);
            }
            catch (Exception e)
            {
                // Any failure, such as a null body, is logged and yields an empty string rather
                // than the unmasked input.
                logger.Error(e, "1903 Exception thrown on {0}() {1}", nameof(OmitSensitiveData), e.Message);
                transformedBody = string.Empty;
            }

            return transformedBody;
        }
    }
}
