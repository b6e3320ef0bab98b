/*
 * Exports a user's address books from a remote contacts REST service. ProcessAddressBooks lists
 * the user's books and pages through each one's contact entries. Each page of contact URIs is sent
 * back in one bulk request that returns vCard text, and that text is split into lines for the
 * vCard processor. The finished book is then saved through the address book processor. The
 * constructor sets the web request helper, but sets the two processors only when the user has an
 * import name, so otherwise they stay null unless set through the Init methods.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using InternalAddressBook = MelveVia.Migrate.Migration.Core.InternalAddressBook;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public class OracleCommunicationsAddressBookExporter : OracleCommunicationsBaseExporter
    {
        private static Logger Logger = LogManager.GetLogger("Export.Oracle.Communications.Contacts");


        private string ContactsEndpoint
        {
            get
            {
                return _configuration.OracleCommunicationsContactsRestEndpoint;
            }
        }

        private string AddressBooksEndPoint
        {
            get
            {
                // Base URL for per-book requests; GetTargetEndpoint appends a slash and the
                // host-and-path part of a book URI to it.
                return ContactsEndpoint + "addressbook/";
            }
        }

        /// <summary>
        /// Page size, used both as each request's limit and as the divisor when ProcessAddressBook
        /// counts pages.
        /// </summary>
        private int _batchSize
        {
            get
            {
                return _configuration.OracleCommunicationsContactsBatchSize;
            }
        }

        protected override string Username { get { return _configuration.OracleCommunicationsContactsUsername; } }
        protected override string Password { get { return _configuration.OracleCommunicationsContactsPassword; } }

        private IVCardProcessor _vCardProcessor;
        private IOracleCommunicationsAddressBookProcessor _addressBookProcessor;

        public void InitVCardProcessor(IVCardProcessor vCardProcessor)
        {
            _vCardProcessor = vCardProcessor;
        }
        public void InitAddressBookProcessor(IOracleCommunicationsAddressBookProcessor addressBookProcessor)
        {
            _addressBookProcessor = addressBookProcessor;
        }

        /// <summary>
        /// The base constructor has already stored the configuration, so Username and Password can
        /// be read here to build the request helper.
        /// </summary>
        public OracleCommunicationsAddressBookExporter(Core.Configuration configuration, UserConfiguration userConfiguration, IUserStatistics statistics, IImportMonitor monitor) : base(configuration, userConfiguration, statistics, monitor)
        {
            InitWebRequestHelper(new OracleCommunicationsWebRequestHelper(configuration, Username, Password));

            if (UserId != null)
            {
                OracleCommunicationsContactProcessor contactProcessor = new OracleCommunicationsContactProcessor(statistics, configuration, userConfiguration);
                InitVCardProcessor(new VCardProcessor(contactProcessor, configuration, UserId));

                InitAddressBookProcessor(new OracleCommunicationsAddressBookProcessor(configuration, userConfiguration, statistics));
            }
        }

        /// <summary>
        /// Lists book display names fetched without an owner filter, since no email is passed to
        /// GetContactGroups.
        /// </summary>
        public List<string> GetAddressBooks()
        {
            return GetContactGroups().Select(addressBook => addressBook.displayname).ToList();
        }

        public void ProcessAddressBooks()
        {
            try
            {
                // A failure while listing books counts one contact export failure; failures inside
                // a single book are caught in ProcessAddressBook, so the remaining books still
                // run.
                GetContactGroups(UserEmail)?.ForEach(ProcessAddressBook);
            }
            catch (Exception ex)
            {
                _userStatistics.ContactExportFailure++;
                Logger.Error(ex, "Error - Migrate Mailbox, Oracle OCCS Get AddressBooks", UserId);
            }

            // The monitor is told about contacts even when listing failed, using the statistics
            // gathered so far.
            if (_monitor != null)
            {
                _monitor.ProcessContacts(_userStatistics, false);
            }
        }

        /// <summary>
        /// Errors in one book are logged and counted here, so they never reach ProcessAddressBooks.
        /// </summary>
        private void ProcessAddressBook(AddressBookItem addressBook)
        {
            try
            {
                // A book whose URI ends in /Address_Book becomes the default book: its Id is the
                // user's import address and its Name is the shared address book folder name; any
                // other book uses its display name for both.
                bool isDefaultAddressBook = addressBook.uri.EndsWith(@"/Address_Book");

                InternalAddressBook internalAddressBook = new InternalAddressBook(_configuration, UserId)
                {
                    Id = isDefaultAddressBook ? AsUserEmailHelper.ImportExportAsEmailAddress(UserId, _configuration.ImportDomain, false) : addressBook.displayname,
                    Name = isDefaultAddressBook ? Folder.ADDRESS_BOOK_FOLDERNAME : addressBook.displayname
                };

                // Page 0 exports the first batch and also returns the total count. With 250
                // contacts and a batch size of 100, Math.Ceiling gives 3, so pages 1 and 2 follow
                // with offsets 100 and 200. A count of 0, from an empty book or an unparsable
                // total, fetches no more pages.
                int contactCount = GetAddressBook(internalAddressBook, addressBook.uri, 0);
                for (int page = 1; page < Math.Ceiling((decimal)contactCount / _batchSize); page++)
                {
                    GetAddressBook(internalAddressBook, addressBook.uri, page);
                }

                Logger.Debug("ProcessAddressBook : {0}, {1}, {2} ItemId", contactCount, internalAddressBook.Name, internalAddressBook.Id);
                _addressBookProcessor.SaveAddressBookResult(internalAddressBook);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error Migrate Mailbox, Oracle OCCS Get AddressBook : " + UserId);
                _userStatistics.ContactExportFailure++;
            }
        }

        private List<AddressBookItem> GetContactGroups(string userEmail = null)
        {
            // With an owner, the owner goes into the query string.
            string getAddressBooksResponse = Execute("get contact groups", ContactsEndpoint + (userEmail != null ? "addressbook/?addressBookOwner=" + userEmail : string.Empty), "GET", null, null);

            // A reply with no addressbook array yields an empty list rather than null; a reply
            // without the expected prefix throws from ParseResponse.
            return ParseResponse<AddressBookListResponse>(getAddressBooksResponse)?.addressbook?.ToList() ?? new List<AddressBookItem>();
        }

        /// <summary>
        /// Fetches one page of entry URIs for the book at uri, with offset as a page number
        /// multiplied by the batch size. Exports that page's vCards and returns the service's total
        /// result count for the whole book, not the count on this page.
        /// </summary>
        private int GetAddressBook(InternalAddressBook addressBook, string uri, int offset)
        {
            Dictionary<string, string> queryParams = new Dictionary<string, string>
            {
                { "addressBookOwner", UserEmail },
                { "output", "vCard1" },
                { "limit", _batchSize.ToString() },
                { "offset", (offset * _batchSize).ToString() }
            };

            string response = Execute("Get AddressBook", GetTargetEndpoint(uri), queryParams, "GET");
            AddressBookResponse contactSearchResponse = ParseResponse<AddressBookResponse>(response);

            // An empty page has nothing to export, so a book with no contacts is still saved.
            if (contactSearchResponse.entry == null || contactSearchResponse.entry.Length == 0)
            {
                return 0;
            }

            AddressBookContainer contactSearch = new AddressBookContainer();
            contactSearch.addressbook = contactSearchResponse.entry.Select(x => { return new AddressBookContact { uri = x.uri }; }).ToArray();

            GetVCards(uri, contactSearch, addressBook);
            // If totalResults is missing or not a number, TryParse leaves 0, which stops further
            // paging.
            int.TryParse(contactSearchResponse.totalResults, out int result);
            return result;
        }


        /// <summary>
        /// Errors are caught and recorded against the book here, so a failed page still lets
        /// GetAddressBook return the total and later pages run.
        /// </summary>
        private void GetVCards(string uri, AddressBookContainer request, InternalAddressBook addressBook)
        {
            try
            {
                Dictionary<string, string> queryParams = new Dictionary<string, string>
                {
                    { "addressBookOwner", UserEmail },
                    { "output", "vCardBulk" },
                    { "action","search" }
                };

                var serializedObject = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                string response = Execute("Get VCards", GetTargetEndpoint(uri), queryParams, "PUT", "application/json", serializedObject);
                // Splits on any line break form; \r\n is split by its two characters separately
                // and RemoveEmptyEntries drops the empty piece between them, so each non-empty
                // line reaches ProcessVCF once and blank lines are dropped.
                _vCardProcessor.ProcessVCF(addressBook.Name,
                    response.Split(new[] { "\n\r", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries).ToList());
            }
            catch (Exception ex)
            {
                _addressBookProcessor.SaveAddressBookError(addressBook, ex);
                Logger.Error(ex, "Export Contacts Error");
            }
        }

        private string GetTargetEndpoint(string uri)
        {
            string firstHttps = "https://";
            int index = uri.IndexOf(firstHttps);
            return AddressBooksEndPoint + "/" + uri.Substring(index + firstHttps.Length);
        }
    }
}
