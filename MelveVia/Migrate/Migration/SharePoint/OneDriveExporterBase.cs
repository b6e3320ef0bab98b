/*
 * Exports a user's OneDrive or SharePoint document libraries into the migration pipeline, either
 * as a full run over the libraries chosen from the documents path or as a retry of failed items.
 * Process builds a LibraryBatch whose per-library callback runs the derived class's ProcessLibrary
 * or ProcessDocumentMetadata. The failed-item paths re-read each failed document from the source
 * and walk up its parent folders, so the folder chain can be rebuilt or matched to destinations
 * that already exist. Each cached item then goes through ProcessOneDriveItem, which resolves
 * permissions, skips content that was already migrated, exports versions and the document through
 * OneDriveItemExporter, and queues the result with the import monitor. Fields such as _listDetail,
 * _listServerRelativeUrl, _driveId and the export site and web ids describe the library currently
 * being processed and must be set before that library's items are exported.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.FailedItems.Helpers;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using MelveVia.Migrate.Migration.Microsoft.Service;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.Common.Exceptions;
using MelveVia.Migrate.Migration.SharePoint.Interfaces;
using Microsoft.Graph.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using static MelveVia.Migrate.Migration.Core.PlatformHelper;
using Constants = global::MelveVia.Migrate.Migration.Microsoft.Constants;
using GraphConfigurationResolver = global::MelveVia.Migrate.Migration.Microsoft.GraphConfigurationResolver;
using SharePointItemNotFoundException = global::MelveVia.Migrate.Migration.SharePoint.Common.SharePointItemNotFoundException;
using SharePointMigrationException = global::MelveVia.Migrate.Migration.Microsoft.Exceptions.SharePointMigrationException;
using UserType = global::MelveVia.Migrate.Migration.Core.UserType;
using O365GroupHelper = global::MelveVia.Migrate.Migration.SharePoint.Common.O365GroupHelper;

namespace MelveVia.Migrate.Migration.SharePoint
{
    public abstract partial class OneDriveExporterBase
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(OneDriveExporterBase));
        /// <summary>
        /// Shared with derived exporters; read throughout to choose between on-premise, Graph,
        /// migration-API and Google-import behaviour.
        /// </summary>
        protected Configuration _configuration;
        protected IImportMonitor _monitor;
        protected Microsoft.Interfaces.IOneDriveServiceReader _oneDriveServiceReader;
        protected IGraphService _graphService;
        protected IUserStatistics _statistics;
        /// <summary>
        /// The user being migrated; its ImportName becomes _userId and is the suffix of every
        /// per-user cache key built here.
        /// </summary>
        protected UserConfiguration _user;
        /// <summary>
        /// Groups a file and its versions into upload batches when versions are migrated in
        /// batches; completed and partial batch ids are handed to the monitor through
        /// QueuePostExport.
        /// </summary>
        private readonly IExportBatchManager _exportBatchManager;
        protected string _userId;
        /// <summary>
        /// Used for items that carry a ParentFileId, i.e. versions of a file; created only when
        /// _useGraphService is true and null otherwise.
        /// </summary>
        private readonly IGraphItemStreamService _graphItemVersionStreamService;
        /// <summary>
        /// Used for current file content through Graph; created only when _useGraphService is true
        /// and null otherwise.
        /// </summary>
        private readonly IGraphItemStreamService _graphItemStreamService;
        /// <summary>
        /// True only for application-permission export against a non on-premise configuration; it
        /// decides whether Graph streams, drives and site ids are used.
        /// </summary>
        private readonly bool _useGraphService;
        /// <summary>
        /// Describes the library whose items are being exported; it must be set by
        /// SetupDocumentLibrariesAndProcess or ProcessFailedItem before items are read or exported.
        /// </summary>
        protected SharePointDocumentLibrary _listDetail;
        /// <summary>
        /// Role assignments of the current library, used to build the ACLs of the generated
        /// top-level folder in SaveTopLevelFolderItemResult.
        /// </summary>
        private List<SharePointRoleAssignment> _libraryRoleAssignment;
        private readonly bool _isGoogle;
        /// <summary>
        /// When set, it is passed to the monitor as extra data with each queued import and with
        /// stored-id processing.
        /// </summary>
        protected string _destinationUrl;
        private readonly IFailedItemManager _failedItemManager;
        /// <summary>
        /// Graph site id resolved in SetupSiteDrives; empty when Graph is not used.
        /// </summary>
        public string _sharePointSiteId;
        /// <summary>
        /// Drives of the source site fetched by SetupSiteDrives; GetDriveId looks up a library's
        /// drive by the SharePoint list id carried on each drive.
        /// </summary>
        public List<Drive> _drives;
        /// <summary>
        /// Graph drive id of the current library, or empty when Graph is not used.
        /// </summary>
        private string _driveId;
        /// <summary>
        /// Prefix used when building folder paths and generated top-level folder URLs.
        /// </summary>
        protected readonly string GoogleFolder = string.Empty;
        protected string _listServerRelativeUrl = string.Empty;
        protected Dictionary<int, string> _siteUsers = new Dictionary<int, string>();
        /// <summary>
        /// Library ids whose generated top-level folder is flagged as needing cross-library limited
        /// access; compared ignoring case.
        /// </summary>
        private HashSet<string> _crossLibraryFolderTargets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _preprocessedFolderIds = new HashSet<string>();
        /// <summary>
        /// Maps a source folder id, or the synthetic library-folder id, to the destination folder
        /// id it was matched to while rebuilding failed-item parents; an empty string value means
        /// no destination was found for the library folder.
        /// </summary>
        private readonly Dictionary<string, string> _destinationFolderIdsBySource = new Dictionary<string, string>();
        /// <summary>
        /// Destination folder processor for handling import + export mode folder creation.
        /// </summary>
        protected readonly IDestinationFolderProcessor DestinationFolderProcessor;
        /// <summary>
        /// Created only for Google Drive imports; CheckIfParentFolderPermissionChanged and
        /// OneDriveItemExporter use it to compare folder permissions.
        /// </summary>
        protected ISharePointPermissionCache _permissionCache;
        /// <summary>
        /// Site and web ids of the current library as GUID strings; together with the library id
        /// they form BuildDestinationFolderId.
        /// </summary>
        private string _exportSiteId;
        private string _exportWebId;

        /// <summary>
        /// Exports the content of the current library; invoked per library by HandleProcessLibrary
        /// when document metadata mode is off.
        /// </summary>
        public abstract void ProcessLibrary();

        /// <summary>
        /// Exports only document metadata for the library with the given id; chosen when
        /// SharePointDocumentMetadata is enabled.
        /// </summary>
        public abstract void ProcessDocumentMetadata(string listId);

        /// <summary>
        /// Hook run at the start of ProcessOneDriveItem so a derived exporter can fill in details
        /// of the item before permissions and hashes are used.
        /// </summary>
        public abstract void ResolveExporterSpecific(InternalSharePointItem internalSharePointItem);

        /// <summary>
        /// Stores the collaborators and derives the export mode; Graph services, the destination
        /// folder processor and the permission cache are only built when their conditions hold, so
        /// they may stay null.
        /// </summary>
        protected OneDriveExporterBase(Microsoft.Interfaces.IOneDriveServiceReader oneDriveServiceReader, IUserStatistics statistics, IImportMonitor monitor,
            Configuration configuration, UserConfiguration userConfiguration, IExportBatchManager exportBatchManager,
            IFailedItemManager failedItemManager,
            IGraphService graphService,
            string destinationUrl = null)
        {
            ThrowIf.Argument.IsNull(oneDriveServiceReader, nameof(oneDriveServiceReader));
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));
            ThrowIf.Argument.IsNull(monitor, nameof(monitor));
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(exportBatchManager, nameof(exportBatchManager));

            _configuration = configuration;
            _user = userConfiguration;
            _exportBatchManager = exportBatchManager;
            _userId = _user.ImportName;
            _monitor = monitor;
            _statistics = statistics;
            _oneDriveServiceReader = oneDriveServiceReader;
            _isGoogle = _oneDriveServiceReader.IsGoogle;
            _destinationUrl = destinationUrl;
            // Graph is used only with application permissions and a configuration that is not
            // on-premise; every other mode reads through the OneDrive service reader.
            _useGraphService = _configuration.ExchangeWsAuthenticationMethodExport == ExchangeWSAuthenticationMethod.ApplicationPermissions &&
                               !_configuration.IsSharePointOnPremise();
            _failedItemManager = failedItemManager;
            if (_useGraphService)
            {
                // Both Graph stream services share one resolver configured for the export
                // direction.
                var graphConfigurationResolver = new GraphConfigurationResolver(_configuration, Direction.Export);
                _graphService = graphService;
                _graphItemVersionStreamService = new GraphItemVersionStreamService(graphConfigurationResolver);
                _graphItemStreamService = new GraphItemStreamService(graphConfigurationResolver);

                // Wire content mismatch re-fetch
                if (_monitor != null)
                {
                    // Lets the monitor re-read a file's hash and size from Graph when downloaded
                    // content does not match what was expected.
                    _monitor.GetRefreshedFileHash = RefreshFileMetadata;
                }
            }

            // Wire up the source stream getter so the monitor can retry via GetStream().
            if (_monitor != null)
            {
                // Lets the monitor obtain a fresh source stream, for example for a retry, without
                // knowing which reader backs it.
                _monitor.SourceStreamGetter = GetStream;
            }

            // The processor exists only when a destination documents path is configured; callers
            // that pass DestinationFolderProcessor may otherwise pass null.
            if (!string.IsNullOrEmpty(_user.DocumentsDestinationPath))
            {
                var factory = DIProvider.Resolve<IDestinationFolderProcessorFactory>();
                DestinationFolderProcessor = factory.GetProcessor(_configuration, _user, _monitor, _statistics);
            }

            // Initialize permission cache for Google Drive imports
            if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
            {
                // Permission analysis through _permissionCache is only available for Google Drive
                // imports; in other modes the field stays null.
                _permissionCache = new Export.SharePointPermissionCache(_configuration, _userId);
                Logger.Debug("Permission cache instantiated for Google Drive import for user: {UserId}", _userId);
            }
        }

        /// <summary>
        /// Returns the QuickXorHash and size Graph currently reports for the item behind the
        /// download URL; when no Graph service is set or nothing is found, the hash is null and the
        /// size 0.
        /// </summary>
        private FileHashRefresh RefreshFileMetadata(string downloadUrl)
        {
            // Re-fetch the DriveItem from Graph API using the download URL.
            DriveItem freshInfo = _graphService?.Drives.GetFileInformation(downloadUrl);

            return new FileHashRefresh
            {
                Hash = freshInfo?.File?.Hashes?.QuickXorHash,
                FileSize = freshInfo?.Size ?? 0
            };
        }
        /// <summary>
        /// Creates a new FileSourceStream wrapping the temp file that GetStream() is about to write.
        /// </summary>
        public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
        {
            // Each call reserves its own temp file; the returned stream fills that file lazily by
            // calling GetSourceStream with the document and byte range asked for, so concurrent
            // retries do not share a file.
            var tempFilePath = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
            return new FileSourceStream(tempFilePath,
                (internalDocument, startPoint, endPoint) => GetSourceStream(internalDocument, tempFilePath, startPoint, endPoint));
        }

        /// <summary>
        /// Picks the reader: the on-premise check, given whether the document's stream is a Google
        /// stream, or disabled Graph both lead to the service reader with the requested range; only
        /// otherwise is the whole item read through Graph.
        /// </summary>
        private Stream GetSourceStream(InternalDocument internalDocument, string tempFilePath, long startPoint, long endPoint)
        {
            if (_configuration.IsSharePointOnPremise(internalDocument.StreamType == DocumentLocationType.Google))
            {
                return _oneDriveServiceReader.GetOneDriveStream(internalDocument, startPoint, endPoint, tempFilePath, 0);
            }

            if (!_useGraphService)
            {
                return _oneDriveServiceReader.GetOneDriveStream(internalDocument, startPoint, endPoint, tempFilePath, 0);
            }

            return GetGraphStream(internalDocument, tempFilePath);
        }
        /// <summary>
        /// Zero-byte files skip Graph and are read through the service reader; items with a
        /// ParentFileId are versions and use the version stream service, all other items the
        /// current-content stream service.
        /// </summary>
        private Stream GetGraphStream(InternalDocument internalDocument, string tempFilePath)
        {
            if (internalDocument.FileSize == 0)
            {
                return _oneDriveServiceReader.GetOneDriveStream(internalDocument, _user.ExportObjectType, tempFilePath);
            }

            try
            {
                if (!string.IsNullOrEmpty(internalDocument.ParentFileId))
                {
                    return TaskHelper.ExecuteSyncTask(() => _graphItemVersionStreamService?.GetStream(internalDocument, tempFilePath));
                }

                return TaskHelper.ExecuteSyncTask(() => _graphItemStreamService?.GetStream(internalDocument, tempFilePath));
            }
            catch (Exception e)
            {
                // The error is logged before deciding whether to fall back, so a fallback still
                // leaves a trace of the Graph failure.
                SharePointHelper.LogStreamFlow(Logger, internalDocument.Id, $"GraphItemStreamService exception", e);
                // Only Graph OData errors, found as the base exception, are candidates for a
                // fallback; any other exception is rethrown unchanged.
                var error = e.GetBaseException() as global::Microsoft.Graph.Models.ODataErrors.ODataError;
                if (error == null)
                {
                    throw;
                }

                // https://github.com/microsoftgraph/microsoft-graph-docs-contrib/issues/23759#issuecomment-3252609397
                if (!(SharePointHelper.IsOfficeFile(internalDocument.FileName) && error.Error.Code.Equals("generalException")))
                {
                    throw;
                }

                // Falls back to the service reader only if the stream service recorded this
                // document id among its stream exceptions; otherwise the original error is
                // rethrown.
                if (_graphItemStreamService != null && _graphItemStreamService.StreamExceptions.Contains(internalDocument.Id))
                {
                    return _oneDriveServiceReader.GetOneDriveStream(internalDocument, _user.ExportObjectType, tempFilePath);
                }

                throw;
            }
        }

        /// <summary>
        /// Entry point for one user: stores the site base URL for the migration API, checks that
        /// libraries were loaded, builds a LibraryBatch for either a full run or a
        /// failed-items-only run, and hands it to ProcessLibraryItems with the caller's key values.
        /// </summary>
        public virtual void Process(Dictionary<string, object> keyValues, bool failedItemsOnly = false)
        {
            Logger.Info("Processing OneDrive {0} ", string.IsNullOrEmpty(_user.DocumentsPath) ? "root" : _user.DocumentsPath);

            // With the migration API, the authenticate URL is cached under the site base URL key
            // so later steps can look it up per user.
            if (_configuration.SharePointOnlineMigrationApi)
            {
                var oCache = new InternalObjectCache(_configuration, _userId)
                {
                    Value = _oneDriveServiceReader.Config.AuthenticateUrl, UserId = _userId, Id = ListNames.SharePointSiteBaseUrl
                };
                oCache.Save();
            }

            // Without the library list nothing can be chosen or processed, so the run stops with
            // an exporter exception.
            if (_oneDriveServiceReader.LibraryLists == null)
            {
                throw new SharePointExporterException("OneDrive Libraries are null");
            }

            Logger.Debug("Last Modified Processed from Export START.");
            LibraryBatch libraryBatch;

            if (failedItemsOnly)
            {
                // Check if root path is already in destination cache
                if (!string.IsNullOrEmpty(_user.DocumentsDestinationPath))
                {
                    // If the documents destination root already has a cached destination, the
                    // processor is told not to export the documents-path folder again;
                    // DestinationFolderProcessor is non-null here because it is created whenever
                    // DocumentsDestinationPath is set.
                    var rootPathId = FolderUtils.GenerateDestinationFolderPathId(_user.DocumentsDestinationPath);
                    var cachedDestinations = _monitor.TryGetDestinationDocumentBySourceId(rootPathId);

                    if (cachedDestinations.Count > 0)
                    {
                        DestinationFolderProcessor.SetSkipDocumentsPathFolderExport(true);
                    }
                }

                // Process failed items from failed items source
                var failedSource = new Export.SharePointFailedDocumentsSource(_configuration, _user, _failedItemManager, _oneDriveServiceReader);
                // The failed-items batch takes its libraries from the failed items themselves and
                // is marked as not a full run.
                libraryBatch = new LibraryBatch();
                libraryBatch.SetLibraries(failedSource.GetLists());
                libraryBatch.SetOnLibrary(library => ProcessFailedDocuments(library, failedSource));
                libraryBatch.SetFullRun(false);
            }
            else
            {
                // Normal export: Start with document path root folder
                var libraries = OneDriveHelper.LibrariesToProcess(
                    _user.DocumentsPath,
                    _oneDriveServiceReader.LibraryLists,
                    out var warnMessage);

                if (!string.IsNullOrEmpty(warnMessage))
                {
                    Logger.Warn("Libraries to process: {0}", warnMessage);
                }

                // A full run handles each library through HandleProcessLibrary, which picks
                // metadata or content export.
                libraryBatch = new LibraryBatch();
                libraryBatch.SetLibraries(libraries);
                libraryBatch.SetOnLibrary(HandleProcessLibrary);
                libraryBatch.SetFullRun(true);
            }

            ProcessLibraryItems(keyValues, libraryBatch);
        }

        /// <summary>
        /// Re-reads each failed file from the source by unique id and list item id and rebuilds its
        /// parent folder chain; it relies on _listDetail and _listServerRelativeUrl already
        /// describing this library.
        /// </summary>
        private void ProcessFailedDocuments(InternalSharePointList library, Export.SharePointFailedDocumentsSource failedSource)
        {
            foreach (var (failedItem, failedDocumentItem) in failedSource.EnumerateFiles(library))
            {
                try
                {
                    var getArgs = new GetItemArgs(_listDetail.Id, _oneDriveServiceReader.Config.AuthenticateUrl)
                    {
                        Statistics = _statistics,
                        UserId = _userId,
                        LibraryTitle = _listDetail,
                        ListServerRelativeUrl = _listServerRelativeUrl,
                        UniqueId = failedDocumentItem.DocumentUniqueId,
                        ListItemId = failedDocumentItem.DocumentListItemId
                    };
                    var internalSharePointItem = _oneDriveServiceReader.ProcessItem(getArgs);

                    // A null read raises an exporter exception that this loop does not catch, so
                    // it leaves the method; only SharePointItemNotFoundException is turned into a
                    // saved failure.
                    if (internalSharePointItem == null)
                    {
                        throw new SharePointExporterException($"Failed item {failedDocumentItem.DocumentUniqueId} does not exist");
                    }

                    PersistFailedItemParents(internalSharePointItem);
                }
                catch (SharePointItemNotFoundException ex)
                {
                    Logger.Debug(ex, "Failed item {Id} does not exist", failedItem.Id);
                    // The item stays in the failure record so it can be retried again later with
                    // its original source ids.
                    SaveMissingFailedItem(failedItem, "Failed item does not exist.");
                }
            }
        }

        /// <summary>
        /// Saves a failure result for an item that could not be re-read, attaching a new retry
        /// entry built from the original SourceIds and counting one document export failure.
        /// </summary>
        private void SaveMissingFailedItem(FailedItemRetry failedItem, string reason)
        {
            Logger.Warn("Failed item {Id} could not be exported: {Reason}", failedItem.Id, reason);
            var itemResult = ItemExporterBase.GetItemResultExport(_configuration, failedItem.Id, _user.ImportName, MessageType.OneDrive);
            itemResult.Code = ItemResult.RESULT_FAILURE;
            itemResult.Reason = reason;
            itemResult.Details = "Failed item Id " + failedItem.Id;
            itemResult.FailedItem = _failedItemManager.CreateFailedItemRetry(_configuration, _user.ImportName, failedItem.Id, MessageType.OneDrive, failedItem.SourceIds, _user.ExportName);
            itemResult.Save(true);
            _statistics.DocumentExportFailure++;
        }

        /// <summary>
        /// Walks upward from the failed item, collecting each parent until one of: the current item
        /// sits at the library root, its parent is already known, or a parent cannot be fetched;
        /// the list is nearest-first, e.g. a file under A/B collects B then A.
        /// </summary>
        private void PersistFailedItemParents(InternalSharePointItem sourceFailedItem)
        {
            // The flag holds the result of IsSharePointOnPremise(), so the path-based lookups in
            // the helpers run when that check is true and the id-based ones otherwise.
            var isSharePointOnline = _configuration.IsSharePointOnPremise();
            var nextParentItem = sourceFailedItem;
            var parentsToBePersisted = new List<InternalSharePointItem>();

            while (true)
            {
                // The stop test is on the current item, so the last parent added is the one whose
                // own parent is the library root or already known.
                if (IsFailedItemLibraryRoot(nextParentItem, isSharePointOnline) ||
                    IsPathUnderLibraryRootPage(nextParentItem, isSharePointOnline))
                {
                    break;
                }

                // Each fetch is a round trip to the source; the loop ends when the reader returns
                // null.
                var parentItem = GetFailedItemParent(nextParentItem, isSharePointOnline);
                if (parentItem == null)
                {
                    Logger.Warn("Parent item does not exist ParentSourceId {ParentSourceId} Path {Path}", nextParentItem.UniqueId, nextParentItem.Name);
                    break;
                }

                parentsToBePersisted.Add(parentItem);
                nextParentItem = parentItem;
            }

            // Parents are matched from the top down so each one can find its already-matched
            // parent in the destination map.
            PersistFailedItemParentsInOrder(parentsToBePersisted, isSharePointOnline);
        }

        /// <summary>
        /// Matches collected parents to existing destination folders, starting from the farthest
        /// ancestor; nothing happens for an empty list.
        /// </summary>
        private void PersistFailedItemParentsInOrder(List<InternalSharePointItem> parentItems, bool isSharePointOnline)
        {
            if (parentItems.Count == 0)
            {
                return;
            }

            // Seeds the synthetic library folder once per library, for imports other than Exchange
            // WS, with the destination that sits under the destination root, or an empty string
            // when none is cached.
            var rootFolderId = BuildDestinationFolderId();
            if (!_configuration.IsExchangeWsImport() && !_destinationFolderIdsBySource.ContainsKey(rootFolderId))
            {
                var rootDestination = _monitor.TryGetDestinationDocumentBySourceId(rootFolderId)
                    .FirstOrDefault(destination => destination.IsUnderDestinationRoot);
                _destinationFolderIdsBySource[rootFolderId] = rootDestination?.DestinationId ?? string.Empty;
            }

            // The list is nearest-first, so counting down from the end visits ancestors before
            // descendants; for [B, A] it handles A, then B.
            for (var startingIndex = parentItems.Count - 1; startingIndex >= 0; startingIndex--)
            {
                var parentItem = parentItems[startingIndex];
                // A parent without a matching destination stops the walk, because its children
                // could then not be matched by parent id either.
                if (!TryProcessFetchedParent(parentItem, isSharePointOnline))
                {
                    break;
                }

                // Only parents already matched to a destination are removed from the item cache.
                ListItemCsomHelper.DeleteFromCache(_configuration, _user.ImportName, parentItem.Id);
            }
        }

        /// <summary>
        /// Returns true when the parent's destination id is known or can be matched from the
        /// monitor's cached destinations, recording the match; false when it has no cached
        /// destination or none fits.
        /// </summary>
        private bool TryProcessFetchedParent(InternalSharePointItem parentItem, bool isSharePointOnline)
        {
            if (_destinationFolderIdsBySource.ContainsKey(parentItem.UniqueId))
            {
                return true;
            }

            var destinations = _monitor.TryGetDestinationDocumentBySourceId(parentItem.UniqueId);
            var isLibraryRoot = IsFailedItemLibraryRoot(parentItem, isSharePointOnline);
            // A parent never seen at the destination cannot be matched, so the caller stops here.
            if (destinations.Count == 0)
            {
                return false;
            }

            foreach (var destination in destinations)
            {
                // A library-root folder matches a destination either when that destination sits
                // directly under the destination root, or when its parent is the cached
                // destination of the synthetic library folder. The second lookup uses the root id
                // seeded in PersistFailedItemParentsInOrder, when it was seeded.
                if (isLibraryRoot &&
                    (destination.IsUnderDestinationRoot ||
                     (_destinationFolderIdsBySource.TryGetValue(BuildDestinationFolderId(), out var rootDestinationId) &&
                      rootDestinationId == destination.DestinationParentId)))
                {
                    _destinationFolderIdsBySource[parentItem.UniqueId] = destination.DestinationId;
                    return true;
                }

                // A non-root folder matches a destination whose parent is the destination already
                // recorded for the source parent; e.g. source parent P mapped to D1 matches a
                // destination with DestinationParentId D1.
                if (_destinationFolderIdsBySource.TryGetValue(parentItem.ParentId, out var destinationParentId) &&
                    destinationParentId == destination.DestinationParentId)
                {
                    _destinationFolderIdsBySource[parentItem.UniqueId] = destination.DestinationId;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fetches the parent either by the parent folder path of the item's server-relative URL or
        /// by parsing ParentId as a GUID; Guid.Parse throws on a non-GUID parent id, which the
        /// caller's root check keeps away from Constants.Root.
        /// </summary>
        private InternalSharePointItem GetFailedItemParent(InternalSharePointItem internalSharePointItem, bool isSharePointOnline)
        {
            if (isSharePointOnline)
            {
                var path = SharePointPathHelper.GetParentPath(internalSharePointItem.ServerRelativeUrl);

                return _oneDriveServiceReader.ProcessItem(new GetItemArgs(_listDetail.Id, _oneDriveServiceReader.Config.AuthenticateUrl)
                {
                    Statistics = _statistics,
                    UserId = _userId,
                    LibraryTitle = _listDetail,
                    ListServerRelativeUrl = _listServerRelativeUrl,
                    GoogleFolder = GoogleFolder,
                    ServerRelativeFolderUrl = path
                }, true);
            }

            return _oneDriveServiceReader.ProcessItem(new GetItemArgs(_listDetail.Id, _oneDriveServiceReader.Config.AuthenticateUrl)
            {
                Statistics = _statistics,
                UserId = _userId,
                LibraryTitle = _listDetail,
                ListServerRelativeUrl = _listServerRelativeUrl,
                GoogleFolder = GoogleFolder,
                UniqueId = Guid.Parse(internalSharePointItem.ParentId)
            });
        }

        /// <summary>
        /// In the path-based mode an item is at the root when its parent path has at most one
        /// non-empty segment; e.g. a parent path "Documents" gives one segment and counts as root,
        /// "Documents/A" gives two and does not. Otherwise the parent id must be Constants.Root or
        /// the library id.
        /// </summary>
        private bool IsFailedItemLibraryRoot(InternalSharePointItem internalSharePointItem, bool isSharePointOnline)
        {
            if (isSharePointOnline)
            {
                var splitPath = SharePointPathHelper.GetParentPath(internalSharePointItem.ServerRelativeUrl);
                return splitPath.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries).Length <= 1;
            }

            return Constants.Root.Equals(internalSharePointItem.ParentId) ||
                   _listDetail.Id.Equals(internalSharePointItem.ParentId);
        }

        /// <summary>
        /// True when the parent is already mapped to a destination, or already present in the
        /// export cache by parent path or by GUID unique id; a non-GUID parent id in the id-based
        /// mode yields false.
        /// </summary>
        private bool IsPathUnderLibraryRootPage(InternalSharePointItem internalSharePointItem, bool isSharePointOnline)
        {
            if (_destinationFolderIdsBySource.ContainsKey(internalSharePointItem.ParentId))
            {
                return true;
            }

            if (isSharePointOnline)
            {
                var parentPath = SharePointPathHelper.GetParentPath(internalSharePointItem.ServerRelativeUrl);
                return InternalSharePointItemExportHelper.GetByPath(_configuration, _userId, parentPath) != null;
            }

            if (Guid.TryParse(internalSharePointItem.ParentId, out var guidResult))
            {
                return InternalSharePointItemExportHelper.GetByItemByUniqueId(_configuration, _userId, guidResult.ToString()) != null;
            }

            return false;
        }

        /// <summary>
        /// Processes the library's top-level folder for metadata export and, when a top-level
        /// folder name is configured and processing returned a folder, caches a generated root item
        /// for it.
        /// </summary>
        private void EnsureLibraryRootCachedForDocumentMetadata(SharePointDocumentLibrary library)
        {
            // The destination parent type is OneDrive by default and Google when the on-premise
            // check is true.
            var destinationParentType = DocumentLocationType.OneDrive;

            if (_configuration.IsSharePointOnPremise())
            {
                destinationParentType = DocumentLocationType.Google;
            }

            var rootFolder = FolderUtils.ProcessTopLevelFolder(_configuration, _monitor, _statistics, _user, destinationParentType, library);

            if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder) && rootFolder != null)
            {
                var displayName = MessageLabelHelper.GetReplacedTopLevelFolder(_configuration, _user);
                var topLevelFolderId = ListItemCsomHelper.BuildInternalSharePointItemId(displayName, string.Empty);

                // The generated item has depth 0, parent Constants.Root and empty URL, hash and
                // stream fields, and is marked as a top-level, generated folder so
                // ProcessOneDriveItem skips exporting it.
                var internalItem = new InternalSharePointItem(_configuration, _userId)
                {
                    Id = topLevelFolderId,
                    UniqueId = FolderUtils.GenerateTopLevelFolderId(_configuration, _user),
                    IsFolder = true,
                    Name = displayName,
                    ServerRelativeUrl = string.Empty,
                    AclItems = new List<AclItem>(),
                    Hash = string.Empty,
                    StreamLocation = string.Empty,
                    OriginalUriLocation = string.Empty,
                    SharePointRoleAssignment = new List<SharePointRoleAssignment>(),
                    FolderDepth = 0,
                    ParentId = Constants.Root,
                    IsTopLevelFolder = true,
                    LibraryIdTitle = library,
                    IsGenerated = true
                };
                ListItemCsomHelper.AddUpdateCache(internalItem);
            }
        }

        /// <summary>
        /// Per-library callback of a full run: one library is exported either as document metadata
        /// or as content, never both.
        /// </summary>
        private void HandleProcessLibrary(InternalSharePointList library)
        {
            if (_configuration.SharePointDocumentMetadata)
            {
                ProcessDocumentMetadata(library.Id.ToString());
            }
            else
            {
                ProcessLibrary();
            }
        }

        /// <summary>
        /// Loads per-library state used by every later step: role assignments, Graph drive id,
        /// default-library flag, _listDetail, the server-relative URL and the site and web ids that
        /// feed BuildDestinationFolderId.
        /// </summary>
        private void SetupDocumentLibrariesAndProcess(InternalSharePointList library)
        {
            _libraryRoleAssignment = library.SharePointRoleAssignment;
            // GetDriveId throws when Graph is used and no drive matches, so a library without a
            // drive stops before any state is set.
            _driveId = GetDriveId(library.Id.ToString());
            var isDefaultLibrary = DefaultOneDriveLibraryHelper.SetDefaultLibrary(library, _configuration, _user);
            _listDetail = new SharePointDocumentLibrary
            {
                Id = library.Id.ToString(),
                Name = library.Title,
                IsDefault = isDefaultLibrary,
                RootFolderUniqueId = library.RootFolderUniqueId,
                DriveId = _driveId,
                SiteId = _sharePointSiteId,
                Created = library.Created
            };
            _listServerRelativeUrl = library.ServerRelativeUrl;
            if (!Guid.TryParse(library.SiteId, out var sourceSiteId) && sourceSiteId != Guid.Empty)
            {
                throw new SharePointExporterException("Unhandled site id: " + library.SiteId);
            }

            if (!Guid.TryParse(library.WebId, out var sourceWebId) && sourceWebId != Guid.Empty)
            {
                throw new SharePointExporterException("Unhandled web id: " + library.WebId);
            }

            _exportSiteId = sourceSiteId.ToString();
            _exportWebId = sourceWebId.ToString();
        }

        /// <summary>
        /// Returns the drive whose SharePoint list id equals the library id string; needs _drives
        /// loaded by SetupSiteDrives, and returns an empty string when Graph is not used.
        /// </summary>
        private string GetDriveId(string libraryId)
        {
            var driveId = string.Empty;
            if (_useGraphService)
            {
                driveId = _drives.FirstOrDefault(drive => drive.SharePointIds.ListId == libraryId)?.Id;

                if (string.IsNullOrEmpty(driveId))
                {
                    throw new SharePointExporterException("Drive Id is empty");
                }
            }

            return driveId;
        }

        /// <summary>
        /// Resets and, for Graph, resolves the source site from the authenticate URL and loads its
        /// drives; an empty host, site path or site id throws before drives are fetched.
        /// </summary>
        private void SetupSiteDrives()
        {
            _drives = [];
            _sharePointSiteId = string.Empty;
            if (_useGraphService)
            {
                O365GroupHelper.GetHostAndPath(_oneDriveServiceReader.Config.AuthenticateUrl, out var sharePointHost, out var sitePath, false, false, true);

                if (string.IsNullOrEmpty(sitePath))
                {
                    throw new SharePointExporterException("Source parent site is empty");
                }

                if (string.IsNullOrEmpty(sharePointHost))
                {
                    throw new SharePointExporterException("Source host is empty");
                }

                _sharePointSiteId = _graphService?.Sites.GetSharePointSite(sitePath, sharePointHost)?.Id;

                if (string.IsNullOrEmpty(_sharePointSiteId))
                {
                    throw new SharePointExporterException("SharePoint site id not found");
                }

                // The select list includes SharepointIds because GetDriveId matches drives on
                // their list id.
                _drives = _graphService?.Sites.GetSiteSharePointDrives(_sharePointSiteId, "id,driveType,Name,SharepointIds,description");
            }
        }

        /// <summary>
        /// Saves the list metadata for one library and records one success result per custom field,
        /// keyed as "{fieldId}_{listId}_{userId}", each counting as one site metadata export
        /// success.
        /// </summary>
        private void ProcessDocumentLibraryMetadata(InternalSharePointList sourceInternalSharePointList, Configuration sourceConfiguration, string sourceSiteId)
        {
            ThrowIf.Argument.IsNull(sourceInternalSharePointList, nameof(sourceInternalSharePointList));
            ThrowIf.Argument.IsNull(sourceConfiguration, nameof(sourceConfiguration));
            ThrowIf.Argument.IsEmpty(sourceSiteId, nameof(sourceSiteId));

            // create InternalSharePointListMetadata
            var internalSharePointListMetadata = SharePointHelper.BuildInternalSharePointListMetadata(
                sourceInternalSharePointList, sourceConfiguration, sourceSiteId);
            internalSharePointListMetadata.Save();

            // create and cache ItemResult for each custom export attribute
            foreach (var customField in internalSharePointListMetadata.CustomFields)
            {
                var currentId = $"{customField.Id}_{sourceInternalSharePointList.Id}_{_userId}";
                var itemResult = ItemExporterBase.GetItemResultExport(_configuration, currentId, _user.ImportName, MessageType.SiteLibrary);
                itemResult.Save(true);
                _statistics.SiteMetadataExportSuccess++;
            }
        }

        /// <summary>
        /// Exports every cached item of one kind, folders or files, restricted by the helper to the
        /// two labelled directories; then flushes partial version batches and lets the monitor
        /// process stored ids. Callers run the folder pass before the file pass.
        /// </summary>
        protected void ProcessItems(Dictionary<string, object> keyValues, bool isFolder)
        {
            Logger.Debug("Processing OneDrive items for Folder");
            var messageType = isFolder ? MessageType.OneDriveFolder : MessageType.OneDrive;
            var results = 0;
            var onlyIncludeTheseDirectories = new List<string> { GeneralLabel.HomeTitle, GeneralLabel.OneDrive_PersonalVaultTitle };
            var collection = ListItemCsomHelper.GetSharePointItemKeysCache(
                isFolder, onlyIncludeTheseDirectories, _userId, _configuration);

            foreach (var sourceId in collection)
            {
                var sourceItem = ListItemCsomHelper.GetInternalSharePointItem(sourceId, _configuration, _userId);

                // The "{UniqueId}_{userId}" key is only used for logging here; ProcessOneDriveItem
                // builds the same key.
                var sourceItemId = sourceItem.UniqueId + "_" + _userId;
                var sourceUri = sourceItem.ServerRelativeUrl;
                Logger.Debug("Processing OneDrive {0}: {1} Id:{2}",
                    sourceItem.IsFolder ? GeneralLabel.FolderTitle : GeneralLabel.FileTitle, sourceItemId, sourceUri);

                if (ProcessOneDriveItem(sourceItem))
                {
                    results++;
                }
            }
            List<string> partialBatchIds;
            // Batches still open after the last item are queued too, so versions grouped in
            // unfinished batches are not left behind.
            if (ShouldMigrateVersionsBatch(_configuration, isFolder) && (partialBatchIds = _exportBatchManager.PartialBatches()).Any())
            {
                foreach (var batchId in partialBatchIds)
                {
                    QueuePostExport(batchId, messageType);
                }
            }

            // Process stored IDs in batch if monitor is available
            if (_monitor == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(_destinationUrl))
            {
                _monitor.ProcessStoredIds(_statistics, messageType, null);
            }
            else
            {
                // Caller key values replace the default extra data entirely, so the destination
                // URL is only added when keyValues is null.
                var valueExtra = keyValues ?? new Dictionary<string, object> { [nameof(_destinationUrl)] = _destinationUrl };
                _monitor.ProcessStoredIds(_statistics, messageType, valueExtra);
            }

            // Post-export completion runs only for a file pass that exported at least one item.
            if (results > 0 && !isFolder)
            {
                _monitor.PostExportComplete(_statistics);
            }
        }

        /// <summary>
        /// Rewrites each folder's Id from its path, including the library title, and name, then
        /// stores it in the item cache.
        /// </summary>
        public void ProcessAllFolders(List<InternalSharePointItem> items)
        {
            Logger.Debug("Number of Folders to process {0}", items.Count);
            foreach (var folderItem in items)
            {
                folderItem.Id = ListItemCsomHelper.BuildInternalSharePointItemId(OneDriveHelper.GetFolderPathIncludingLibraryTitle(
                        folderItem.ServerRelativeUrl, _listServerRelativeUrl, _listDetail.Name, _configuration, GoogleFolder), folderItem.Name);
                ListItemCsomHelper.AddUpdateCache(folderItem);
            }

            Logger.Debug("Processing Folders Finished.");
        }

        /// <summary>
        /// Returns true when access was reduced compared with the parent folder, i.e. any member
        /// was removed or downgraded; items without a parent id or with a parent missing from the
        /// cache also return true. It needs _permissionCache, which exists only for Google Drive
        /// imports.
        /// </summary>
        private bool CheckIfParentFolderPermissionChanged(InternalSharePointItem internalSharePointItem)
        {
            // Root-level items have no parent — nothing to check.
            // Orphaned items (parent deleted/failed) also have no parent.
            if (string.IsNullOrEmpty(internalSharePointItem.ParentId))
            {
                Logger.Debug("[PARENT_PERM_CHECK] Item {ItemName} is orphaned — skipping parent permission check", internalSharePointItem.Name);
                return true;
            }

            var parentItem = ListItemCsomHelper.GetInternalSharePointItemByUniqueId(
                internalSharePointItem.ParentId,
                _configuration,
                _userId);

            if (parentItem == null)
            {
                Logger.Debug(
                    "[PARENT_PERM_CHECK] Parent {ParentId} of orphaned item {ItemName} not in database — skipping parent permission check",
                    internalSharePointItem.ParentId,
                    internalSharePointItem.Name);
                return true;
            }

            // The analysis compares against cached folder summaries, so the parent chain is cached
            // first.
            CacheFolderSummaryChainIfMissing(parentItem);
            var analysis = _permissionCache.AnalyzeFolderOnDemand(internalSharePointItem);
            var hasRemovedAccess = analysis.RemovedMembers.Any() || analysis.DowngradedRoleMembers.Any();

            if (hasRemovedAccess)
            {
                Logger.Debug(
                    "[PARENT_PERM_CHECK] ACCESS REDUCED for {ItemName}: " +
                    "removed={Removed}, downgraded={Downgraded}",
                    internalSharePointItem.Name,
                    string.Join("; ", analysis.RemovedMembers),
                    string.Join("; ", analysis.DowngradedRoleMembers));
            }

            return hasRemovedAccess;
        }

        /// <summary>
        /// Walks up from the folder until one with a cached summary, a missing parent id or a
        /// parent not in the cache, then stores summaries top-down; e.g. C under B under A with A
        /// cached stores B, then C.
        /// </summary>
        private void CacheFolderSummaryChainIfMissing(InternalSharePointItem folderItem)
        {
            var chainToCache = new List<InternalSharePointItem>();
            var currentFolder = folderItem;

            while (currentFolder != null && !_permissionCache.ContainsFolderSummary(currentFolder.UniqueId))
            {
                // Inserting at the front keeps ancestors ahead of descendants in the list that is
                // stored.
                chainToCache.Insert(0, currentFolder);

                if (string.IsNullOrEmpty(currentFolder.ParentId))
                {
                    break;
                }

                currentFolder = ListItemCsomHelper.GetInternalSharePointItemByUniqueId(
                    currentFolder.ParentId,
                    _configuration,
                    _userId);
            }

            foreach (var folder in chainToCache)
            {
                _permissionCache.StoreFolderSummary(folder);
            }
        }

        /// <summary>
        /// Recomputes the folder's hash from its current fields and re-caches it with the
        /// configuration attached.
        /// </summary>
        private void SetFolderItemHashValue(InternalSharePointItem folderItem)
        {
            folderItem.Hash = folderItem.GetHash();
            folderItem.SetConfiguration(_configuration);
            ListItemCsomHelper.AddUpdateCache(folderItem);

            Logger.Trace("Folder {0} Hash: {1}", folderItem.Name, folderItem.Hash);
        }

        /// <summary>
        /// Builds a stable, synthetic folder ID that includes destination IDs so we do not collide
        /// with real folder IDs.
        /// </summary>

        private string BuildSyntheticFolderId(string parentId)
        {
            // Delegates to SyntheticFolderHelper with the given parent id.
            return SyntheticFolderHelper.BuildSyntheticFolderId(parentId);
        }

        /// <summary>
        /// Exports one cached item and returns true when it was exported and queued for import;
        /// false for top-level folders, already migrated files, deprovisioning skips, failed
        /// processing and errors that are swallowed. Folder errors and some fatal errors are
        /// rethrown.
        /// </summary>
        public bool ProcessOneDriveItem(InternalSharePointItem internalSharePointItem)
        {
            string sourceStreamFileHash;
            string migrationHistoryHash = null;
            var messageType = internalSharePointItem.IsFolder ? MessageType.OneDriveFolder : MessageType.OneDrive;
            ThrowIf.Argument.IsNull(internalSharePointItem, nameof(internalSharePointItem));

            // Skip top-level folders
            if (internalSharePointItem.IsTopLevelFolder)
            {
                return false;
            }

            // The "{UniqueId}_{userId}" key is the id for results, migration history, failed-item
            // retries and monitor queueing of this item.
            var sourceIdUserId = internalSharePointItem.UniqueId + "_" + _userId;

            List<string> driveDestinationIds = null;

            ResolveExporterSpecific(internalSharePointItem);

            // For Google imports the library itself becomes a synthetic folder: the library item
            // takes the BuildDestinationFolderId value, with its original id kept in
            // driveDestinationIds, and its direct children are re-parented onto that id.
            if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
            {
                if (_listDetail.Id.Equals(internalSharePointItem.UniqueId)) 
                {
                    driveDestinationIds = new List<string> { internalSharePointItem.UniqueId };
                    internalSharePointItem.UniqueId = BuildDestinationFolderId();
                }
                else if (_listDetail.Id.Equals(internalSharePointItem.ParentId)) 
                {
                    internalSharePointItem.ParentId = BuildDestinationFolderId();
                }
            }

            var result = false;
            // The hash is captured before PrepareItemForExport and the ACL steps can change the
            // item, and is compared with migration history later.
            sourceStreamFileHash = internalSharePointItem.Hash;
            internalSharePointItem.Folder = OneDriveHelper.GetFolderPathIncludingLibraryTitle(
                internalSharePointItem.ServerRelativeUrl, _listServerRelativeUrl, _listDetail?.Name, _configuration, GoogleFolder);

            // Skip permissions/stream resolution in sharepoint online api export scenario only
            if (!_configuration.SharePointOnlineMigrationApiExport || _configuration.IsSharePointOnPremise())
            {
                PrepareItemForExport(internalSharePointItem);
                ListItemCsomHelper.AddUpdateCache(internalSharePointItem);
                
                // ACLs are rebuilt from the role assignments, replacing whatever the item held,
                // before sharing-link ACLs are appended.
                internalSharePointItem.AclItems = OneDriveHelper.AddAclItems(
                    _configuration, internalSharePointItem.SharePointRoleAssignment, _isGoogle,
                    false, _user.ObjectType == UserType.GoogleUser);

                // Add sharing link permissions directly
                var sharingLinkAcls = internalSharePointItem.ObjectSharingSettings?.SharingLinkAcls;
                if (sharingLinkAcls != null && sharingLinkAcls.Any())
                {
                    Logger.Trace("Adding additional sharing link permissions");
                    internalSharePointItem.AclItems.AddRange(sharingLinkAcls);
                }

                // Transform ACL role members to have the correct library in ID format for Google imports.
                if (_isGoogle && internalSharePointItem.AclItems != null && internalSharePointItem.AclItems.Count > 1)
                {
                    TransformAclRoleMembersForGoogleImport(internalSharePointItem);
                }
            }

            // Check if this file should be force re-migrated due to size mismatch
            var isForceRemigration = !internalSharePointItem.IsFolder &&
                FileUtils.ForceRemigrationOverSize(_configuration, sourceIdUserId, internalSharePointItem.FileSize);

            if (!isForceRemigration && !internalSharePointItem.IsFolder)
            {
                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(
                    _configuration, _user.ImportName, sourceIdUserId, out migrationHistoryHash))
                {
                    isForceRemigration = FileUtils.ForceRemigration(
                        _configuration, sourceIdUserId, migrationHistoryHash, sourceStreamFileHash, internalSharePointItem.FileSize);

                    // A file found in history with no reason to re-migrate is recorded as already
                    // migrated, together with each of its versions when versions are migrated, and
                    // is not exported.
                    if (!isForceRemigration)
                    {
                        Logger.Debug("Document {0} was already migrated", sourceIdUserId);
                        ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, sourceIdUserId, _user.ImportName, messageType);
                        if (ShouldMigrateVersions(_configuration) && internalSharePointItem.Versions.Any())
                        {
                            var alreadyMigratedVersions = internalSharePointItem.Versions.Select(GetVersionMigratedKeyById);
                            foreach (var versionId in alreadyMigratedVersions)
                            {
                                Logger.Trace("Version {VersionId} was already migrated", versionId);
                                ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, versionId, _user.ImportName, messageType);
                            }
                        }

                        return false;
                    }

                    Logger.Debug("Document {0} is recently stored in monitor cache but was renamed at source or moved elsewhere. Old Id {1} for SourceHash: {2} DestinationHash: {3}", sourceIdUserId, sourceStreamFileHash, migrationHistoryHash);
                }
            }

            // The result and its failed-item retry are prepared before the try block so the catch
            // can save an error against them.
            var itemResult = ItemExporterBase.GetItemResultExport(_configuration, sourceIdUserId, _user.ImportName, messageType);
            itemResult.Details = "Item URI " + internalSharePointItem.ServerRelativeUrl;
            itemResult.FailedItem = _failedItemManager.CreateFailedItemRetry(_configuration, _user.ImportName, sourceIdUserId, messageType, O365FailedItemHelper.CreateFailedDocumentItem(_configuration.IsSharePointOnPremise(), internalSharePointItem), _user.ExportName);

            try
            {
                // In deprovisioning with shared-only drive export, files without any ACL are
                // skipped and no result is saved.
                if (_configuration.IsDeprovisioningMode && _configuration.Deprovisioning.OfficeDriveOnlyShared && !internalSharePointItem.IsFolder)
                {
                    if (internalSharePointItem.AclItems == null || internalSharePointItem.AclItems.Count == 0)
                    {
                        Logger.Debug("Skipping item {0} as there are no ACLs found", internalSharePointItem.Id);
                        return false;
                    }
                }

                using var item = new OneDriveItemExporter(_configuration, _user, sourceIdUserId, messageType, DestinationFolderProcessor, _permissionCache);

                // Process versions first to accumulate total size before main doc is exported
                if (ShouldMigrateVersions(_configuration))
                {
                    // Versions are processed on a JSON deep copy so version handling cannot change
                    // the item exported afterwards; a positive count of missing versions fails the
                    // whole item through the catch below.
                    var itemCopy = JsonSerializer.Deserialize<InternalSharePointItem>(JsonSerializer.Serialize(internalSharePointItem));
                    var versionValidationError = ProcessVersions(itemCopy, item, sourceStreamFileHash, isForceRemigration);
                    if (versionValidationError > 0)
                    {
                        throw new SharePointExporterException($"{versionValidationError} missing file versions");
                    }
                }

                // The document is exported after its versions, so the versions' total size is
                // known by the time the main document is handled.
                result = ProcessAndValidateSingleItem(internalSharePointItem, item, sourceIdUserId, sourceStreamFileHash, isForceRemigration, itemResult, driveDestinationIds);
                if (!result)
                {
                    return false;
                }

                // Check if batch should be uploaded
                if (ShouldMigrateVersionsBatch(_configuration, internalSharePointItem.IsFolder))
                {
                    // Calculate total size including all versions
                    _exportBatchManager.ProcessAllFileVersions(
                        sourceIdUserId,
                        internalSharePointItem.FileSize +
                        internalSharePointItem.Versions.Sum(it => it.Size),
                        internalSharePointItem.Versions.Count + 1,
                        false);

                    // Process completed batches
                    var completedBatches = _exportBatchManager.CompletedBatches();
                    // The item was processed even when no batch is complete yet; it is queued once
                    // its batch completes or, at the end of ProcessItems, as a partial batch.
                    if (!completedBatches.Any())
                    {
                        return true;
                    }

                    foreach (var batchId in completedBatches)
                    {
                        QueuePostExport(batchId, messageType);
                    }

                    return true;
                }

                // Handle single file migration (no batching)
                QueuePostExport(sourceIdUserId, messageType);
                return true;

            }
            catch (Exception e)
            {
                // Failure counters and the saved error are written for every exception before
                // deciding whether to rethrow.
                if (internalSharePointItem.IsFolder)
                {
                    _statistics.DocumentFolderExportFailure++;
                }
                else
                {
                    _statistics.DocumentExportFailure++;
                }

                ItemExporterBase.SaveItemError(itemResult, sourceIdUserId, messageType, e);

                // In case of a timeout and thread cancellation, bubble up the exception.
                // No need to encapsulate it and wait for items in the queue to be imported.
                if (internalSharePointItem.IsFolder)
                {
                    // Folder failures are rethrown because the items beneath them depend on the
                    // folder.
                    throw;
                }

                // Timeouts and migration-failing errors stop the whole export; any other file
                // error is swallowed so the next item proceeds.
                if (e is ThreadJoinTimeoutIsOverException)
                {
                    throw;
                }

                if (e?.InnerException is FailMigrationException)
                {
                    throw;
                }
            }

            // The value is whatever result held when the method ended; it may already be true if
            // an exception came after the item was processed.
            return result;
        }
        /// <summary>
        /// Synthetic id of a library folder, "{libraryId}_{siteId}_{webId}"; it depends on the site
        /// and web ids set by SetupDocumentLibrariesAndProcess.
        /// </summary>
        private string BuildDestinationFolderId()
        {
            return $"{_listDetail.Id}_{_exportSiteId}_{_exportWebId}";
        }


        /// <summary>
        /// Hands an item or batch id to the monitor for import, adding the destination URL as extra
        /// data when one is set; does nothing when there is no monitor.
        /// </summary>
        private void QueuePostExport(string id, MessageType type)
        {
            if (string.IsNullOrEmpty(_destinationUrl))
            {
                _monitor?.CheckImport(id, 0, _statistics, type);
            }
            else
            {
                var valueExtra = new Dictionary<string, object>
                {
                    { nameof(_destinationUrl), _destinationUrl }
                };
                _monitor?.CheckImport(id, 0, _statistics, type, valueExtra);
            }
        }

        /// <summary>
        /// Runs the item exporter and, only on success, saves the item result and counts one folder
        /// or document export success.
        /// </summary>
        private bool ProcessAndValidateSingleItem(InternalSharePointItem internalSharePointItem, OneDriveItemExporter item, string sourceIdUserId, string sourceStreamFileHash, bool isForceRemigration, ItemResultExport itemResult, List<string> driveDestinationIds)
        {
            var result = false;
            if (item.ProcessDocumentSaveUserStatistics(internalSharePointItem, sourceIdUserId, _statistics, sourceStreamFileHash, isForceRemigration, itemResult.FailedItem, driveDestinationIds))
            {
                itemResult.Save(true);
                if (internalSharePointItem.IsFolder)
                {
                    _statistics.DocumentFolderExportSuccess++;
                }
                else
                {
                    _statistics.DocumentExportSuccess++;
                }

                Logger.Debug("Successfully processed OneDrive {0} {1} ", internalSharePointItem.IsFolder ? GeneralLabel.FolderTitle : GeneralLabel.FileTitle, internalSharePointItem.ServerRelativeUrl);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Caches a generated folder item that stands for a library, placed under GoogleFolder
        /// unless the folder name equals it ignoring case.
        /// </summary>
        private void SaveTopLevelFolderItemResult(string folderName, string rootFolderUniqueId, InternalSharePointList library, bool isDefaultLibrary)
        {
            // With no library given, the root folder unique id becomes the generated folder's
            // unique id.
            var libraryId = library == null ? rootFolderUniqueId : library.Id.ToString();
            // E.g. GoogleFolder "G" and name "Docs" give URL "G/Docs" and Folder "G"; a name equal
            // to GoogleFolder gives URL "G" and an empty Folder.
            var folderServerRelativeUrl = !GoogleFolder.Equals(folderName, StringComparison.InvariantCultureIgnoreCase) ? GoogleFolder + "/" + folderName :
                GoogleFolder;
            var folderFolder = !GoogleFolder.Equals(folderName, StringComparison.InvariantCultureIgnoreCase) ? GoogleFolder : string.Empty;
            // The parent found from the path makes the folder a child of an existing cached
            // folder; otherwise it hangs under Constants.Root.
            var parentItem = GetParentItem(folderServerRelativeUrl);
            
            var topLevelFolder = new InternalSharePointItem(_configuration, _userId)
            {
                Id = ListItemCsomHelper.BuildInternalSharePointItemId(folderServerRelativeUrl, string.Empty),
                AclItems = OneDriveHelper.AddAclItems(_configuration, _libraryRoleAssignment, isDefaultLibrary, false,
                    _user.ObjectType == UserType.GoogleUser),
                Created = DateTime.Now,
                FileSize = 0,
                LastModified = DateTime.Now,
                IsFolder = true,
                ServerRelativeUrl = folderServerRelativeUrl,
                StreamType = DocumentLocationType.Google,
                Name = folderName,
                UniqueId = libraryId,
                StreamLocation = string.Empty,
                OriginalUriLocation = _listServerRelativeUrl,
                Folder = folderFolder,
                ParentId = parentItem == null ? Constants.Root : parentItem.UniqueId,
                SharePointRoleAssignment = library?.SharePointRoleAssignment ?? [],
                Hash = library?.Hash ?? string.Empty,
                FolderDepth = PathHelper.GetFolderDepth(folderServerRelativeUrl),
                IsSharePointLibrary = true,
                NeedsCrossLibraryLimitedAccess = _crossLibraryFolderTargets.Contains(libraryId),
                IsGenerated = true
            };
            ListItemCsomHelper.AddUpdateCache(topLevelFolder);
        }

        /// <summary>
        /// Looks up the cached item for the parent of a path; e.g. "/Path/To/Directory" looks up
        /// "Path/To", while a path without any slash looks up the path itself.
        /// </summary>
        protected InternalSharePointItem GetParentItem(string path)
        {
            // /Path/To/Directory
            var startIndex = path.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase);
            if (startIndex == -1)
            {
                return ListItemCsomHelper.GetInternalSharePointItem(path, _configuration, _userId);
            }

            // /Path/To/Directory/
            path = path.Substring(0, startIndex).TrimEnd('/');
            // path/To/Directory
            path = path.TrimStart('/');
            return ListItemCsomHelper.GetInternalSharePointItem(path, _configuration, _userId);
        }

        /// <summary>
        /// Processes failed items from monitor.
        /// </summary>
        public void ProcessFailedItems(IEnumerable<FailedItemRetry> failedItems, Dictionary<string, object> keyValues)
        {
            // Retries failed items grouped by list and site id: sets up the site and its drives
            // once, records a failure for each item of a deleted list, re-reads each remaining
            // item and its parents, then runs the folder and file export passes for that list.
            if (failedItems == null || !failedItems.Any())
            {
                Logger.Debug("No failed items to retry");
                return;
            }

            if (_oneDriveServiceReader == null)
            {
                throw new SharePointExporterException("OneDriveServiceReader not set");
            }

            // As in Process, the migration API needs the authenticate URL cached as the site base
            // URL, and a missing URL stops the retry.
            if (_configuration.SharePointOnlineMigrationApi)
            {
                if (string.IsNullOrEmpty(_oneDriveServiceReader?.Config?.AuthenticateUrl))
                {
                    throw new SharePointExporterException("Authentication url for site/root folder url is missing");
                }

                var oCache = new InternalObjectCache(_configuration, _userId)
                {
                    Value = _oneDriveServiceReader?.Config?.AuthenticateUrl,
                    UserId = _userId,
                    Id = ListNames.SharePointSiteBaseUrl
                };
                oCache.Save();
            }

            if (_oneDriveServiceReader?.LibraryLists == null)
            {
                throw new SharePointExporterException("OneDrive Libraries are null");
            }

            // Group failed items by list ID for efficient processing
            var groupedItems = failedItems.GroupBy(x => (x.SourceIds[ListIDKey], x.SourceIds[SiteIdKey]))
                .Select(x => new { ListId = x.Key.Item1, SiteId = x.Key.Item2, Items = x })
                .OrderBy(x => x.SiteId);
            // Drives are loaded once for all groups; the groups are ordered by site id, and each
            // list resolves its own drive below.
            SetupSiteDrives();
            foreach (var listGrouping in groupedItems)
            {
                // A list id that is not a GUID ends the whole retry with a warning, so the groups
                // after it are not processed.
                if (!Guid.TryParse(listGrouping.ListId, out var listGuid))
                {
                    Logger.Warn("Invalid list ID: {ListId}", listGrouping.ListId);
                    return;
                }

                // Get library list
               var sourceList = _oneDriveServiceReader.LibraryLists.FirstOrDefault(l => l.Id == listGuid);
                // When the list no longer exists at the source, each of its failed items is
                // recorded as a failure and the group is skipped.
                if (sourceList == null)
                {
                    Logger.Debug("List with Id {ListId} is deleted.", listGuid);
                    foreach (var failedItem in listGrouping.Items)
                    {
                        var noSiteFailedItemResult = ItemExporterBase.GetItemResultExport(_configuration, failedItem.Id, _user.ImportName, MessageType.OneDrive);
                        noSiteFailedItemResult.FailedItem = failedItem;
                        _statistics.DocumentExportFailure++;
                        ItemExporterBase.SaveItemError(noSiteFailedItemResult, failedItem.Id, MessageType.OneDrive, new SharePointExporterException($"The library was not found for List with Id {listGuid}"));
                    }
                    continue;
                }
                
                // Process items in this list
                _driveId = GetDriveId(sourceList.Id.ToString());
                
                foreach (var failedItem in listGrouping.Items)
                {
                    var itemResult = ItemExporterBase.GetItemResultExport(_configuration, failedItem.Id, _user.ImportName, MessageType.OneDrive);
                    itemResult.FailedItem = failedItem;
                    // A failure of one item is saved and counted without stopping the other items
                    // of the list.
                    try
                    {
                        ProcessFailedItem(failedItem, sourceList);
                    }
                    catch (Exception ex)
                    {
                        _statistics.DocumentExportFailure++;
                        ItemExporterBase.SaveItemError(itemResult, failedItem.Id, MessageType.OneDrive, ex);
                    }
                }

                // The folder pass runs before the file pass so folders are exported ahead of the
                // files placed in them.
                ProcessItems(keyValues, true);
                ProcessItems(keyValues, false);
            }

        }

        /// <summary>
        /// Loads the list as the current library and re-reads the failed item with its parent
        /// folders, by path when the on-premise check is true and by id otherwise. An item without
        /// document ids is only logged.
        /// </summary>
        private void ProcessFailedItem(FailedItemRetry failedItem, InternalSharePointList sourceList)
        {
            var failedDocumentItem = O365FailedItemHelper.GetFailedDocumentItem(_configuration.IsSharePointOnPremise(), failedItem.SourceIds);
            if (failedDocumentItem == null)
            {
                Logger.Warn("No document item ids in failed item {Id}", failedItem.Id);
                return;
            }

            // Create library and setup
            var isDefaultLibrary = DefaultOneDriveLibraryHelper.SetDefaultLibrary(sourceList, _configuration, _user);
            // Library state is rebuilt per failed item; the site and web ids used by
            // BuildDestinationFolderId are not set here.
            _listDetail = new SharePointDocumentLibrary
            {
                Id = sourceList.Id.ToString(),
                Name = sourceList.Title,
                IsDefault = isDefaultLibrary,
                RootFolderUniqueId = sourceList.RootFolderUniqueId,
                DriveId = _driveId,
                SiteId = _sharePointSiteId,
                Created = sourceList.Created,
            };
            _listServerRelativeUrl = sourceList.ServerRelativeUrl;

            var getItemArgs = new GetItemArgs(_listDetail.Id, _oneDriveServiceReader.Config.AuthenticateUrl)
            {
                Statistics = _statistics,
                UserId = _userId,
                ListServerRelativeUrl = _listServerRelativeUrl,
                GoogleFolder = GoogleFolder,
                LibraryTitle = _listDetail,
                UniqueId = failedDocumentItem.DocumentUniqueId,
                ListItemId = failedDocumentItem.DocumentListItemId
            };

            if (_configuration.IsSharePointOnPremise())
            {
                ProcessFailedItemFolderByPath(getItemArgs);
            }
            else
            {
                ProcessFailedItemFolderById(getItemArgs);
            }
        }

        /// <summary>
        /// Re-reads the item, then fetches parents by GUID until the parent is Constants.Root or
        /// already in the export cache; an empty or non-GUID, non-root parent id throws.
        /// </summary>
        private void ProcessFailedItemFolderById(GetItemArgs getItemArgs)
        {
            var sourceFailedItem = _oneDriveServiceReader.ProcessItem(getItemArgs);
            if (sourceFailedItem == null)
            {
                throw new SharePointExporterException("Item was deleted.");
            }

            while (true)
            {
                if (string.IsNullOrEmpty(sourceFailedItem.ParentId))
                {
                    throw new SharePointMigrationException("Item parent folder not set");
                }

                if (!Guid.TryParse(sourceFailedItem.ParentId, out var parentGuid))
                {
                    if (Constants.Root.Equals(sourceFailedItem.ParentId))
                    {
                        break;
                    }

                    throw new SharePointExporterException("Failed to get parent of item");
                }

                var existingParentItem = InternalSharePointItemExportHelper.GetByItemByUniqueId(_configuration, _userId, parentGuid.ToString());
                if (existingParentItem != null) 
                {
                    Logger.Trace("Parent {1} will be retrieved from {0}", nameof(_monitor), parentGuid);
                    break;
                }

                // The same argument object is reused, its unique id moved to the parent for the
                // next read.
                getItemArgs.UniqueId = parentGuid;
                sourceFailedItem = _oneDriveServiceReader.ProcessItem(getItemArgs);
            }
        }

        /// <summary>
        /// Re-reads the item, then fetches parents by folder path until the path has at most one
        /// segment or is already in the export cache; e.g. "Documents/A/B" fetches B, then A, then
        /// stops at "Documents".
        /// </summary>
        private void ProcessFailedItemFolderByPath(GetItemArgs getItemArgs)
        {
            var sourceFailedItem = _oneDriveServiceReader.ProcessItem(getItemArgs);
            if (sourceFailedItem == null)
            {
                throw new SharePointExporterException("Item was deleted.");
            }

            while (true)
            {
                getItemArgs.ServerRelativeFolderUrl = SharePointPathHelper.GetParentPath(sourceFailedItem?.ServerRelativeUrl);
                var splitPath = getItemArgs.ServerRelativeFolderUrl.Split(["/"], StringSplitOptions.RemoveEmptyEntries);
                if (splitPath.Length <= 1)
                {
                    break;
                }

                var existingParentItem = InternalSharePointItemExportHelper.GetByPath(_configuration, _userId, getItemArgs.ServerRelativeFolderUrl);
                if (existingParentItem != null) 
                {
                    Logger.Trace("Parent {1} will be retrieved from {0}", nameof(_monitor), getItemArgs.ServerRelativeFolderUrl);
                    break;
                }

                sourceFailedItem = _oneDriveServiceReader.ProcessItem(getItemArgs, true);
            }
        }

        /// <summary>
        /// Deduplicates ACL entries where the same user has multiple role assignments.
        /// Prefers the highest privilege role: Error-Free > Permission=Write > Permission=Read.
        /// Conflicting entries are recorded with HasRoleConflict=true for frontend notification.
        /// </summary>
        public static List<AclItem> DeduplicateConflictingAclItems(
            List<AclItem> aclItems,
            out bool hadConflictingRoles,
            out List<AclConflictInfo> conflicts)
        {
            // Keeps one ACL entry per user, compared ignoring case, choosing the role with the
            // lowest priority number; unknown roles get 99 and ties keep the earliest entry.
            // Returns null when no user appears twice, leaving conflicts empty and the flag false,
            // so callers keep their own list.
            hadConflictingRoles = false;
            conflicts = new List<AclConflictInfo>();

            // Priority: lower number = higher priority
            // Error-Free FullControl > Permission=Write > Permission=Read
            var rolePriority = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
            {
                { "Error-Free FullControl", 0 },
                { "Error-Free Contribute", 1 },
                { "Permission=Write", 2 },
                { "Write", 2 },
                { "Permission=Read", 3 },
                { "Read", 3 }
            };

            // Sharing-link entries are split off and never deduplicated; they are appended after
            // all other entries.
            var nonSharingLinkEntries = aclItems.Where(a => !a.IsSharingLinkPermission).ToList();
            var sharingLinkEntries = aclItems.Where(a => a.IsSharingLinkPermission).ToList();

            // Check if there are duplicate user entries
            var duplicateUsers = nonSharingLinkEntries
                .Where(a => !string.IsNullOrEmpty(a.User))
                .GroupBy(a => a.User.ToLowerInvariant())
                .Where(g => g.Count() > 1)
                .ToList();

            // Only users with two or more non-sharing-link entries trigger deduplication.
            if (!duplicateUsers.Any())
            {
                // No duplicates, return as-is
                return null;
            }

            // Entries keep their first-occurrence order: entries without a user and each user's
            // chosen entry appear where that user first appeared.
            var deduplicated = new List<AclItem>();
            var processedUsers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var entry in nonSharingLinkEntries)
            {
                if (string.IsNullOrEmpty(entry.User))
                {
                    // Role/Group entries (no user) are always kept as-is
                    deduplicated.Add(entry);
                    continue;
                }

                var userId = entry.User.ToLowerInvariant();
                if (processedUsers.Contains(userId))
                {
                    continue; // Already handled this user
                }

                // All entries of the user are gathered with the same case-insensitive match as the
                // grouping above.
                var userEntries = nonSharingLinkEntries
                    .Where(a => !string.IsNullOrEmpty(a.User) &&
                                a.User.Equals(entry.User, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                if (userEntries.Count == 1)
                {
                    // Only one entry for this user, keep it
                    deduplicated.Add(entry);
                    processedUsers.Add(userId);
                    continue;
                }

                // Multiple entries for the same user - resolve by priority
                var distinctRoles = userEntries.Select(a => a.Role).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

                // E.g. Read (3) and Permission=Write (2) for the same user keep the
                // Permission=Write entry.
                var highestPriorityEntry = userEntries
                    .OrderBy(a => rolePriority.TryGetValue(a.Role, out int val) ? val : 99)
                    .First();

                // Two identical roles for a user still produce a conflict record, but with
                // HasRoleConflict false; only differing roles set the output flag.
                var hasConflict = distinctRoles.Count > 1;
                if (hasConflict)
                {
                    hadConflictingRoles = true;
                }

                conflicts.Add(new AclConflictInfo
                {
                    User = entry.User,
                    DistinctRoles = distinctRoles,
                    SelectedRole = highestPriorityEntry.Role,
                    AllRoles = userEntries.Select(a => a.Role).ToList(),
                    HasRoleConflict = hasConflict
                });

                deduplicated.Add(highestPriorityEntry);
                processedUsers.Add(userId);
            }

            // Add all sharing link entries (no deduplication needed)
            deduplicated.AddRange(sharingLinkEntries);

            return deduplicated;
        }

        /// <summary>
        /// Key of a version in results and history: "{versionId}_{userId}".
        /// </summary>
        private string GetVersionMigratedKeyById(FileVersionExport fileVersion)
        {
            return fileVersion.Id + "_" + _userId;
        }

        /// <summary>
        /// Holds what one Process run needs: the libraries to visit, the callback run for each, and
        /// whether the run is full or failed-items-only.
        /// </summary>
        private sealed class LibraryBatch
        {
            private List<InternalSharePointList> _libraries;
            private Action<InternalSharePointList> _onLibrary;
            private bool _isFullRun;

            public List<InternalSharePointList> GetLibraries()
            {
                return _libraries;
            }

            public void SetLibraries(List<InternalSharePointList> libraries)
            {
                _libraries = libraries;
            }

            public Action<InternalSharePointList> GetOnLibrary()
            {
                return _onLibrary;
            }

            public void SetOnLibrary(Action<InternalSharePointList> onLibrary)
            {
                _onLibrary = onLibrary;
            }

            public bool IsFullRun()
            {
                return _isFullRun;
            }

            public void SetFullRun(bool isFullRun)
            {
                _isFullRun = isFullRun;
            }
        }

        /// <summary>
        /// Describes how one user's duplicate ACL entries were resolved: the distinct roles, every
        /// role seen, the role kept, and whether the roles differed.
        /// </summary>
        public sealed class AclConflictInfo
        {
            public string User
            {
                get;
                set;
            }

            public List<string> DistinctRoles
            {
                get;
                set;
            }

            public string SelectedRole
            {
                get;
                set;
            }

            public List<string> AllRoles
            {
                get;
                set;
            }

            public bool HasRoleConflict
            {
                get;
                set;
            }
        }
    }
}
