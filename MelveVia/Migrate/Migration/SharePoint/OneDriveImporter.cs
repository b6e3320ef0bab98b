/*
 * Imports stored document records for one user into a SharePoint-style destination through the
 * online service. ProcessDocuments gets record ids, either passed in or queried from the database,
 * and loads them into one of two maps. It prepares the target library once per library id. It then
 * either maps and imports all folders in one call, or uploads files on background tasks capped at
 * the configured thread count. ProcessBatch replays stored id lists through ProcessDocuments as
 * managed batches and closes each batch afterwards, while ProcessDocumentId and
 * ProcessChannelMessages import records of one type sequentially and collect the upload results.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.Models;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Task = System.Threading.Tasks.Task;

namespace MelveVia.Migrate.Migration.SharePoint
{
    public class OneDriveImporter : DriveBase, IOneDriveImporter
    {
        /// <summary>
        /// Folder records keyed by original location, filled only in folders-only runs and cleared
        /// once FolderMap has consumed them; the first record loaded for a location wins.
        /// </summary>
        private readonly Dictionary<string, InternalDocument> _documentFolders = [];
        private readonly ISharePointOnlineService _onlineService;
        /// <summary>
        /// File records keyed by original location; concurrent because each upload task removes its
        /// own entry when it finishes, so the map drains as the run proceeds.
        /// </summary>
        private readonly ConcurrentDictionary<string, InternalDocument> _docs = new();
        private readonly IDbAccess _dbAccess;
        /// <summary>
        /// Batch id to the list of record ids in that batch, read by ProcessBatch.
        /// </summary>
        private readonly SqliteBackedDictionary<List<string>> _batches;
        
        /// <summary>
        /// Id of the library last initialised by SetAndCheckSiteLoad; compared case-insensitively
        /// so consecutive calls for the same library skip initialisation and metadata.
        /// </summary>
        private string _updateSiteLoadSource = string.Empty;

        public OneDriveImporter(Configuration configuration, UserConfiguration user, ISharePointOnlineService service, IDbAccessCreator? dbAccessCreator = null) : base(configuration, user)
        {
            _onlineService = service ?? throw new ArgumentNullException(nameof(service));
            // Without an injected creator the shared factory builds the record store; the injected
            // path passes two extra flags to the creator.
            _dbAccess = dbAccessCreator == null
                    ? MelveVia.Migrate.Migration.Core.DbAccessFactory.Create(_configuration, typeof(InternalDocument), _user.ImportName)
                    : dbAccessCreator.Create(_configuration, typeof(InternalDocument), _user.ImportName, true, false);
            // The batch store is built with the same optional creator as the record store.
            _batches = new(_configuration, _user.ImportName, "Batches", true, dbAccessCreator) { CacheSize = 0 };
        }

        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("OneDriveImporter");

        /// <summary>
        /// With null ids, all of the user's records with the matching folder flag are read from the
        /// database; an empty result returns without touching the service. When a callback is
        /// given, errors go to it instead of the caller: a FailMigrationException is passed on
        /// unchanged, anything else is wrapped in a SharePointMigrationException.
        /// </summary>
        public void ProcessDocuments(IUserStatistics statistics, List<string>? ids, Action<Exception> threadExceptionCallback, DisposableStreamGetter streamGetterGetter, bool foldersOnly, GetRefreshedSourceFileHash refreshFileHash, bool isManagedBatch = false)
        {
            // Number of upload tasks in flight; incremented on this thread before each task starts
            // and decremented in the task's finally, and read by both the throttle loop and the
            // final wait.
            var startedThreadCount = 0;
            try
            {
                logger.Debug("Loading {count} document records", ids?.Count ?? 0);
                ids = LoadDocumentIds(ids, foldersOnly);
                if (!(ids?.Count > 0))
                {
                    return;
                }
                LoadInternalDocuments(ids, foldersOnly);
                // The library comes from a loaded record, so this must run after
                // LoadInternalDocuments; a null library skips initialisation.
                SetAndCheckSiteLoad(GetDocumentLibrary(foldersOnly));

                // Set by a failing upload task, with a later failure replacing an earlier one;
                // once set the loop starts no more tasks, and after running tasks finish it is
                // rethrown into the outer catch.
                Exception? fileThreadException = null;
                if (foldersOnly)
                {
                    try
                    {
                        // Folders go to the service in one call; a failure here is reported
                        // through the callback and the run ends without throwing.
                        FolderMap(_documentFolders);
                        _documentFolders.Clear();
                    }
                    catch (Exception ex)
                    {
                        threadExceptionCallback.Invoke(ex);
                    }
                }
                else
                {
                    // Ensure that sub folders are loaded before their child
                    foreach (var key in _docs.Keys.OrderBy(x => x, StringComparer.Ordinal))
                    {
                        // Ordinal order puts a key before every longer key that starts with it,
                        // but the tasks still run concurrently, so this fixes only the order in
                        // which they start. A stop signal throws into the outer catch, which waits
                        // for the started tasks.
                        if (Controller.Stop) throw new SharePointMigrationException("Stop signal received");
                        if (fileThreadException != null) break;
                        MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, logger, key);

                        logger.Trace("StartThread: startedThreadCount: {count} Configuration.DocumentsThreadCount {DocumentsThreadCount}", startedThreadCount, _configuration.DocumentsThreadCount);
                        // Throttle: with DocumentsThreadCount 4 and four tasks running, this loop
                        // sleeps in 100 ms steps until one task's finally brings the count down to
                        // 3.
                        while (startedThreadCount >= _configuration.DocumentsThreadCount)
                        {
                            Thread.CurrentThread.Join(100);
                        }

                        // Counted before StartNew so the throttle and the final wait see the task
                        // even before it has been scheduled.
                        Interlocked.Increment(ref startedThreadCount);
                        logger.Trace("Started: startedThreadCount: {startedThreadCount}", startedThreadCount);

                        Task.Factory.StartNew(() =>
                        {
                            // The foreach variable is per iteration, so each task reads its own entry from
                            // _docs.
                            var document = _docs[key];
                            using (ScopeContext.PushProperty("DocumentLocation", document.OriginalLocation))
                            {
                                try
                                {
                                    // Every listed location type is uploaded the same way; any
                                    // other type throws, and the catch records that as the run's
                                    // failure.
                                    switch (document.StreamType)
                                    {
                                        case DocumentLocationType.OneDrive:
                                        case DocumentLocationType.Document:
                                        case DocumentLocationType.SiteAssetsDocument:
                                        case DocumentLocationType.GroupDocument:
                                        case DocumentLocationType.SiteDocument:
                                        case DocumentLocationType.MySiteDocument:
                                        case DocumentLocationType.CommunicationSiteDocument:
                                        case DocumentLocationType.TeamDocument:
                                        case DocumentLocationType.GroupPages:
                                        case DocumentLocationType.SiteAssetsPageDocument:
                                        case DocumentLocationType.SiteSharedPages:
                                            if (streamGetterGetter == null)
                                            {
                                                throw new SharePointMigrationException("Missing stream getter for document type");
                                            }
                                            ProcessStreamDocument(document, statistics, streamGetterGetter, refreshFileHash, isManagedBatch);
                                            break;
                                        default:
                                            throw new ArgumentOutOfRangeException(document.StreamType.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    fileThreadException = ex;
                                }
                                finally
                                {
                                    // Removing the entry and flushing frees each record as soon as
                                    // it is uploaded; the decrement comes last, so the waiting
                                    // loops only see the task as done after cleanup.
                                    _docs.TryRemove(key, out InternalDocument _);
                                    document = null;
                                    // This will immediately do cleanups
                                    MemoryUtils.FlushMemory(true, logger);
                                    Interlocked.Decrement(ref startedThreadCount);
                                    logger.Trace("Finished: startedThreadCount: {startedThreadCount}", startedThreadCount);
                                }
                            }
                        });
                    }

                    logger.Trace("Waiting for threads to finish: startedThreadCount: {startedThreadCount}", startedThreadCount);
                    // Every started task finishes before any failure is rethrown, so none is still
                    // using _docs or the service when the method leaves.
                    while (startedThreadCount > 0)
                    {
                        Thread.CurrentThread.Join(100);
                    }

                    if (fileThreadException != null)
                    {
                        throw fileThreadException;
                    }
                }
            }
            catch (Exception ex)
            {
                // Tasks already started still finish before the failure is reported.
                while (startedThreadCount > 0)
                {
                    Thread.CurrentThread.Join(100);
                }
                // Failures from loading, the stop signal and rethrown task failures all end up
                // here.
                logger.Error(ex, "ProcessDocuments Failed {message}", ex.Message);
                // A FailMigrationException reaches the callback as is, so its type survives; other
                // errors are wrapped, and rethrown only when no callback was supplied.
                if (ex is FailMigrationException failMigration)
                {
                    threadExceptionCallback.Invoke(failMigration);
                    return;
                }

                if (threadExceptionCallback != null)
                {
                    threadExceptionCallback.Invoke(new SharePointMigrationException($"ProcessDocuments Failed: {ex.Message}", ex));
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Uploads one document whose content is read through the stream getter; in a managed
        /// batch the online service adds it to the open batch, which ProcessBatch closes.
        /// </summary>
        private void ProcessStreamDocument(InternalDocument document, IUserStatistics statistics, DisposableStreamGetter streamGetterGetter, GetRefreshedSourceFileHash refreshFileHash, bool isManagedBatch)
        {
            logger.Trace("Importing {0} for {1}", document.Id, statistics?.UserExportName);
            _onlineService.ImportFile(document, new List<UploadedDocument>(), streamGetterGetter, refreshFileHash, isManagedBatch);
        }

        private SharePointDocumentLibrary? GetDocumentLibrary(bool foldersOnly)
        {
            if (!foldersOnly)
            {
                // Takes the library of whichever record enumeration yields first; an empty map, or
                // a null or empty title list, gives null.
                return _docs?.FirstOrDefault().Value?.SharePointDocumentLibraryTitle?.FirstOrDefault();
            }
            return _documentFolders?.FirstOrDefault().Value?.SharePointDocumentLibraryTitle?.FirstOrDefault();
        }

        /// <summary>
        /// Ids with no stored record are logged and skipped; for any platform other than
        /// SharePoint, a missing file name falls back to the title.
        /// </summary>
        private void LoadInternalDocuments(List<string> ids, bool foldersOnly)
        {
            foreach (var id in ids)
            {
                var document = new InternalDocument(_configuration, _user.ImportName);
                if (!document.Load(id))
                {
                    logger.Debug("Item not found: {id}", id);
                    continue;
                }

                if (_configuration.MigrationPlatform != MigrationPlatformExport.Sharepoint && string.IsNullOrEmpty(document.FileName))
                {
                    document.FileName = document.Title;
                }

                if (foldersOnly)
                {
                    // A duplicate location keeps the first record loaded.
                    if (_documentFolders.ContainsKey(document.OriginalLocation))
                    {
                        continue;
                    }
                    _documentFolders.Add(document.OriginalLocation, document);
                }
                else
                {
                    // TryAdd also keeps the first record for a location and drops later ones.
                    _docs.TryAdd(document.OriginalLocation, document);
                }

                // The record is deleted from the store only after it was added to a map, so it is
                // still imported in this run.
                if (document.IsDestinationFolderPath || document.IsTopLevelFolder)
                {
                    // we only imported the destination folder path in the library so delete it and avoid clashes
                    document.Delete(document.Id);
                }
            }
        }

        /// <summary>
        /// A caller-supplied list, even an empty one, is returned unchanged; only null triggers a
        /// query filtered by user name and folder flag.
        /// </summary>
        private List<string>? LoadDocumentIds(List<string>? ids, bool foldersOnly)
        {
            if (ids != null)
            {
                return ids;
            }
            var docs = MelveVia.Migrate.Migration.Core.DbAccessFactory.Create(_configuration, typeof(InternalDocument), _user.ImportName);
            var filterCommaDelimitedStringParams = new Dictionary<string, object> { { "username", _user.ImportName }, { "isfolder", foldersOnly } };
            ids = docs.GetEntries(filterCommaDelimitedStringParams, false).Select(x => x.Id).ToList();
            return ids;
        }

        private void SetAndCheckSiteLoad(SharePointDocumentLibrary? library)
        {
            // Because && binds tighter than ||, this returns when there is no library, or when the
            // target is not SharePoint on-premise and the platform is not SharePoint.
            if (library == null || !_configuration.IsSharePointOnPremise(true) && _configuration.MigrationPlatform != MigrationPlatformExport.Sharepoint)
            {
                return;
            }
            if (_updateSiteLoadSource.Equals(library.Id, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            // The id is recorded before UpdateMetadata runs, so if metadata fails, a later call
            // for the same library still skips initialisation.
            _onlineService.InitialiseLibrary(library, false);
            _updateSiteLoadSource = library.Id;
            UpdateMetadata(library.Id);
        }

        private void UpdateMetadata(string siteId)
        {
            if (string.IsNullOrEmpty(siteId))
            {
                logger.Trace("No Site Id, will not update Metadata");
                return;
            }

            // Returns when SharePoint document metadata is enabled for a non-SharePoint platform;
            // otherwise each custom field stored for the list id is sent to the service.
            if (_configuration.SharePointDocumentMetadata && _configuration.MigrationPlatform != MigrationPlatformExport.Sharepoint)
            {
                return;
            }

            var internalListMetadata = new InternalSharePointListMetadata(_configuration, _user.ImportName);
            if (!internalListMetadata.Load(siteId) || internalListMetadata.CustomFields == null)
            {
                logger.Trace("No metadata found list {siteId}", siteId);
                return;
            }

            foreach (var metadataObject in internalListMetadata.CustomFields)
            {
                _onlineService.ProcessSiteMetadata(metadataObject, siteId);
            }
        }

        /// <summary>
        /// For file-share, OneDrive, group and Dropbox sources the map first goes through a
        /// resolver for items with several parents, and the resolved map replaces the argument. The
        /// service then receives the map before it is asked to import the folders.
        /// </summary>
        private void FolderMap(Dictionary<string, InternalDocument> folders)
        {
            if (_configuration.MigrationPlatform.Equals(MigrationPlatformExport.Files) ||
                _configuration.MigrationPlatform.Equals(MigrationPlatformExport.OneDrive) ||
                _configuration.MigrationPlatform.Equals(MigrationPlatformExport.O365Group) ||
                _configuration.MigrationPlatform.Equals(MigrationPlatformExport.Dropbox) ||
                _configuration.MigrationPlatform.Equals(MigrationPlatformExport.DropboxPersonal))
            {
                folders = new SharePointMultipleParentDuplicateItemResolver(folders, _configuration, _onlineService.DocumentListUniqueId, _user.ImportName).ProcessToDictionary();
            }
            _onlineService.FolderMap(folders);
            _onlineService.ImportFolders();
        }

        public void PostImport()
        {
            _onlineService?.PostImport();
        }

        public void CompleteUserImport()
        {
            _onlineService?.CompleteUserImport();
        }

        /// <summary>
        /// Imports each stored record of the given type one at a time, with the given recipients as
        /// its ACL. A record that fails to load or import adds one UploadedDocument marked
        /// HasException, beside whatever the service appends to the list. A stop signal is thrown
        /// out of the loop, because the check sits outside the try.
        /// </summary>
        public List<UploadedDocument> ProcessDocumentId(IUserStatistics statistics, string source, List<AclItem>? recipients)
        {
            var entriesDocument = _dbAccess.GetEntries(new Dictionary<string, object>
            {
                {"username", _user.ImportName },
                {"type", source }
            }, false);

            var returnValue = new List<UploadedDocument>();
            for (var i = 0; i < entriesDocument.Length; i++)
            {
                if (Controller.Stop) throw new SharePointMigrationException("Stop signal received");
                var document = new InternalDocument(_configuration, _user.ImportName);

                try
                {
                    if (document.Load(entriesDocument[i].Id))
                    {
                        document.AclList = recipients;
                        _onlineService.ImportFile(document, returnValue);
                    }
                    else
                    {
                        throw new SharePointMigrationException($"Document not found: {entriesDocument[i].Id}");
                    }
                }
                catch (Exception)
                {
#pragma warning disable IDE0017, S3218 // Simplify object initialization // shadowing property
                    var result = new UploadedDocument();
#pragma warning restore IDE0017, S3218 // Simplify object initialization
                    result.HasException = true;
                    returnValue.Add(result);
                }
                finally
                {
                    document = null;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Like ProcessDocumentId but without recipients: records that fail to load are skipped,
        /// and import errors propagate to the caller.
        /// </summary>
        public List<UploadedDocument> ProcessChannelMessages(IUserStatistics statistics, string source)
        {
            var entriesChannelObject = _dbAccess.GetEntries(new Dictionary<string, object>
            {
                {"username", _user.ImportName },
                {"type", source }
            }, false);

            var returnValue = new List<UploadedDocument>();
            for (var i = 0; i < entriesChannelObject.Length; i++)
            {
                if (Controller.Stop) throw new SharePointMigrationException("Stop signal received");
                var document = new InternalDocument(_configuration, _user.ImportName);
                try
                {
                    if (document.Load(entriesChannelObject[i].Id))
                    {
                        _onlineService.ImportFile(document, returnValue);
                    }
                }
                finally
                {
                    document = null;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Each batch id must exist in the batch store, or the whole call throws. Its ids run
        /// through ProcessDocuments as a managed file batch, and the service's batch is closed
        /// after each one, so two batches never share an open batch.
        /// </summary>
        public void ProcessBatch(IUserStatistics statistics, List<string>? batchIds, Action<Exception> threadExceptionCallback, DisposableStreamGetter? streamGetterGetter, bool foldersOnly, GetRefreshedSourceFileHash refreshFileHash)
        {
            // Users/Groups reporting uses this importer for folders
            if (!PlatformHelper.ShouldMigrateVersionsBatch(_configuration, foldersOnly))
            {
                logger.Trace("ProcessBatch: Not a file, should not be using batches {objectType}", "Versions");
                return;
            }

            // A null or empty list does nothing.
            if (batchIds == null || !batchIds.Any())
            {
                return;
            }

            foreach (var batchId in batchIds)
            {
                if (!_batches.ContainsKey(batchId))
                {
                    throw new Exception($"Missing batch {batchId}");
                }
                var batchFileIds = _batches[batchId];
                ProcessDocuments(statistics, batchFileIds, threadExceptionCallback, streamGetterGetter, false, refreshFileHash, true);
                _onlineService.CloseBatch();
            }
        }
    }
}
