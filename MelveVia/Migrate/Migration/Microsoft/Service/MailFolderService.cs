using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.Email;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.MailFolders;
using Microsoft.Graph.Users.Item.MailFolders.Item;
using NLog;
using static MelveVia.Migrate.Migration.Core.Enums.MsGraphEnumUtil;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    internal sealed partial class MailFolderService : GraphBaseService, IMailFolderService
    {
        private readonly ConcurrentDictionary<string, MsGraphMailFolder> _folders = new ConcurrentDictionary<string, MsGraphMailFolder>();
        private readonly ConcurrentDictionary<string, string> _singleValueExtendedProperties = new ConcurrentDictionary<string, string>();

        private static readonly Logger Logger = LogManager.GetLogger("MigrationGraph");

        private const int RecoverableFolderPrefetchBatchSize = 5;

        public MailFolderService(IGraphConfigurationResolver graphConfigurationResolver, GraphService graphService)
            : base(graphConfigurationResolver, graphService)
        {
        }

        /// <summary>
        /// Asynchronously retrieves all mail folders for a user using the Microsoft Graph API.
        /// </summary>
        /// <param name="userMailAddress">The email address of the user whose mail folders are to be fetched.</param>
        /// <param name="select">The properties to include in the result.</param>
        /// <param name="pageSizeOverride">Optional page size override.</param>
        public async Task<IEnumerable<MsGraphMailFolder>> GetAllMailFoldersAsync(
            string userMailAddress,
            string[] select, int? pageSizeOverride = null)
        {
            if (string.IsNullOrWhiteSpace(userMailAddress))
                throw new ArgumentException("User email address cannot be null or empty.", nameof(userMailAddress));

            // Both caches are emptied on every full load, so folders from an earlier user or an
            // earlier run never leak into this result.
            _folders.Clear();
            _singleValueExtendedProperties.Clear();

            try
            {
                // The prefetch runs first so that the well-known entries it adds are already in
                // the cache when the walk reaches the same ids. The TryAdd in the walk then leaves
                // those entries in place.
                await PrefetchRecoverableFoldersAsync(userMailAddress, select);
                await FetchMailFoldersAsync(userMailAddress, select, pageSizeOverride);
                // ConcurrentDictionary.Values returns a snapshot, so later delta updates do not
                // change the collection already returned.
                return _folders.Values;
            }
            catch (Exception ex)
            {
                // The error is logged here with the user address and then rethrown unchanged to
                // the caller.
                Logger.Error(ex, "Error getting all mail folders for {0}", userMailAddress);
                throw;
            }
        }

        /// <summary>
        /// Fetches mail folders from the Microsoft Graph API and stores them in the _folders dictionary.
        /// Uses queue-based breadth-first traversal.
        /// </summary>
        private async Task FetchMailFoldersAsync(
            string userMailAddress,
            string[] mailFolderSelect,
            int? pageSizeOverride)
        {
            // Queue-based BFS traversal
            var queue = new Queue<FolderQueueItem>();
            var processedFolderIds = new HashSet<string>();

            try
            {
                // Enqueue top-level folders
                var topLevelFolders = await GetMailFoldersAsync(userMailAddress, mailFolderSelect, pageSizeOverride);
                foreach (var folder in topLevelFolders)
                {
                    // Top-level folders start at depth 1 with an empty parent path. Each child
                    // gets its parent's depth plus one, so a folder two below the top is at depth
                    // 3.
                    queue.Enqueue(new FolderQueueItem(folder, 1, string.Empty));
                }

                while (queue.Count > 0)
                {
                    var queueItem = queue.Dequeue();
                    var mailFolder = queueItem.GetFolder();
                    var level = queueItem.GetDepth();
                    var parentPath = queueItem.GetParentPath();

                    // A folder without an id is dropped. An id already taken from the queue is
                    // skipped, so a folder returned twice is built only once and its children are
                    // fetched only once.
                    if (mailFolder?.Id == null || processedFolderIds.Contains(mailFolder.Id))
                        continue;

                    // Look up the already-constructed parent instead of re-querying the API
                    MsGraphMailFolder parentMsGraphFolder = null;
                    if (!string.IsNullOrEmpty(mailFolder.ParentFolderId))
                    {
                        // Breadth-first order means a parent is always dequeued and cached before
                        // its children, so this lookup finds it. For top-level folders the parent
                        // is the mailbox root, which is never cached, so the parent stays null.
                        _folders.TryGetValue(mailFolder.ParentFolderId, out parentMsGraphFolder);
                    }

                    MsGraphMailFolder currentFolder = ConstructMailFolder(level, mailFolder, parentPath, parentMsGraphFolder);

                    // TryAdd keeps an entry that is already present, so a folder cached by the
                    // prefetch keeps its Level 0 and its prefetch FullPath rather than the values
                    // built here.
                    _folders.TryAdd(currentFolder.Id, currentFolder);
                    processedFolderIds.Add(mailFolder.Id);

                    // Compute full path for children
                    string currentPath = GetFolderFullPath(currentFolder);

                    // Enqueue child folders
                    var childMailFolders = await GetChildMailFoldersAsync(userMailAddress, mailFolder.Id, mailFolderSelect, pageSizeOverride);
                    foreach (var childFolder in childMailFolders)
                    {
                        // Children carry the path from GetFolderFullPath, not always the parent's
                        // own FullPath. Children of Inbox, for example, get an empty parent path.
                        queue.Enqueue(new FolderQueueItem(childFolder, level + 1, currentPath));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error fetching mail folders for {0}", userMailAddress);
                throw;
            }
        }

        /// <summary>
        /// Gets the path passed on to a folder's children, depending on the folder's WellKnownType.
        /// </summary>
        private static string GetFolderFullPath(MsGraphMailFolder folder)
        {
            // Only ordinary folders and the Archive, Clutter and Scheduled roots pass their
            // FullPath down. Every other well-known folder hands its children an empty path, so
            // those children start a fresh path.
            if (folder.WellKnownType == WellKnownFolderType.None ||
                folder.WellKnownType == WellKnownFolderType.Archive ||
                folder.WellKnownType == WellKnownFolderType.Clutter ||
                folder.WellKnownType == WellKnownFolderType.Scheduled)
            {
                return folder.FullPath;
            }

            return string.Empty;
        }

        /// <summary>
        /// Looks up a cached folder by its ID. Returns null if not found or if id is null/empty.
        /// </summary>
        public MsGraphMailFolder GetFolderById(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            _folders.TryGetValue(id, out var folder);
            return folder;
        }

        /// <summary>
        /// Adds a new mail folder to the service cache from a delta query response, or updates it if it already exists.
        /// This ensures correct full path calculation when processing delta changes.
        /// </summary>
        /// <param name="mailFolder">The mail folder object returned from a Microsoft Graph API delta query.</param>
        public MsGraphMailFolder AddOrUpdateFolderFromDelta(MailFolder mailFolder)
        {
            if (mailFolder == null)
                throw new ArgumentNullException(nameof(mailFolder));

            // The add and update factories are the same: the folder is rebuilt from the delta item
            // and any cached value is discarded. ConcurrentDictionary may run a factory more than
            // once under contention, so the factories must stay free of side effects beyond
            // logging.
            return _folders.AddOrUpdate(mailFolder.Id, (id) =>
            {
                MsGraphMailFolder parentFolder = null;
                string parentPath = string.Empty;
                int level = 0;

                // When the parent is not cached, or the item has no parent id, the folder is
                // stored at level 0 with an empty parent path. A delta item that arrives before
                // its parent is therefore not placed under it.
                if (!string.IsNullOrEmpty(mailFolder.ParentFolderId))
                {
                    parentFolder = GetFolderById(mailFolder.ParentFolderId);
                    if (parentFolder != null)
                    {
                        // A cached parent at level 2 puts this folder at level 3, matching the
                        // numbering the breadth-first walk uses.
                        level = parentFolder.Level + 1;
                        parentPath = GetFolderFullPath(parentFolder);
                    }
                }

                var folder = ConstructMailFolder(level, mailFolder, parentPath, parentFolder);
                Logger.Debug("Adding or updating folder from delta. Id: {0}, Name: {1}, Full Path: {2}",
                             folder.Id, folder.Name, folder.FullPath);
                return folder;
            }, (id, existingFolder) =>
            {
                MsGraphMailFolder parentFolder = null;
                string parentPath = string.Empty;
                int level = 0;

                if (!string.IsNullOrEmpty(mailFolder.ParentFolderId))
                {
                    parentFolder = GetFolderById(mailFolder.ParentFolderId);
                    if (parentFolder != null)
                    {
                        level = parentFolder.Level + 1;
                        parentPath = GetFolderFullPath(parentFolder);
                    }
                }

                var folder = ConstructMailFolder(level, mailFolder, parentPath, parentFolder);
                Logger.Debug("Adding or updating folder from delta. Id: {0}, Name: {1}, Full Path: {2}",
                             folder.Id, folder.Name, folder.FullPath);
                return folder;
            });
        }

        /// <summary>
        /// Pre-initializes well-known folders (Inbox, Drafts, SentItems, etc.) into the cache.
        /// </summary>
        public async Task InitializeWellKnownFoldersAsync(string userMailAddress, string[] select = null, CancellationToken cancellationToken = default)
        {
            // Only the well-known folders are loaded here. The caches are not cleared first, so
            // entries from an earlier load stay.
            await PrefetchRecoverableFoldersAsync(userMailAddress, select);
        }

        /// <summary>
        /// Gets all currently cached mail folders.
        /// </summary>
        public IEnumerable<MsGraphMailFolder> GetCachedFolders()
        {
            return _folders.Values;
        }

        /// <summary>
        /// Pre-populates the cache with the well-known folders that are to be scanned, fetching a limited number at a time.
        /// </summary>
        private async Task PrefetchRecoverableFoldersAsync(string userMailAddress, string[] select)
        {
            RecoverableOptions options = CreateRecoverableOptions();
            var wellKnownFolders = BuildWellKnownFolders(options);

            // At most five well-known folders are fetched at once. The rest wait on the semaphore,
            // and the release in finally frees a slot even when a fetch throws.
            var semaphore = new SemaphoreSlim(RecoverableFolderPrefetchBatchSize, RecoverableFolderPrefetchBatchSize);
            var tasks = wellKnownFolders
                .Where(x => x.ShouldScan)
                .Select(async (folderResult) =>
                {
                    await semaphore.WaitAsync();
                    try
                    {
                        var result = await FetchWellKnownFolderAsync(userMailAddress, folderResult, select);
                        // A folder that cannot be resolved, or comes back without an id, is
                        // returned without being cached, so that folder is simply absent from the
                        // cache.
                        if (result == null || string.IsNullOrEmpty(result.Id))
                            return result;

                        var msGraphFolder = new MsGraphMailFolder()
                        {
                            Id = result.Id,
                            Name = result.DisplayName,
                            FullPath = IsWellKnownTopLevelFolder(result.WellKnownType) ? result.DisplayName : string.Empty,
                            ParentFolderId = result.ParentFolderId,
                            ChildFolderCount = result.Folder?.ChildFolderCount ?? 0,
                            Level = 0,
                            WellKnownType = result.WellKnownType,
                            IsHidden = result.IsHidden,
                            IsInDeletedItemsHierarchy = result.WellKnownType == WellKnownFolderType.DeletedItems,
                            IsInSentItemsHierarchy = result.WellKnownType == WellKnownFolderType.SentItems,
                            IsInDraftsHierarchy = result.WellKnownType == WellKnownFolderType.Drafts,
                            IsInInboxHierarchy = result.WellKnownType == WellKnownFolderType.Inbox,
                            IsInArchiveHierarchy = result.WellKnownType == WellKnownFolderType.Archive,
                            IsInScheduledHierarchy = result.WellKnownType == WellKnownFolderType.Scheduled,
                            IsInClutterHierarchy = result.WellKnownType == WellKnownFolderType.Clutter
                        };

                        _folders.TryAdd(msGraphFolder.Id, msGraphFolder);
                        return result;
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                });

            // Task.WhenAll waits for every fetch. If any fetch fails, it rethrows, which ends
            // GetAllMailFoldersAsync after the folders that did succeed were already cached.
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Reads the recoverable items settings from the configuration.
        /// </summary>
        private RecoverableOptions CreateRecoverableOptions()
        {
            var options = new RecoverableOptions();
            options.SetIncludeRecoverable(ShouldIncludeRecoverableItems());
            options.SetIncludeDeleted(ShouldIncludeDeletedItems());
            return options;
        }

        /// <summary>
        /// Builds the list of well-known folders and whether each one is to be scanned.
        /// </summary>
        private List<WellKnownFolderResult> BuildWellKnownFolders(RecoverableOptions options)
        {
            // Recoverable-items folders follow the deleted-items setting. Every other well-known
            // folder follows the recoverable setting.
            return new List<WellKnownFolderResult>
            {
                new WellKnownFolderResult("inbox", WellKnownFolderType.Inbox, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("drafts", WellKnownFolderType.Drafts, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("sentitems", WellKnownFolderType.SentItems, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("deleteditems", WellKnownFolderType.DeletedItems, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("outbox", WellKnownFolderType.Outbox, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("junkemail", WellKnownFolderType.JunkEmail, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("archive", WellKnownFolderType.Archive, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("conversationhistory", WellKnownFolderType.ConversationHistory, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("clutter", WellKnownFolderType.Clutter, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("scheduled", WellKnownFolderType.Scheduled, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("syncissues", WellKnownFolderType.SyncIssues, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("conflicts", WellKnownFolderType.Conflicts, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("localfailures", WellKnownFolderType.LocalFailures, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("recoverable", WellKnownFolderType.RecoverableItemsRoot, shouldScan: options.GetIncludeDeleted()),
                new WellKnownFolderResult("serverfailures", WellKnownFolderType.ServerFailures, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("discoveryholds", WellKnownFolderType.RecoverableItemsDiscoveryHolds, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("searchfolders", WellKnownFolderType.SearchFolders, shouldScan: options.GetIncludeRecoverable()),
                new WellKnownFolderResult("recoverabledeletions", WellKnownFolderType.RecoverableItemsDeletions, shouldScan: options.GetIncludeDeleted()),
                new WellKnownFolderResult("purges", WellKnownFolderType.RecoverableItemsPurges, shouldScan: options.GetIncludeDeleted()),
                new WellKnownFolderResult("versions", WellKnownFolderType.RecoverableItemsVersions, shouldScan: options.GetIncludeDeleted())
            };
        }

        /// <summary>
        /// Gets the top-level mail folders of a user, following all result pages.
        /// </summary>
        /// <param name="userMailAddress">The email address of the user whose mail folders are to be fetched.</param>
        /// <param name="mailFolderSelect">List of folder properties, pass NULL for none.</param>
        /// <param name="pageSizeOverride">Page size, pass null for default (999)</param>
        private async Task<IEnumerable<MailFolder>> GetMailFoldersAsync(
            string userMailAddress,
            string[] mailFolderSelect,
            int? pageSizeOverride)
        {
            var response = await GraphService.Application.Users[userMailAddress].MailFolders
                .GetAsync((requestConfiguration) =>
                {
                    // The same query setup is applied here as for child folders: selected fields,
                    // hidden folders, the page size and the extended-property expansion.
                    ConfigureInitialFetchProperty(requestConfiguration, mailFolderSelect, pageSizeOverride);
                    requestConfiguration.Options = new List<global::Microsoft.Kiota.Abstractions.IRequestOption>
                    {
                        // Three retries are requested for this call through the shared retry
                        // handler option.
                        GraphService.RetryHandlerOption("GetMailFoldersAsync", 3)
                    };
                });

            // A missing response or missing value list is treated as no folders, not as an error.
            if (response?.Value is null)
                return new List<MailFolder>();

            var mailFolders = new List<MailFolder>();
            // The page iterator follows each next-page link. Returning true from the callback
            // keeps it going until the last page, so every folder is collected whatever the page
            // size.
            var pageIterator = global::Microsoft.Graph.PageIterator<MailFolder, MailFolderCollectionResponse>.CreatePageIterator(
                GraphService.Application, response,
                (mailFolder) =>
                {
                    mailFolders.Add(mailFolder);
                    return true;
                });

            await pageIterator.IterateAsync();
            return mailFolders;
        }

        /// <summary>
        /// Gets child folders of a parent folder.
        /// </summary>
        /// <param name="pageSizeOverride">Page size, pass null for default (999)</param>
        private async Task<IEnumerable<MailFolder>> GetChildMailFoldersAsync(
            string userMailAddress,
            string parentFolderId,
            string[] mailFolderSelect, int? pageSizeOverride = null)
        {
            try
            {
                // These checks sit inside the try, so an invalid argument is logged before it is
                // rethrown.
                if (string.IsNullOrWhiteSpace(userMailAddress))
                    throw new ArgumentException("User email address cannot be null or empty.", nameof(userMailAddress));

                if (string.IsNullOrWhiteSpace(parentFolderId))
                    throw new ArgumentException("Parent folder ID cannot be null or empty.", nameof(parentFolderId));

                var response = await GraphService.Application
                    .Users[userMailAddress]
                    .MailFolders[parentFolderId].ChildFolders
                    .GetAsync((requestConfiguration) =>
                    {
                        ConfigureChildrenInitialFetchProperty(requestConfiguration, mailFolderSelect, pageSizeOverride);
                        requestConfiguration.Options = new List<global::Microsoft.Kiota.Abstractions.IRequestOption>
                        {
                            // The parent id is added to the retry name so that retries can be told
                            // apart for each folder.
                            GraphService.RetryHandlerOption($"GetChildMailFoldersAsync-{parentFolderId}", 3)
                        };
                    });

                if (response?.Value is null)
                    return new List<MailFolder>();

                var childMailFolders = new List<MailFolder>();
                var pageIterator = global::Microsoft.Graph.PageIterator<MailFolder, MailFolderCollectionResponse>.CreatePageIterator(
                    GraphService.Application, response,
                    (mailFolder) =>
                    {
                        childMailFolders.Add(mailFolder);
                        return true;
                    });

                await pageIterator.IterateAsync();
                return childMailFolders;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error getting all mail folders for {0}", userMailAddress);
                throw;
            }
        }

        /// <summary>
        /// Configures the select, hidden folder, page size and expand query parameters of a mail folders request.
        /// </summary>
        /// <param name="requestConfiguration"></param>
        /// <param name="mailFolderSelect"></param>
        /// <param name="paginationMaxPageSize"></param>
        private void ConfigureInitialFetchProperty(
            object requestConfiguration,
            string[] mailFolderSelect,
            int? paginationMaxPageSize)
        {
            // The query parameters are set by reflection so that one helper can serve request
            // configurations of different types. Any property the type lacks is skipped without an
            // error.
            var queryParameters = requestConfiguration.GetType().GetProperty("QueryParameters")?.GetValue(requestConfiguration);
            if (queryParameters is not null)
            {
                var queryParamsType = queryParameters.GetType();

                if (mailFolderSelect?.Length > 0)
                {
                    queryParamsType.GetProperty("Select")?.SetValue(queryParameters, mailFolderSelect);
                }

                // Graph expects this query value as the string "true", not as a boolean. Without
                // it, hidden folders are left out of the tree.
                queryParamsType.GetProperty("IncludeHiddenFolders")?.SetValue(queryParameters, "true");

                // Page size is capped at 999 and defaults to 999 when no positive value is supplied.
                int safePageSize = paginationMaxPageSize.HasValue && paginationMaxPageSize.Value > 0
                    ? Math.Min(paginationMaxPageSize.Value, 999)
                    : 999;
                queryParamsType.GetProperty("Top")?.SetValue(queryParameters, safePageSize);

                // Expand the single-value extended property
                queryParamsType.GetProperty("Expand")?.SetValue(queryParameters, new[] { SingleValueExtendedProperty });
            }
        }

        /// <summary>
        /// Configures the select, hidden folder, page size and expand query parameters of a child folders request.
        /// </summary>
        /// <param name="requestConfiguration"></param>
        /// <param name="mailFolderSelect"></param>
        /// <param name="paginationMaxPageSize"></param>
        private void ConfigureChildrenInitialFetchProperty(
            object requestConfiguration,
            string[] mailFolderSelect,
            int? paginationMaxPageSize)
        {
            var queryParameters = requestConfiguration.GetType().GetProperty("QueryParameters")?.GetValue(requestConfiguration);
            if (queryParameters is not null)
            {
                var queryParamsType = queryParameters.GetType();

                if (mailFolderSelect?.Length > 0)
                {
                    queryParamsType.GetProperty("Select")?.SetValue(queryParameters, mailFolderSelect);
                }

                queryParamsType.GetProperty("IncludeHiddenFolders")?.SetValue(queryParameters, "true");

                // Page size is capped at 999 and defaults to 999 when no positive value is supplied.
                int safePageSize = paginationMaxPageSize.HasValue && paginationMaxPageSize.Value > 0
                    ? Math.Min(paginationMaxPageSize.Value, 999)
                    : 999;
                queryParamsType.GetProperty("Top")?.SetValue(queryParameters, safePageSize);

                // Expand the single-value extended property
                queryParamsType.GetProperty("Expand")?.SetValue(queryParameters, new[] { SingleValueExtendedProperty });
            }
        }

        /// <summary>
        /// This is the $expand clause that the folder requests send to Graph.
        /// </summary>
        private static readonly string SingleValueExtendedProperty = "singleValueExtendedProperties($filter=id eq 'String 0x66b5'; $select=id,value)";

        /// <summary>
        /// Gets a mail folder by its id.
        /// </summary>
        /// <param name="userMailAddress">Represents the user mailbox.</param>
        /// <param name="mailFolderId">When known, pass the actual folder Id.</param>
        /// <param name="mailFolderSelect">List of folder properties, pass NULL for none.</param>
        public async Task<MailFolder> GetFolderAsync(
            string userMailAddress,
            string mailFolderId,
            string[] mailFolderSelect)
        {
            if (string.IsNullOrWhiteSpace(userMailAddress))
                throw new ArgumentException("User email address cannot be null or empty.", nameof(userMailAddress));

            if (string.IsNullOrWhiteSpace(mailFolderId))
                throw new ArgumentException("Mail folder ID cannot be null or empty.", nameof(mailFolderId));

            var folder = await GraphService.Application.Users[userMailAddress].MailFolders[mailFolderId]
                .GetAsync((requestConfiguration) =>
                {
                    if (mailFolderSelect?.Length > 0)
                    {
                        requestConfiguration.QueryParameters.Select = mailFolderSelect;
                    }
                    // Hidden folders are included so that a single-folder lookup can also resolve
                    // folders that the tree walk includes.
                    requestConfiguration.QueryParameters.IncludeHiddenFolders = "true";
                    requestConfiguration.Options = new List<global::Microsoft.Kiota.Abstractions.IRequestOption>
                    {
                        GraphService.RetryHandlerOption("GetMailFolderAsync-" + mailFolderId, 3)
                    };
                });

            // This is whatever Graph returned for the id. The cache is not consulted or updated
            // here.
            return folder;
        }

        #region Helper methods

        /// <summary>
        /// Gets the value of the matching single-value extended property of a mail folder.
        /// </summary>
        /// <param name="folder">The mail folder to read.</param>
        /// <returns>The property value, or null when the folder has no matching property.</returns>
        private static string GetSingleValueExtendedProperty(
            MailFolder folder)
        {
            // A folder with no extended properties returns null, the same as a folder without the
            // matching one.
            if (folder?.SingleValueExtendedProperties == null ||
                !folder.SingleValueExtendedProperties.Any())
            {
                return null;
            }

            var svep = folder.SingleValueExtendedProperties.FirstOrDefault(x =>
                x.Id != null &&
                x.Id.Equals("String 0x66b5", StringComparison.OrdinalIgnoreCase));

            return svep?.Value;
        }

        /// <summary>
        /// Normalizes folder names for filesystem compatibility in coop mode.
        /// Replaces forward slashes with underscores to prevent path traversal issues.
        /// </summary>
        /// <param name="folderName">The folder name to normalize.</param>
        /// <returns>The normalized folder name safe for filesystem use.</returns>
        private string NormalizeFolderNameForCoop(string folderName)
        {
            // Null and empty names are returned unchanged.
            if (string.IsNullOrEmpty(folderName))
                return folderName;

            // Only normalize in coop mode to maintain compatibility
            if (!ConfigurationResolver.Configuration.IsCoop)
                return folderName;

            // Replace forward slashes with underscores to prevent path traversal
            return folderName.Replace('/', '_');
        }

        /// <summary>
        /// Determines whether a well-known folder type should be scanned.
        /// </summary>
        private static bool ShouldScanWellKnownFolder(WellKnownFolderType folderType)
        {
            // Ordinary folders and the Clutter, Archive and Scheduled roots are excluded, and
            // every other well-known type is scanned. This is the reverse of GetFolderFullPath.
            return folderType switch
            {
                WellKnownFolderType.None => false,
                WellKnownFolderType.Clutter => false,
                WellKnownFolderType.Archive => false,
                WellKnownFolderType.Scheduled => false,
                _ => true
            };
        }

        /// <summary>
        /// Determines whether a folder's WellKnownType denotes a folder whose DisplayName is used as its root FullPath.
        /// </summary>
        private static bool IsWellKnownTopLevelFolder(WellKnownFolderType folderType)
        {
            // These three are also the only well-known types whose children keep a parent path.
            return folderType is WellKnownFolderType.Clutter
                or WellKnownFolderType.Archive
                or WellKnownFolderType.Scheduled;
        }

        /// <summary>
        /// Returns true unless recoverable mail items are configured to be skipped.
        /// </summary>
        private bool ShouldIncludeRecoverableItems()
        {
            // Every setting except Skip turns on the regular well-known folders.
            return base.ConfigurationResolver.Configuration.ExchangeWsIncludeRecoverableMailItems != RecoverableItemsMigration.Skip;
        }

        /// <summary>
        /// Returns true when the recoverable deletion folders are to be scanned.
        /// </summary>
        private bool ShouldIncludeDeletedItems()
        {
            // Skip still returns true here. With Skip, the recoverable-items folders are
            // prefetched while the regular well-known folders are not. Litigation hold turns them
            // on whatever the setting.
            return base.ConfigurationResolver.Configuration.ExchangeWsIncludeRecoverableMailItems == RecoverableItemsMigration.DeletionsOnly ||
                base.ConfigurationResolver.Configuration.ExchangeWsIncludeRecoverableMailItems == RecoverableItemsMigration.Skip ||
                base.ConfigurationResolver.Configuration.MigrateDeletedItemsToLitigationHold;
        }

        #endregion

        /// <summary>
        /// This holds one pending folder of the breadth-first walk, together with its depth and the
        /// path inherited from its parent.
        /// </summary>
        private sealed class FolderQueueItem
        {
            private readonly MailFolder _folder;
            private readonly int _depth;
            private readonly string _parentPath;

            public FolderQueueItem(MailFolder folder, int depth, string parentPath)
            {
                _folder = folder;
                _depth = depth;
                // A null parent path is stored as empty, so path building never sees null.
                _parentPath = parentPath ?? string.Empty;
            }

            public MailFolder GetFolder()
            {
                return _folder;
            }

            public int GetDepth()
            {
                return _depth;
            }

            public string GetParentPath()
            {
                return _parentPath;
            }
        }

        /// <summary>
        /// These are the two scan switches read once from configuration for each prefetch. Both
        /// default to false until they are set.
        /// </summary>
        private sealed class RecoverableOptions
        {
            private bool _includeRecoverable;
            private bool _includeDeleted;

            public bool GetIncludeRecoverable()
            {
                return _includeRecoverable;
            }

            public void SetIncludeRecoverable(bool value)
            {
                _includeRecoverable = value;
            }

            public bool GetIncludeDeleted()
            {
                return _includeDeleted;
            }

            public void SetIncludeDeleted(bool value)
            {
                _includeDeleted = value;
            }
        }
    }
}
