/*
 * Sends Zimbra SOAP requests through one ZimbraSoap built from a token and the configuration, and
 * returns what comes back. The account and resource lookups parse the admin-namespace answer into
 * ZimbraUser objects through one shared reader. Every other method hands the raw XML string to its
 * caller, which parses it itself, as ZimbraFolder does.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace MelveVia.Migrate.Migration.Zimbra
{
    public class ZimbraService
    {
        /// <summary>
        /// Created once in the constructor and used by every method, so all requests go through the
        /// token and configuration given to that constructor.
        /// </summary>
        private readonly ZimbraSoap _zimbraSoap;

        public ZimbraService(ZimbraToken token, Configuration configuration)
        {
            _zimbraSoap = new ZimbraSoap(token, configuration);
        }
        public List<ZimbraUser> GetAccount(string soapUrl, string account)
        {
            string xml = _zimbraSoap.SendGetAccount(soapUrl, account);
            return GetZimbraUserFromXml(xml, "account", UserType.User);
        }
        public List<ZimbraUser> GetResource(string soapUrl, string account)
        {
            string xml = _zimbraSoap.SendGetAccountInfo(soapUrl, account);
            return GetZimbraUserFromXml(xml, "calresource", UserType.User);
        }
        public List<ZimbraUser> GetAllZimbraUsers(string soapUrl, string server, string domain, CancellationToken? cancellationToken = null)
        {
            string xml = _zimbraSoap.SendSearchAccounts(soapUrl, server, domain);
            // Cancellation is checked only after the account search has returned and before
            // parsing, so a cancel during the request does not stop it; a null token skips the
            // check.
            cancellationToken?.ThrowIfCancellationRequested();
            return GetZimbraUserFromXml(xml, "account", UserType.User);
        }
        public List<ZimbraUser> GetAllZimbraResources(string soapUrl, string server, string domain)
        {
            string xml = _zimbraSoap.SendSearchResources(soapUrl, server, domain);
            return GetZimbraUserFromXml(xml, "calresource", UserType.Resource);
        }
        /// <summary>
        /// Reads every element named upperElementName in the admin namespace into a ZimbraUser,
        /// treating its "a" children as name/value pairs keyed by their "n" attribute; userType
        /// decides which pairs fill Forename and Surname. An answer with no such elements gives an
        /// empty list.
        /// </summary>
        private List<ZimbraUser> GetZimbraUserFromXml(string xml, string upperElementName, UserType userType)
        {
            XNamespace ns = ZimbraSoap.AdminNamespace;
            // MailAddress is the first zimbraMailDeliveryAddress value; MailAddresses holds the
            // zimbraMailAlias values lower-cased in a set, so aliases that differ only in case
            // count once. Users take Forename from givenName and Surname from sn, while resources
            // take displayName and zimbraLocation. Those lookups, Server and Locale use
            // SingleOrDefault and throw when an element carries the same attribute twice, while
            // givenName takes the first match.
            return XDocument.Parse(xml)
                            .Descendants(ns + upperElementName)
                            .Select(x => new ZimbraUser
                            {
                                ExportUserName = x.GetStringAttribute("name"),
                                ImportUserName = StringUtil.GetEmailNamePart(x.GetStringAttribute("name")),
                                MailAddress = (string)x.Descendants(ns + "a")                                          //aliases
                                               .Where(m => m.Attribute("n").Value.Equals("zimbraMailDeliveryAddress"))
                                               .FirstOrDefault(),
                                MailAddresses = new HashSet<string>(
                                    x.Descendants(ns + "a")                                          //aliases
                                     .Where(u => u.Attribute("n").Value.Equals("zimbraMailAlias"))
                                     .Where(v => v != null)
                                     .Select(w => w.Value.ToLowerInvariant())
                                     .ToList()),
                                Forename = userType.Equals(UserType.User) ?
                                                (string)(x.Descendants(ns + "a")                                      //attributes
                                                  .Where(m => m.Attribute("n").Value.Equals("givenName")))
                                                  .FirstOrDefault() :
                                                  (string)x.Descendants(ns + "a")
                                                   .SingleOrDefault(m => m.Attribute("n").Value.Equals("displayName")),
                                Surname = userType.Equals(UserType.User) ?
                                                 (string)x.Descendants(ns + "a")                                      //attributes
                                                  .SingleOrDefault(m => m.Attribute("n").Value.Equals("sn")) :
                                                  (string)x.Descendants(ns + "a")
                                                   .SingleOrDefault(m => m.Attribute("n").Value.Equals("zimbraLocation")),
                                Server = (string)x.Descendants(ns + "a")
                                          .SingleOrDefault(m => m.Attribute("n").Value.Equals("zimbraMailHost")),
                                Locale = (string)x.Descendants(ns + "a")                                      //attributes
                                          .SingleOrDefault(m => m.Attribute("n").Value.Equals("zimbraPrefLocale")),
                                ObjectType = userType
                            }).ToList();
        }

        /// <summary>
        /// Each internal method below forwards to one ZimbraSoap call and returns its raw XML
        /// answer unparsed.
        /// </summary>
        internal string RequestSoapUrl(string soapUrl)
        {
            return _zimbraSoap.SendGetAllResources(soapUrl);
        }
        internal string RequestSoapWithKey(string soapUrl, string accountName)
        {
            return _zimbraSoap.SendGetFolder(soapUrl, accountName);
        }
        internal string RequestSoapWithToken(string soapUrl, string folderId)
        {
            return _zimbraSoap.SendGetContacts(soapUrl, folderId);
        }
        internal string RequestSoapWithName(string soapUrl, string mailBoxId)
        {
            return _zimbraSoap.SendGetItem(soapUrl, mailBoxId);
        }
        internal string RequestSoapWithId(string soapUrl, string folderId)
        {
            return _zimbraSoap.SendGetAppointments(soapUrl, folderId);
        }
        internal string RequestSoapWithFilter(string soapUrl, string mailboxId)
        {
            return _zimbraSoap.SendGetTasks(soapUrl, mailboxId);
        }
        internal string RequestSoapWithQuery(string soapUrl, string folderId)
        {
            return _zimbraSoap.SendGetNotes(soapUrl, folderId);
        }
        internal string RequestSoapWithThreeArgs(string soapUrl, string first, string second)
        {
            return _zimbraSoap.SendGetGrant(soapUrl, first, second);
        }
        /// <summary>
        /// ZimbraFolder.ParseTags reads the "tag" elements of this answer to build its tag map.
        /// </summary>
        internal string FetchSoapResponse(string soapUrl)
        {
            return _zimbraSoap.SendGetDistributionLists(soapUrl);
        }
        internal string SearchFolderItems(string soapUrl, int offset, string itemType, string queryString)
        {
            return _zimbraSoap.SendSearchItems(soapUrl, offset, itemType, queryString);
        }
        /// <summary>
        /// The range values are passed on ahead of offset, in the order GetFolderItemsQueryRequest
        /// takes them.
        /// </summary>
        internal string SearchFolderItemsInRange(string soapUrl, long totalItemsFetchedInAfter, long uidNextFetchedInBefore, int offset, string itemType, string queryString)
        {
            return _zimbraSoap.GetFolderItemsQueryRequest(soapUrl, totalItemsFetchedInAfter, uidNextFetchedInBefore, offset, itemType, queryString);
        }
        internal string RequestAccountData(string soapUrl)
        {
            return _zimbraSoap.SendGetAllAccounts(soapUrl);
        }
    }
}
