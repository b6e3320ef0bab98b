using System.Net;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Zimbra
{
    /// <summary>
    /// The sending half of the SOAP client: the namespaces of the answers, the ranged search, and
    /// the request itself with its endpoint, token and retries.
    /// </summary>
    public partial class ZimbraSoap
    {
        /// <summary>The namespace of the mail service's answers.</summary>
        public const string SoapNamespace = "urn:zimbraMail";

        /// <summary>The namespace of the admin service's answers.</summary>
        public const string AdminNamespace = "urn:zimbraAdmin";

        private const string ServicePath = "/service/soap";
        private const string AdminServicePath = "/service/admin/soap";

        // Search items of a type from an offset, expanding calendar instances within the range
        // (milliseconds since the epoch).
        internal string GetFolderItemsQueryRequest(string url, long rangeStart, long rangeEnd, int offset, string type, string query)
        {
            string body = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent,
                string.Format(Constants.SOAPSearchRangeRequest, offset, type, StringUtil.ReplaceXmlEntities(query), rangeStart, rangeEnd));
            return SendRequest(_configuration, url, body, SoapRequestKind.Service);
        }

        /// <summary>
        /// Admin and authentication requests go to the admin endpoint of the same server and port,
        /// service requests to the given URL. Admin requests carry the admin token, service
        /// requests the delegated user's token (the admin token without one), authentication
        /// requests none. A failed request is retried up to MAX_RETRY times; when the server says
        /// the token has expired or is missing, the tokens are renewed first.
        /// </summary>
        private string SendRequest(Configuration configuration, string url, string body, SoapRequestKind requestType, int attempt)
        {
            string endpoint = requestType == SoapRequestKind.Service ? url : url.Replace(ServicePath, AdminServicePath);
            string token = null;
            if (requestType == SoapRequestKind.Admin)
            {
                token = _token.GetAuthToken();
            }
            else if (requestType == SoapRequestKind.Service)
            {
                token = string.IsNullOrEmpty(_token.GetDelegateAuthToken()) ? _token.GetAuthToken() : _token.GetDelegateAuthToken();
            }

            string request = string.IsNullOrEmpty(token)
                ? body
                : body.Replace("</context>", "<authToken>" + StringUtil.ReplaceXmlEntities(token) + "</authToken></context>");

            try
            {
                // The helper's own retries are skipped (a count above 4 makes it throw at once), so
                // that a failure comes back here and the token can be renewed.
                return new WebRequestHelper(configuration).MakePostRequestXml(endpoint, request, true, MAX_RETRY);
            }
            catch (WebException we)
            {
                SoapException exception = CreateException(we);
                if (attempt >= MAX_RETRY)
                {
                    throw exception;
                }

                _logger.Debug("SOAP request to {0} failed, retrying: {1}", endpoint, exception.Message);
                if (requestType != SoapRequestKind.Authentication && IsTokenError(exception.ErrorCode))
                {
                    _token.RefreshAuthToken();
                    if (requestType == SoapRequestKind.Service)
                    {
                        _token.RefreshDelegateAuthToken();
                    }
                }
                else
                {
                    Thread.Sleep(configuration.ZimbraUnavailableWait);
                }

                return SendRequest(configuration, url, body, requestType, attempt + 1);
            }
        }

        private static bool IsTokenError(string code)
        {
            return code != null && (code.Contains("AUTH_EXPIRED") || code.Contains("AUTH_REQUIRED"));
        }
    }
}
