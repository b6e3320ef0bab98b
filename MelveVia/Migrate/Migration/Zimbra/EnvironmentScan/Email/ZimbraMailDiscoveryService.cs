/*
 * Scans one user's Zimbra mailbox for an environment scan. Find walks the folder list given to the
 * constructor and skips folders the user does not own, unless incoming mail folders are enabled.
 * It then pages through each remaining folder's messages using a query bounded by dates. Every
 * message becomes an EmailScanItem holding its date, its size and one EmailScanFolder, and is
 * stored in a SQLite-backed dictionary keyed by a running counter. The ZimbraService passed in is
 * used for every FetchItems call. Fetch failures are logged and reported to the user error tracker
 * rather than stopping the scan, and the remaining interface members return fixed values.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MelveVia.Migrate.Migration.Zimbra.EnvironmentScan.Email
{
    public class ZimbraMailDiscoveryService : IZimbraMailDiscoveryService
    {
        /// <summary>
        /// All five dependencies are required: the constructor throws ArgumentNullException for any
        /// null one, so Find uses them without further checks.
        /// </summary>
        private readonly ItemToScan _user;
        private readonly ZimbraService _service;
        private readonly IList<ZimbraFolder> _folders;
        private readonly Configuration _configuration;
        private readonly IUserErrorTracker _userErrorTracker;
        
        public ZimbraMailDiscoveryService(
            ItemToScan user, 
            ZimbraService service, 
            IList<ZimbraFolder> folders, 
            Configuration configuration, 
            IUserErrorTracker errorTracker)
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _folders = folders ?? throw new ArgumentNullException(nameof(folders));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _userErrorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }
        
        /// <summary>
        /// Static, so one logger is shared by every instance.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs the scan with CancellationToken.None, so this overload cannot be cancelled.
        /// </summary>
        public IGenericSqliteBackedDictionary<EmailScanItem> Find()
        {
            return Find(CancellationToken.None);
        }
        
        /// <summary>
        /// Walks every folder and pages through its messages within the configured date window,
        /// storing each message under a running index starting at "0".
        /// </summary>
        public IGenericSqliteBackedDictionary<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            const int MAX_PAGE_SIZE = 1000;
            const int MAX_FETCH_SIZE = 25;
            
            // The dictionary is built per user from the user's item key, with 1000 passed as its
            // page size.
            var items = EnvironmentScanUtils.BuildBackedDictionary<EmailScanItem>(_configuration, _user.ItemKey.ToString(), null, MAX_PAGE_SIZE);
            int itemIndex = 0;

            foreach (var folder in _folders)
            {
                // Cancellation is checked only here, before each folder; once a folder's paging
                // starts, it runs until that folder is done or fails.
                cancellationToken.ThrowIfCancellationRequested();
                
                // Folders without a name are logged under their folder type.
                var folderName = string.IsNullOrEmpty(folder.Name) ? folder.FolderType.ToString() : folder.Name;
                _logger.Debug("Looking for messages in folder '{0}'...", folderName);
                
                // Unless incoming mail folders are turned on, folders owned by someone else are
                // skipped.
                if (!_configuration.ZimbraIncomingMailFolders && !folder.IsOwnedBy(_user.ExportUserName) )
                {
                    _logger.Debug("Skipping folder {0} because it is something that we didn't create...", folder.Name);
                    continue;
                }
                
                // The window begins one day before EmailFromDate, so a from-date of day N queries
                // from day N-1; the to-date is used unchanged.
                string query = string.Format(
                    FetchTypeConversions.GetEmailFetchQuery(), 
                    folder.FolderId,
                    _configuration.EmailFromDate.AddDays(-1).ToZimbraDateString(),
                    _configuration.EmailToDate.ToZimbraDateString());

                bool moreMessages = true;
                int start = 0;

                // FetchItems clears moreMessages through the ref argument when the folder has no
                // more pages.
                while (moreMessages)
                {
                    IEnumerable<ZimbraItem> response = null;
                    try
                    {
                        response = folder.FetchItems(
                            _service,
                            start,
                            0,
                            0,
                            query,
                            ref moreMessages);
                    }
                    catch (Exception exc)
                    {
                        // A failed page ends paging for this folder only, by clearing
                        // moreMessages; items already added from earlier pages stay, and the scan
                        // moves on to the next folder.
                        var msg = "Couldn't get messages for folder " + folderName + ": " + exc.Message;
                        _logger.Error(msg);
                        _userErrorTracker.TrackError(_user, msg, true);
                        moreMessages = false;
                    }

                    if (response != null)
                    {
                        foreach (var item in response)
                        {
                            var convertedItem = ConvertZimbraItemToEmailScanItem(item, folder);
                            // Keys continue across folders, so they stay unique within the whole
                            // mailbox.
                            items.Add(itemIndex.ToString(), convertedItem);
                            // Example: 30 messages in the first folder take keys "0" to "29", and
                            // the next folder's first message gets "30".
                            itemIndex++;
                        }

                        // The offset grows by 25 per page. Example: pages start at 0, 25, 50.
                        start += MAX_FETCH_SIZE;
                    }
                }
                // Forces a collection after each folder to limit memory use during large scans.
                MemoryUtils.FlushMemory(true);
            }

            return items;
        }

        /// <summary>
        /// Each item is tagged with exactly one folder, built from the folder it was fetched from
        /// and named by that folder's path. IsSubFolderOfInbox is true only when that folder's own
        /// type is Inbox. IsShared is the reverse of the ownership check in Find, so with incoming
        /// mail folders off, every scanned item has IsShared false.
        /// </summary>
        private EmailScanItem ConvertZimbraItemToEmailScanItem(ZimbraItem item, ZimbraFolder folder)
        {
            var convertedFolder = new EmailScanFolder
            {
                Key = folder.FolderId,
                Name = folder.Path,
                IsSubFolderOfInbox = folder.FolderType.Equals(BasicFolderType.Inbox),
                IsReserved = false,
                IsShared = !folder.IsOwnedBy(_user.ExportUserName)
            };

            return new EmailScanItem
            {
                Date = item.Date,
                FoldersOrLabels = new HashSet<EmailScanFolder> { convertedFolder },
                Size = item.Size
            };
        }

        /// <summary>
        /// Returns an empty string for every mailbox.
        /// </summary>
        public string GetMailboxType()
        {
            return string.Empty;
        }

        /// <summary>
        /// Always reports that there is no archive mailbox.
        /// </summary>
        public bool HasArchiveMailbox()
        {
            return false;
        }

        /// <summary>
        /// Returns 0 for any itemId without contacting the server.
        /// </summary>
        public long GetAttachmentSize(string itemId)
        {
            return 0;
        }
    }
}
