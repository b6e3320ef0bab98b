/*
 * Reads the user directory of a Scalix server through its XML API, sent as HTTP or HTTPS POST
 * requests. GetScalixUsers sends a call-users request carrying the login credentials, the server
 * list and optional filters. It checks the reply with CheckStatus, gathers the returned call-user
 * ids, and fetches each id with a user-details request whose reply is parsed into a BasicUser.
 * GetAllScalixUsers repeats this for the surname filters a* through z* and sorts the union. Every
 * request from one instance carries the same session id and goes through one WebRequestHelper
 * built from the configuration.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using NLog;
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace MelveVia.Migrate.Migration.Scalix
{
    /// <summary>
    /// The message passes through ExceptionMessageBuilder.BuildExportException. CheckStatus throws
    /// this type with text of the form "value - text".
    /// </summary>
    [Serializable]
    public class ScalixExporterException: System.Exception
    {
        public ScalixExporterException() { }
        public ScalixExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message)) { }
        public ScalixExporterException(string message, System.Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException) { }
    }

    public class ScalixService
    {
        private WebRequestHelper webRequest;
        private Configuration _configuration;
        /// <summary>
        /// Created once per instance and placed in the id attribute of every request this instance
        /// sends.
        /// </summary>
        private string integritySession = Guid.NewGuid().ToString();

        public ScalixService(Configuration configuration)
        {
            _configuration = configuration;

            webRequest = new WebRequestHelper(_configuration);
        }

        /// <summary>
        /// Gets all Scalix users by querying for surnames starting with a-z.
        /// </summary>
        public List<BasicUser> GetAllScalixUsers(CancellationToken? cancellationToken = null)
        {
            // Each letter becomes a wildcard surname filter, so 'm' gives "m*". The 26 result
            // lists are appended without removing duplicates.
            string alphabet = "abcdefghijklmnopqrstuvwxyz";
            List<BasicUser> result = new List<BasicUser>();

            foreach (char c in alphabet.ToCharArray())
            {
                // Cancellation is checked before each of the 26 queries and once after the last
                // one, not while a query is running.
                if (cancellationToken is not null)
                    cancellationToken.Value.ThrowIfCancellationRequested();

                result.AddRange(GetScalixUsers($"{c}*", mailFilter: null));
            }

            if (cancellationToken is not null)
                cancellationToken.Value.ThrowIfCancellationRequested();

            // Orders the combined list with BasicUser's default comparer.
            result.Sort();
            return result;
        }

        /// <summary>
        /// Gets Scalix users matching the optional surname and/or email address filters.
        /// </summary>
        /// <param name="surNameFilter">Optional surname filter (supports wildcards like a*)</param>
        /// <param name="mailFilter">Optional email address filter (supports wildcards)</param>
        public List<BasicUser> GetScalixUsers(string? surNameFilter, string? mailFilter)
        {
            List<BasicUser> items = new List<BasicUser>();
            StringBuilder serverBuilder = new StringBuilder();
            // The configured names are split on commas with no trimming, so "s1, s2" yields a
            // server named "s1" and one named " s2", with the leading space. The ! assumes the
            // setting is not null.
            foreach (string scalixServerName in _configuration.ScalixServerNames!.Split(','))
            {
                serverBuilder.Append("<server name=\"");
                serverBuilder.Append(scalixServerName);
                serverBuilder.Append("\" />");
            }

            StringBuilder filterBuilder = new StringBuilder();
            // A null or empty filter is left out, and with both missing the call-users element is
            // sent empty. Filter values are inserted without escaping, so "a*" becomes <surname
            // value="a*"/>.
            if (!string.IsNullOrEmpty(surNameFilter))
                filterBuilder.Append(string.Format("<surname value=\"{0}\"/>", surNameFilter));
            if (!string.IsNullOrEmpty(mailFilter))
                filterBuilder.Append(string.Format("<mail value=\"{0}\"/>", mailFilter));

            // Fills the template: {0} is the session id, {1} and {2} are the credentials, {3} is
            // the server elements and {4} is the filters. The credentials are escaped with
            // SecurityElement.Escape so that quotes or ampersands stay inside their attributes.
            string callMsgWrapper = string.Format(
                callUserRequest, 
                this.integritySession, 
                SecurityElement.Escape(_configuration.ScalixUsername), 
                SecurityElement.Escape(_configuration.ScalixPassword), 
                serverBuilder.ToString(),
                filterBuilder.ToString());

            string apiUrl = this.BuildScalixApiUrl("/call-users");
            string statusXMLResponse = webRequest.MakePostRequestXml(apiUrl, callMsgWrapper, true, 0);

            // An error status throws ScalixExporterException out of this method before any id is
            // read.
            this.CheckStatus(statusXMLResponse);

            List<string> userResponseIDs = this.FilterCallUserResponse(statusXMLResponse);

            // Each id costs one user-details request. An exception or a null parse result for one
            // id skips only that user, so the returned list can be shorter than the id list.
            foreach (string userResponseId in userResponseIDs)
            {
                BasicUser? scalixUser = null;
                try
                {
                    scalixUser = this.GetScalixUserDetails(userResponseId);
                }
                catch (System.Exception)
                {
                }

                if(scalixUser is not null)
                    items.Add(scalixUser);
            }

            return items;
        }

        /// <summary>
        /// The indentation inside the verbatim string is part of the XML that is sent, and the
        /// braces are string.Format placeholders.
        /// </summary>
        private string callUserRequest = @"<?xml version=""1.0"" encoding=""UTF-8""?>
                                        <request id=""{0}"">
                                        <login user=""{1}"" password=""{2}"">
                                        <servers>
                                            {3}
                                        </servers>
                                        </login>
                                        <call-users>
                                            {4}
                                        </call-users>
                                        </request>";


        /// <summary>
        /// Build API URL for Scalix API
        /// </summary>
        private string BuildScalixApiUrl(string path)
        {
            // The pieces are joined in order. For HTTP, address host, port 8080 and path
            // /call-users the result is "http:" + "//" + "host" + ":8080" + "/call-users". Any
            // protocol other than HTTP gives "https:".
            StringBuilder sb = new StringBuilder();
            sb.Append((_configuration.ScalixConnectionProtocol == ConnectionProtocol.HTTP) ? "http:" : "https:");
            sb.Append("//");
            sb.Append(_configuration.ScalixServerAddress);
            sb.Append(":");
            sb.Append(_configuration.ScalixServerPort.ToString());
            sb.Append(path);
            return sb.ToString();
        }

        /// <summary>
        /// Gets the details of a Scalix user
        /// </summary>
        private BasicUser? GetScalixUserDetails(string responseId)
        {
            // Rebuilt the same way as in GetScalixUsers, once for every detail request.
            StringBuilder serverBuilder = new StringBuilder();
            foreach (string scalixServerName in _configuration.ScalixServerNames!.Split(','))
            {
                serverBuilder.Append("<server name=\"");
                serverBuilder.Append(scalixServerName);
                serverBuilder.Append("\" />");
            }

            // The call-user id is inserted unescaped into the call-user-id attribute of the
            // template below.
            string userDetailMsgWrapper = string.Format(getUserDetails, this.integritySession, SecurityElement.Escape(_configuration.ScalixUsername), SecurityElement.Escape(_configuration.ScalixPassword), serverBuilder.ToString(), responseId);
            string statusXMLResponse = webRequest.MakePostRequestXml(this.BuildScalixApiUrl("/user-details"), userDetailMsgWrapper, true, 0);

            this.CheckStatus(statusXMLResponse);

            return this.ParseUserDetailsXML(statusXMLResponse);
        }

        private string getUserDetails = @"<?xml version=""1.0"" encoding=""UTF-8""?>
                                                <request id=""{0}"">
                                                <login user=""{1}"" password=""{2}"">
                                                <servers>
                                                    {3}
                                                </servers>
                                                </login>
                                                <user-details call-method=""call-users"" call-user-id=""{4}""/>
                                                </request>";

        /// <summary>
        /// Scans every element of the reply. A userdetails element must appear somewhere, and each
        /// field element sets the user according to its type attribute: FN sets the forename, LN
        /// the surname and EML the mail. Any exception during the scan returns null, including one
        /// caused by a field without a type attribute.
        /// </summary>
        private BasicUser? ParseUserDetailsXML(string returnedStatusXML)
        {
            try
            {
                bool isUserDetailsElement = false;
                XmlReader rdr = StringUtil.GetReader(returnedStatusXML);
                rdr.MoveToContent();

                BasicUser user = new BasicUser();

                while (rdr.Read())
                {
                    if (rdr.NodeType == XmlNodeType.Element)
                    {

                        if (rdr.Name.Equals("userdetails"))
                        {
                            isUserDetailsElement = true;
                        }
                        else if (rdr.Name.Equals("field"))
                        {
                            string fieldType = rdr.GetAttribute("type")!;

                            if (fieldType.Equals("FN"))
                            {
                                user.Forename = rdr.GetAttribute("value");
                            }
                            else if (fieldType.Equals("LN"))
                            {
                                user.Surname = rdr.GetAttribute("value");
                            }
                            else if (fieldType.Equals("EML") && string.IsNullOrEmpty(user.MailAddress))
                            {
                                // Only the first EML field is used. After it, MailAddress is
                                // either an address or "N/A", both non-empty, so later EML fields
                                // fail the condition.
                                user.MailAddress = StringUtil.ExtractEmailAddress(rdr.GetAttribute("value"), keepCase: true);
                                if (string.IsNullOrEmpty(user.MailAddress))
                                {
                                    // When no address can be extracted, all three names become
                                    // "N/A". Because that value is non-empty, the user is still
                                    // returned.
                                    user.ExportUserName = "N/A";
                                    user.ImportUserName = "N/A";
                                    user.MailAddress = "N/A";
                                }
                                else
                                {
                                    user.ExportUserName = user.MailAddress;
                                    // An address "ab@cd" gives the ImportUserName "ab". An
                                    // extracted value without '@' makes IndexOf return -1, so
                                    // Substring throws and the catch returns null.
                                    user.ImportUserName = user.MailAddress.Substring(0, user.MailAddress.IndexOf('@'));
                                }
                            }
                        }
                    }
                }

                // Returns null when no userdetails element was seen or no EML field set a mail
                // address.
                return (isUserDetailsElement && !string.IsNullOrEmpty(user.MailAddress)) ? user : null;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Parses the response from Scalix API
        /// </summary>
        private List<string> FilterCallUserResponse(string returnedStatusXML)
        {
            List<string> userResponseIDs = new List<string>();
            bool isCallUsersElement = false;
            XmlReader rdr = StringUtil.GetReader(returnedStatusXML);
            rdr.MoveToContent();

            // Collects call-user-id from every userlinks element in document order, wherever it
            // sits. A userlinks element without that attribute adds null.
            while (rdr.Read())
            {
                if (rdr.NodeType == XmlNodeType.Element)
                {
                    if (rdr.Name.Equals("call-users"))
                    {
                        isCallUsersElement = true;
                    }
                    else if (rdr.Name.Equals("userlinks"))
                    {
                        userResponseIDs.Add(rdr.GetAttribute("call-user-id")!);
                    }
                }
            }

            // Returns null when the reply had no call-users element, even if userlinks elements
            // were found.
            if (!isCallUsersElement)
            {
                return null!;
            }

            return userResponseIDs;
        }

        /// <summary>
        /// Checks the status returned by the Scalix API
        /// </summary>
        private void CheckStatus(string returnedStatusXML)
        {
            XmlReader rdr;
            string? statusValue = string.Empty;
            string? statusText = string.Empty;
            StringBuilder builder = new StringBuilder();
            bool isErrorStatus = false;

            // Reads elements in order, and the first success element ends the check at once, even
            // if a status element came before it. Otherwise a status element marks an error, and
            // value and text elements anywhere in the reply keep their last content.
            rdr = StringUtil.GetReader(returnedStatusXML);
            rdr.MoveToContent();
            while (rdr.Read())
            {
                if (rdr.NodeType == XmlNodeType.Element)
                {
                    if (rdr.Name.Equals("success"))
                    {
                        return;
                    }

                    if (rdr.Name.Equals("status"))
                    {
                        isErrorStatus = true;
                    }
                    else if (rdr.Name.Equals("value"))
                    {
                        statusValue = rdr.ReadString();
                    }
                    else if (rdr.Name.Equals("text"))
                    {
                        statusText = rdr.ReadString();
                    }
                }
            }

            // A reply of <status><value>5</value><text>Denied</text></status> with no success
            // element throws with "5 - Denied". A reply with neither element returns without
            // error.
            if (isErrorStatus)
            {
                builder.Append(statusValue);
                builder.Append(" - ");
                builder.Append(statusText);

                throw new ScalixExporterException(builder.ToString());
            }
        }


        /// <summary>
        /// Builds the Scalix-specific username for API authentication
        /// </summary>
        public static string GetApiUsername(string? username, string? exportName)
        {
            // Null parts become empty text, so ("admin", "ab@cd") gives "admin:SMTP:ab@cd" and two
            // nulls give ":SMTP:".
            return username + ":SMTP:" + exportName;
        }
    }
}
