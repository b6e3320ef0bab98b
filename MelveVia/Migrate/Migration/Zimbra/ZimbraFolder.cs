/*
 * Reads one Zimbra folder's items over SOAP and turns each item element into a ZimbraItem.
 * FetchItems picks the item type for the folder's type through GetFolderItemType and sends a plain
 * or id-ranged search through ZimbraService. It hands the response to ParseFolderInfo, which reads
 * the elements named by GetFolderItemName and reports through a ref flag whether the server has
 * more. ParseItem does the same for an answer about a single item. Each item goes through
 * GetZimbraItem, which classifies it with GetMessageType and, when the configuration asks for
 * categories, resolves tag ids through a tag map that the folder instance fetches once and then
 * keeps. IsOwnedBy compares the folder owner with a user name, adding the configured domain when
 * needed.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace MelveVia.Migrate.Migration.Zimbra
{
    public class ZimbraFolder : BasicUrlFolder
    {
        /// <summary>
        /// Starts empty, so Acls reads as an empty list rather than null until a caller assigns
        /// another list.
        /// </summary>
        private List<ZimbraAcl> _acls = new List<ZimbraAcl>();
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ZimbraFolder));

        /// <summary>
        /// Namespace of the SOAP responses; ParseFolderInfo, ParseItem and ParseTags look for their
        /// elements only in it, so elements in any other namespace are not found.
        /// </summary>
        public static XNamespace ZimbraXmlNamespace = ZimbraSoap.SoapNamespace;

        private string _folderId;
        private string _owner;
        private string _uuId;
        private string _folderBasePath;
        private string _folderPath;
        private string _encodedPath;
        /// <summary>
        /// The tag id-to-name map of the account this folder is read as, loaded once per folder,
        /// on the first item that carries tags.
        /// </summary>
        private Dictionary<string, string> _tags;
        /// <summary>
        /// Supplies the Zimbra domain for IsOwnedBy, the categories switch for GetZimbraItem and
        /// the server address for the SOAP URL of every request this class makes.
        /// </summary>
        private Configuration _configuration;

        /// <summary>
        /// Folder Id
        /// </summary>
        public string FolderId
        {
            get { return _folderId; }
            set { _folderId = value; }
        }

        /// <summary>
        /// Owner of the folder
        /// </summary>
        public string Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        /// <summary>
        /// Universally Unique Identifier
        /// </summary>
        /// <remarks>http://en.wikipedia.org/wiki/Universally_unique_identifier</remarks>
        public string UuId
        {
            get { return _uuId; }
            set { _uuId = value; }
        }

        /// <summary>
        /// Acls
        /// </summary>
        public List<ZimbraAcl> Acls
        {
            get { return _acls; }
            set { _acls = value; }
        }

        public string BasePath
        {
            get { return _folderBasePath; }
            set { _folderBasePath = value; }
        }

        public string Path
        {
            get { return _folderPath; }
            set { _folderPath = value; }
        }

        public string EncodedPath
        {
            get { return _encodedPath; }
            set { _encodedPath = value; }
        }

        public ZimbraFolder(Configuration configuration)
        {
            _configuration = configuration;
        }

        public override string ToString()
        {
            // Joins Name and FolderType with a NUL character; a folder named "Work" of type
            // UserFolder gives "Work\0UserFolder".
            return $"{Name}\0{FolderType.ToString()}";
        }

        public bool IsOwnedBy(string user)
        {
            // When owner is not set, we assume it owned by everyone
            if (string.IsNullOrEmpty(Owner)) { return true; }

            // A user that does not pass StringUtil.IsValidEmail gets "@" and ZimbraDomain
            // appended, so with domain D the name "user1" is compared as "user1@D"; with no domain
            // set the name is compared as given.
            if (!StringUtil.IsValidEmail(user) && !string.IsNullOrEmpty(_configuration.ZimbraDomain))
            {
                user = $"{user}@{_configuration.ZimbraDomain}";
            }

            // The comparison ignores case, so an Owner of "User1@D" matches "user1@d".
            return Owner.Equals(user, StringComparison.InvariantCultureIgnoreCase);
        }

        public static string GetFolderItemName(BasicFolderType folderType)
        {
            // Gives the element name under which a search response lists items of this folder
            // type, for example "m" for Inbox. It groups folder types exactly as GetFolderItemType
            // does, and FetchItems needs the two to agree, since it searches with one and reads
            // the response with the other. Any type not listed gives null.
            switch (folderType)
            {
                case BasicFolderType.Calendar:
                case BasicFolderType.Personal1:
                case BasicFolderType.VirtualSharedCalendarItems:

                    return "appt";
                case BasicFolderType.Tasks:
                case BasicFolderType.Personal2:
                case BasicFolderType.VirtualSharedTaskItems:
                    return "task";
                case BasicFolderType.MailBox:
                case BasicFolderType.Archive:
                case BasicFolderType.Inbox:
                case BasicFolderType.Drafts:
                case BasicFolderType.SentItems:
                case BasicFolderType.DeletedItems:
                case BasicFolderType.Junk:
                case BasicFolderType.JournalItems:
                case BasicFolderType.NotesItems:
                case BasicFolderType.Custom:
                case BasicFolderType.VirtualSpamItems:
                case BasicFolderType.HiddenSentItems:
                case BasicFolderType.VirtualTrash:
                case BasicFolderType.UserFolder:
                case BasicFolderType.VirtualTray:
                    return "m";
                case BasicFolderType.Contacts:
                case BasicFolderType.RecoverableItems:
                case BasicFolderType.VirtualSharedContactItems:
                    return "cn";
                default:
                    return null;
            }
        }

        public static string GetFolderItemType(BasicFolderType folderType)
        {
            // Gives the item type named in the search request, for example "message" for Inbox,
            // paired with the element name GetFolderItemName returns for the same type.
            switch (folderType)
            {
                case BasicFolderType.Calendar:
                case BasicFolderType.Personal1:
                case BasicFolderType.VirtualSharedCalendarItems:

                    return "appointment";
                case BasicFolderType.Tasks:
                case BasicFolderType.Personal2:
                case BasicFolderType.VirtualSharedTaskItems:
                    return "task";
                case BasicFolderType.MailBox:
                case BasicFolderType.Archive:
                case BasicFolderType.Inbox:
                case BasicFolderType.Drafts:
                case BasicFolderType.SentItems:
                case BasicFolderType.DeletedItems:
                case BasicFolderType.Junk:
                case BasicFolderType.JournalItems:
                case BasicFolderType.NotesItems:
                case BasicFolderType.Custom:
                case BasicFolderType.VirtualSpamItems:
                case BasicFolderType.HiddenSentItems:
                case BasicFolderType.VirtualTrash:
                case BasicFolderType.UserFolder:
                case BasicFolderType.VirtualTray:
                    return "message";
                case BasicFolderType.Contacts:
                case BasicFolderType.RecoverableItems:
                case BasicFolderType.VirtualSharedContactItems:
                    return "contact";
                default:
                    return null;
            }
        }


        public MessageType GetMessageType(XElement element, string messageType)
        {
            // Matching is ordinal and case-sensitive, so "M" does not count as "m" and ends as
            // Unknown.
            if (messageType.Equals("m")) return MessageType.Mail;
            // A contact whose "type" attribute element says "group" is a contact group.
            if (messageType.Equals("cn")) return (string)element.Elements("a").FirstOrDefault(x => (string)x.Attribute("n") == "type") == "group" ? MessageType.Group : MessageType.Contact;
            if (messageType.Equals("appt")) return MessageType.Appointment;

            // A task whose "allowance" attribute element holds exactly "REPLY" is a task request;
            // any other value, or none, is a plain task. SingleOrDefault throws when two
            // "allowance" elements are present.
            if (messageType.Equals("task"))
            {
                var attr = (string)element.Elements("a").SingleOrDefault(x => x.Attribute("n").Value.Equals("allowance"));
                if (!string.IsNullOrEmpty(attr) && attr.Equals("REPLY"))
                {
                    return MessageType.TaskRequest;
                }

                return MessageType.Task;
            }
            // Any element name other than "m", "cn", "appt" or "task" gives Unknown.
            return MessageType.Unknown;
        }

        /// <summary>
        /// Parse SOAP response for folder and item information
        /// </summary>
        /// <param name="xml">SOAP response</param>
        /// <param name="haveMore">Have more messages to read flag</param>
        /// <returns>Folder Item List</returns>
        public List<ZimbraItem> ParseFolderInfo(ZimbraService service, string xml, string elementName, ref bool haveMore)
        {
            XDocument doc = XDocument.Parse(xml);
            var searchResponseElement = doc.Descendants(ZimbraXmlNamespace + "SearchResponse").FirstOrDefault();
            if (searchResponseElement != null)
            {
                // The flag is true only when the "more" attribute is exactly "1"; FetchItems
                // passes it back to its own caller through its ref parameter.
                haveMore = searchResponseElement.GetStringAttribute("more").Equals("1");
                // Every element of that name anywhere in the response becomes an item, in document
                // order. ToList builds them all at once, so a parse error in any item surfaces
                // here, inside the try of FetchItems, rather than later while a caller enumerates.
                return doc.Descendants(ZimbraXmlNamespace + elementName).Select(x => GetZimbraItem(service, x.RemoveNs(), elementName)).ToList();
            }
            else
            {
                // Without a SearchResponse element the result is empty and haveMore keeps the
                // value the caller passed in.
                return new List<ZimbraItem>();
            }
        }

        /// <summary>
        /// The item of an answer about a single item (a message, contact, appointment or task, in
        /// that order of lookup), or null when the answer holds none.
        /// </summary>
        public ZimbraItem ParseItem(ZimbraService service, string xml)
        {
            XDocument doc = XDocument.Parse(xml);
            // Only the first element of the first name found is read; any further items in the
            // answer are ignored.
            foreach (var elementName in new[] { "m", "cn", "appt", "task" })
            {
                var element = doc.Descendants(ZimbraXmlNamespace + elementName).FirstOrDefault();
                if (element != null)
                {
                    return GetZimbraItem(service, element.RemoveNs(), elementName);
                }
            }
            return null;
        }

        private ZimbraItem GetZimbraItem(ZimbraService service, XElement message, string messageElementType)
        {
            // When "s" does not parse, the size is the UTF-8 byte count of the item XML; for
            // example 1,024 ASCII characters give 1024. The server leaves "f" out of an item
            // without flags, which reads as read, unflagged and of normal priority.
            long size;
            // The "d" attribute is taken as milliseconds added to DateTimeUtility.EpochTime and
            // must parse as a whole number, or long.Parse throws and the whole response fails; for
            // example "1000" gives one second past that epoch. Uid comes from the first "uid"
            // child element for messages and from the "uid" attribute for other items.
            return new ZimbraItem
            {
                Id = message.GetStringAttribute("id"),
                Uid = (messageElementType.Equals("m")) ? GetContactUid(message) : message.GetStringAttribute("uid"),
                IsRead = !(message.GetStringAttribute("f") ?? string.Empty).Contains("u"),
                IsFlagged = (message.GetStringAttribute("f") ?? string.Empty).Contains("f"),
                IsHighPriority = (message.GetStringAttribute("f") ?? string.Empty).Contains("!"),
                Subject = message.Element("su") != null ? message.Element("su").Value : null,
                Date = Common.DateTimeUtility.EpochTime.AddMilliseconds(long.Parse(message.GetStringAttribute("d"))),
                MessageType = GetMessageType(message, messageElementType),
                Content = message.ToString(),
                Tags = _configuration.ZimbraCategories ? ParseTags(service, message.GetStringAttribute("t")) : null,
                Size = long.TryParse(message.GetStringAttribute("s"), out size) ? size : Encoding.UTF8.GetByteCount(message.ToString()),
                ParentId = message.GetStringAttribute("l")
            };
        }

        private static string GetContactUid(XElement message)
        {
            XElement uid = message.Descendants("uid").FirstOrDefault();
            if (uid != null)
            {
                return uid.Value;
            }
            return null;
        }

        /// <summary>
        /// Prepares a c# List of tags
        /// </summary>
        /// <param name="service">Zimbra service</param>
        /// <param name="tagString">tags string received from Zimbra Soap Api</param>
        /// <returns>c# List of Tags</returns>
        private List<string> ParseTags(ZimbraService service, string tagString)
        {
            // Untagged items get null, not an empty list, which is the same value Tags has when
            // categories are switched off.
            if (string.IsNullOrEmpty(tagString)) return null;

            if (_tags == null)
            {
                var tagMap = new Dictionary<string, string>();

                // The tag map is filled from a single request; an id that appears twice in that
                // response makes Add throw. It is kept only once filled, so a failed request is
                // made again for the next item.
                XDocument doc = XDocument.Parse(service.FetchSoapResponse(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress)));
                foreach (var tag in doc.Descendants(ZimbraXmlNamespace + "tag"))
                {
                    tagMap.Add(tag.GetStringAttribute("id"), tag.GetStringAttribute("name"));
                }
                _tags = tagMap;
            }

            // The tag attribute is a comma-separated list of ids, matched exactly with no
            // trimming. Ids missing from the map are dropped, so "3,7" with only id 3 known as
            // "Work" yields ["Work"], and "9" alone yields an empty list.
            var tagIds = tagString.Split(',');
            var tags = new List<string>();
            foreach (var tagId in tagIds)
            {
                if (_tags.ContainsKey(tagId))
                {
                    tags.Add(_tags[tagId]);
                }
            }
            return tags;
        }

        /// <summary>
        /// Returns folder items
        /// </summary>
        /// <param name="offset">Start message index</param>
        /// <param name="totalItemsFetchedInAfter">Start unique id</param>
        /// <param name="uidNextFetchedInBefore">End unique id</param>
        /// <param name="queryString">Additional query string</param>
        /// <param name="more">Have more messages flag</param>
        /// <returns>Zimbra Items</returns>
        internal IEnumerable<ZimbraItem> FetchItems(ZimbraService service, int offset, long totalItemsFetchedInAfter, long uidNextFetchedInBefore, string queryString, ref bool more)
        {
            try
            {
                _logger.Debug("GetZimbraItems for {0}", Name);
                string response;
                // The ranged search is used only when both range values are non-zero; if either is
                // zero the search runs by offset alone and neither range value is sent.
                if (totalItemsFetchedInAfter != 0 && uidNextFetchedInBefore != 0)
                {
                    response = service.SearchFolderItemsInRange(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), totalItemsFetchedInAfter, uidNextFetchedInBefore, offset, GetFolderItemType(this.FolderType), queryString);
                }
                else
                {
                    response = service.SearchFolderItems(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), offset, GetFolderItemType(this.FolderType), queryString);
                }
                // The response is read for the element name that matches the item type searched
                // for, and more changes only when the response holds a SearchResponse element.
                return ParseFolderInfo(service, response, GetFolderItemName(this.FolderType), ref more);
            }
            catch (Exception ex)
            {
                var msg = "Error occurred downloading zimbra items : " + ex.Message;
                _logger.Warn(ex, msg);
                // Any failure, from the request or from parsing, is logged with its exception and
                // rethrown as ZimbraExporterException carrying only the message text, so the
                // original exception and its stack trace appear only in the log.
                throw new ZimbraExporterException(msg);
            }
        }
    }
}
