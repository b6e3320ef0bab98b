using System;
using System.IO;
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Box
{
    /// <summary>
    /// The JSON half of the request object: one call to the service's API as the admin (or as the
    /// given user), returning the body of the answer.
    /// </summary>
    public partial class BoxRequest
    {
        /// <summary>
        /// Sends the request with the admin's token, as the user asUser when one is given, with the
        /// body as JSON for a POST. A refused token is refreshed and the failure rethrown, as are
        /// the failures worth retrying, so the caller's retries run again; any other failure is
        /// rethrown as non-retryable, around the service's own error.
        /// </summary>
        public string Request(string url, string body, RequestMethod method, string asUser)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Headers["Authorization"] = @"Bearer " + _boxCache.AccessToken;
                if (!string.IsNullOrEmpty(asUser))
                {
                    request.Headers[@"As-User"] = asUser;
                }

                request.UserAgent = VersionHelper.GetUserAgent();
                request.Timeout = _configuration.BoxTimeoutExport;
                request.Method = method.ToString().ToUpperInvariant();
                if (method == RequestMethod.Post)
                {
                    request.ContentType = "application/json";
                    WriteBodyToRequest(body ?? string.Empty, request);
                }

                using var response = request.GetResponse();
                using var reader = new StreamReader(response.GetResponseStream());
                return reader.ReadToEnd();
            }
            catch (Exception e)
            {
                if (!WebRequestHelper.HandleException(e, new Action(handleTokeRefresh)))
                {
                    throw new NonRetryableException("Box request failed: " + e.Message, HandleSpecificExceptions(e));
                }

                throw;
            }
        }

        /// <summary>
        /// The name of the machine-wide lock around a token refresh: one per admin account.
        /// </summary>
        private string LockName()
        {
            return "BoxTokenRefresh_" + (_adminEmail ?? string.Empty).ToLowerInvariant();
        }
    }
}
