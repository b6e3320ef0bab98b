/*
 * Builds a SQLite-backed dictionary of contact summaries for one scanned user by paging through
 * that user's contact folders over EWS. The constructor keeps only the folders whose class is
 * Contact. Find walks those folders in list order, requesting 200 items per page. Each returned
 * item that is a Contact is stored under a running numeric key shared by all folders. A failed
 * page request is logged and recorded against the user, and the scan then moves on to the next
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Contacts;
using MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;
using Independentsoft.Exchange;
using NLog;


namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Contacts
{
    using Contact = Independentsoft.Exchange.Contact;

    /// <summary>
    /// Service that handles the scanning of mailboxes contact folders.
    /// </summary>
    public class ExchangeContactDiscoveryService : IExchangeContactDiscoveryService
    {
        #region Fields
        /// <summary>
        /// <see cref="Logger"/> instance.
        /// </summary>
        static readonly Logger Logger = LogManager.GetLogger(StringResolver.GetString(1588476019));

        /// <summary>
        /// <see cref="Configuration"/> for Exchange scanning process.
        /// </summary>
        private readonly Configuration _configuration;

        /// <summary>
        /// <see cref="ItemToScan"/> instance.
        /// </summary>
        private readonly ItemToScan _user;

        /// <summary>
        /// <see cref="IAuthenticatedService"/> for Exchange calls.
        /// </summary>
        private readonly IAuthenticatedService _service;

        /// <summary>
        /// The folders to read contacts from.
        /// </summary>
        private readonly IList<ExchangeScanFolder> _folders;

        /// <summary>
        /// <see cref="IUserErrorTracker"/> instance for storing caught exceptions.
        /// </summary>
        private readonly IUserErrorTracker _errorTracker;
        #endregion

        #region Contructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeContactDiscoveryService" /> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="user">The scanned user.</param>
        /// <param name="service">The service.</param>
        /// <param name="folders">The folders to read contacts from.</param>
        /// <param name="errorTracker">The error tracker.</param>
        /// <exception cref="System.ArgumentNullException">configuration</exception>
        public ExchangeContactDiscoveryService(Configuration configuration, ItemToScan user, IAuthenticatedService service,
            IList<ExchangeScanFolder>? folders, IUserErrorTracker errorTracker)
        {
            _configuration = configuration ?? throw new ArgumentNullException(StringResolver.GetString(1588477866));
            _user = user ?? throw new ArgumentNullException(StringResolver.GetString(1588477863));
            _service = service ?? throw new ArgumentNullException(StringResolver.GetString(1588477852));
            // Folders of any other class are dropped here, so a non-null list with no contact
            // folders is accepted and makes Find return an empty dictionary. ToList keeps a
            // separate list, so later changes to the caller's list do not reach this service.
            _folders = folders?.Where(v => v.Class == ExchangeFolderClass.Contact).ToList() ?? throw new ArgumentNullException(StringResolver.GetString(1588477833));

            _errorTracker = errorTracker ?? throw new ArgumentNullException(StringResolver.GetString(1588477830));
        }
        #endregion


        #region IContactDiscoveryService Members
        /// <summary>
        /// Scans for contacts.
        /// </summary>
        /// <returns></returns>
        public IGenericSqliteBackedDictionary<ContactScanItem> Find() => this.Find(CancellationToken.None);

        /// <summary>
        /// Scans for contacts.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token to interrupt the operation.</param>
        /// <returns></returns>
        public IGenericSqliteBackedDictionary<ContactScanItem> Find(CancellationToken cancellationToken)
        {
            var result = EnvironmentScanUtils.BuildBackedDictionary<ContactScanItem>(_configuration, _user.ItemKey.ToString());

            // The dictionary is built before this check, so a token that is already cancelled
            // still creates it and then throws OperationCanceledException.
            cancellationToken.ThrowIfCancellationRequested();

            if (!_folders.Any())
            {
                Logger.Debug(StringResolver.GetString(1588475989), _user);
                // With no contact folders, the result is the empty dictionary rather than null.
                return result;
            }

            // The counter is not reset per folder, so keys stay unique across folders. For
            // example, 3 contacts in the first folder take keys "0" to "2", and the second folder
            // starts at "3".
            var index = 0;

            foreach (var folder in _folders)
            {
                var allContactsRead = false;
                // A new view per folder restarts paging at the view's default offset for each
                // folder.
                var itemView = new IndexedPageView
                {
                    MaxEntriesReturned = 200
                };

                while (!allContactsRead)
                {
                    // Cancellation is checked only between page requests, so a FindItem call
                    // already in progress is not interrupted.
                    cancellationToken.ThrowIfCancellationRequested();

                    FindItemResponse? response;
                    try
                    {
                        Logger.Debug(StringResolver.GetString(1588475913), itemView.MaxEntriesReturned, folder.Name);
                        var folderId = new FolderId(folder.Id);
                        response = _service.FindItem(folderId, ContactPropertyPath.AllPropertyPaths, itemView);
                        Logger.Debug(StringResolver.GetString(1588477653), response.Items.Count, folder.Name, itemView.Offset);
                    }
                    catch (Exception e)
                    {
                        var message = $"{StringResolver.GetString(1588476085)}{folder}{StringResolver.GetString(1588477772)}{itemView.Offset}{StringResolver.GetString(1588490241)}";
                        Logger.Error(e, message);
                        _errorTracker.TrackError(_user, message, false);
                        // This leaves only the paging loop of the current folder. Contacts added
                        // from its earlier pages stay in the result, and the next folder is still
                        // scanned.
                        break;
                    }

                    for (var i = 0; i < response.Items.Count; i++)
                    {
                        var contact = ConvertContact(response.Items[i], folder);

                        // Skipped items do not advance the index, so the keys stay contiguous.
                        if (contact == null) continue;

                        result.Add(index.ToString(), contact);

                        index++;
                    }

                    // The empty-page test also ends the loop when the server never reports the
                    // last item. For example, 450 contacts arrive as pages of 200, 200 and 50, and
                    // the third page reports the last item in range.
                    allContactsRead = response.IncludesLastItemInRange || response.Items.Count == 0;
                    // The next request resumes at the offset returned by the server rather than at
                    // one computed locally.
                    itemView.Offset = response.IndexedPagingOffset;
                }
            }

            return result;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Converts the supplied <see cref="Item"/> to a <see cref="ContactScanItem"/>
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private ContactScanItem? ConvertContact(Item item, ExchangeScanFolder folder)
        {
            // Items that are not Contact instances yield null, which Find skips.
            if (item is not Contact contact)
            {
                return null;
            }

            // Only the first e-mail address and its display name are kept.
            return new ContactScanItem
                {
                    Surname = contact.Surname,
                    Forenames = contact.GivenName,
                    EmailAddress = contact.Email1Address,
                    EmailDisplayName = contact.Email1DisplayName,
                    HasPicture = contact.HasPicture,
                    HasAttachments = contact.HasAttachments
                };
        }
        #endregion
    }
}
