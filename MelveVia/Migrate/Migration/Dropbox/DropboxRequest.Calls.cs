using System;
using System.IO;
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Dropbox
{
    /// <summary>
    /// The raw calls of the request object: one API call with a JSON body, and one chunk read
    /// through a request wrapper.
    /// </summary>
    public partial class DropboxRequest
    {
        /// <summary>
        /// Sends the payload to the API as JSON and returns the answer's body. The call runs as the
        /// admin when adminMemberId is given, else as the member memberId, and within the namespace
        /// pathRoot (a JSON path root) when one is given. A failure comes back as the service's own
        /// error where it has one.
        /// </summary>
        public string PostRequest(string resourceUrl, string payLoad, string memberId, RequestMethod requestMethod, string adminMemberId = null, string pathRoot = null)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(resourceUrl);
                request.UserAgent = VersionHelper.GetUserAgent();
                request.Timeout = _configuration.DropboxTimeoutExport;
                request.Method = requestMethod == RequestMethod.NONE ? RequestMethod.POST.ToString() : requestMethod.ToString();
                request.Headers["Authorization"] = "Bearer " + GetToken();
                if (!string.IsNullOrEmpty(adminMemberId))
                {
                    request.Headers["Dropbox-API-Select-Admin"] = adminMemberId;
                }
                else if (!string.IsNullOrEmpty(memberId))
                {
                    request.Headers["Dropbox-API-Select-User"] = memberId;
                }

                if (!string.IsNullOrEmpty(pathRoot))
                {
                    request.Headers["Dropbox-API-Path-Root"] = pathRoot;
                }

                request.ContentType = "application/json";
                writeBodyContent(payLoad ?? string.Empty, request);

                using var response = request.GetResponse();
                using var reader = new StreamReader(response.GetResponseStream());
                return reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Request to {0} failed: {1}", resourceUrl, ex.Message);
                throw _convertToMigrateException(ex);
            }
        }

        /// <summary>
        /// Reads the range the wrapper asks for and appends it to the hashed stream. A failure that
        /// is not worth retrying is marked so.
        /// </summary>
        public void DownloadChunk(IHttpWebRequestWrapper httpWebRequestWrapper, HashedResettableCryptoStreamWrapper hashedStream)
        {
            try
            {
                var response = httpWebRequestWrapper.GetResponse();
                using var content = response.GetResponseStream();
                content.CopyTo(hashedStream.Stream);
            }
            catch (Exception ex)
            {
                if (!WebRequestHelper.HandleException(ex))
                {
                    throw new NonRetryableException($"Non-retryable error in DownloadChunk: {ex.Message}", _convertToMigrateException(ex));
                }

                throw;
            }
        }
    }
}
