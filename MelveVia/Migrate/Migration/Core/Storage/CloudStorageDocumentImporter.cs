/*
 * Imports one user's documents from cloud storage in batches of 100 ids. Each id is loaded into an
 * InternalDocument, and items whose original location was already seen are dropped.
 * ProcessDocuments drives the batches. A folders-only batch goes through Parallel.ForEach with up
 * to 10 workers via ProcessDocument. Any other batch starts one thread per item, capped by
 * DocumentsThreadCount, via ProcessDocumentWithResults. Both paths reach the per-document
 * ProcessConcurrent overload, which retries ActionProcessDocument and, for Google exports, may run
 * a second pass that ignores hash mismatches, while failures are written as BatchResults under
 * _updateResultsLock because many threads report at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Extensions;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public partial class CloudStorageDocumentImporter : CloudStorageImporter
    {
        /// <summary>
        /// Set once in the constructor from the import platform and never changed afterwards.
        /// </summary>
        private readonly DocumentLocationType _documentLocationType;
        /// <summary>
        /// One executor is shared by every worker thread, so the first and the hash-override pass
        /// in ProcessConcurrent both use the same retry settings.
        /// </summary>
        private readonly RetryExecuterBase _retryExecuter = new(new RetryExecuterManualConfiguration(10, 100, 10000));
        /// <summary>
        /// Serializes every ItemResultsHelper.ProcessResults call in this class, since thread-pool
        /// workers and manually started threads report results at the same time.
        /// </summary>
        private readonly object _updateResultsLock = new();
        public CloudStorageDocumentImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics,
            CloudStorageService storageService) : base(configuration, userConfiguration, userStatistics, storageService,
            StorageObjectType.Documents, typeof(InternalDocument))
        {
            // Any import platform other than Azure, Google Cloud Storage or Amazon falls through
            // to GoogleStorage.
            switch (_configuration.MigrationPlatformImport)
            {
                case MigrationPlatformImport.AzureStorage:
                    _documentLocationType = DocumentLocationType.AzureStorage;
                    break;
                case MigrationPlatformImport.GoogleCloudStorage:
                    _documentLocationType = DocumentLocationType.GoogleStorage;
                    break;
                case MigrationPlatformImport.AmazonStorage:
                    _documentLocationType = DocumentLocationType.AmazonStorage;
                    break;
                default:
                    _documentLocationType = DocumentLocationType.GoogleStorage;
                    break;
            }
        }

        private static readonly Logger Logger = LogManager.GetLogger("CloudStorageDocumentImporter");

        /// <summary>
        /// When ids is null, the list is read from the database using this user's id and the
        /// foldersOnly flag. An error that escapes a batch ends the whole run: it is logged, then
        /// either handed to threadExceptionCallback or rethrown if no callback was given.
        /// </summary>
        public void ProcessDocuments(List<string> ids, CloudStorageThreadExceptionCallback threadExceptionCallback, Interfaces.DisposableStreamGetter sourceStreamGetter, bool foldersOnly)
        {
            try
            {
                _userStatistics.UpdateStatus("Initializing", MigrationState.InProgress);

                if (ids == null)
                {
                    var arguments = new Dictionary<string, object>
                    {
                        ["userId"] = _userId,
                        [nameof(foldersOnly)] = foldersOnly,
                    };
                    ids = _dbAccess.GetEntries(arguments, false).Select(m => m.Id).ToList();
                }

                Logger.Debug("Total ids: {0}", ids.Count);

                // Lives across all batches, so a location seen in an earlier batch is also skipped
                // in later ones; if ids a and b both load location "x/y", only a is kept and b is
                // logged as a duplicate.
                HashSet<string> ensureUniqueHashes = [];

                // Each batch is fully drained, with every thread finished, before the next 100 ids
                // are loaded.
                foreach (string[] subset in ids.ChunkItems(100))
                {
                    Logger.Debug("Processing '{0}' items this pass", subset.Count());

                    // Keyed by original location, which the uniqueness check below keeps free of
                    // repeats, so Add cannot throw on a duplicate key.
                    Dictionary<string, InternalDocument> dictionary = new();

                    foreach (string id in subset)
                    {
                        InternalDocument item = new(_configuration, _userId);
                        item.Load(id);
                        SetDocumentLocationProperties(item);

                        if (!ensureUniqueHashes.Contains(item.CloudStorageOriginalLocation))
                        {
                            ensureUniqueHashes.Add(item.CloudStorageOriginalLocation);
                            dictionary.Add(item.CloudStorageOriginalLocation, item);
                        }
                        else
                        {
                            Logger.Warn("Skip duplicate id {0}", item.CloudStorageOriginalLocation);
                        }
                    }

                    // Any worker that fails writes here and the last write wins; a set value stops
                    // further threads in this batch from starting and is rethrown after the batch
                    // drains.
                    Exception exception = null;

                    var threadCount = 0;

                    // Folders-only batches never reach the thread loop below; continue moves
                    // straight on to the next batch.
                    if (foldersOnly)
                    {
                        try
                        {
                            ProcessConcurrent(dictionary, sourceStreamGetter);
                            continue;
                        }
                        catch (Exception e)
                        {
                            exception = e;
                            continue;
                        }
                    }

                    foreach (string id in dictionary.Keys)
                    {
                        // Checked before each thread is started; the abort goes to the outer catch
                        // without waiting for threads already running.
                        if (Controller.Stop)
                        {
                            throw new CoreImportException("Abort");
                        }

                        if (exception != null)
                        {
                            break;
                        }

                        MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, Logger, id);

                        Logger.Trace("*** START {0} {1}", threadCount, _configuration.DocumentsThreadCount);

                        // Polls every 100 ms until a slot frees; with DocumentsThreadCount 4 and
                        // four threads running, the fifth item waits here until one of them
                        // decrements the counter.
                        while (threadCount >= _configuration.DocumentsThreadCount)
                        {
                            Thread.CurrentThread.Join(100);
                        }

                        // Incremented on the dispatching thread before the worker starts, so the
                        // next pass of the gate already counts this slot as taken.
                        Interlocked.Increment(ref threadCount);
                        Logger.Trace("*** APPROVED {0}", threadCount);

                        new Thread(() =>
                        {
                            // id is the foreach variable, which C# captures fresh per iteration,
                            // so each thread reads its own dictionary entry.
                            InternalDocument doc = dictionary[id];

                            try
                            {
                                DocumentLocationType type = doc.StreamType;
                                if (type == DocumentLocationType.Google ||
                                    type == DocumentLocationType.FileSystem ||
                                    type == DocumentLocationType.OneDriveStream ||
                                    type == DocumentLocationType.DropboxStream ||
                                    type == DocumentLocationType.BoxStream ||
                                    type == DocumentLocationType.SharePoint ||
                                    type == DocumentLocationType.AzureStorage ||
                                    type == DocumentLocationType.GoogleStorage ||
                                    type == DocumentLocationType.AmazonStorage ||
                                    type == DocumentLocationType.Takeout ||
                                    type == DocumentLocationType.GoogleVault)
                                {
                                    // Every listed type, Takeout included, needs a source getter
                                    // on this path, unlike ProcessDocument, which passes null for
                                    // Takeout.
                                    if (sourceStreamGetter == null)
                                    {
                                        throw new CoreImportException("Source not specified");
                                    }

                                    Logger.Debug("Processing document {0} {1}", doc.Title, doc.Id);

                                    ProcessDocumentWithResults(doc, sourceStreamGetter);
                                }
                                else
                                {
                                    throw new NotSupportedException($"Stream Type not supported: {doc.StreamType}");
                                }
                            }
                            catch (Exception exception2)
                            {
                                // Shares the batch-level variable with the dispatching loop, so
                                // one failing item halts dispatch for the rest of the batch.
                                exception = exception2;
                            }
                            finally
                            {
                                doc = null;
                                MemoryUtils.FlushMemory(true, Logger);
                                // Done in finally so the slot is released even when processing
                                // throws; without it the gate and the wait loop below would spin
                                // forever.
                                Interlocked.Decrement(ref threadCount);
                                Logger.Trace($"*** END {threadCount}");
                            }
                        }).Start();
                    }

                    Logger.Trace("*** WAIT {0}", threadCount);

                    // Blocks until every worker started for this batch has decremented the
                    // counter.
                    while (threadCount > 0)
                    {
                        Thread.CurrentThread.Join(100);
                    }

                    if (exception != null)
                    {
                        throw exception;
                    }
                }
            }
            catch (Exception e)
            {
                var logString = " " + e.Message;
                Logger.Error(logString);
                if (threadExceptionCallback != null)
                {
                    // When a callback exists, the wrapped error is reported and not rethrown, so
                    // the caller returns normally with the remaining batches unprocessed.
                    threadExceptionCallback(new Exceptions.CloudStorageImporterException(logString, e));
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Used only for folders-only batches; at most 10 documents run at once on the thread pool,
        /// and ProcessDocument records its own failures as results.
        /// </summary>
        private void ProcessConcurrent(IDictionary<string, InternalDocument> dictionary, Interfaces.DisposableStreamGetter source)
        {
            Logger.Debug("Begin concurrency");

            ParallelOptions options = new()
            {
                MaxDegreeOfParallelism = 10,
            };

            _ = Parallel.ForEach(dictionary.Values, options, doc =>
            {
                Logger.Debug("Processing document {0}", doc.Id);
                ProcessDocument(doc, source);
            });
        }

        /// <summary>
        /// Runs ActionProcessDocument under the shared retry executor, passing isEnforceHash
        /// through; if every attempt fails, ActionErrorHandler either tries a hash-ignoring pass or
        /// records a failure.
        /// </summary>
        private void ProcessConcurrent(InternalDocument doc, Interfaces.DisposableStreamGetter sourceStreamGetter)
        {
            bool isEnforceHash = PlatformHelper.IsGoogleExport(_configuration.MigrationPlatform);

            // Decides the message type under which any failure result for this document is
            // recorded.
            MessageType type = doc.IsFolder ? MessageType.DocumentFolder : MessageType.PersonalFolderDocument;

            try
            {
                _retryExecuter.Execute(() => ActionProcessDocument(doc, sourceStreamGetter, null),
                    "[DOC ID] ProcessConcurrent " + doc.Id, isEnforceHash, false);
            }
            catch (Exception re)
            {
                ActionErrorHandler(re);
            }

            void ActionErrorHandler(Exception exception)
            {
                try
                {
                    // The second pass runs only when hash enforcement is on and all retry errors
                    // carry the same calculated hash; it sets IgnoreHashNotMatchError and turns
                    // enforcement off.
                    if (isEnforceHash && Utils.RetryErrorsHelper.DoAllRetryErrorsHaveSameCalculatedHash(exception))
                    {
                        Logger.Debug("Doc ID: {0} Exception Hash Errors Occurred during download some or all chunks. Do a GCS Stream Override Pass.", doc.Id);

                        DisposableStreamGetterOptions options = new()
                        {
                            IgnoreHashNotMatchError = true,
                        };

                        _retryExecuter.Execute(() => ActionProcessDocument(doc, sourceStreamGetter, options), "[DOC ID] ProcessConcurrent " + doc.Id, false, false);
                    }
                    else
                    {
                        ProcessErrorResult(exception);
                        return;
                    }
                }
                catch (Exception re)
                {
                    // An error from the second pass is also recorded as a failure result rather
                    // than passed back to the caller.
                    ProcessErrorResult(re);
                }

                void ProcessErrorResult(Exception exception)
                {
                    Logger.Error(exception, "Doc ID: {0} Exception occurred", doc.Id);

                    // A single failure entry carrying the exception message and the document's
                    // FailedItemRetry value.
                    BatchResult[] failures = [new(doc.Id, ItemResult.RESULT_FAILURE, exception.Message, null, null, doc.FailedItemRetry)];

                    lock (_updateResultsLock)
                    {
                        _ = ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, failures, type, _userId);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false whenever delta drive migration is off. For a file it is true only when
        /// HasMatchingRevisionsByHash reports a match, and an error in that check is logged and
        /// leaves it false. The else pairs with the IsFolder check, so for a folder the result is
        /// just doc.ForceRemigration.
        /// </summary>
        private bool DocumentHasMatchingRevisionsByHash(InternalDocument doc, InternalCloudStorageObject csObject, CloudStorageContentReferences storageContentReferences)
        {
            bool onlyMigrateNewRevisions = false;

            if (_configuration.DocumentsEnableDeltaDriveMigration)
            {
                if (!doc.IsFolder)

                    try
                    {
                        if (HasMatchingRevisionsByHash(doc, csObject, storageContentReferences))
                        {
                            Logger.Debug("Migrate New Revisions Only: {0} Id: {1} ", doc.CloudStorageOriginalLocation, doc.Id);

                            onlyMigrateNewRevisions = true;
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Warn("Document id: {0} Something bad happened while trying to get information about previous document metadata stream...Check the logs {1}", doc.Id, exception.Message);
                    }
                else
                {
                    onlyMigrateNewRevisions = doc.ForceRemigration;
                }
            }

            Logger.Debug("DocumentUploadCanBeSkipped: {0} Id: {1}", onlyMigrateNewRevisions, doc.Id);

            return onlyMigrateNewRevisions;
        }

        private void ProcessDocument(InternalDocument doc, Interfaces.DisposableStreamGetter sourceStreamGetter)
        {
            try
            {
                bool casingSensitivityIssue = false;
                // TitleSanityCheck can set casingSensitivityIssue through the ref argument as well
                // as returning the title.
                var title = TitleSanityCheck(doc, ref casingSensitivityIssue);

                // A casing clash or the title "conflict" records a success-exists warning result
                // and skips the upload entirely.
                if (casingSensitivityIssue || title.Equals("conflict"))
                {
                    lock (_updateResultsLock)
                    {
                        _ = ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(doc.Id, ItemResult.RESULT_SUCCESS_EXISTS, "Test Warning on Document folder", "Modified important file to avoid casing sensitivy issue with update/upload.  Please inspect the content at the destination to ensure accurate migration. Prior Title: " + doc.CloudStorageOriginalLocation, null, null) }, MessageType.DocumentFolder, new[] { new ImportMessageBase(doc.Id, 0) }, _userId, false, false, true);
                    }

                    return;
                }

                switch (doc.StreamType)
                {
                    case DocumentLocationType.Google:
                    case DocumentLocationType.FileSystem:
                    case DocumentLocationType.OneDriveStream:
                    case DocumentLocationType.DropboxStream:
                    case DocumentLocationType.BoxStream:
                    case DocumentLocationType.SharePoint:
                    case DocumentLocationType.AzureStorage:
                    case DocumentLocationType.GoogleStorage:
                    case DocumentLocationType.AmazonStorage:
                    case DocumentLocationType.GoogleVault:
                        if (sourceStreamGetter == null)
                        {
                            throw new CoreImportException("Source not specified");
                        }

                        ProcessConcurrent(doc, sourceStreamGetter);
                        break;

                    // Takeout is the one type processed without a source getter.
                    case DocumentLocationType.Takeout:
                        ProcessConcurrent(doc, null);
                        break;

                    default:
                        throw new CoreImportException("Stream Type not supported");
                }
            }
            catch (Exception exception)
            {
                // Every error here, including an unsupported stream type or a missing source, is
                // recorded with the DocumentFolder message type whether or not the item is a
                // folder.
                Logger.Warn("Sanity check: {0}  Document id: {1} Something bad happened doing processing...Check the logs '{2}'", doc.Title, doc.Id, exception.Message);

                lock (_updateResultsLock)
                {
                    _ = ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(doc.Id, ItemResult.RESULT_FAILURE, exception.Message, null, null, doc.FailedItemRetry) }, MessageType.DocumentFolder, _userId);
                }
            }
        }

        /// <summary>
        /// Used by the threaded path; unlike ProcessDocument it runs no title check and picks the
        /// failure message type from IsFolder.
        /// </summary>
        private void ProcessDocumentWithResults(InternalDocument doc, Interfaces.DisposableStreamGetter sourceStreamGetter)
        {
            try
            {
                ProcessConcurrent(doc, sourceStreamGetter);
            }
            catch (Exception exception)
            {
                Logger.Warn("Document: {0}  Document id: {1} Processing failed '{2}'", doc.Title, doc.Id, exception.Message);

                lock (_updateResultsLock)
                {
                    _ = ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(doc.Id, ItemResult.RESULT_FAILURE, exception.Message, null, null, doc.FailedItemRetry) }, doc.IsFolder ? MessageType.DocumentFolder : MessageType.PersonalFolderDocument, _userId);
                }
            }
        }

        /// <summary>
        /// True only when the given value exactly equals one of five fixed strings; the comparison
        /// is case-sensitive.
        /// </summary>
        private static bool IsSupportedChangeError(string hash) => (hash == "27FE8Y5DT1JQM2RvtD7QJA==" ||
                   hash == "1B9UWdpJ2LcCTnLESsrThg==" ||
                   hash == "43W6/Ii5lOkIz9427t/qOA==" ||
                   hash == "dUucy61447myFp1eCBy/NA==" ||
                   hash == "47fOdLFdMQbWa1NK5mj1eg==")
                   ? true
                   : false;
    }
}
