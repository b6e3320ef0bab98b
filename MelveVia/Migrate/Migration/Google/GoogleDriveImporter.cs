/*
 * Imports one user's or one shared drive's Drive documents into a destination Google Drive
 * account, running folders, other files and shortcuts as parallel work items. The constructor
 * fixes the acting address and the retry policies, and ApplyStatistics must run next: it
 * initialises once, creates or resolves the shared drive and builds the GoogleDriveFileImporter
 * used for content. ImportDocumentBatches then loads documents from the migration database, orders
 * them into three priority lists and throttles dispatch through a ThreadCountMonitor, rotating
 * administrative accounts on shared drives. The private helpers cover existing-item repair,
 * copying with partial-copy cleanup, shortcut and comment insertion and permission pruning. They
 * share the shared drive root id, the cached collection folder id and lock-guarded permission
 * maps, and Complete strips recorded administrative organizers from the shared drive when its
 * setting is on.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive;
using MelveVia.Migrate.Migration.Core.Interfaces;
using Google;
using Google.Apis;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Requests;
using Google.GData.Client;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using File = Google.Apis.Drive.v2.Data.File;
using Permission = Google.Apis.Drive.v2.Data.Permission;

namespace MelveVia.Migrate.Migration.Google
{
    internal sealed partial class GoogleDriveImporter : UserImporterBase, IMigrationSession
    {
        private static readonly Logger _logger = LogManager.GetLogger("GoogleDriveImporter");
        /// <summary>
        /// Static, so one lock object serves every importer instance in the process. It guards the
        /// check-and-create sequence in EnsureCollectionNameFolder.
        /// </summary>
        private static readonly object _idLock = new object();
        /// <summary>
        /// Queue of accounts that shared drive work items run as. The dispatch loop rotates it
        /// round-robin, and its count multiplies the non-folder thread allowance in
        /// GetThreadAllowance.
        /// </summary>
        private readonly Queue<string> _administrativeUserEmails = new Queue<string>();
        /// <summary>
        /// Null until ApplyStatistics builds it. GetImportLog hands it out, and
        /// ReprocessRefreshedStream sends refreshed content through it.
        /// </summary>
        private GoogleDriveFileImporter _fileImporter;
        /// <summary>
        /// Set by ApplyStatistics so that repeated calls return early unless initialisation is
        /// forced.
        /// </summary>
        private bool _initialised;
        /// <summary>
        /// Created in the constructor and owned by this instance. Dispose(true) releases it.
        /// </summary>
        private readonly SqliteBackedDictionary<string> _itemsWithoutDefaultVersionAcl;
        /// <summary>
        /// Null until EnsureCollectionNameFolder finds or creates the named collection folder.
        /// After that the id is reused, and it is only written under _idLock.
        /// </summary>
        private string _rootDocumentsCollectionFolderId;
        /// <summary>
        /// Complete compares each organizer's email address against this set, so its entries are
        /// email addresses that mark organizers as administrative.
        /// </summary>
        private HashSet<string> _administrativeOrganizerPermissionIds = new HashSet<string>();
        /// <summary>
        /// Folder id to owner email. GetFolderOwnerService reads it first and falls back to the
        /// caller's address when a folder has no entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _folderOwnerEmails = new ConcurrentDictionary<string, string>();
        private readonly HashSet<string> _postCopyPermissionsCreated = new HashSet<string>();
        /// <summary>
        /// Target ids of shortcuts that AddShortcutToParent created successfully in this session.
        /// </summary>
        private readonly HashSet<string> _addedShortcutTargetIds = new HashSet<string>();
        private readonly Dictionary<string, InternalDocument> _sharedDriveMembersCache = new Dictionary<string, InternalDocument>();
        /// <summary>
        /// Assigned in ApplyStatistics and used there to serialise creation of a shared drive.
        /// </summary>
        private IGlobalLockManager _lockManager;
        /// <summary>
        /// Retries with the configured GMailRetryCount. ApplyStatistics uses it to repeat
        /// WaitForSharedDriveProvisioning until the new shared drive answers.
        /// </summary>
        private readonly IRetryExecuter _retryExecuter;
        /// <summary>
        /// True only when the process-wide migration mode flag is set and this importer targets a
        /// shared drive. ValidateSharedDriveMember then accepts any well-formed address.
        /// </summary>
        private readonly bool _maasMigration;
        private bool _disposed;
        /// <summary>
        /// Retry policy with a count of 3 for the DiscoSharePoint platform and 1 for every other
        /// platform.
        /// </summary>
        private IRetryExecuter _driveRetryExecuter;

        /// <summary>
        /// Works out _googleDriveUserAddress, the account that work runs as. A shared drive uses
        /// the admin name. A Drive user is looked up and must exist. Any other object type gets the
        /// configured domain appended to its import name, so an import name of 'sales' becomes
        /// 'sales@' followed by GMailDomain.
        /// </summary>
        public GoogleDriveImporter(
            Configuration configuration,
            UserConfiguration user,
            GoogleAdminService service,
            GoogleDriveAclReader googleDriveAclReader,
            bool teamDrive = false)
            : base(configuration, user, false)
        {
            _googleDriveAclReader = googleDriveAclReader;
            _service = service;
            _gSuiteUserResolver = new GoogleUserDriveChecker(configuration, false);
            _userId = user.ImportName;
            _teamDrive = teamDrive;

            _serviceFactory = new GoogleServiceFactory(_configuration);
            // Non-short-circuit '&' on two bools gives the same result as '&&'. Both operands are
            // plain values, so the order of evaluation has no effect.
            _maasMigration = MigrationModeResolver.IsMaasMigrationMode & teamDrive;
            var retryCount = _configuration.MigrationPlatform == MigrationPlatformExport.DiscoSharePoint
                ? 3
                : 1;
            _driveRetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount, 5000, 10000));
            // Built before the user address is resolved. If the Drive lookup below throws, the
            // constructor fails after this object has already been created.
            _itemsWithoutDefaultVersionAcl = new SqliteBackedDictionary<string>(configuration, false);
            if (teamDrive)
            {
                _googleDriveUserAddress = _configuration.GMailAdminName;
            }
            else if (user.ObjectType.Equals(UserType.Drive))
            {
                // A null result means the import name is unknown to the admin service, and the
                // else branch below turns that into a GoogleImporterException.
                var validUserAddress = service.GetUserEmail(user.ImportName);
                if (validUserAddress != null)
                {
                    // The lookup may return only a local part. When the value is not a full email
                    // address, the configured domain is appended to it.
                    if (!StringUtil.IsValidEmail(validUserAddress))
                    {
                        _googleDriveUserAddress = $"{validUserAddress}@{_configuration.GMailDomain}";
                    }
                    else
                    {
                        _googleDriveUserAddress = validUserAddress;
                    }

                    _logger.Debug("Resolved case-sensitive email for import user to: {UserEmail}", _googleDriveUserAddress);
                }
                else
                {
                    throw new GoogleImporterException($"User {user.ImportName} does not exist");
                }
            }
            else
            {
                _googleDriveUserAddress = $"{user.ImportName}@{_configuration.GMailDomain}";
            }

            // Built last, so it exists only when address resolution succeeded.
            _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(_configuration.GMailRetryCount, 5000, 10000));
        }

        /// <summary>
        /// Returns null until ApplyStatistics has run.
        /// </summary>
        public GoogleDriveFileImporter GetImportLog()
        {
            return _fileImporter;
        }

        /// <summary>
        /// One-time set-up that must happen before documents are imported. It runs the database
        /// migration and loads destination users, then builds the acting Drive service and the lock
        /// manager. A shared drive that is still unresolved is created or found under a global lock
        /// and waited on until it is usable. Last, it builds the file importer with the final root
        /// id. dbOnly is only passed on to GetOrCreateSharedDrive.
        /// </summary>
        public void ApplyStatistics(
            IUserStatistics statistics,
            bool forceInitialisation = false,
            bool? dbOnly = null)
        {
            // A second call without forceInitialisation keeps the earlier state and statistics
            // object.
            if (_initialised && !forceInitialisation)
            {
                return;
            }

            // Set before any work is done. If a later step throws, calls without
            // forceInitialisation still return at once.
            _initialised = true;

            MigrationJobStatistics = statistics;

            DatabaseMigration();
            LoadDestinationUsers();

            // This service is the one WaitForSharedDriveProvisioning and other helpers use as
            // _googleDriveServicePatch, so it has to exist before the shared drive block.
            _googleDriveServicePatch = _serviceFactory.Drive(_googleDriveUserAddress, false);
            _serviceFactory.Drive(_configuration.GMailAdminName, false);

            _lockManager = GetLockManager();

            // The literal "root" here means the shared drive id is not resolved yet. The block
            // runs at most once per successful initialisation, because the id is replaced inside
            // it.
            if (_teamDrive && "root".Equals(_sharedDriveRootId))
            {
                // The lock is keyed on a document whose OriginalLocation is the shared drive's
                // import name, so two importers for the same name cannot create it at the same
                // time.
                var rootFolderDocument = new InternalDocument(_configuration, _user.ImportName, null);
                rootFolderDocument.OriginalLocation = _user.ImportName;
                using (_lockManager.AquireLock(rootFolderDocument, _configuration.GMailAdminName, _configuration.MigrationPlatform, null, false))
                {
                    _sharedDriveRootId = GetOrCreateSharedDrive(_user.ImportName, dbOnly).Id;
                    // WaitForSharedDriveProvisioning throws until the permission list can be read,
                    // so the retry executer keeps calling it, up to GMailRetryCount attempts.
                    _retryExecuter.Execute(WaitForSharedDriveProvisioning, "WaitForDriveProvisioning");
                    ApplySharedDriveSettings();
                }
            }

            // Built after the shared drive block so that it receives the resolved root id instead
            // of "root".
            _fileImporter = new GoogleDriveFileImporter(
                _configuration,
                _user,
                _service,
                _googleDriveUserAddress,
                _teamDrive,
                _sharedDriveRootId,
                _sourceHighestPermissionById,
                _unknownPermInheritedExistingRemoved);
            // Only has an effect when trace logging is on.
            PostInitialisation();
        }

        /// <summary>
        /// Standard dispose pattern: the flag makes repeated calls harmless. Owned objects are
        /// released only when called with disposing true, and the base class is always called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _itemsWithoutDefaultVersionAcl?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// With trace logging on, fetches the acting account's root folder through ExecuteWithRetry
        /// so that the request shows in the trace. Any failure is ignored, because nothing depends
        /// on the result.
        /// </summary>
        private void PostInitialisation()
        {
            if (_logger.IsTraceEnabled)
            {
                try
                {
                    var rootFolder = _serviceFactory
                        .Drive(_googleDriveUserAddress, false)
                        .Files
                        .Get("root");
                    rootFolder.SupportsAllDrives = _teamDrive;
                    rootFolder.ExecuteWithRetry(
                        _configuration,
                        null,
                        ReturnBehaviour.Default,
                        "root",
                        -1,
                        null,
                        ScopeMessageType.Unknown,
                        null,
                        "TraceUsersRoot");
                }
                catch
                {
                    // Trace only so just swallow this
                }
            }
        }

        /// <summary>
        /// A successful permission read on the shared drive root, with domain admin access, is
        /// taken as proof that the drive is provisioned. Any failure becomes a
        /// GoogleImporterException, so the caller's retry executer sees an error and tries again.
        /// </summary>
        private void WaitForSharedDriveProvisioning()
        {
            _logger.Debug("Trying to read permissions from Shared Drive {RootFolderId} in order to check if it's available.", _sharedDriveRootId);
            try
            {
                var listRequest = _googleDriveServicePatch.Permissions.List(_sharedDriveRootId);
                listRequest.UseDomainAdminAccess = true;
                listRequest.SupportsAllDrives = _teamDrive;
                // Runs without its own retry wrapper. Retrying is left entirely to the executer
                // that calls this method.
                var permissions = listRequest.Execute();
                if (permissions is not null)
                {
                    _logger.Debug("Permissions obtained for shared drive {RootFolderId}", _sharedDriveRootId);
                }
            }
            catch (Exception exception)
            {
                _logger.Debug(exception, "Unable to read permissions from Shared Drive {RootFolderId}", _sharedDriveRootId);
                throw new GoogleImporterException(exception.Message);
            }
        }

        /// <summary>
        /// crt and lrt are the current and the previous item's folder depths, and folder selects
        /// the depth-aware rule. With DocumentsThreadCount 4 and BackupExportThreadCount 6 the base
        /// is 6. A folder at depth 2 after depth 2 gets 6, and one at depth 3 after depth 2 gets 1.
        /// </summary>
        private int GetThreadAllowance(int crt, int lrt, bool folder)
        {
            // The larger of the two configured thread counts is the base allowance.
            var allowed = Math.Max(_configuration.DocumentsThreadCount, _configuration.BackupExportThreadCount);
            if (!folder)
            {
                if (!_teamDrive)
                {
                    return allowed;
                }

                // Non-folder shared drive work is allowed one quota of threads per administrative
                // account. With 4 threads and 3 accounts, up to 12 run at once. With an empty
                // account queue a single quota is allowed.
                return allowed * Math.Max(1, _administrativeUserEmails.Count);
            }

            if (crt > lrt)
            {
                // Depth rose, so the pool is narrowed to one until the shallower work completes.
                return 1; // We need to wait for all of the current to complete before moving up the chain
            }

            // Same or shallower depth keeps the full allowance, so moving from depth 3 back to
            // depth 1 does not throttle.
            return allowed;
        }

        /// <summary>
        /// Counts the non-empty '/'-separated segments of the first folder name. For example
        /// "A/B/C" gives 3 and "/A//B/" gives 2, while a null, empty or blank first entry gives 0.
        /// </summary>
        private static int GetFolderDepth(InternalDocument doc)
        {
            if (doc.FolderNames == null || (doc.FolderNames.Count == 0) || string.IsNullOrEmpty(doc.FolderNames[0]))
            {
                return 0;
            }

            return doc.FolderNames[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>
        /// Public entry point that passes its arguments straight to ImportDocumentBatches.
        /// </summary>
        public void ProcessFiles(
            List<string> ids,
            Action<Exception> exceptionHandler,
            DisposableStreamGetter fileStreamGetter,
            bool isFolder,
            GetRefreshedSourceFileHash getRefreshedSourceFileHash)
        {
            ImportDocumentBatches(ids, exceptionHandler, fileStreamGetter, isFolder, getRefreshedSourceFileHash);
        }

        /// <summary>
        /// Loads the listed documents, or all of the user's documents of this kind when ids is
        /// null, and drops duplicate source locations. It starts one background work item per
        /// document, folders first, other files next and shortcuts last, and waits for all of them.
        /// It then rethrows the first recorded worker exception, or hands it to exceptionHandler
        /// when one is given.
        /// </summary>
        internal void ImportDocumentBatches(
            List<string> ids,
            Action<Exception> exceptionHandler,
            DisposableStreamGetter fileStreamGetter,
            bool isFolder,
            GetRefreshedSourceFileHash getRefreshedSourceFileHash)
        {
            // One context is shared by every work item started in this call, including the error
            // slot and the thread counter.
            var context = new DocumentImportContext
            {
                Importer = this,
                StreamGetter = fileStreamGetter,
                RefreshSourceFileHash = getRefreshedSourceFileHash
            };

            try
            {
                // For a folder batch under the two fixed collection modes nothing runs at all, not
                // even the database load.
                if (isFolder)
                {
                    // These collection modes place every item under fixed collection folders, so
                    // source folders are never recreated.
                    if (_configuration.DocumentsCollectionType == DocumentCollectionType.CollectionIdPerFolder || _configuration.DocumentsCollectionType == DocumentCollectionType.SingleCollectionIdForAll)
                    {
                        return;
                    }
                }

                // Keyed by OriginalLocation, not by Id, because two database ids can point at the
                // same source item.
                var idMap = new Dictionary<string, InternalDocument>();

                // Opened once per call and kept on the context, so every work item uses this same
                // database handle.
                context.Database = DbAccessFactory.Create(_configuration, typeof(InternalDocument), _userId, true);
                // A null id list means "everything of this kind for the user" and is read from the
                // database.
                ids ??= context.Database.GetEntries(new Dictionary<string, object> { { "UserId", _userId }, { "IsFolder", isFolder } }, false).Select(e => e.Id).ToList();

                // The count is taken after a null list has been replaced by the database query.
                _logger.Debug("Loading {IdsCount} documents for migration", ids.Count);
                foreach (var doc in ids)
                {
                    if (string.IsNullOrEmpty(doc)) // Edge case - This should not occur but we are supporting it in log analysis, so to be constant we are covering it both sides
                    {
                        _logger.Warn("Skipping document entry with null or empty ID during loading");
                        continue;
                    }

                    // Each id is loaded into a fresh document object, so no document instance is
                    // shared between work items.
                    var document = new InternalDocument(_configuration, _userId, null);
                    document.Load(doc);

                    // Load can leave Id empty, for example when the entry no longer exists. Such
                    // documents are skipped instead of being dispatched.
                    if (string.IsNullOrEmpty(document.Id))
                    {
                        _logger.Warn("Skipping document with null or empty ID after loading. Title: {DocumentTitle}, OriginalLocation: {DocumentOriginalLocation}",
                            document.Title, document.OriginalLocation);
                        continue;
                    }

                    // The ACL list is sorted in place before any worker uses it.
                    document.AclList.Sort();

                    // Documents are keyed by source location, so a duplicate entry is skipped with
                    // a warning and the first one loaded wins.
                    if (!idMap.ContainsKey(document.OriginalLocation))
                    {
                        idMap.Add(document.OriginalLocation, document);
                    }
                    else
                    {
                        _logger.Warn("Already processed document from location: {DocumentOriginalLocation}", document.OriginalLocation);
                    }
                }

                // Cleared and replaced for each call, so errors and counts from an earlier batch
                // do not leak into this one.
                context.ThreadException = null;
                context.ThreadCountMonitor = new ThreadCountMonitor();
                // -1 marks that no depth has been seen yet.
                var lastRoutineThreads = -1;
                // Folder batches are ordered shallowest first so that parents exist before their
                // children.
                var ordered = isFolder
                    ? idMap.Values.OrderBy(GetFolderDepth).ToList()
                    : idMap.Values.ToList();

                // Lists ordered by priority: 1. Folders 2. Other documents 3. Shortcuts
                context.DocumentLists = new List<List<InternalDocument>>();
                // The folder list keeps the order of 'ordered', so in a folder batch it runs
                // shallowest first.
                context.DocumentLists.Add(ordered.Where(doc => doc.IsFolder).ToList());
                // For a workspace target, folders inside a mixed batch are ordered by their parent
                // chain within the batch, not by their path depth.
                if (!isFolder && _configuration.MigrationPlatform == MigrationPlatformExport.GoogleWorkspace)
                {
                    // Uses the context's depth, which walks ParentFolders within the folder list
                    // itself.
                    context.DocumentLists[0] = context.DocumentLists[0].OrderBy(context.GetFolderDepth).ToList();
                }

                // Regular files sit between folders and shortcuts, so their parent folders are
                // started before them.
                context.DocumentLists.Add(ordered.Where(doc => !doc.IsShortcut && !doc.IsFolder).ToList());
                // Shortcuts come last because InsertShortcutFile needs the migrated target to
                // exist and retries until it does.
                context.DocumentLists.Add(ordered.Where(doc => doc.IsShortcut).ToList());

                // The lists are dispatched in order, but there is no wait between them. Items from
                // a later list can start while earlier items are still running, and only the
                // thread allowance limits the overlap.
                foreach (var threadList in context.DocumentLists)
                {
                    foreach (var doc in threadList)
                    {
                        // A new work item is made for every document, and all of them point to the
                        // shared context.
                        var workItem = new DocumentWorkItem { Context = context };
                        // Checked before each dispatch. The throw goes to the catch below without
                        // reaching WaitForCompletion, so items that already started may still be
                        // running when the handler is called.
                        if (Controller.Stop)
                        {
                            throw new GoogleImporterException("Import stopped");
                        }

                        // Once any worker has recorded an exception, no further items from this
                        // list are started. The next list still begins its loop, but it breaks on
                        // its first item too.
                        if (workItem.Context.ThreadException != null)
                        {
                            break;
                        }

                        // Checked once per document before it claims a thread slot, with the
                        // document id passed along.
                        MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, doc.Id);
                        // The logged allowance is the base value. The depth-adjusted value passed
                        // to Wait below can be lower.
                        _logger.Debug("Waiting on thread availability, current count: {0}, allowed: {1}", context.ThreadCountMonitor.Count, Math.Max(_configuration.DocumentsThreadCount, _configuration.BackupExportThreadCount));
                        // The path-based depth is used for folder batches and for non-folder
                        // items.
                        var folderDepth = GetFolderDepth(doc);

                        if (!isFolder && doc.IsFolder && _configuration.MigrationPlatform == MigrationPlatformExport.GoogleWorkspace)
                        {
                            // Depth is taken from the parent chain inside this batch, so it
                            // matches the ordering applied to the folder list above.
                            folderDepth = GetChildFolderDepth(threadList, doc);
                        }

                        // Seeded from the first document so the first comparison of depths does
                        // not drop the allowance to one thread.
                        if (lastRoutineThreads == -1)
                        {
                            // Only happens for the first dispatched item, so that item is compared
                            // with its own depth and gets the full allowance.
                            lastRoutineThreads = folderDepth;
                        }

                        // Folders pass through the depth-aware allowance. When the depth rises
                        // above the previous item's depth, only one thread is allowed, so every
                        // item at the shallower depth finishes before a deeper child starts. For
                        // example, after depth-2 items, a depth-3 folder waits until the count
                        // drops below 1.
                        context.ThreadCountMonitor.Wait(GetThreadAllowance(folderDepth, lastRoutineThreads, isFolder || (doc.IsFolder && _configuration.MigrationPlatform == MigrationPlatformExport.GoogleWorkspace)));
                        // Increment returns the count after the increment, and that count becomes
                        // the item's ThreadIndex.
                        workItem.ThreadIndex = context.ThreadCountMonitor.Increment();
                        _logger.Trace("Thread available, proceeded. Current count (after increment): {ThreadCount}", workItem.ThreadIndex);
                        // Recorded after the wait, so the next item is compared with the depth of
                        // the item just started.
                        lastRoutineThreads = folderDepth;

                        // Personal drive work always runs as the import user. Shared drive work
                        // overrides this below when administrative accounts are queued.
                        workItem.UserEmail = _googleDriveUserAddress;

                        // On a shared drive, work is spread round-robin over the administrative
                        // accounts. Dequeue followed by Enqueue rotates the queue, and the queue
                        // is only touched from this loop.
                        if (_teamDrive && _administrativeUserEmails.Count > 0)
                        {
                            // With a queue of three accounts, X, Y and Z, the first item runs as X
                            // and the queue becomes Y, Z, X. The second runs as Y, and the fourth
                            // runs as X again.
                            workItem.UserEmail = _administrativeUserEmails.Dequeue();
                            _administrativeUserEmails.Enqueue(workItem.UserEmail);
                        }

                        // Assigned last, just before the task starts.
                        workItem.Document = doc;

                        // Fire and forget. Completion is tracked only through ThreadCountMonitor,
                        // which the work item is expected to decrement.
                        _ = Task.Factory.StartNew(workItem.Run);
                    }
                }

                // Logged once every list has been dispatched or left early by the break.
                _logger.Trace("Document threads all started, waiting on completion threads: {ThreadCounterCount}", context.ThreadCountMonitor.Count);
                // Waits for every started worker before surfacing the first recorded thread
                // exception.
                context.ThreadCountMonitor.WaitForCompletion();
                if (context.ThreadException != null)
                {
                    throw context.ThreadException;
                }
            }
            catch (Exception exception)
            {
                // Request exceptions also carry the raw response body, which is logged as a second
                // entry.
                if (exception is GDataRequestException requestException)
                {
                    _logger.Error(requestException, "Unexpected exception processing import. Message is: {ExMessage}", requestException.Message);
                    _logger.Error(requestException, "Further detail. Message is: {ResponseMessage}", requestException.ResponseString);
                }
                else
                {
                    _logger.Error(exception, "Unexpected exception processing import. Message is: {ExMessage}", exception.Message);
                }

                // With a handler, failures are wrapped and reported rather than rethrown. Without
                // one, the original exception propagates with its stack intact.
                if (exceptionHandler != null)
                {
                    // The wrapper keeps the original exception as its inner exception and repeats
                    // its message after a fixed prefix.
                    exceptionHandler(new ImportException($"Unexpected exception processing import. Message is: {exception.Message}", exception));
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Recursion follows ParentFolders[0] only, within the given list. A parent missing from
        /// the list ends the chain at 0, so a top-level folder and an orphan both count as depth 0.
        /// A cycle in ParentFolders would not terminate.
        /// </summary>
        private int GetChildFolderDepth(List<InternalDocument> leafDocs, InternalDocument doc)
        {
            if (doc.ParentFolders != null && doc.ParentFolders.Any())
            {
                // Matches by OriginalLocation, so ParentFolders[0] must hold a source id. With A
                // whose parent is outside the list, B under A and C under B, the depths are 0, 1
                // and 2. Each level scans the whole list.
                var parent = leafDocs.FirstOrDefault(f => f.OriginalLocation.Equals(doc.ParentFolders[0]));
                if (parent != null)
                {
                    return GetChildFolderDepth(leafDocs, parent) + 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Removes the shared drive's organizer permissions whose emails were recorded as
        /// administrative. The list and the deletes run as the admin, or as another organizer when
        /// the admin is not an organizer. Any error is logged and not rethrown.
        /// </summary>
        public void Complete()
        {
            // Organizer removal is opt-in. When it is disabled, the administrative organizers stay
            // on the shared drive.
            if (!_configuration.RemoveTeamDriveDefaultOrganizers)
            {
                _logger.Debug("{Config} is disabled", "RemoveTeamDriveDefaultOrganizers");
                return;
            }

            try
            {
                // Nothing was recorded during this session, so there is no list call at all.
                if (!_administrativeOrganizerPermissionIds.Any())
                {
                    _logger.Debug("No default organizers to remove");
                    return;
                }

                _logger.Debug("Removing default organizers: '{Organizers}' for root folder with id: {RootFolderId}", string.Join(",", _administrativeOrganizerPermissionIds), _sharedDriveRootId);

                // The permission list is always read as the admin account. Only the deletes may
                // switch identity below.
                var service = _serviceFactory.Drive(_configuration.GMailAdminName, false);
                var listRequest = service.Permissions.List(_sharedDriveRootId);
                listRequest.UseDomainAdminAccess = true;
                listRequest.SupportsAllDrives = _teamDrive;
                var permissionList = listRequest.ExecuteWithRetry(
                    _configuration,
                    null,
                    ReturnBehaviour.Default,
                    null,
                    -1,
                    _sharedDriveAccess,
                    ScopeMessageType.Unknown,
                    null,
                    "CleanupDefaultSharedDriveOrganizers");
                // A null response or a null item list means nothing is removed.
                if (permissionList != null && permissionList.Items != null)
                {
                    // A deferred query over Items. Any, FirstOrDefault and the loop below each
                    // filter the same list again.
                    var organizers = permissionList.Items.Where(x => "organizer".Equals(x.Role));
                    Permission organizerPerm = null;
                    // If the admin already holds organizer, removals run as the admin. Otherwise
                    // they run as the first organizer, which is removed last so the acting
                    // identity keeps rights until the other removals are done.
                    if (!organizers.Any(IsAdminUser))
                    {
                        // When the admin is not an organizer, act as the first organizer and remove it last
                        organizerPerm = organizers.FirstOrDefault();
                        if (organizerPerm is not null)
                        {
                            // From here on deletes run as that organizer. If no organizer exists,
                            // the admin service stays in use.
                            service = _serviceFactory.Drive(organizerPerm.EmailAddress, false);
                        }
                    }

                    // Organizers that are not administrative are passed over and keep their
                    // access.
                    foreach (var organizer in organizers)
                    {
                        var email = organizer.EmailAddress;

                        // Skipped here so the acting organizer is not removed while it is still
                        // needed to delete others.
                        if (organizerPerm is not null && string.Equals(organizerPerm.EmailAddress, email))
                        {
                            continue; // Do it last
                        }

                        // Only organizers recorded as administrative, matched by email, are
                        // removed. Other organizers are left untouched.
                        if (!string.IsNullOrEmpty(email) && _administrativeOrganizerPermissionIds.Contains(email))
                        {
                            _logger.Debug("Removing default organizer '{Email}'", email);
                            RemovePermission(service, organizer);
                            _logger.Debug("Removed default organizer '{Email}'", email);
                        }
                    }

                    // The acting organizer goes last and only when it is recorded as
                    // administrative. Otherwise it keeps its role.
                    if (organizerPerm is not null && !string.IsNullOrEmpty(organizerPerm.EmailAddress) && _administrativeOrganizerPermissionIds.Contains(organizerPerm.EmailAddress))
                    {
                        _logger.Debug("Removing last default organizer '{OrganizerPermEmailAddress}'", organizerPerm.EmailAddress);
                        RemovePermission(service, organizerPerm);
                        _logger.Debug("Removed last default organizer '{OrganizerPermEmailAddress}'", organizerPerm.EmailAddress);
                    }
                }
            }
            catch (Exception exception)
            {
                // Failure here is logged and not rethrown, so the migration still completes.
                _logger.Error(exception, "Error while trying to remove default organizers");
            }
        }

        /// <summary>
        /// Deletes one permission from the shared drive root. The email is read before the request
        /// so that the catch can name it in the trace, and an empty string is logged if reading it
        /// failed.
        /// </summary>
        private void RemovePermission(DriveService service, Permission permission)
        {
            string email = string.Empty;
            try
            {
                email = permission.EmailAddress;
                var delete = service.Permissions.Delete(_sharedDriveRootId, permission.Id);
                delete.SupportsAllDrives = _teamDrive;
                delete.ExecuteWithRetry(
                    _configuration,
                    null,
                    ReturnBehaviour.Default,
                    null,
                    -1,
                    null,
                    ScopeMessageType.Unknown,
                    null,
                    "RemovePermission");
            }
            catch (Exception exception)
            {
                // Permission deletion failures are only traced, because callers treat removal as
                // best effort.
                _logger.Trace(exception, "Unable to remove permission '{Email}'", email);
            }
        }

        /// <summary>
        /// Delegates to TidySharedDriveMemberFiles with the same two arguments.
        /// </summary>
        public void ImportSharedDriveMembers(HashSet<string> tidySharedDriveMemberSharedDriveFiles, bool cleanKeepFiles)
        {
            TidySharedDriveMemberFiles(tidySharedDriveMemberSharedDriveFiles, cleanKeepFiles);
        }

        /// <summary>
        /// Stores one result row for a shared drive member through ItemResultsHelper, under the
        /// member message type, in a database handle opened for this call. For a user id "u1" and a
        /// member whose local part is "ops", the row id is "TeamDriveMember_u1_ops". Failures are
        /// logged and swallowed.
        /// </summary>
        private void RecordTeamDriveMemberHistory(string user, int code, string reason, string extraDetail)
        {
            // Member history is not recorded for these target types.
            if (_user.IsMicrosoftTeamToSpace() || _user.ObjectType == UserType.MicrosoftOneDrive)
            {
                return;
            }

            try
            {
                var emailNamePart = StringUtil.GetEmailNamePart(user);
                // The result id is built from the user id and the local part of the member email.
                // Two members whose emails differ only by domain therefore share an id.
                var result = $"TeamDriveMember_{_userId}_{emailNamePart}";
                // Code, reason and extra detail are copied unchanged from the caller.
                BatchResult batchResult = new BatchResult { Id = result, Code = code, Reason = reason, ExtraDetail = extraDetail };
                IDbAccess db = DbAccessFactory.Create(_configuration, typeof(InternalDocument), _userId, true);
                _ = ItemResultsHelper.ProcessResults(
                    _configuration,
                    db,
                    MigrationJobStatistics,
                    new[] { batchResult },
                    MessageType.GoogleSharedDriveMember,
                    _userId);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Unable to save shared drive member history");
            }
        }

        /// <summary>
        /// Recovery path for a content import whose source stream failed its hash check. It asks
        /// the callback for a fresh hash and size, stores both on the document and imports the
        /// content again through ReprocessRefreshedStream, returning that call's result.
        /// </summary>
        private string HandleRetrieveMailboxRefreshHashFileExceptions(
            InternalDocument document,
            DisposableStreamGetter streamGetter,
            string hashCache,
            GetRefreshedSourceFileHash getRefreshedSourceFileHash,
            Exception ex)
        {
            // Only hashed-stream failures on files with a refresh callback are retried. Everything
            // else is rethrown unchanged.
            if (getRefreshedSourceFileHash == null || document.IsFolder || !WebRequestHelper.IsHashedStreamException(ex))
            {
                throw ex;
            }

            try
            {
                _logger.Debug("Getting File Hash - Id : {DocumentId}", document.Id);
                var sourceLocation = document.OriginalLocation;
                // For this platform the source is addressed by the drive and file id of the first
                // library entry, not by OriginalLocation.
                if (_configuration.MigrationPlatform == MigrationPlatformExport.DiscoSharePoint)
                {
                    // With no library entry the null propagates, and the refresh callback receives
                    // a null location.
                    sourceLocation = document.SharePointDocumentLibraryTitle?.FirstOrDefault()?.DriveIdFileId;
                }

                FileHashRefresh fileRefreshHash = getRefreshedSourceFileHash(sourceLocation);

                // Updated before reprocessing, because ReprocessRefreshedStream sizes the new
                // stream from FileSize.
                document.SourceContentHash = fileRefreshHash.Hash;
                document.FileSize = fileRefreshHash.FileSize;

                _logger.Debug("File Hash - Id : {DocumentId}, File Hash : {FileRefreshHash}, File Size : {FileRefreshFileSize} ", document.Id, fileRefreshHash.Hash, fileRefreshHash.FileSize);

                return ReprocessRefreshedStream(document, hashCache, streamGetter);
            }
            catch (Exception localEx)
            {
                // A second hashed-stream failure is passed through as is. Other failures become
                // non-retryable, so the same refresh is not attempted again.
                if (WebRequestHelper.IsHashedStreamException(localEx))
                {
                    throw;
                }

                _logger.Warn(localEx, $"Exception processing Refresh File Hash : {document.Title} ({document.Id}). {localEx.Message}");

                throw new NonRetryableException(localEx);
            }
        }

        /// <summary>
        /// Opens a fresh source stream and sends it through the file importer with fixed flags. For
        /// non-export items the stream factory is also passed, so the importer can open the content
        /// again. Both disposables are released when the method returns.
        /// </summary>
        private string ReprocessRefreshedStream(InternalDocument document, string hashCache, DisposableStreamGetter streamGetter)
        {
            using IDisposableSourceStream disposableStream = streamGetter(null);

            // Export streams are requested with length 0; other types use the refreshed FileSize
            // set just above.
            using var theStream = disposableStream.Stream(document, 0, document.StreamType == DocumentLocationType.Export
                                                                            ? 0
                                                                            : document.FileSize);

            return _fileImporter.ImportDocument(
                document,
                theStream,
                MigrationJobStatistics,
                null,
                document.StreamType != DocumentLocationType.Export ? disposableStream.Stream : null,
                hashCache,
                true,
                false,
                true,
                false,
                false,
                false);
        }

        /// <summary>
        /// Reads the source item again as its owner, then recomputes the stored content hash with
        /// DriveFileHasher and refreshes LastModified in UTC. A missing item ends in
        /// FileNotFoundException.
        /// </summary>
        private void ReobtainFileHashAndDate(InternalDocument document)
        {
            var drive = _serviceFactory.Drive(document.OwnerEmail, true);
            var get = drive.Files.Get(document.OriginalLocation);
            get.SupportsAllDrives = document.IsTeamDriveItem;
            var sourceFile = get.ExecuteWithRetry(
                _configuration,
                new List<HttpStatusCode> { HttpStatusCode.NotFound },
                ReturnBehaviour.Null,
                document.OriginalLocation,
                -1,
                null,
                ScopeMessageType.Unknown,
                null,
                "ReobtainFileHashAndDate");
            // NotFound is listed with ReturnBehaviour.Null, and this null check turns that case
            // into a FileNotFoundException.
            if (sourceFile == null)
            {
                _logger.Warn("File: {DocumentOriginalLocation} no longer found within the source domain", document.OriginalLocation);
                throw new FileNotFoundException("File: " + document.OriginalLocation + " no longer found within the source domain");
            }

            _logger.Debug("Located source file: {DocumentOriginalLocation} at source location, recalculating hash", document.OriginalLocation);
            document.Hash = DriveFileHasher.ComputeContentHash(sourceFile, _configuration);
            // A missing modified date falls back to the epoch.
            document.LastModified = sourceFile.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime;
        }

        /// <summary>
        /// Rewrites each distinct email address in comment text through DomainReplacer. Mentions
        /// written with a leading '+' keep their '+' after the rewrite. Other addresses are
        /// replaced bare, and a null replacement deletes them from the text.
        /// </summary>
        private string RemediateDomainInCommentText(string content, string docId)
        {
            // Get all the valid email
            var listEmail = Regex.Matches(content, StringUtil.BaseEmailPattern, RegexOptions.IgnoreCase).Cast<Match>()
                .GroupBy(x => x.Value).Select(x => x.Key).ToList();

            foreach (var comEmail in listEmail)
            {
                // Only replace the mentioned email
                if (comEmail.StartsWith("+"))
                {
                    var cleanEmail = comEmail.TrimStart('+');
                    var replEmail = cleanEmail;
                    DomainReplacer.ReplaceDomainAddreses(ref replEmail, DomainReplacementType.Comment, _configuration, null);
                    _logger.Debug("Replace Email Address in Comment Mention: {CleanEmail} > {ReplaceEmail}. Document Id: {DocumentId}", cleanEmail, replEmail, docId);

                    // Replaces every '+'-prefixed occurrence of that mention. A bare copy of the
                    // address elsewhere is only changed if the regex also matched it without '+'.
                    content = content.Replace(comEmail, "+" + replEmail);
                }
                else
                {
                    // Make sure if the email domain we want is not part of other string
                    int prevIndexOf = content.IndexOf(comEmail);

                    // Every address found in the content is rewritten, including one at index 0.
                    if (prevIndexOf >= 0)
                    {
                        // The character before is '@', so the match sits inside a longer token. It
                        // is still rewritten, and a null replacement removes it.
                        if (prevIndexOf > 0 && content[prevIndexOf - 1] == '@')
                        {
                            string replEmail = comEmail;
                            DomainReplacer.ReplaceDomainAddreses(ref replEmail, DomainReplacementType.Comment, _configuration, null);
                            _logger.Debug("Replace Email Address in Comment Mention: {Email} > {ReplaceEmail}. Document Id: {DocumentId}", comEmail, replEmail, docId);

                            // Replace acts on every occurrence of the text, not only the one found
                            // by IndexOf.
                            content = content.Replace(comEmail, replEmail ?? "");
                        }
                        else
                        {
                            try
                            {
                                string replEmail = comEmail;
                                DomainReplacer.ReplaceDomainAddreses(ref replEmail, DomainReplacementType.Comment, _configuration, null);
                                _logger.Debug("Replace Email Address in Comment: {Email} > {ReplaceEmail}. Document Id: {DocumentId}", comEmail, replEmail, docId);

                                // Replace acts on every occurrence, so each distinct address needs
                                // only one pass.
                                content = content.Replace(comEmail, replEmail ?? "");
                            }
                            catch
                            {
                                // Swallow. This can happen with invalid email addresses that are getting ignored anyway during migration
                            }
                        }
                    }
                }
            }

            return content;
        }

        /// <summary>
        /// Inserts all comments in one batch first, then runs ProcessComment on each returned entry
        /// in parallel. Every parallel iteration shares the same FileParallelContext, including the
        /// AddedAcls set.
        /// </summary>
        private void PreProcessComments(InternalDocument document, File file, HashSet<string> addedAcls, List<CommentInsertHolder> comments, DriveService googleDriveServicePatch)
        {
            var context = new FileParallelContext
            {
                Document = document,
                Importer = this,
                File = file,
                AddedAcls = addedAcls
            };
            Parallel.ForEach(
                CreateAndInsertCommentsOnBehalfOfUser(comments, googleDriveServicePatch, context.File.Id),
                context.ProcessComment);
        }

        /// <summary>
        /// Case-insensitive check. For example "Resolve" and "REOPEN" give false, while "reply",
        /// null and "" give true.
        /// </summary>
        private bool IsContentReply(string verb)
        {
            bool isContent = true;
            if (!string.IsNullOrEmpty(verb))
            {
                // Resolve and reopen actions carry no text, so they are not content replies. An
                // empty or null verb counts as content.
                if (verb.ToLower().Equals("resolve") || verb.ToLower().Equals("reopen"))
                {
                    isContent = false;
                }
            }

            return isContent;
        }

        /// <summary>
        /// When the setting is on, each address in the text that maps into a destination domain is
        /// replaced by that user's display name, or by its local part. Blank content and a disabled
        /// setting return the text unchanged.
        /// </summary>
        private string ReplaceCommentMentionsWithDisplayName(string content, string docId)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return content;
            }

            if (_configuration.GoogleImportReplaceCommentMentionsWithDisplayName)
            {
                var listEmail = Regex.Matches(content, StringUtil.BaseEmailPattern, RegexOptions.IgnoreCase).Cast<Match>()
                    .GroupBy(x => x.Value).Select(x => x.Key).ToList();

                foreach (var comEmail in listEmail)
                {
                    var cleanEmail = comEmail;
                    if (comEmail.StartsWith("+"))
                    {
                        cleanEmail = comEmail.TrimStart('+');
                    }

                    var replEmail = cleanEmail;
                    // The domain test and the display name lookup use the rewritten destination
                    // address, not the address written in the comment.
                    DomainReplacer.ReplaceDomainAddreses(ref replEmail, DomainReplacementType.Comment, _configuration, null);
                    _logger.Debug("Replaced Email Address to check for DisplayName swap: {Email} > {ReplaceEmail}. Document Id: {DocumentId}", comEmail, replEmail, docId);

                    // A null result from DomainReplacer goes on into the domain lookup here.
                    var domain = StringUtil.GetEmailDomainPart(replEmail);
                    // Only addresses that map into a destination domain are swapped. The swap uses
                    // the display name if the user is known, otherwise the local part of the
                    // address.
                    if (_destinationDomains.Contains(domain))
                    {
                        string displayName = null;
                        // A null user map is allowed and leads to the local-part fallback below.
                        if (_destinationUsers != null && _destinationUsers.TryGetValue(replEmail, out var foundName))
                        {
                            displayName = foundName;
                            _logger.Debug("Found the following DisplayName: {DisplayName} for {ReplaceEmail} in all users.", displayName, replEmail);
                        }

                        if (string.IsNullOrEmpty(displayName))
                        {
                            // For example, a rewritten address with the local part "ops" shows as
                            // "ops" when no display name is known.
                            displayName = StringUtil.GetEmailNamePart(replEmail);
                        }

                        // The original matched text, including any '+', is what gets replaced.
                        content = content.Replace(comEmail, displayName);
                    }
                }
            }

            return content;
        }

        /// <summary>
        /// Builds "On behalf of NAME - " followed by the content, which is truncated so the whole
        /// text fits 2042 characters. A null author or empty content throws before any text is
        /// built.
        /// </summary>
        private string BuildOnBehalfOfContent(DocumentCommentUser author, string content)
        {
            if (author == null)
            {
                throw new ArgumentNullException(nameof(author));
            }

            if (string.IsNullOrEmpty(content))
            {
                throw new ArgumentException("Content is null", nameof(content));
            }

            // Email is preferred over display name. If both are empty, "Unknown User" is used.
            var authorName = (string.IsNullOrEmpty(author.EmailAddress) ? author.DisplayName : author.EmailAddress) ?? "Unknown User";
            // Only a null display name falls back to "Unknown User". An empty display name with no
            // email gives an empty name in the prefix.
            var prefix = $"On behalf of {authorName} - ";
            // The whole comment is capped at 2042 characters. With a 30-character prefix, the body
            // is truncated to 2012.
            return prefix + StringUtil.Truncate(content, 2042 - prefix.Length);
        }

        /// <summary>
        /// Queues one insert request per holder into a single batch request against the Drive v2
        /// batch endpoint and runs it through the retry executer. The dictionary that the
        /// per-request callbacks filled is then returned.
        /// </summary>
        private Dictionary<string, string> CreateAndInsertCommentsOnBehalfOfUser(List<CommentInsertHolder> comments, DriveService googleDriveServicePatch, string fileId)
        {
            var batchContext = new CommentBatchContext
            {
                Holders = comments,
                Importer = this,
                FileId = fileId,
                Batch = new BatchRequest(googleDriveServicePatch, "https://www.googleapis.com/batch/drive/v2"),
                Results = new Dictionary<string, string>()
            };

            foreach (var holder in batchContext.Holders)
            {
                var requestContext = new CommentRequestContext
                {
                    BatchContext = batchContext,
                    Holder = holder
                };
                // Every comment is queued into one batch. Results are filled by the per-request
                // callback.
                requestContext.BatchContext.Batch.Queue<Comment>(requestContext.Holder.GetInsertRequest(), requestContext.OnCommentInserted);
            }

            // RetryExecuter retries only when ExecuteCommentBatch rethrows a Google API error. Its
            // NonRetryableException ends the attempts.
            RetryExecuter.Execute(batchContext.RunBatch, "SendBatchInsertComments");
            return batchContext.Results;
        }

        /// <summary>
        /// Runs the batch synchronously. Google API failures go to the shared handler and are
        /// rethrown unchanged, and any other failure is wrapped as non-retryable.
        /// </summary>
        private void ExecuteCommentBatch(BatchRequest batch)
        {
            try
            {
                // Blocking wait, so a failure arrives wrapped and the Google error is found on
                // InnerException.
                batch.ExecuteAsync().Wait();
            }
            catch (Exception exception)
            {
                if (exception.InnerException is GoogleApiException)
                {
                    GoogleErrorHandler.HandleGoogleApiException(_configuration, exception.InnerException, null, ReturnBehaviour.Default, null, null);
                    // Google API failures are passed to the shared handler and then rethrown, so
                    // the retry executer can try again. Any other failure stops retries.
                    throw;
                }

                throw new NonRetryableException("Unable to execute Send Batch Insert Comments", exception);
            }
        }

        /// <summary>
        /// True when the author is not the file's first owner and no non-empty entry in addedAcls
        /// equals the author, ignoring case. An author who is an added ACL, or who is the owner,
        /// gets a normal comment. Null arguments throw.
        /// </summary>
        private bool ShouldAddCommentOnBehalfOfUser(File file, string authorEmail, HashSet<string> addedAcls)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if (addedAcls == null)
            {
                throw new ArgumentNullException(nameof(addedAcls));
            }

            bool addOnBehalf = false;
            string ownerEmail = string.Empty;
            if (file.Owners != null && file.Owners.Count > 0)
            {
                // Only the first owner is compared, and a file with no owners leaves the owner
                // empty.
                ownerEmail = file.Owners.First().EmailAddress;
                _logger.Trace($"Owner Email: {ownerEmail} for file: {file.Id} - {file.Title}");
            }

            // The owner is never impersonated in text; comments by the owner are inserted
            // normally.
            if (!string.IsNullOrEmpty(ownerEmail) && ownerEmail.Equals(authorEmail, StringComparison.OrdinalIgnoreCase))
            {
                addOnBehalf = false;
                _logger.Trace("Author Email: {AuthorEmail} is the same as Owner Email: {OwnerEmail}. No need to add comment on behalf of user.", authorEmail, ownerEmail);
            }
            else if (!addedAcls.Any(acl => !string.IsNullOrEmpty(acl) && acl.Equals(authorEmail, StringComparison.OrdinalIgnoreCase)))
            {
                addOnBehalf = true;
                _logger.Trace("Author Email: {AuthorEmail} is not in the added Acls list. Adding comment on behalf of user.", authorEmail);
            }

            return addOnBehalf;
        }

        /// <summary>
        /// Brings an item that already exists at the destination in line with its source. It
        /// records the mapping, finds the owner, fixes the folder inheritance flag and re-applies
        /// permissions when needed. It then moves the item under the expected parent, re-applies
        /// permissions after a move and patches star and date. It returns the owner email for the
        /// caller.
        /// </summary>
        private string PostProcessExistingItem(InternalDocument document, IdTracker parentFolderIds, File file, string userEmail)
        {
            _logger.Debug("Item did exist in destination domain: {DocumentTitle} ({DocumentId})", document.Title, document.Id);
            // Saved first, so the mapping is stored even if a later step throws.
            SaveFileMapping(document.OriginalLocation, _serviceFactory.Drive(userEmail, false), file);
            string ownerEmail = GetFolderOwner(file, userEmail);
            _logger.Trace("Got Owner Email: {ItemOwnerEmail} for existing Item: {DocumentTitle} ({DocumentId})", ownerEmail, document.Title, document.Id);

            // Folders whose inheritance flag came back unset are fetched again. A folder that is
            // not found is treated as not blocking inheritance.
            if (document.IsFolder && !file.InheritedPermissionsDisabled.HasValue)
            {
                _logger.Debug("InheritedPermissionsDisabled missing on existing folder {FolderId}, fetching it explicitly", file.Id);
                var getRequest = _serviceFactory.Drive(userEmail, false).Files.Get(file.Id);
                getRequest.SupportsAllDrives = _teamDrive;
                getRequest.Fields = "id,inheritedPermissionsDisabled";
                var refreshedFile = getRequest.ExecuteWithRetry(
                    _configuration,
                    new List<HttpStatusCode> { HttpStatusCode.NotFound },
                    ReturnBehaviour.Null,
                    file.Id,
                    -1,
                    null,
                    ScopeMessageType.Unknown,
                    null,
                    "PostProcessExistingItem");
                // A folder that is not found, or has no flag in the response, is stored as false.
                file.InheritedPermissionsDisabled = refreshedFile?.InheritedPermissionsDisabled ?? false;
            }

            var existingInheritanceDisabled = file.InheritedPermissionsDisabled;
            var sourceInheritanceDisabled = document.InheritedPermissionsDisabled.GetValueOrDefault();
            // Three cases trigger repatching even on shared drives: inheritance blocked at the
            // destination but not the source, blocked on both, or newly blocked at the source.
            var limitedAccessReverted = existingInheritanceDisabled.GetValueOrDefault() && !sourceInheritanceDisabled;
            var limitedAccessItem = existingInheritanceDisabled.GetValueOrDefault() && sourceInheritanceDisabled;
            // Comparing the nullable value with false is false when the value is null, so an
            // unknown destination flag never counts as newly blocked.
            var nowBlocksInheritance = existingInheritanceDisabled == false && sourceInheritanceDisabled;

            // The helper decides whether the flags differ and gives the value to write.
            // Non-folders never get this patch.
            if (document.IsFolder && GoogleDrivePermissionsHelper.ShouldWriteInheritanceRestriction(existingInheritanceDisabled, document.InheritedPermissionsDisabled, out var inheritanceDisabled))
            {
                _logger.Debug("Folder InheritedPermissionsDisabled is different to source, updating: {DocumentTitle} ({DocumentId})", document.Title, document.Id);
                // The local flag is only updated when the patch succeeds, so later checks see the
                // real state.
                if (PatchFile(new File { Id = file.Id, InheritedPermissionsDisabled = inheritanceDisabled }, _serviceFactory.Drive(userEmail, false), false))
                {
                    file.InheritedPermissionsDisabled = inheritanceDisabled;
                }
            }

            // Personal drives always re-apply permissions. On a shared drive it happens only when
            // the setting asks for it or one of the three inheritance cases holds.
            if (!_teamDrive || _configuration.RePatchSharedDrivePermissions || limitedAccessReverted || limitedAccessItem || nowBlocksInheritance)
            {
                if (limitedAccessReverted)
                {
                    _logger.Debug("Re-patching permissions for {DocumentId} ({Title}) due to Limited Access reversion (InheritedPermissionsDisabled: true → false). Old expanded user permissions will be removed.", document.Id, document.Title);
                }
                else if (limitedAccessItem)
                {
                    _logger.Debug("Re-patching permissions for {DocumentId} ({Title}) - Limited Access item may have permission changes", document.Id, document.Title);
                }
                else if (nowBlocksInheritance)
                {
                    _logger.Debug("Applying permissions for {DocumentId} ({Title}) - it now blocks inheritance, so nothing reaches it from above", document.Id, document.Title);
                }

                RepatchPermissions(document, ownerEmail, file);
            }

            // Set through the ref argument only when MoveToParentFolder actually moves the item.
            bool moved = false;
            // A root parent is compared as the shared drive root id, so an item already at the
            // root is not moved.
            if (!file.Parents
                    .Select(parent => parent.IsRoot == true ? _sharedDriveRootId : parent.Id)
                    .Any(parentId => parentId.Equals(parentFolderIds.GetCurrentId())))
            {
                // The returned file replaces the local one, so the later steps act on the moved
                // item.
                file = MoveToParentFolder(_serviceFactory.Drive(userEmail, false), parentFolderIds, file, userEmail, ref moved);
            }

            // A move changes the inherited permissions, so permissions are applied again. The
            // nowBlocksInheritance case is left out here because nothing is inherited into it.
            if ((!_teamDrive || _configuration.RePatchSharedDrivePermissions || limitedAccessReverted || limitedAccessItem) && moved)
            {
                if (limitedAccessReverted || limitedAccessItem)
                {
                    _logger.Info("Re-patching permissions after folder move for {DocumentId} due to Limited Access changes", document.Id);
                }

                RepatchPermissions(document, ownerEmail, file);
            }

            bool patchRequired = false;
            // Carries only the fields set below, so an unneeded patch is never sent.
            var patch = new File { Id = file.Id };
            // Stars are not patched on shared drives.
            if (document.IsStarred && !_teamDrive)
            {
                patchRequired = true;
                patch.Labels = new File.LabelsData { Starred = true };
            }

            if (_configuration.ImportGooglePreserveDocumentDate)
            {
                // The date is patched only when it differs, which avoids a write per item.
                if (!file.ModifiedDateDateTimeOffset.HasValue || file.ModifiedDateDateTimeOffset.Value.UtcDateTime != document.LastModified)
                {
                    patchRequired = true;
                    patch.ModifiedDateDateTimeOffset = document.LastModified;
                }
            }

            if (patchRequired)
            {
                PatchFile(patch, _serviceFactory.Drive(userEmail, false), false);
            }

            return ownerEmail;
        }

        /// <summary>
        /// After an immutable source item has been imported without copying, starts a task that
        /// removes the service account's permission from the source and can restore the source's
        /// modified date. The permission id is looked up once per account.
        /// </summary>
        private Task CleanupTask(
            InternalDocument document,
            bool isImmutable,
            bool copied,
            string serviceAccount)
        {
            // Cleanup only runs for immutable sources that were not copied. In every other case
            // the returned task is null, and callers must allow for that.
            if (isImmutable && !copied)
            {
                var task = Task.Factory.StartNew(
                    () =>
                    {
                        using (ScopeContext.PushProperty("itemId", document.OriginalLocation))
                        {
                            try
                            {
                                // Permission ids per service account are cached once under a lock
                                // shared across threads.
                                lock (_permissionIdToUserLock)
                                {
                                    if (!_permissionIdToUser.ContainsKey(serviceAccount))
                                    {
                                        // Runs as the document owner, and the id is cached for
                                        // every later item shared with the same service account.
                                        var request = _serviceFactory.Drive(document.OwnerEmail, true).Permissions.GetIdForEmail(serviceAccount);
                                        var permissionId = request.ExecuteWithRetry(
                                            _configuration,
                                            null,
                                            ReturnBehaviour.Default,
                                            null,
                                            -1,
                                            null,
                                            ScopeMessageType.Unknown,
                                            null,
                                            "StartPostCopyCleanupTask");
                                        _permissionIdToUser.Add(serviceAccount, permissionId.Id);
                                    }
                                }

                                _logger.Debug("File: {DocumentOriginalLocation}, removing added permission in source for: {NewOwnerEmail}", document.OriginalLocation,
                                    serviceAccount);
                                // Uses the cached id. A NotFound answer is listed with
                                // ReturnBehaviour.Null, and any other failure is logged as a
                                // warning.
                                var delete = _serviceFactory.Drive(document.OwnerEmail, true).Permissions.Delete(document.OriginalLocation,
                                    _permissionIdToUser[serviceAccount]);
                                delete.SupportsAllDrives = document.IsTeamDriveItem;
                                delete.ExecuteWithRetry(
                                    _configuration,
                                    new List<HttpStatusCode> { HttpStatusCode.NotFound },
                                    ReturnBehaviour.Null,
                                    document.OriginalLocation,
                                    -1,
                                    null,
                                    ScopeMessageType.Unknown,
                                    null,
                                    "StartPostCopyCleanupTask");
                            }
                            catch (Exception ex)
                            {
                                _logger.Warn("Unable to remove permission for email: {0}, from file: {1}. {2}", serviceAccount, document.Id, ex.Message);
                            }

                            // The source's modified date is restored afterwards, because the
                            // permission change above may alter it.
                            if (_configuration.ExportGooglePreserveDocumentDate)
                            {
                                PatchLastModified(document);
                            }
                        }
                    });
                return task;
            }

            return null;
        }

        /// <summary>
        /// Builds the metadata for a new destination item. It carries title, description, dates,
        /// star and restricted labels, the sharing flag, public properties with the source hash and
        /// app version, and the source id split across properties. Shortcut details are added when
        /// the document has a target id.
        /// </summary>
        private File CreateFileMetadata(InternalDocument document)
        {
            File.LabelsData labels = new File.LabelsData();
            labels.Starred = document.IsStarred;
            labels.Restricted = document.IsRestricted;
            File file = new File
            {
                Description = document.Description,
                ModifiedDateDateTimeOffset = document.LastModified,
                Title = document.Title,
                OriginalFilename = document.FileName,
                Labels = labels,
                WritersCanShare = document.WritersCanInvite
            };

            // Parent defaults to the shared drive root, and callers may replace it.
            file.Parents = new List<ParentReference> { new ParentReference { Id = _sharedDriveRootId } };
            // Visibility "PUBLIC" lets later property searches, such as ShortcutExists, and the
            // copy checks in CopyOrMoveFile see these values.
            file.Properties = new List<Property>
            {
                new()
                {
                    Key = "ZenroVo-OriginHash",
                    Value = document.Hash,
                    Visibility = "PUBLIC"
                },
                new()
                {
                    Key = "ZenroVo-Version",
                    Value = VersionHelper.GetAppVersionString(),
                    Visibility = "PUBLIC"
                }
            };
            // Shortcut details are set only when a target id exists. Other items get null.
            file.ShortcutDetails = !string.IsNullOrEmpty(document.TargetFileId)
                ? new File.ShortcutDetailsData
                {
                    TargetMimeType = document.TargetFileMimeType,
                    TargetId = document.TargetFileId
                }
                : null;
            // The origin id is stored as split properties, because a single property value has a
            // size limit.
            file.Properties.AddAll(GooglePropertyUtil.CreateSplitProperties("ZenroVo-OriginId", document.OriginalLocation));

            return file;
        }

        /// <summary>
        /// Resets the source item's modified date as its owner. PatchFile already swallows request
        /// failures, so the catch here covers failures in building the service or the request.
        /// </summary>
        private void PatchLastModified(InternalDocument document)
        {
            try
            {
                _logger.Trace("Patching Last Modified Date on file: {DocumentId} to {DocumentLastModified}",
                    document.Id, document.LastModified);
                File patch = new File
                {
                    Id = document.OriginalLocation,
                    ModifiedDateDateTimeOffset = document.LastModified
                };
                // Shared drive access is requested when the export object is a shared drive, or
                // when this importer works on a shared drive.
                PatchFile(patch, _serviceFactory.Drive(document.OwnerEmail, true), _user.ExportObjectType == UserType.GoogleSharedDrive);
            }
            catch (Exception exception)
            {
                _logger.Warn("Unable to reset Last Modified on file: {DocumentId}.{ExMessage}", document.Id, exception.Message);
            }
        }

        /// <summary>
        /// Prunes a new item's permissions down to what the source justified. Organizers stay, and
        /// every other permission is checked against the highest role its identity held at the
        /// source. The extra ones are deleted in batches of at most 100.
        /// </summary>
        private void RemoveAllNonRootPermissions(DriveService googleDriveServicePatch, File newFile)
        {
            _logger.Debug("File: {NewFileId}, deleting all non-root permissions", newFile.Id);
            var listRequest = googleDriveServicePatch.Permissions
                .List(newFile.Id);
            listRequest.SupportsAllDrives = _teamDrive;
            var permissionList = listRequest.ExecuteWithRetry(
                _configuration,
                null,
                ReturnBehaviour.Default,
                null,
                -1,
                false,
                ScopeMessageType.Unknown,
                null,
                "DeleteAllSharedDriveFilePermissions");
            List<PermissionsResource.DeleteRequest> deleteRequests = new List<PermissionsResource.DeleteRequest>();
            if (permissionList != null && permissionList.Items != null)
            {
                foreach (var permission in permissionList.Items)
                {
                    // Organizer permissions are always kept, so the account performing the import
                    // keeps access to the item.
                    if ("organizer".Equals(permission.Role))
                    {
                        continue; // ignore this, service user or admin user if the service user was one of the admins for Google
                    }

                    // The identity key is the same form used as keys in the source
                    // highest-permission map.
                    var hashedAddedAcl = GoogleDrivePermissionsHelper.GetPermissionIdentity(permission);
                    bool present;
                    DriveAclEnum highestPreviousAcl;
                    // The lookup in the shared highest-permission map is done under the same lock
                    // object other threads use for this state, because import work items run in
                    // parallel.
                    lock (_unknownPermInheritedExistingRemoved)
                    {
                        // A missing identity leaves present false and highestPreviousAcl at its
                        // default.
                        present = _sourceHighestPermissionById.TryGetValue(hashedAddedAcl, out highestPreviousAcl);
                    }

                    // A permission is removed when its identity was never seen at the source, or
                    // when its role ranks above the highest role that identity held there. A
                    // source reader that now has writer here gets its writer permission deleted,
                    // and a matching reader stays.
                    if (!present || Enum<DriveAclEnum>.Parse(permission.Role, true) > highestPreviousAcl)
                    {
                        var deletePermission = googleDriveServicePatch.Permissions.Delete(newFile.Id, permission.Id);
                        deletePermission.SupportsAllDrives = _teamDrive;
                        deleteRequests.Add(deletePermission);
                        _logger.Debug("File: {NewFileId}, batched delete permission on file. Permission: {PermId}", newFile.Id, permission.Id);
                    }

                    // The 100-request flush sits inside the per-permission loop, so no batch
                    // carries more than 100 deletes; the final check below handles whatever
                    // remains, including a list with fewer than 100 deletes.
                    if (deleteRequests.Count >= 100)
                    {
                        BatchDeletePermissions(deleteRequests, googleDriveServicePatch, newFile.Id, false);
                        deleteRequests.Clear();
                    }
                }
            }

            if (deleteRequests.Count > 0)
            {
                BatchDeletePermissions(deleteRequests, googleDriveServicePatch, newFile.Id, false);
                deleteRequests.Clear();
            }
        }

        /// <summary>
        /// Applies the document's logical ACLs either to the item itself or, for a shared drive
        /// root, to a new File object with the root id, the user's given name and the item's MIME
        /// type. The last flag passed on is true only for a shared drive root import.
        /// </summary>
        private Dictionary<string, StringValueHolder> AddFilePermissions(
            InternalDocument document,
            File file,
            string hashCache,
            string userEmail,
            DriveService googleDriveServicePatch,
            bool sharedDriveRoot)
        {
            _logger.Debug("Adding file permissions for: {DocumentId}, Shared Drive Root: {IsSharedDriveRoot}", document.Id, sharedDriveRoot);

            File targetFile;
            if (!sharedDriveRoot)
            {
                targetFile = file;
            }
            else
            {
                // The shared drive root needs to have these perms removed and overwritten
                targetFile = new File
                {
                    Id = _sharedDriveRootId,
                    Title = _user.GivenName,
                    MimeType = file.MimeType
                };
            }

            // Logical ACLs come from the document, so the source sharing is what gets applied, not
            // the item's current state.
            var logicalAcl = GetLogicalAcls(document);
            return ApplyFilePermissions(document, targetFile, hashCache, userEmail, googleDriveServicePatch, logicalAcl, _teamDrive && sharedDriveRoot);
        }

        /// <summary>
        /// Copies the source item into the acting account's root with the prepared metadata,
        /// retrying up to GMailRetryCount times. A full match of title, description and origin-id
        /// property ends the loop. A copy without them is patched, and a null result triggers
        /// cleanup and another attempt. With a retry count of 3 and three null results, the counter
        /// ends at 3 and the method throws.
        /// </summary>
        private File CopyOrMoveFile(InternalDocument document, File file, DriveService googleDriveServicePatch)
        {
            _logger.Debug("Performing file copy of: {DocumentId}", document.Id);
            File hostHeaderFileCopy = null;
            int retryCount = 0;
            try
            {
                // Each attempt that fails outright cleans up partial copies and backs off for 2.1
                // to 4.0 seconds before retrying.
                for (; retryCount < _configuration.GMailRetryCount; retryCount++)
                {
                    // Used only in the failure log line.
                    var containerFileId = Guid.NewGuid().ToString();
                    var newFileData = new File
                    {
                        Description = file.Description,
                        Properties = file.Properties,
                        Labels = file.Labels,
                        Title = file.Title,
                        WritersCanShare = file.WritersCanShare,
                        Parents = new List<ParentReference>
                        {
                            new ParentReference
                            {
                                Id = "root"
                            }
                        }
                    };

                    var copyRequest = googleDriveServicePatch.Files.Copy(newFileData, document.OriginalLocation);
                    // Shared drive support is requested when either the destination or the source
                    // item is on a shared drive.
                    copyRequest.SupportsAllDrives = (_teamDrive || document.IsTeamDriveItem);
                    hostHeaderFileCopy = InsertFile(document, copyRequest);

                    // A null result means a 500 or 503 from InsertFile. The copy may exist
                    // half-made, so untagged copies are deleted.
                    if (hostHeaderFileCopy == null)
                    {
                        _logger.Warn("File copy failed: Original ID: {0}, Guid: {1}, Title: {2}, removing possible partial copies", document.Id, containerFileId, document.Title);
                        Thread.CurrentThread.Join(2000 + (SafeRandom.Next(1, 21) * 100));
                        // The cleanup searches for copies with this title.
                        var newFileName = $"Copy of {document.Title}";
                        if (!RemoveInvalidFileCopies(document, googleDriveServicePatch, newFileName))
                        {
                            _logger.Warn("Partial copies with Title: '{Title}' not removed", newFileName);
                        }
                    }
                    else if (file.Title == hostHeaderFileCopy.Title && file.Description == hostHeaderFileCopy.Description
                             && hostHeaderFileCopy.Properties != null &&
                             hostHeaderFileCopy.Properties.FirstOrDefault(x => x.Key == "ZenroVo-OriginId") != null)
                    {
                        _logger.Debug("File copy succeeded: {DocumentId}. New File is: {CopiedFileId}", document.Id, hostHeaderFileCopy.Id);
                        break;
                    }
                    else
                    {
                        _logger.Debug("File copy partially succeeded: {DocumentId}. New File is: {CopiedFileId}, patching details", document.Id, hostHeaderFileCopy.Id);
                        hostHeaderFileCopy = PatchCopiedFile(googleDriveServicePatch, file, hostHeaderFileCopy);
                        break;
                    }
                }

                // The loop reached its limit without a break, which means every attempt returned
                // null.
                if (retryCount == _configuration.GMailRetryCount)
                {
                    throw new GoogleImporterException("Retry count exceeded");
                }
            }
            catch (Exception exception)
            {
                _logger.Warn("Unable to perform file copy for file: {DocumentId}. {ExMessage}", document.Id, exception.Message);
                throw;
            }

            return hostHeaderFileCopy;
        }

        /// <summary>
        /// Writes title, description, properties, labels and sharing flag onto the copy and patches
        /// it, repeating while the returned copy still lacks the title, description or origin-id
        /// property. The loop runs at most five times.
        /// </summary>
        private File PatchCopiedFile(DriveService googleDriveServicePatch, File file, File hostHeaderFileCopy)
        {
            int counter = 0;
            do
            {
                hostHeaderFileCopy.Description = file.Description;
                hostHeaderFileCopy.Properties = file.Properties;
                hostHeaderFileCopy.Labels = file.Labels;
                hostHeaderFileCopy.Title = file.Title;
                hostHeaderFileCopy.WritersCanShare = file.WritersCanShare;
                var fileUpdate = googleDriveServicePatch.Files.Patch(hostHeaderFileCopy, hostHeaderFileCopy.Id);
                // Ignoring the ETag sends the patch without a version precondition.
                fileUpdate.ETagAction = ETagAction.Ignore;
                fileUpdate.SupportsAllDrives = _teamDrive;
                hostHeaderFileCopy = fileUpdate.ExecuteWithRetry(
                    _configuration,
                    null,
                    ReturnBehaviour.Default,
                    hostHeaderFileCopy.Id,
                    -1,
                    null,
                    ScopeMessageType.Unknown,
                    null,
                    "PatchCopiedFile");
                counter++;
                // At most five patch attempts. Reaching five throws even if the fifth patch
                // succeeded.
                if (counter >= 5)
                {
                    break;
                }
            }
            while (file.Title != hostHeaderFileCopy.Title || file.Description != hostHeaderFileCopy.Description
                                                          || hostHeaderFileCopy.Properties == null ||
                                                          hostHeaderFileCopy.Properties.FirstOrDefault(x => x.Key == "ZenroVo-OriginId") == null);
            if (counter == 5)
            {
                throw new GoogleImporterException("Unable to update copied file with updated metadata.");
            }

            return hostHeaderFileCopy;
        }

        /// <summary>
        /// Creates a shortcut item. It requires shortcut details, drops the sharing flag and
        /// applies an optional parent override. An internal target is remapped to its migrated id,
        /// and origin target properties are added before the file is inserted.
        /// </summary>
        private File InsertShortcutFile(InternalDocument document, File file, DriveService googleDriveServicePatch, string rootFolder)
        {
            _logger.Debug("Insert shortcut file for: {DocumentId}", document.Id);

            if (file?.ShortcutDetails is null)
            {
                throw new GoogleImporterException($"Unable to migrate invalid shortcut file {document.Id}.");
            }

            // Shortcuts carry no sharing flag.
            file.MimeType = "application/vnd.google-apps.shortcut";
            file.WritersCanShare = null;

            // A non-empty rootFolder replaces the default parent set by CreateFileMetadata.
            if (!string.IsNullOrEmpty(rootFolder))
            {
                file.Parents = new List<ParentReference> { new ParentReference { Id = rootFolder } };
            }

            // Internal targets are remapped to their migrated id, first from the cached mapping,
            // then by property search with retries. Retries throw until the target exists.
            if (!document.IsTargetFileExternal)
            {
                File matchingTargetFile = null;
                if (_configuration.UseCachedItemMappings)
                {
                    _logger.Debug("Getting id for migrated target file with origin ID: {DocumentTargetFileId}, Use Cached Item Mappings.", document.TargetFileId);
                    InternalDriveFileMapping internalDriveFileMapping = new InternalDriveFileMapping(_configuration)
                                                                        {
                                                                            Id = document.TargetFileId
                                                                        };
                    // A mapping that loads leads to a Get of the destination id. A NotFound answer
                    // leaves the target null, and the property search below runs instead.
                    if (internalDriveFileMapping.Load(document.TargetFileId))
                    {
                        var getReq = googleDriveServicePatch.Files.Get(internalDriveFileMapping.DestinationId);
                        getReq.SupportsAllDrives = _teamDrive;
                        matchingTargetFile = getReq.ExecuteWithRetry(
                            _configuration,
                            new List<HttpStatusCode> { HttpStatusCode.NotFound },
                            ReturnBehaviour.Null,
                            internalDriveFileMapping.DestinationId,
                            -1,
                            null,
                            ScopeMessageType.Unknown,
                            null,
                            "InsertShortcutFile");
                    }
                }

                if (matchingTargetFile == null)
                {
                    _logger.Debug("Getting target file using properties, target file id : {DocumentTargetFileId}", document.TargetFileId);
                    RetryExecuter.Execute(
                        () =>
                        {
                            // The search is by origin id inside the shared drive root. A null
                            // result throws, so the retry executer keeps trying until the target
                            // has been migrated or the attempts run out.
                            matchingTargetFile = LocateExistingDriveItem(document.TargetFileId, googleDriveServicePatch, _sharedDriveRootId, true, null, null, false, false);
                            if (matchingTargetFile == null)
                            {
                                throw new GoogleImporterException($"Unable to migrate shortcut file {document.Id} as its target file {document.TargetFileId} has not been migrated.");
                            }
                        },
                        "LocateExistingDriveItem");
                }

                // External targets skip this block and keep their source target id.
                file.ShortcutDetails.TargetId = matchingTargetFile.Id;
            }

            file.Properties.AddAll(GooglePropertyUtil.CreateSplitProperties("ZenroVo-OriginTargetId", document.TargetFileId));
            file.Properties.Add(new Property
            {
                Key = "ZenroVo-OriginTargetHash",
                Value = document.TargetFileHash,
                Visibility = "PUBLIC"
            });

            var request = googleDriveServicePatch.Files.Insert(file);
            request.SupportsAllDrives = _teamDrive;

            // Can return null after a server error, so callers must allow for a missing result.
            return InsertFile(document, request);
        }

        /// <summary>
        /// Runs an insert or copy request. It returns the created file or null after a 500 or 503.
        /// A 403 reporting quota exhaustion becomes FailMigrationException, and any other status is
        /// rethrown.
        /// </summary>
        private File InsertFile(InternalDocument document, DriveBaseServiceRequest<File> request)
        {
            File hostHeaderFileCopy = null;
            try
            {
                // These three codes are listed with ReturnBehaviour.Throw, so they reach the catch
                // below, which sorts them.
                hostHeaderFileCopy = request
                    .ExecuteWithRetry(
                        _configuration,
                        new List<HttpStatusCode>
                        {
                            HttpStatusCode.InternalServerError,
                            HttpStatusCode.ServiceUnavailable,
                            HttpStatusCode.Forbidden
                        },
                        ReturnBehaviour.Throw,
                        document.Id,
                        -1,
                        null,
                        ScopeMessageType.Unknown,
                        null,
                        "CopyInsertFile");
            }
            catch (GoogleApiException exception)
            {
                // A 500 or 503 returns null, so the caller cleans up and retries.
                if (exception.HttpStatusCode is HttpStatusCode.InternalServerError or
                    HttpStatusCode.ServiceUnavailable)
                {
                    return null;
                }

                // On a 403, only quota exhaustion fails the migration. Any other 403 returns the
                // null copy.
                if (exception.HttpStatusCode == HttpStatusCode.Forbidden)
                {
                    var errorMessage = GoogleExceptionExtensions.ToDetailedMessage(exception);
                    if (errorMessage.Contains("quotaExceeded"))
                    {
                        throw new FailMigrationException(exception);
                    }
                }
                else
                {
                    throw;
                }
            }

            return hostHeaderFileCopy;
        }

        /// <summary>
        /// Lists items with the given title in the acting account's Drive or the shared drive, then
        /// deletes those without the origin-id property. NotFound on a delete is accepted. The
        /// result is true when at least one delete was issued.
        /// </summary>
        private bool RemoveInvalidFileCopies(InternalDocument document, DriveService googleDriveServicePatch, string newFileName)
        {
            bool removed = false;

            FilesResource.ListRequest listRequest = googleDriveServicePatch.Files.List();
            listRequest.SupportsAllDrives = _teamDrive;
            listRequest.IncludeItemsFromAllDrives = _teamDrive;
            // On a shared drive the search is limited to this drive through corpora "drive" and
            // its id. Otherwise the user's default corpus is searched.
            listRequest.Corpora = _teamDrive ? "drive" : "default";
            listRequest.DriveId = _teamDrive ? _sharedDriveRootId : null;
            // Backslashes and quotes are escaped so the title can sit in the query string literal.
            var escapedFileName = newFileName.Replace("\\", "\\\\").Replace("'", "\\'");
            listRequest.Q = $"title = '{escapedFileName}'";
            listRequest.Fields = "items(id,properties(key,value),title)";
            FileList incompleteCopiedFileList = listRequest.ExecuteWithRetry(
                _configuration,
                null,
                ReturnBehaviour.Default,
                null,
                -1,
                false,
                ScopeMessageType.Unknown,
                null,
                "RemoveInvalidCopies");
            if (incompleteCopiedFileList is not null && incompleteCopiedFileList.Items is not null &&
                incompleteCopiedFileList.Items.Count > 0)
            {
                _logger.Debug("Found: {ListItemsCount}, removing copies of: {DocumentId}", incompleteCopiedFileList.Items.Count, document.Id);

                // Partially copied files have no properties set, so these are the ones to remove
                foreach (var toRemove in incompleteCopiedFileList.Items
                    .Where(x => x.Properties == null || x.Properties.FirstOrDefault(y => y.Key.Equals("ZenroVo-OriginId")) == null))
                {
                    _logger.Debug("Deleting invalid copy of: {DocumentId}, with ID of: {ToRemoveId}", document.Id, toRemove.Id);
                    var requestDelete = googleDriveServicePatch.Files.Delete(toRemove.Id);
                    requestDelete.SupportsAllDrives = _teamDrive;
                    _ = requestDelete.ExecuteWithRetry(
                        _configuration,
                        new List<HttpStatusCode>
                        {
                            HttpStatusCode.NotFound
                        },
                        ReturnBehaviour.Null,
                        toRemove.Id,
                        -1,
                        null,
                        ScopeMessageType.Unknown,
                        null,
                        "RemoveInvalidCopies");
                    removed = true;
                }
            }

            return removed;
        }

        /// <summary>
        /// Returns the owner named in the file metadata. Only when that is empty are the item's
        /// ACLs read as the given account to find one.
        /// </summary>
        private string GetFolderOwner(File file, string serviceAccount)
        {
            var parents = new List<string>();
            var serviceOwner = GetOwnerEmail(file);

            // The owner is read from the ACLs only when the file metadata gives none. The result
            // may still be empty.
            if (string.IsNullOrEmpty(serviceOwner))
            {
                _logger.Debug("Obtaining folder owner: {FileId}, with service owner: {ServiceEmail}", file.Id, serviceAccount);

                _googleDriveAclReader.GetAcls(
                    _serviceFactory.Drive(serviceAccount, false),
                    file.Id,
                    ref serviceOwner,
                    ref parents,
                    "application/vnd.google-apps.folder".Equals(file.MimeType),
                    _teamDrive,
                    false);
            }

            return serviceOwner;
        }

        /// <summary>
        /// Same-domain items without a forced copy are reused in place: their unknown permissions
        /// are deleted and the source item is located under the current parent. Otherwise the item
        /// is copied, ownership may be handed to the new owner, and the copy is located. The out
        /// values report whether a copy was made and which file it is.
        /// </summary>
        private File InsertOtherFile(InternalDocument document, File file, DriveService googleDriveServicePatch, IdTracker parentFolderIds, string newOwnerEmail, bool sameDomain,
            bool forceCopy, out bool copied, out File copiedFile)
        {
            copiedFile = null;
            copied = false;
            _logger.Debug("File: {0}, Same Domain: {1}, Team Drive operation: {2}", document.Id, sameDomain, _configuration.TeamDriveDomainMigrationOperation);
            // Same domain and no forced copy: the source item is reused in place after its unknown
            // permissions are stripped.
            if (sameDomain && !forceCopy)
            {
                // All unknown permission deletes go into one list handed to
                // BatchDeletePermissions.
                if (document.UnknownPermissionIds is not null && document.UnknownPermissionIds.Count > 0)
                {
                    _logger.Debug("Removing {0} unknown permissions for file: {1}", document.UnknownPermissionIds.Count, document.OriginalLocation);
                    List<PermissionsResource.DeleteRequest> deleteRequests = new List<PermissionsResource.DeleteRequest>();
                    foreach (string permId in document.UnknownPermissionIds)
                    {
                        var deletePermission = googleDriveServicePatch.Permissions.Delete(document.OriginalLocation, permId);
                        deletePermission.SupportsAllDrives = _teamDrive;
                        deleteRequests.Add(deletePermission);
                    }

                    BatchDeletePermissions(deleteRequests, googleDriveServicePatch, document.OriginalLocation, false);
                }

                return LocateDriveItem(document.OriginalLocation, googleDriveServicePatch, parentFolderIds.GetCurrentId(), false);
            }

            // Same-domain copies run as the source owner, then ownership is handed to the new
            // owner if different.
            DriveService driveService = sameDomain ? _serviceFactory.Drive(document.OwnerEmail, false) : googleDriveServicePatch;
            // Throws on failure, so nothing below runs and copied stays false.
            var chosenNewFile = CopyOrMoveFile(document, file, driveService);
            copiedFile = chosenNewFile;

            // Ownership is only handed over within the same domain, and only when the owner
            // changes.
            if (sameDomain && document.OwnerEmail != newOwnerEmail)
            {
                _logger.Debug("Inserting ownership permission for permission ID: {ServiceEmail}", newOwnerEmail);
                var permission = driveService.Permissions.Insert(
                    new Permission
                    {
                        Value = newOwnerEmail,
                        Role = "owner",
                        Type = "user"
                    },
                    chosenNewFile.Id);
                // The ownership grant sends no notification email to the new owner.
                permission.SendNotificationEmails = false;
                _ = permission.ExecuteWithRetry(
                    _configuration,
                    null,
                    ReturnBehaviour.Default,
                    chosenNewFile.Id,
                    -1,
                    null,
                    ScopeMessageType.Unknown,
                    null,
                    "CopyOrMoveSharedDriveFile");
            }

            // Set only after the copy, and any ownership transfer, succeeded.
            copied = true;
            return LocateDriveItem(chosenNewFile.Id, googleDriveServicePatch, parentFolderIds.GetCurrentId(), true);
        }

        /// <summary>
        /// Builds metadata for a new destination folder. It carries title, description, labels,
        /// public hash and version properties, the split source id and the source inheritance flag.
        /// The current tracked parent is used only for shared drive targets.
        /// </summary>
        private File CreateTeamDriveFile(InternalDocument document, IdTracker parentFolderIds, File.LabelsData labels)
        {
            List<ParentReference> parents = null;
            if (!string.IsNullOrEmpty(parentFolderIds.GetCurrentId()))
            {
                // An empty current id leaves parents null.
                parents = new List<ParentReference> { new ParentReference { Id = parentFolderIds.GetCurrentId() } };
            }

            var result = new File
            {
                Title = document.Title,
                MimeType = "application/vnd.google-apps.folder",
                Description = document.Description,
                Labels = labels
            };

            result.Properties = new List<Property>
            {
                new()
                {
                    Key = "ZenroVo-OriginHash",
                    Value = document.Hash,
                    Visibility = "PUBLIC"
                },
                new()
                {
                    Key = "ZenroVo-Version",
                    Value = VersionHelper.GetAppVersionString(),
                    Visibility = "PUBLIC"
                }
            };
            // Parents are only set for shared drive targets.
            result.Parents = _teamDrive ? parents : null;
            // Copied as is, so a null source flag stays null in the request.
            result.InheritedPermissionsDisabled = document.InheritedPermissionsDisabled;
            result.Properties.AddAll(GooglePropertyUtil.CreateSplitProperties("ZenroVo-OriginId", document.OriginalLocation));

            return result;
        }

        /// <summary>
        /// Builds the destination parent chain for a document from the collection setting. One
        /// collection for all gives only the shared drive root. One collection per folder gives the
        /// collection folder, when available, then the root. None gives the collection folder, then
        /// each mapped source parent from last to first. Any other type adds only the mapped source
        /// parents.
        /// </summary>
        private IdTracker GetCollectionParentIds(InternalDocument document)
        {
            var parentFolderIds = new IdTracker();
            switch (_configuration.DocumentsCollectionType)
            {
                case DocumentCollectionType.SingleCollectionIdForAll:
                    parentFolderIds.AddId(_sharedDriveRootId, ParentFolderKind.Parent);
                    return parentFolderIds;
                case DocumentCollectionType.CollectionIdPerFolder:
                    // EnsureCollectionNameFolder returns null on failure, and the collection level
                    // is then left out.
                    if (EnsureCollectionNameFolder() != null)
                    {
                        parentFolderIds.AddId(_rootDocumentsCollectionFolderId, ParentFolderKind.Collection);
                    }

                    parentFolderIds.AddId(_sharedDriveRootId, ParentFolderKind.Parent);
                    return parentFolderIds;
                case DocumentCollectionType.None:
                    if (EnsureCollectionNameFolder() != null)
                    {
                        parentFolderIds.AddId(_rootDocumentsCollectionFolderId, ParentFolderKind.Collection);
                    }

                    break;
            }

            // Parents are added from the last entry to the first.
            for (var i = document.ParentFolders.Count - 1; i >= 0; i--)
            {
                var currentFolder = document.ParentFolders[i];
                // A "root" source parent maps to the shared drive root id.
                if (currentFolder.Equals("root"))
                {
                    parentFolderIds.AddId(_sharedDriveRootId, ParentFolderKind.Parent);
                }
                else
                {
                    InternalDriveFileMapping internalDriveFileMapping = new InternalDriveFileMapping(_configuration);
                    internalDriveFileMapping.Id = currentFolder;
                    // Unmapped parents are skipped with a warning, so the tracker can end up with
                    // no parent entry for them.
                    if (internalDriveFileMapping.Load(currentFolder))
                    {
                        parentFolderIds.AddId(internalDriveFileMapping.DestinationId, ParentFolderKind.Parent);
                    }
                    else
                    {
                        _logger.Warn("Unable to locate new parent folder for original parent: {OldParentId}, for file: {DocumentId}", currentFolder, document.Id);
                    }
                }
            }

            return parentFolderIds;
        }

        /// <summary>
        /// Returns the id of the root folder named DocumentsCollectionName. It reuses the cached
        /// id, an existing folder, or a newly created one, and returns null on any failure.
        /// </summary>
        private string EnsureCollectionNameFolder()
        {
            lock (_idLock)
            {
                // Double-checked under a lock, so only one thread creates the collection folder.
                if (_rootDocumentsCollectionFolderId != null)
                {
                    return _rootDocumentsCollectionFolderId;
                }

                try
                {
                    var drive = _serviceFactory.Drive(_googleDriveUserAddress, false);
                    var listRequest = drive.Files.List();
                    listRequest.MaxResults = _configuration.ImportGoogleDriveMaxItems;
                    // Only non-trashed folders directly under the user's root are searched.
                    listRequest.Q = string.Format("mimeType = '{0}' and 'root' in parents and trashed = false", "application/vnd.google-apps.folder");
                    var folders = listRequest.ExecuteWithRetry(
                        _configuration,
                        null,
                        ReturnBehaviour.Default,
                        null,
                        -1,
                        null,
                        ScopeMessageType.Unknown,
                        null,
                        "EnsureCollectionNameFolder");
                    // An existing root folder with the same name is reused, exact case, within the
                    // first page of results.
                    foreach (var folder in folders.Items)
                    {
                        if (folder.Title.Equals(_configuration.DocumentsCollectionName))
                        {
                            _rootDocumentsCollectionFolderId = folder.Id;
                            return _rootDocumentsCollectionFolderId;
                        }
                    }

                    // Created under the acting user's root with the configured name.
                    var insertRequest = drive.Files.Insert(new File
                    {
                        Title = _configuration.DocumentsCollectionName,
                        MimeType = "application/vnd.google-apps.folder"
                    });
                    _rootDocumentsCollectionFolderId = insertRequest.ExecuteWithRetry(
                        _configuration,
                        null,
                        ReturnBehaviour.Default,
                        null,
                        -1,
                        null,
                        ScopeMessageType.Unknown,
                        null,
                        "EnsureCollectionNameFolder").Id;
                    return _rootDocumentsCollectionFolderId;
                }
                catch (Exception exception)
                {
                    _logger.Warn("Unable to create named Document collection: {ConfigurationDocumentsCollectionName}. {ExMessage}", _configuration.DocumentsCollectionName, exception.Message);
                    // Failure returns null, and callers then skip the collection level.
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets a destination item by id with a fixed field list. NotFound yields null, and on a
        /// shared drive an item from another drive also yields null.
        /// </summary>
        private File GetExistingItem(InternalDocument document, string userEmail, string originalLocation)
        {
            var requestOldFile = _serviceFactory
                .Drive(userEmail, false)
                .Files
                .Get(originalLocation);
            requestOldFile.SupportsAllDrives = _teamDrive;
            // Limits the response to the fields used by later steps, such as parents, modified
            // date, owners and the inheritance flag.
            requestOldFile.Fields = "inheritedPermissionsDisabled,id,parents(id,isRoot),title,properties,modifiedDate,owners/isAuthenticatedUser,owners/emailAddress,driveId,mimeType,labels/trashed";
            var existingItem = requestOldFile.ExecuteWithRetry(
                _configuration,
                new List<HttpStatusCode> { HttpStatusCode.NotFound },
                ReturnBehaviour.Null,
                originalLocation,
                -1,
                null,
                ScopeMessageType.Unknown,
                null,
                "GetExistingItem");
            // On shared drives, items found in another drive are ignored.
            if (_teamDrive && existingItem != null && _sharedDriveRootId != existingItem.DriveId)
            {
                _logger.Debug("Folder {DocumentId} exists (from direct Get) but is not contained in this Team Drive, ignoring", document.Id);
                existingItem = null;
            }

            return existingItem;
        }

        /// <summary>
        /// For the user's own items on personal drives, resolves the new owner and requires that
        /// address to be a destination user. Every other case returns the given address unchanged.
        /// </summary>
        private string ValidateNewOwner(InternalDocument document, string newOwnerEmail, bool folder)
        {
            if (!_teamDrive && !document.IsTeamDriveItem && document.IsOwnDocument)
            {
                newOwnerEmail = ResolveNewOwnerEmail(document, newOwnerEmail, folder);
                // Ownership can only move to a known destination user.
                if (!_destinationUsers.ContainsKey(newOwnerEmail))
                {
                    throw new GoogleImporterException($"New owning user '{newOwnerEmail}' does not exist in the destination domain");
                }
            }

            return newOwnerEmail;
        }

        /// <summary>
        /// Finds our ACL entry matching a destination permission. Users and groups match by email
        /// ignoring case, domains by domain name and with-link flag, and "anyone" by type name and
        /// with-link flag. Other types, or no match, give null.
        /// </summary>
        private static AclItem LocateMatchingDriveItemAcl(List<AclItem> ourAcls, Permission teamDriveExistingFilePermission)
        {
            AclItem matchingAcl = null;
            // Users and groups match by email. Domain and anyone permissions also need the same
            // with-link setting.
            if ("user".Equals(teamDriveExistingFilePermission.Type) || "group".Equals(teamDriveExistingFilePermission.Type))
            {
                matchingAcl = ourAcls
                    .FirstOrDefault(x => x.User.Equals(teamDriveExistingFilePermission.EmailAddress, StringComparison.OrdinalIgnoreCase));
            }
            else if ("domain".Equals(teamDriveExistingFilePermission.Type))
            {
                matchingAcl = ourAcls
                    .FirstOrDefault(x =>
                    {
                        if (x.User.Equals(teamDriveExistingFilePermission.Domain,
                            StringComparison.OrdinalIgnoreCase))
                        {
                            return x.WithLink == teamDriveExistingFilePermission.WithLink;
                        }

                        return false;
                    });
            }
            else if ("anyone".Equals(teamDriveExistingFilePermission.Type))
            {
                matchingAcl = ourAcls
                    .FirstOrDefault(x =>
                    {
                        // An "anyone" ACL is stored with User equal to the literal type name.
                        if (x.User.Equals(teamDriveExistingFilePermission.Type,
                            StringComparison.OrdinalIgnoreCase))
                        {
                            return x.WithLink == teamDriveExistingFilePermission.WithLink;
                        }

                        return false;
                    });
            }

            return matchingAcl;
        }

        /// <summary>
        /// Patches a Drive item with the given fields and returns true on success. Any failure,
        /// including a 412 from the listed status, is logged as a warning and returns false.
        /// </summary>
        private bool PatchFile(File patch, DriveService drive, bool forContentAccess)
        {
            bool patched = false;
            try
            {
                _logger.Debug("Attempting to patch file: {FileId}", patch.Id);
                var request = drive.Files.Patch(patch, patch.Id);
                // The modified date in the patch is applied rather than being replaced by the
                // current time.
                request.SetModifiedDate = true;
                // Shared drive support is requested for content access or when this importer works
                // on a shared drive.
                request.SupportsAllDrives = forContentAccess || _teamDrive;
                request.ETagAction = ETagAction.Ignore;
                request.ExecuteWithRetry(
                    _configuration,
                    new List<HttpStatusCode> { HttpStatusCode.PreconditionFailed },
                    ReturnBehaviour.Throw,
                    patch.Id,
                    -1,
                    null,
                    ScopeMessageType.Unknown,
                    null,
                    "PatchDriveItem");

                patched = true;
            }
            catch (Exception exception)
            {
                _logger.Warn("Unable to patch file: {FileId}. {ExMessage}", patch.Id, exception.Message);
            }

            return patched;
        }

        /// <summary>
        /// Creates a shortcut to the target under the parent only when no shortcut carrying that
        /// target id property is found. It records the target only when creation returns a result.
        /// </summary>
        private void AddShortcutToParent(File file, string parentId, string targetId, DriveService drive, string ownerEmail)
        {
            if (!ShortcutExists(drive, targetId))
            {
                _logger.Trace("Adding Shortcut to parent: {ParentId}, for File: {FileId}", parentId, file.Id);
                if (CreateShortcut(drive, file, parentId, targetId, ownerEmail) != null)
                {
                    // The set of targets records only shortcuts this session created.
                    _addedShortcutTargetIds.Add(targetId);
                }
            }
        }

        /// <summary>
        /// True when any item carries the shortcut-target property with this target id. The search
        /// ignores the parent, so a shortcut to the same target anywhere in the searched corpus
        /// counts.
        /// </summary>
        private bool ShortcutExists(DriveService drive, string targetId)
        {
            var properties = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("ZenroVo-ShortcutTargetId", targetId)
            };
            var files = FindFilesByProperties(properties, drive, "PUBLIC", null, "default", "or");
            _logger.Trace("Found {Count} items for {Property} {Value}", files.Count, "ZenroVo-ShortcutTargetId", targetId);
            return files.Any();
        }

        /// <summary>
        /// Returns a Drive service acting as the recorded owner of the parent folder, or as
        /// userEmail when none is recorded. The chosen address is also returned through ownerEmail.
        /// </summary>
        private DriveService GetFolderOwnerService(string parentId, string userEmail, out string ownerEmail)
        {
            // Folder owners recorded earlier take precedence. Otherwise the caller's account is
            // used.
            if (_folderOwnerEmails.ContainsKey(parentId))
            {
                _logger.Trace("Getting service for folder: {ParentId} owner: {NewFolderOwnersParentId}", parentId, _folderOwnerEmails[parentId]);
                ownerEmail = _folderOwnerEmails[parentId];
            }
            else
            {
                _logger.Trace("Getting service for folder: {ParentId} default owner email: {UserEmail}", parentId, userEmail);
                ownerEmail = userEmail;
            }

            return _serviceFactory.Drive(ownerEmail, false);
        }

        /// <summary>
        /// Resolves each source parent, from last to first, to a destination id. Null or "root"
        /// maps to the shared drive root, and a folder in this batch is imported recursively first.
        /// After that come the stored mapping and a property search of the drive. A parent that
        /// none of these resolves is logged and left out.
        /// </summary>
        private IdTracker GetParentFolderIds(InternalDocument document, IDbAccess db, Dictionary<string, InternalDocument> folderMap, string userEmail)
        {
            _logger.Debug("Getting parent folder Ids for folder: {FolderTitle} ({FolderId}). Parent Folders: {ParentFolders}",
                document.Title, document.Id, string.Join(",", document.ParentFolders));
            var importedParentFolderIds = new IdTracker();
            for (var i = document.ParentFolders.Count - 1; i >= 0; i--)
            {
                var parentFolderId = document.ParentFolders[i];
                // A null or "root" parent maps to the shared drive root.
                if (parentFolderId is null || parentFolderId.Equals("root"))
                {
                    importedParentFolderIds.AddId(_sharedDriveRootId, ParentFolderKind.Parent);
                    _logger.Trace("Folder: {FolderTitle} ({FolderId}) has Root Parent Folder: {ParentFolder}", document.Title, document.Id, _sharedDriveRootId);
                    continue;
                }

                if (folderMap.TryGetValue(parentFolderId, out var parentIdDocument))
                {
                    // Parents found in the batch are imported first, recursively, so the child has
                    // a destination parent.
                    var importedParentFolderId = ImportFolder(parentIdDocument, db, folderMap, userEmail);
                    if (importedParentFolderId is not null)
                    {
                        importedParentFolderIds.AddId(importedParentFolderId, ParentFolderKind.Parent);
                        _logger.Trace("Folder: {FolderTitle} ({FolderId}) has Parent Folder from folder map: {ParentFolder}", document.Title, document.Id,
                            importedParentFolderId);
                    }

                    continue;
                }

                _logger.Debug("{ParentId} not found in folder map. Try to load from InternalDriveFileMapping.", parentFolderId);
                var internalDriveFileMapping = new InternalDriveFileMapping(_configuration);
                internalDriveFileMapping.Id = parentFolderId;
                if (internalDriveFileMapping.Load(parentFolderId))
                {
                    importedParentFolderIds.AddId(internalDriveFileMapping.DestinationId, ParentFolderKind.Parent);
                    continue;
                }

                _logger.Debug("{ParentId} not found in InternalDriveFileMapping. Try to load from GoogleDrive.", parentFolderId);
                var drive = _serviceFactory.Drive(userEmail, false);
                var newDoc = LocateExistingDriveItem(parentFolderId, drive, _sharedDriveRootId, true, null, null, false, false);
                if (newDoc is not null)
                {
                    importedParentFolderIds.AddId(newDoc.Id, ParentFolderKind.Parent);
                }
                else
                {
                    _logger.Debug("Unable to find parent folder: {ParentId}", parentFolderId);
                }
            }

            return importedParentFolderIds;
        }

        /// <summary>
        /// Reads the item's ACLs and finds the entry for userEmail, ignoring case. Without one the
        /// result is false. With requireOwnership, only owner or organizer counts, and
        /// ownershipRequired reports a lesser role.
        /// </summary>
        private bool IsSharedWithUser(InternalDocument document, DriveService drive, string userEmail, bool requireOwnership, out bool ownershipRequired)
        {
            ownershipRequired = false;
            string ownerEmail = null;
            var userAcl = _googleDriveAclReader
                .GetAcls(drive, document.OriginalLocation, ref ownerEmail, document.IsFolder, _teamDrive)
                .FirstOrDefault(x => userEmail.Equals(x.User, StringComparison.OrdinalIgnoreCase));
            if (userAcl == null)
            {
                return false;
            }

            if (requireOwnership)
            {
                // Only owner or organizer satisfies ownership. A lesser role sets
                // ownershipRequired.
                ownershipRequired = !"owner".Equals(userAcl.Role) && !"organizer".Equals(userAcl.Role);
                return !ownershipRequired;
            }

            return true;
        }

        /// <summary>
        /// Checks a member in order: non-empty, valid email, the _maasMigration bypass, then group
        /// existence or user existence with Drive enabled. allowUnmappedUser lets a failing user
        /// pass but never a missing group. On success reason is empty.
        /// </summary>
        private bool ValidateSharedDriveMember(string email, string memberType, out string reason, bool allowUnmappedUser)
        {
            if (string.IsNullOrEmpty(email))
            {
                reason = "Email is empty";
                return false;
            }

            if (!StringUtil.IsValidEmail(email))
            {
                reason = $"Shared drive member '{email}' is not a valid email. Skipping.";
                _logger.Debug(reason);
                return false;
            }

            // In this mode, membership is not checked beyond the email format.
            if (_maasMigration)
            {
                reason = $"Maas team drive migration, skip validation for {email}";
                _logger.Debug(reason);
                return true;
            }

            // The member type must be exactly "group". Any other value takes the user branch.
            if (memberType.Equals("group"))
            {
                if (!_destinationGroups.Contains(email))
                {
                    reason = $"Shared drive member '{email}' (group) does not exist at the destination. Skipping.";
                    _logger.Debug(reason);
                    return false;
                }
            }
            else if (!_destinationUsers.ContainsKey(email) || !_gSuiteUserResolver.ValidateUserHasDriveEnabled(email))
            {
                if (!allowUnmappedUser)
                {
                    reason = $"Mapped shared drive member '{email}' does not exist at the destination, or does not have Drive enabled. Skipping.";
                    _logger.Debug(reason);
                    return false;
                }
            }

            reason = string.Empty;
            return true;
        }

        /// <summary>
        /// True when either the alternate user setting or the listed users setting is on.
        /// </summary>
        private bool AllowAlternateOrListedUsers()
        {
            return _configuration.ImportGoogleAllowAlternateUser || _configuration.GoogleMigrateItemsFromListedUsers;
        }

        private bool AllowAlternateUser()
        {
            return _configuration.ImportGoogleAllowAlternateUser;
        }

        /// <summary>
        /// Exact, case-sensitive comparison of the organizer's email with the configured admin
        /// name.
        /// </summary>
        private bool IsAdminUser(Permission organizer)
        {
            return string.Equals(organizer.EmailAddress, _configuration.GMailAdminName);
        }

        /// <summary>
        /// Per-call state shared by the dispatch loop and all work items of one
        /// ImportDocumentBatches call. The loop reads ThreadException to stop starting items and
        /// rethrows it after every worker has finished.
        /// </summary>
        private sealed class DocumentImportContext
        {
            public GoogleDriveImporter Importer;
            public DisposableStreamGetter StreamGetter;
            public GetRefreshedSourceFileHash RefreshSourceFileHash;
            /// <summary>
            /// Three lists in priority order: folders, other documents, shortcuts.
            /// </summary>
            public List<List<InternalDocument>> DocumentLists;
            /// <summary>
            /// The database handle opened for this call and used by every item.
            /// </summary>
            public IDbAccess Database;
            public Exception ThreadException;
            /// <summary>
            /// Counts running items. Dispatch waits on it, and the final wait blocks until it has
            /// drained.
            /// </summary>
            public ThreadCountMonitor ThreadCountMonitor;

            /// <summary>
            /// Depth is measured within the folder list, so it depends on DocumentLists[0] being
            /// set first.
            /// </summary>
            internal int GetFolderDepth(InternalDocument document)
            {
                return Importer.GetChildFolderDepth(DocumentLists[0], document);
            }
        }

        private sealed partial class DocumentWorkItem
        {
            /// <summary>
            /// The document this item imports.
            /// </summary>
            public InternalDocument Document;
            /// <summary>
            /// The account the item runs as, either the import user or a rotated administrative
            /// account.
            /// </summary>
            public string UserEmail;
            /// <summary>
            /// The monitor count right after this item claimed its slot.
            /// </summary>
            public int ThreadIndex;
            public DocumentImportContext Context;
        }

        /// <summary>
        /// Holds one comment batch: the holders queued into it, the request itself and the results
        /// dictionary. RunBatch is the delegate handed to the retry executer.
        /// </summary>
        private sealed class CommentBatchContext
        {
            public Dictionary<string, string> Results;
            public List<CommentInsertHolder> Holders;
            public GoogleDriveImporter Importer;
            public string FileId;
            public BatchRequest Batch;

            internal void RunBatch()
            {
                Importer.ExecuteCommentBatch(Batch);
            }
        }

        private sealed partial class CommentRequestContext
        {
            /// <summary>
            /// Pairs one comment holder with the batch it was queued into, for use by its
            /// completion callback.
            /// </summary>
            public CommentInsertHolder Holder;
            public CommentBatchContext BatchContext;
        }

        private sealed partial class FileParallelContext
        {
            /// <summary>
            /// Shared by every parallel ProcessComment call for one file: the document, the
            /// destination file and the ACLs added to it.
            /// </summary>
            public InternalDocument Document;
            public GoogleDriveImporter Importer;
            public File File;
            public HashSet<string> AddedAcls;
        }
    }
}
