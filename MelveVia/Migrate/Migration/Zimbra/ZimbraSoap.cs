/*
 * Builds Zimbra SOAP requests and returns the raw XML replies as strings. Each Send method fills
 * an operation template from Constants and wraps it in Constants.SOAPHeaders together with
 * WebRequestHelper.UserAgent. It then hands the text to SendRequest, tagged with a
 * SoapRequestKind. LoginAdmin and LoginDelegate add a parsing step that pulls the authToken out of
 * the reply, and ZimbraToken calls them to fill its tokens. An instance keeps the configuration
 * used for every request and the ZimbraToken that owns it, which CreateException reads for log
 * context.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using MelveVia.Migrate.Common;
using NLog;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Zimbra
{
    public partial class ZimbraSoap
    {
        public const int MAX_RETRY = 5;

        /// <summary>
        /// Uses the same "Zimbra" logger name as ZimbraToken, so entries from both classes fall
        /// under one category.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("Zimbra");
        private readonly Configuration _configuration;
        /// <summary>
        /// Read only by CreateException here, to tag trace output with the delegate user name.
        /// </summary>
        private readonly ZimbraToken _token;

        public static string GetSoapUrl(Configuration configuration, string server)
        {
            return string.Format(@"{0}://{1}:{2}/service/soap",
                configuration.ZimbraSoapConnectionProtocol.Equals(ConnectionProtocol.Https) ? @"https" : @"http",
                server, configuration.ZimbraSOAPPort);
        }

        /// <summary>
        /// ZimbraToken creates this object inside its own constructor and passes itself, so _token
        /// may still be partly initialised. Only GetDelegateUser is read from it here, and
        /// ZimbraToken sets _delegate before this constructor runs.
        /// </summary>
        public ZimbraSoap(ZimbraToken token, Configuration configuration)
        {

            this._token = token;
            this._configuration = configuration;
        }

        #region ZimbraSoap
        /// <summary>
        /// Returns the text of the authToken child of AuthResponse, or null when the reply has no
        /// such element. A reply that is not well-formed XML makes XDocument.Parse throw instead.
        /// </summary>
        internal string LoginAdmin(string url, string username, string password)
        {
            string response = BuildAdminAuthRequest(url, username, password);
            return GetSoapResponse(response, "AuthResponse");
        }

        // Get the delegated token.
        internal string LoginDelegate(string url, string account)
        {
            // Same extraction as LoginAdmin, but it looks for DelegateAuthResponse, and that
            // element is still searched for in the urn:zimbraAdmin namespace.
            string response = SendGetDelegatedAccount(url, account);
            return GetSoapResponse(response, "DelegateAuthResponse");
        }

        // Authenticate as administrator.
        internal string BuildAdminAuthRequest(string url, string username, string password)
        {
            // Placeholder {1} takes the password and {0} takes the name. In the Format call below,
            // the username (argument 0) therefore lands in name, even though password comes first
            // in the XML.
            const string msg = @"<AuthRequest xmlns=""urn:zimbraAdmin"">" +
                               @"<password>{1}</password>" +
                               @"<name>{0}</name>" +
                               @"</AuthRequest>";

            // Only the password goes through StringUtil.ReplaceXmlEntities; the username is
            // inserted as given. SOAPHeaders takes the user agent as {0} and the request body as
            // {1}, the pattern every Send method here follows. This request alone is tagged
            // Authentication.
            string requestXML = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, string.Format(msg, username, StringUtil.ReplaceXmlEntities(password)));
            return SendRequest(_configuration, url, requestXML, SoapRequestKind.Authentication);
        }

        // Send GetAccountRequest.
        internal string SendGetAccount(string url, string account)
        {
            // by holds the raw header template, and @if the formatted GetAccount body; both are
            // combined in the outer Format.
            const string by = Constants.SOAPHeaders;
            string @if = string.Format(Constants.SOAPGetAccount, account);
            return SendRequest(_configuration, url, string.Format(by, Core.WebRequestHelper.UserAgent, @if), SoapRequestKind.Admin);
        }

        // Get account information.
        internal string SendGetAccountInfo(string url, string account)
        {
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, string.Format(Constants.SOAPGetAccountInfo, account));
            return SendRequest(_configuration, url, by, SoapRequestKind.Admin);
        }

        // Get account information by using identifier and optional name.
        internal string SendSearchAccounts(string url, string identifier, string name)
        {
            // The template is chosen as follows: identifier and name give TypeAndName, identifier
            // alone gives ByType, and name alone gives ByName. With neither, the ById template is
            // used without any formatting. Example: identifier "x" with an empty name picks
            // ByType, with "x" as {0}.
            string extra = Constants.SOAPGetAccountInfoById;
            if (!string.IsNullOrEmpty(identifier) && !string.IsNullOrEmpty(name))
            {
                extra = string.Format(Constants.SOAPGetAccountInfoByTypeAndName, identifier, name);
            }
            else if (!string.IsNullOrEmpty(identifier))
            {
                extra = string.Format(Constants.SOAPGetAccountInfoByType, identifier);
            }
            else if (!string.IsNullOrEmpty(name))
            {
                extra = string.Format(Constants.SOAPGetAccountInfoByName, name);
            }
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, extra);
            return SendRequest(_configuration, url, by, SoapRequestKind.Admin);
        }

        // Get resource information by using identifier and optional name.
        internal string SendSearchResources(string url, string identifier, string name)
        {
            // Mirrors SendSearchAccounts with the resource templates, including the same four-way
            // choice and the unformatted ById template when both inputs are null or empty.
            string extra = Constants.SOAPGetResourceInfoById;
            if (!string.IsNullOrEmpty(identifier) && !string.IsNullOrEmpty(name))
            {
                extra = string.Format(Constants.SOAPGetResourceInfoByTypeAndName, identifier, name);
            }
            else if (!string.IsNullOrEmpty(identifier))
            {
                extra = string.Format(Constants.SOAPGetResourceInfoByType, identifier);
            }
            else if (!string.IsNullOrEmpty(name))
            {
                extra = string.Format(Constants.SOAPGetResourceInfoByName, name);
            }
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, extra);
            return SendRequest(_configuration, url, by, SoapRequestKind.Admin);
        }

        // Get all accounts.
        internal string SendGetAllAccounts(string url)
        {
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, Constants.SOAPGetAllAccounts);
            return SendRequest(_configuration, url, by, SoapRequestKind.Admin);
        }

        // Get all resources.
        internal string SendGetAllResources(string url)
        {
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, Constants.SOAPGetAllResources);
            // Unlike SendGetAllAccounts, which is tagged Admin, this listing is sent as a Service
            // request.
            return SendRequest(_configuration, url, by, SoapRequestKind.Service);
        }

        // Get folders from the specified parent folder.
        internal string SendGetFolder(string url, string folder)
        {
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, string.Format(Constants.SOAPSearchGetFolders, folder));
            return SendRequest(_configuration, url, by, SoapRequestKind.Service);
        }

        // Search requested objects by using paging and type.
        internal string SendSearchItems(string url, int limit, string offset, string type)
        {
            // limit, offset and type fill the search template as {0}, {1} and {2}; offset is a
            // string, so the caller supplies it already in text form.
            string page = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent,
                string.Format(Constants.SOAPSearchRequest, limit, offset, type));

            return SendRequest(_configuration, url, page, SoapRequestKind.Service);
        }

        // Get selected item element.
        internal string SendGetItem(string url, string id)
        {
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent,
                                      string.Format(Constants.SOAPGetMessage, id));

            return SendRequest(_configuration, url, by, SoapRequestKind.Service);
        }

        // Get contacts of the specified folder.
        internal string SendGetContacts(string url, string folder)
        {
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, string.Format(Constants.SOAPGetContacts, folder));
            return SendRequest(_configuration, url, by, SoapRequestKind.Service);
        }

        // Get appointments of the specified folder.
        internal string SendGetAppointments(string url, string folder)
        {
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, string.Format(Constants.SOAPGetAppointments, folder));
            return SendRequest(_configuration, url, by, SoapRequestKind.Service);
        }

        // Get tasks of the specified folder.
        internal string SendGetTasks(string url, string folder)
        {
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, string.Format(Constants.SOAPGetTasks, folder));
            return SendRequest(_configuration, url, by, SoapRequestKind.Service);
        }

        // Get notes of the specified folder.
        internal string SendGetNotes(string url, string folder)
        {
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, string.Format(Constants.SOAPGetNotes, folder));
            return SendRequest(_configuration, url, by, SoapRequestKind.Service);
        }

        // Authorize with delegate token.
        internal string SendGetDelegatedAccount(string url, string account)
        {
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, string.Format(Constants.SOAPDelegateAuthBody, account));
            // Tagged Admin; LoginDelegate parses this reply for DelegateAuthResponse.
            return SendRequest(_configuration, url, by, SoapRequestKind.Admin);
        }

        // Get the grants of the specified target.
        internal string SendGetGrant(string url, string target, string grantee)
        {
            // grantee is formatted as {0} and target as {1}, the reverse of the parameter order.
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, string.Format(Constants.SOAPGetGrant, grantee, target));
            return SendRequest(_configuration, url, by, SoapRequestKind.Service);
        }

        // Get distribution lists.
        internal string SendGetDistributionLists(string url)
        {
            string by = string.Format(Constants.SOAPHeaders, Core.WebRequestHelper.UserAgent, Constants.SOAPGetDistributionLists);
            return SendRequest(_configuration, url, by, SoapRequestKind.Service);
        }

        /// <summary>
        /// Method to send requests to servers.
        /// </summary>
        /// <param name="configuration">Configuration object</param>
        /// <param name="url">Url to send request</param>
        /// <param name="body">Soap body</param>
        /// <param name="requestType">
        /// Type of the request. Admin - Send request to admin endpoint, Service - Send request to service endpoint,
        /// Authentication - Send request to authentication endpoint.
        /// </param>
        /// <returns>Result of the API call</returns>
        private string SendRequest(Configuration configuration, string url, string body, SoapRequestKind requestType)
        {
            // Every request built in this class passes through here; it forwards to the
            // five-argument overload with 0 as the final argument.
            return SendRequest(configuration, url, body, requestType, 0);
        }

        /// <summary>
        /// Parses the given node query and generates a Linq Query.
        /// Returns the first item as a string.
        /// </summary>
        /// <param name="soapResponse">Response received from Zimbra API.</param>
        /// <param name="node">Node to query in the result.</param>
        /// <returns>
        /// Null if no item is found, or the element.
        /// </returns>
        private string GetSoapResponse(string soapResponse, string node)
        {
            // The namespace is fixed, so whatever node is requested, only elements in
            // urn:zimbraAdmin can match.
            XNamespace nSpace = "urn:zimbraAdmin";

            // Selects the authToken child of each matching element, whatever node was asked for.
            // The (string) cast turns a missing authToken into null instead of throwing.
            var items = from c in XDocument.Parse(soapResponse).Descendants(nSpace + node) select (string)c.Element(nSpace + "authToken");
            // FirstOrDefault yields null when no element matches, so a reply without the node
            // gives callers null rather than an exception.
            return items.FirstOrDefault();
        }

        private SoapException CreateException(WebException we)
        {
            try 
            {
                // Reads the server's error body as UTF-8 so it can be traced and carried in the
                // SoapException.
                string response = new StreamReader(we.Response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
                _logger.Trace("{0} SOAP Request Error: {1}{2}", _token.GetDelegateUser(), Environment.NewLine, response);
                return new SoapException(we.Message, response);
            }
            catch (Exception)
            {
                // Any failure while reading the body, including a WebException whose Response is
                // null, still yields a SoapException with the original message and an empty
                // detail.
                return new SoapException(we.Message, string.Empty);
            }
        }
        #endregion
    }
}
