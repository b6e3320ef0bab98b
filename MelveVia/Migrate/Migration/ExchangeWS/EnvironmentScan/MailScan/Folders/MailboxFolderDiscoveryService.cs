/*
 * Discovers a user's mailbox folders over Exchange Web Services and stores them in an
 * sqlite-backed dictionary. Find first resolves six well-known folders into a map from folder id
 * to folder type. It then walks the hierarchy below the message-folder root, page by page and
 * depth first. GetFolderType reads that map for folders that have no typed ancestor, so the map
 * must be filled before the traversal starts. Traversal is lazy: Exchange is queried only as Find
 * enumerates the results, so cancellation and per-branch errors surface during that loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;

using Independentsoft.Exchange;

using NLog;

namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders
{
    public class MailboxFolderDiscoveryService : IExchangeFolderDiscoveryService
    {
        /// <summary>
        /// Shared by all instances. Traversal failures are logged at Error level, well-known folder
        /// lookup failures only at Debug level.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly ItemToScan _user;
        private readonly IAuthenticatedService _service;
        private readonly IUserErrorTracker _errorTracker;
        private readonly Configuration configuration;

        /// <summary>
        /// eg: abc@mydomain.com
        /// </summary>
        private readonly string userEmail;
        /// <summary>
        /// For mapping well-know folders
        /// </summary>
        private readonly IDictionary<string, ExchangeFolderType> _wellKnownFolders;

        /// <summary>
        /// All four arguments are required. The target mailbox address is fixed here from the
        /// user's export name.
        /// </summary>
        public MailboxFolderDiscoveryService(
            ItemToScan user,
            Configuration configuration,
            IAuthenticatedService service,
            IUserErrorTracker errorTracker
       )
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));

            userEmail = StringUtil.IsValidEmail(user.ExportUserName) 
                ? user.ExportUserName
                : user.ExportUserName + '@' + configuration.ExchangeWsDomainNameExport;
            // Stays empty until Find calls FindWellKnownFolders. GetFolderType then falls back to
            // Other for every top-level folder.
            _wellKnownFolders = new Dictionary<string, ExchangeFolderType>();
        }

        public virtual IGenericSqliteBackedDictionary<ExchangeScanFolder> Find()
        {
            return Find(CancellationToken.None);
        }

        /// <summary>
        /// Find user's accessible mail folders
        /// </summary>
        public virtual IGenericSqliteBackedDictionary<ExchangeScanFolder> Find(CancellationToken cancellationToken)
        {
            /// Using sqlite-backed dictionary to allow scanning large numbers of folders while keeping memory low.
            var result = EnvironmentScanUtils.BuildBackedDictionary<ExchangeScanFolder>(configuration, _user.ItemKey.ToString());

            // Must run before the traversal below, because GetFolderType reads the map this fills
            // in.
            FindWellKnownFolders(_service);

            int count;
            // The traversal starts from the message-folder root of the target mailbox, not from
            // the Inbox, so every top-level folder is visited.
            var rootId = GetStandardFolderId(StandardFolder.MsgFolderRoot);
            count = 0;
            // The root is passed as type Root. Root is not one of the inherited cases in
            // GetFolderType, so each top-level folder is typed by a lookup in the well-known map.
            foreach (var subFolder in FindSubFolders(rootId, "msgfolderroot", ExchangeFolderType.Root, _service, cancellationToken))
            {
                // Keys are a running counter ("0", "1", "2", ...) in depth-first order, with each
                // parent before its children. Folder names are not used as keys, so duplicate
                // display names cannot collide.
                result.Add(count.ToString(), subFolder);
                count++;
            }

            return result;
        }

        private void FindWellKnownFolders(IAuthenticatedService service)
        {
            AddWellKnownFolder(service, StandardFolder.Inbox, ExchangeFolderType.Inbox);
            AddWellKnownFolder(service, StandardFolder.SentItems, ExchangeFolderType.SentItems);
            AddWellKnownFolder(service, StandardFolder.Drafts, ExchangeFolderType.Drafts);
            AddWellKnownFolder(service, StandardFolder.Archive, ExchangeFolderType.Archive);
            AddWellKnownFolder(service, StandardFolder.DeletedItems, ExchangeFolderType.DeletedItems);
            AddWellKnownFolder(service, StandardFolder.Junk, ExchangeFolderType.Junk);
        }

        /// <summary>
        /// Looks up one standard folder and records its server id against the given type. Any
        /// failure, such as a mailbox with no Archive folder, is logged and skipped, so Find still
        /// continues.
        /// </summary>
        private void AddWellKnownFolder(
            IAuthenticatedService service,
            StandardFolder standardFolder,
            ExchangeFolderType folderType
        )
        {
            try
            {
                var folderId = GetStandardFolderId(standardFolder);
                var fold = service.GetFolder(folderId, new FolderShape(ItemPropertyPathCatalog.GetFolderPaths()));
                if (fold is not null)
                {
                    // Dictionary.Add throws on an id already present, for example on a second call
                    // to Find. The catch below absorbs that, and the first mapping is kept.
                    _wellKnownFolders.Add(fold.FolderId.Id, folderType);
                }
            }
            catch (Exception ex)
            {
                log.Debug(ex, "GetFolder failed for {standardFolder}", standardFolder);
            }
        }


        /// <summary>
        /// Traverses the folder hierarchy under the specified parent folder and returns an
        /// enumerable collection of scanned mail folders.
        /// </summary>
        /// <param name="folderId">The folder ID of the parent folder to start the search from.</param>
        /// <param name="service">The authenticated service resolver that provides access to the Exchange server.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the enumeration operation.</param>
        /// <returns>An enumerable collection of scanned mail folders found under the specified parent folder.</returns>
        private IEnumerable<ExchangeScanFolder> FindSubFolders(
            FolderId folderId,
            string parentPath,
            ExchangeFolderType exchangeFolderType,
            IAuthenticatedService service,
            CancellationToken cancellationToken
       )
        {
            // Requests at most 200 child folders per call. A parent with 450 children takes three
            // pages of 200, 200 and 50.
            var pageView = new IndexedPageView { MaxEntriesReturned = 200 };
            var hasMoreFolders = false;

            do
            {
                // Checked once per page, so a cancelled token stops the walk before the next
                // server call.
                cancellationToken.ThrowIfCancellationRequested();

                log.Debug("Processing subfolder of: {0}", parentPath);

                FindFolderResponse resultSet;
                try
                {
                    // Shallow traversal returns only direct children. The deeper levels come from
                    // the recursive call below.
                    resultSet = service.FindFolder(folderId, pageView, FolderQueryTraversal.Shallow);
                }
                catch (Exception ex)
                {
                    var message = $"Unable to get folder(s) under: {parentPath}";
                    log.Error(ex, message);
                    // Records the failure against the user and ends only this branch. Sibling and
                    // ancestor folders are still enumerated by their own callers.
                    _errorTracker.TrackError(_user, message, true);
                    yield break;
                }

                if (resultSet == null)
                {
                    log.Warn("Get folder returned null: {0}", parentPath);
                    yield break;
                }

                log.Debug("Have {0} subfolders of: {1}, offset {2}", resultSet.Folders.Count, parentPath, pageView.Offset);

                // Process context results
                for (var i = 0; i < resultSet.Folders.Count; i++)
                {
                    var fold = resultSet.Folders[i];
                    // The type is computed before the empty check, so an empty folder still passes
                    // its inherited type to its children.
                    var folderType = GetFolderType(fold, exchangeFolderType);

                    // Skip empty folders, but still traverse their subfolders
                    if (fold.TotalCount > 0)
                    {
                        log.Trace("Exchange Folder: '{0}'", fold.DisplayName);

                        yield return new ExchangeScanFolder(fold, folderType);
                    }

                    // Recursion runs whether or not the folder was yielded. Items in a subfolder
                    // of an empty parent are therefore still found, carrying the parent's display
                    // name as their log path.
                    foreach (var subFolder in FindSubFolders(fold.FolderId, fold.DisplayName, folderType, service, cancellationToken))
                    {
                        yield return subFolder;
                    }
                }

                // Paging continues while the server reports that more items remain and the last
                // page was not empty. The empty-page test stops a loop that would otherwise
                // repeat.
                hasMoreFolders = !resultSet.IncludesLastItemInRange && resultSet.Folders.Count != 0;
                // The next request resumes at the offset the server reports, rather than one
                // computed locally.
                pageView.Offset = resultSet.IndexedPagingOffset;

            } while (hasMoreFolders);
        }


        /// <summary>
        /// Returns a folder type with hint from parent folder.
        /// E.g., a 'public-folder' type for all descendent folders of a public folder.
        /// </summary>
        private ExchangeFolderType GetFolderType(Folder thisFolder, ExchangeFolderType parentFolderType)
        {
            // Types are inherited down the tree. For example, root → Inbox (found by map lookup) →
            // Projects becomes SubFolderOfInbox, and so does any folder below Projects. Only
            // PublicFolder, Inbox, SentItems and DeletedItems propagate this way.
            switch (parentFolderType)
            {
                case ExchangeFolderType.PublicFolder:
                    return ExchangeFolderType.PublicFolder;
                case ExchangeFolderType.Inbox:
                case ExchangeFolderType.SubFolderOfInbox:
                    return ExchangeFolderType.SubFolderOfInbox;
                case ExchangeFolderType.SentItems:
                case ExchangeFolderType.SubFolderOfSentItems:
                    return ExchangeFolderType.SubFolderOfSentItems;
                case ExchangeFolderType.DeletedItems:
                case ExchangeFolderType.SubFolderOfDeletedItems:
                    return ExchangeFolderType.SubFolderOfDeletedItems;
                default:
                    // Children of Drafts, Archive, Junk, Root and Other land here. They take a
                    // type from the well-known map when their id is listed, and Other otherwise.
                    if (_wellKnownFolders.ContainsKey(thisFolder.FolderId.Id))
                    {
                        return _wellKnownFolders[thisFolder.FolderId.Id];
                    }
                    return ExchangeFolderType.Other;
            }
        }


        /// <summary>
        /// Attaches the target mailbox to the standard folder id when an address is set, so the
        /// lookup addresses that user's mailbox. Otherwise the id carries no mailbox.
        /// </summary>
        private StandardFolderId GetStandardFolderId(StandardFolder standardFolder)
        {
            if (!string.IsNullOrEmpty(userEmail))
            {
                return new StandardFolderId(standardFolder, new Mailbox(userEmail));
            }
            else
            {
                return new StandardFolderId(standardFolder);
            }
        }
    }
}
