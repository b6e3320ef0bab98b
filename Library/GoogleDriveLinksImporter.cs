/*
 * Imports Drive documents for one user or, in multi-folder mode, under the admin account, and
 * prepares the link updater, OOXML rewriter and modified-date preserver used on them. The
 * constructor settles the target email. ApplyStatistics must run before ProcessFiles, because Init
 * creates the Drive client, the lock manager, the import log and the link-handling helpers.
 * ProcessDocuments loads and de-duplicates the documents, then runs ImportDoc on worker tasks,
 * throttled by a shared ThreadCountMonitor. The first worker failure stops further scheduling and
 * is rethrown once all tasks finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.LinkParser;
using MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;
using Google.GData.Client;

internal sealed partial class GoogleDriveLinksImporter : UserImporterBase, IMigrationSession
{
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("GoogleDriveLinksParserImporter");

    private IGlobalLockManager _lockMgr;
    private GoogleLinkUpdater _linkUpdater;
    private OoxmlBinaryRewriter _ooxmlRewriter;
    private IDriveModifiedDatePreserver _datePreserver;
    private GoogleDriveFileImporter _importLog;

    public GoogleDriveLinksImporter(Configuration configuration, UserConfiguration user, bool foldersOnly, GoogleAdminService googleAdmin, bool multiFolderMode, ILinkMappingProvider? linkMappingProvider = null, Func<ISharingLinkResolver>? linkResolverFactory = null)
        : base(configuration, user, foldersOnly)
    {
        // The mapping provider and resolver factory are optional. When they are null,
        // GoogleFinalActions builds them from the configuration instead.
        _linkMappingProvider = linkMappingProvider;
        _linkResolverFactory = linkResolverFactory;
        _googleAdmin = googleAdmin;
        _userDriveChecker = new GoogleUserDriveChecker(configuration, false);
        _userId = user.ImportName;
        _multiFolderMode = multiFolderMode;
        _serviceFactory = new GoogleServiceFactory(_configuration);

        // The email is chosen in a fixed order of cases. Multi-folder mode always uses the admin
        // account. A user is looked up in the directory. Any other object type gets
        // ImportName@GMailDomain.
        if (multiFolderMode)
        {
            _email = _configuration.GMailAdminName;
        }
        else if (user.ObjectType.Equals(UserType.User))
        {
            var email = googleAdmin.GetUserEmail(user.ImportName);

            if (email != null)
            {
                // The directory may return a bare name rather than a full address. For example,
                // "jdoe" becomes "jdoe@" followed by GMailDomain, while a value that is already a
                // valid email is kept as returned.
                if (!StringUtil.IsValidEmail(email))
                {
                    _email = $"{email}@{_configuration.GMailDomain}";
                }
                else
                {
                    _email = email;
                }

                _logger.Debug("Resolved case-sensitive email for import user to: {UserEmail}", _email);
            }
            else
            {
                // An unknown user fails at construction time, before any session state exists.
                throw new GoogleImporterException($"User {user.ImportName} does not exist");
            }
        }
        else
        {
            _email = $"{user.ImportName}@{_configuration.GMailDomain}";
        }
    }

    private bool _importInit = false;

    private readonly ILinkMappingProvider? _linkMappingProvider;
    private readonly Func<ISharingLinkResolver>? _linkResolverFactory;
    /// <summary>
    /// Drive accounts that documents are spread over in multi-folder mode. ProcessDocuments rotates
    /// through it, and GetMaxThreads scales the thread limit by its size.
    /// </summary>
    private readonly Queue<string> _sharedDrivesListIndex = new Queue<string>();

    public GoogleDriveFileImporter GetImportLog()
    {
        return _importLog;
    }

    private void SetImportLog(GoogleDriveFileImporter importLog)
    {
        _importLog = importLog;
    }

    public void ApplyStatistics(IUserStatistics status, bool forcePlatformChange = false, bool? performLicenseCheck = null)
    {
        Init(status, forcePlatformChange, performLicenseCheck);
    }

    private void Init(IUserStatistics status, bool forcePlatformChange, bool? performLicenseCheck)
    {
        // We have already been done initialization
        if (_importInit && forcePlatformChange == false) return;

        _importInit = true;

        _status = status;

        SetExportPlan();

        _client = _serviceFactory.Drive(_email, false);

        var adminClient = _serviceFactory.Drive(_configuration.GMailAdminName, false);

        _lockMgr = GetLockManager();

        // The top org unit is resolved while holding a global lock keyed on the user's ImportName,
        // so concurrent sessions for the same name do not resolve it at the same time. The lock is
        // released at the end of this block.
        if (_multiFolderMode && _orgUnitId == "root")
        {
            var internalDocument = new InternalDocument(_configuration, _user.ImportName);
            internalDocument.OriginalLocation = _user.ImportName;
            using var lockHandle = _lockMgr.AquireLock(internalDocument, _configuration.GMailAdminName, _configuration.MigrationPlatform);
            _orgUnitId = GetTopOrgOfDefaultUser(_user.ImportName, performLicenseCheck).Id;
        } // if

        // The import log is created only after the org unit has been resolved, so it receives the
        // final _orgUnitId.
        SetImportLog(new GoogleDriveFileImporter(_configuration, _user, _googleAdmin, _email, _multiFolderMode, _orgUnitId, _orgUnitPath, _targetDriveId));

        GoogleFinalActions();
    }

    public void ProcessFiles(List<string> docIds, Action<Exception> errorCallback, DisposableStreamGetter getStream, bool foldersOnly, GetRefreshedSourceFileHash getSrcHash)
    {
        ProcessDocuments(docIds, errorCallback, getStream, foldersOnly, getSrcHash);
    }

    public void Complete()
    {
        _logger.Debug("Skipping default shared drive organizer cleanup for GoogleDriveLinksParserImporter.");
        // Only empties the shared-drive rotation queue. No cleanup is sent to Drive.
        while (_sharedDrivesListIndex.Count > 0)
        {
            _sharedDrivesListIndex.Dequeue();
        }
    }

    /// <summary>
    /// Imports into Google Drive the documents with the specified ids.
    /// </summary>
    /// <param name="docIds">The document ids, or null for all documents of the user.</param>
    /// <param name="errorCallback">The error callback.</param>
    /// <param name="getStream"></param>
    /// <param name="foldersOnly"></param>
    /// <param name="getSrcHash"></param>
    /// <exception cref="GoogleImporterException"></exception>
    internal void ProcessDocuments(List<string> docIds, Action<Exception> errorCallback, DisposableStreamGetter getStream, bool foldersOnly, GetRefreshedSourceFileHash getSrcHash)
    {
        try
        {
            // This exception is raised inside the try block, so it reaches errorCallback like any
            // other failure, or is rethrown when there is no callback.
            if (foldersOnly) throw new NotImplementedException("Folders only migration is not supported in Google Drive Links Parser importer.");
            //get the docs for processing
            Dictionary<string,InternalDocument> intDict = new Dictionary<string, InternalDocument>();
            var docs = DbAccessFactory.Create(_configuration, typeof(InternalDocument), _userId,
                inheritedMembers: true, forceNonLocal: false, selectOnly: false);
            // A null docIds means all non-folder entries stored for this user. An empty list is
            // kept as is, and nothing is imported.
            docIds ??= docs.GetEntries(new Dictionary<string, object>()
            {
                { "UserId", _userId },
                { "IsFolder", false }
            }, false).Select(entry => entry.Id).ToList();
            _logger.Debug("Loading {IdsCount} documents for migration", docIds.Count);
            foreach (var docId in docIds)
            {
                if (string.IsNullOrEmpty(docId))
                {
                    _logger.Warn("Skipping document with null or empty ID");
                    continue;
                }
                InternalDocument doc = new InternalDocument(_configuration, _userId);
                doc.Load(docId);
                if (string.IsNullOrEmpty(doc.OriginalLocation))
                {
                    _logger.Warn("Skipping document {DocumentId} with null or empty OriginalLocation", docId);
                    continue;
                }
                doc.AclList.Sort();
                // Documents are keyed by OriginalLocation, so the first id loaded for a location
                // wins and later ones are only logged. The ACL list is sorted before the document
                // is stored.
                if (!intDict.TryAdd(doc.OriginalLocation, doc))
                {
                    _logger.Warn("Already processed document from location: {DocumentOriginalLocation}", doc.OriginalLocation);
                }
            }

            Exception threadException = null;
            ThreadCountMonitor threadCounter = new ThreadCountMonitor();
            var docsToProcess = intDict.Values.ToList();
            List<List<InternalDocument>> queueToProcess = new List<List<InternalDocument>>();
            // Shortcuts and folders are filtered out here, so only plain files reach ImportDoc.
            // The outer list holds this single batch.
            queueToProcess.Add(docsToProcess.Where(hst => !hst.IsShortcut && !hst.IsFolder).ToList());
            foreach (var docQueue in queueToProcess)
            {
                foreach (InternalDocument doc in docQueue)
                {
                    // Checked before each document is scheduled, so a stop request ends the loop
                    // by throwing. The throw goes through the catch below.
                    if (Controller.Stop) throw new GoogleImporterException("Import stopped");
                    // A worker stores its failure in threadException. Volatile.Read makes that
                    // store visible here, and scheduling then stops while tasks already started
                    // run on.
                    if (Volatile.Read(ref threadException) != null) break;
                    MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration,_logger,doc.Id);
                    _logger.Debug("Waiting on thread availability, current count: {0}, allowed: {1}", threadCounter.Count, _configuration.DocumentsThreadCount);
                    // Blocks until fewer than GetMaxThreads workers are active. The count is then
                    // incremented on this thread, before the task starts, so the slot is reserved
                    // even if the task is slow to begin.
                    threadCounter.Wait(GetMaxThreads());
                    var currentThreadCount = threadCounter.Increment();
                    _logger.Trace("Thread available, proceeded. Current count (after increment): {ThreadCount}", currentThreadCount);
                    string gmail = _email;
                    // Round robin over the shared-drive accounts. With the queue [a, b, c], the
                    // first document goes to a and leaves [b, c, a], and the second goes to b.
                    // gmail, doc and currentThreadCount are fresh per iteration, so each task
                    // keeps its own values.
                    if (_multiFolderMode && _sharedDrivesListIndex.Count > 0)
                    {
                        gmail = _sharedDrivesListIndex.Dequeue();
                        _sharedDrivesListIndex.Enqueue(gmail);
                    }
                    Task.Factory.StartNew(() =>
                    {
                        ImportDoc(getStream, doc, errorCallback, foldersOnly, getSrcHash, gmail, ref threadException, threadCounter, currentThreadCount);
                    });
                }
            }
            _logger.Trace("Document threads all started, waiting on completion threads: {ThreadCounterCount}", threadCounter.Count);
            // Waits for every started task. Only then is a recorded worker failure rethrown, so no
            // task is still running when the method exits.
            threadCounter.WaitForCompletion();

            if (Volatile.Read(ref threadException) != null)
            {
                throw threadException;
            }
        }
        catch (Exception ex)
        {
            // For GData request failures, the server's ResponseString is logged as well, since the
            // message alone is often not enough.
            if (ex is GDataRequestException rxc)
            {
                _logger.Error(rxc, "Unexpected exception processing import. Message is: {ExMessage}", rxc.Message);
                _logger.Error(rxc, "Further detail. Message is: {ResponseMessage}", rxc.ResponseString);
            }
            else
            {
                _logger.Error(ex, "Unexpected exception processing import. Message is: {ExMessage}", ex.Message);
            }

            // With a callback, failures are reported wrapped in an ImportException and the method
            // returns normally. Without one, the original exception propagates.
            if (errorCallback != null)
            {
                errorCallback(new ImportException("Unexpected exception processing import. Message is: " + ex.Message, ex));
            }
            else
            {
                throw;
            }
        } // using
    } // GoogleDriveLinksImporter.ProcessDocuments

    /// <summary>
    /// Sets up the link updater, the OOXML rewriter and the modified date preserver
    /// </summary>
    private void GoogleFinalActions()
    {
        var mappingProvider = _linkMappingProvider ?? LinkParserPlatformResolver.BuildProvider(_configuration);
        _logger.Info("Initialized LinkUpdater with {Count} file mappings (source: {SourcePlatform})",
            mappingProvider.Count, _configuration.MigrationPlatform);
        // One scanner and one mapping provider are shared by the link updater and the OOXML
        // rewriter, so both resolve links from the same mappings.
        var scanner = LinkParserPlatformResolver.BuildScanner(_configuration, mappingProvider, _linkResolverFactory);
        _linkUpdater = new GoogleLinkUpdater(_serviceFactory, mappingProvider, _configuration, scanner);
        _ooxmlRewriter = new OoxmlBinaryRewriter(_serviceFactory, _multiFolderMode, scanner, mappingProvider, _configuration);
        _datePreserver = new DriveModifiedDatePreserver(_serviceFactory, _multiFolderMode, _configuration);
    }

    private int GetMaxThreads()
    {
        if (!_multiFolderMode)
        {
            return _configuration.DocumentsThreadCount;
        }

        // In multi-folder mode the limit is per account. For example, a DocumentsThreadCount of 4
        // with 3 queued accounts allows 12 concurrent documents. An empty queue falls back to the
        // plain setting.
        int queueCount = _sharedDrivesListIndex?.Count ?? 0;
        if (queueCount <= 0)
        {
            return _configuration.DocumentsThreadCount;
        }

        return _configuration.DocumentsThreadCount * queueCount;
    }

    private static MessageType GetReportType()
    {
        return MessageType.DriveLink;
    }
} // class GoogleDriveLinksImporter
