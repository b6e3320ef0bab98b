/*
 * Collects Gmail message metadata for one user into a SQLite-backed dictionary of EmailScanItem.
 * Find runs each search query on the calling thread and pushes each page of new message IDs onto a
 * blocking queue. A background consumer sends each page as one Gmail batch of full-format gets.
 * IDs that fail (retryable per-item errors, null messages, or a whole failed batch) go to a second
 * queue, which two parallel workers drain with single metadata-format gets. Both paths build items
 * through RecordMessageResponse and insert under a shared static lock. The batch queue is
 * completed only after all queries finish, and the retry queue only after the batch consumer has
 * ended, because batch callbacks still add retries.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Google.Policies;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Requests;
using NLog;
using Polly;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UsersResource = Google.Apis.Gmail.v1.UsersResource;

namespace MelveVia.Migrate.Migration.Google.EnvironmentScan.MailScan.Email;

public class GoogleMailDiscoveryService : IGoogleMailDiscoveryService
{
    /// <summary>
    /// The only message header asked for in the metadata-format retry requests.
    /// </summary>
    private readonly string[] _internalDateMetadataHeader = ["Date"];
    private readonly ItemToScan _user;
    private readonly Configuration _configuration;
    private readonly GmailService _service;
    private readonly string _batchUri;
    /// <summary>
    /// Unbounded producer-consumer queue whose elements are the new IDs of one list page, at most
    /// 50 each; it is replaced at the start of Find if an earlier run completed it.
    /// </summary>
    private BlockingCollection<IList<string>> _messageBatches;
    /// <summary>
    /// Static, so inserts into the scan dictionary are serialized across every instance of the
    /// service, not just this one.
    /// </summary>
    private static readonly object _lockObject = new();
    private static readonly object _labelsLockObject = new();
    private readonly IGenericSqliteBackedDictionary<EmailScanItem> _scanItems;
    /// <summary>
    /// Fed by batch callbacks and by whole-batch failures; it is completed only once the batch
    /// consumer has returned.
    /// </summary>
    private BlockingCollection<string> _failedMessageIdsRequireRetries;
    private readonly ISyncPolicy _batchPolicy;
    private readonly ISyncPolicy<ListMessagesResponse> _listPolicy;
    private readonly ISyncPolicy<Message> _messagePolicy;
    private readonly string[] _messageMetadataHeaderFields = ["internalDate", "labelIds", "sizeEstimate"];
    /// <summary>
    /// IDs queued so far in the current Find across all queries, so a message matched by two
    /// queries is fetched once; cleared in Find's finally block.
    /// </summary>
    private readonly ConcurrentHashSet<string> _batchedForProcessingMessages = [];
    private readonly IUserErrorTracker _errorTracker;

    /// <summary>
    /// Filled once per instance by EnsureLabelsNamesAreLoaded, and only when the spam/trash flag
    /// from the query helper is true.
    /// </summary>
    private ConcurrentDictionary<string, string> _labelIdNamePairs; // Contains the folder id and there names
    private ConcurrentHashSet<string> _excludedFolders; // Contains all folders marked as excluded from scan or migration

    public GoogleMailDiscoveryService(ItemToScan user, Configuration configuration,
        ISyncPolicy batchPolicy, ISyncPolicy<ListMessagesResponse> listPolicy, ISyncPolicy<Message> messagePolicy, IUserErrorTracker errorTracker)
    {
        _user = user ?? throw new ArgumentNullException(nameof(user));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _service = new GoogleServiceFactory(_configuration).Gmail(user.ExportUserName, true);
        _batchUri = _service.BatchUri;
        _batchPolicy = batchPolicy ?? throw new ArgumentNullException(nameof(batchPolicy));
        _listPolicy = listPolicy ?? throw new ArgumentNullException(nameof(listPolicy));
        _messagePolicy = messagePolicy ?? throw new ArgumentNullException(nameof(messagePolicy));
        _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));

        _messageBatches = new BlockingCollection<IList<string>>();
        _failedMessageIdsRequireRetries = new BlockingCollection<string>();
        _scanItems = EnvironmentScanUtils
            .BuildBackedDictionary<EmailScanItem>(_configuration, _user.ItemKey.ToString());
    }

    /// <summary>
    /// Sets no fields; Find is virtual, so a derived type can supply discovery without the
    /// constructor's dependencies.
    /// </summary>
    public GoogleMailDiscoveryService()
    {
    }

    private static readonly Logger _logger = LogManager.GetLogger(nameof(GoogleMailDiscoveryService));

    public IGenericSqliteBackedDictionary<EmailScanItem> Find() => Find(CancellationToken.None);

    public string GetMailboxType() => String.Empty;

    public bool HasArchiveMailbox() => false;

    public long GetAttachmentSize(string itemId) => 0;

    public virtual IGenericSqliteBackedDictionary<EmailScanItem> Find(CancellationToken cancellationToken)
    {
        // The returnSpamTrash out value reaches both consumers (as returnFaultedDeleted) and turns
        // on excluded-label filtering in RecordMessageResponse.
        var queries = GmailQueryHelper.GetQueries(_configuration, MailProcessingMode.GatherMailMetadata,
            out var returnSpamTrash);

        _logger.Info($"Starting email discovery for {queries.Count} queries");

        // Recreate the queues if a previous run completed them
        AddMessagesToBatchQueue();

        try
        {
            // Start both consumers
            var batchProcessorTask = Task.Run(() => ConsumeMessageBatches(cancellationToken, returnSpamTrash), cancellationToken);
            // Both consumers start before any query is listed, so batches are fetched while later
            // pages are still being produced; the queue has no bound, so the producer never
            // blocks.
            var retryPolicyContextTask = Task.Run(() => ProcessSingleMessageRetries(cancellationToken, returnSpamTrash), cancellationToken);

            // Process email queries saving the results
            for (int index = 0; index < queries.Count; index++)
            {
                var query = queries[index];
                _logger.Trace($"Processing Query {index + 1}/{queries.Count}: {query}");
                // Runs synchronously, so queries are listed one after another on this thread.
                ProcessQuery(query, cancellationToken);
            }

            // Wait for batch processor to complete
            _logger.Debug("All queries processed, completing message batch queue");
            // Completing lets the consumer's GetConsumingEnumerable finish the remaining batches
            // and then end.
            CompleteProducerIfNotAlready(_messageBatches, "message batch queue");

            // The order matters: batch callbacks and batch failures add to the retry queue, so
            // that queue may be completed only after this wait. Wait throws
            // OperationCanceledException on cancellation and AggregateException if the consumer
            // faulted.
            batchProcessorTask.Wait(cancellationToken);
            _logger.Debug("Message batch processing completed");

            // Wait for retry processor to complete
            CompleteProducerIfNotAlready(_failedMessageIdsRequireRetries, "single message retry queue");

            retryPolicyContextTask.Wait(cancellationToken);
            _logger.Debug("Single message retry processing completed");
        }
        catch (Exception ex)
        {
            // Both queues are completed on any error so that consumers still running leave their
            // blocking loops instead of waiting forever; the exception is then rethrown.
            _logger.Error(ex, "Error during email discovery");
            // Make sure we clean up
            CompleteProducerIfNotAlready(_messageBatches, "message batch queue");
            CompleteProducerIfNotAlready(_failedMessageIdsRequireRetries, "single message retry queue");
            throw;
        }
        finally
        {
            // Clearing it lets a later Find call queue the same messages again.
            _batchedForProcessingMessages.Clear();
        }

        // Takes the same lock as the insert paths before reading the count and returning the
        // dictionary.
        lock (_lockObject)
        {
            _logger.Info($"Email discovery completed. Found {_scanItems.Count} items");
            return _scanItems;
        }
    }

    /// <summary>
    /// Pages through users.messages.list for one query. For example, 120 matches come back as pages
    /// of 50, 50 and 20, each queued as its own batch. If listing still fails after the list
    /// policy, a user-level error is tracked and only this query is abandoned; the remaining
    /// queries still run.
    /// </summary>
    private void ProcessQuery(string query, CancellationToken cancellationToken)
    {
        var request = _service.Users.Messages.List(_user.ExportUserName);
        request.PrettyPrint = false;
        request.IncludeSpamTrash =
            GmailQueryHelper.GetIncludeSpamTrashParameter(_configuration.MigrationFolders);
        request.MaxResults = 50; // Default page size is 100
        request.Q = query;

        // IDs queued by this query; used both for de-duplication and for the count in the final
        // log line.
        var messagesProcessedForQuery = new HashSet<string>();

        do
        {
            cancellationToken.ThrowIfCancellationRequested();

            ListMessagesResponse response;

            try
            {
                // The policy re-executes the same request object, so a retry fetches the same page
                // token again.
                response = _listPolicy.Execute(_ => request.Execute(), new Context("GoogleMailDiscoveryService::Find => list messages"));
            }
            catch (Exception exception)
            {
                var message = $"Error discovering e-mails for user {_user} with query: {query}";
                _logger.Error(exception, message);
                _errorTracker.TrackError(_user, message, userLevelError: true);
                break;
            }

            // The token is stored before the empty-page check, so an empty page that still carries
            // a token advances to the next page instead of repeating.
            request.PageToken = response.NextPageToken;

            var messages = response.Messages;

            // Check if messages is null before using it
            if (messages == null || !messages.Any())
            {
                // continue jumps to the while condition, so an empty page ends the loop only when
                // it has no next-page token.
                if (!String.IsNullOrEmpty(response.NextPageToken))
                {
                    _logger.Warn($"ListMessages returned next page token for {_user} but response contains 0 results");
                }
                // Don't set PageToken to null here, let the do-while condition handle it
                continue;
            }

            // Filter out null messages or messages without IDs
            var validMessageIds = messages
                .Where(m => m != null && !String.IsNullOrEmpty(m.Id))
                .Select(m => m.Id)
                .Where(id => !IsAlreadyReferenced(id, messagesProcessedForQuery))
                .ToList();

            if (validMessageIds.Any())
            {
                foreach (var messageId in validMessageIds)
                {
                    messagesProcessedForQuery.Add(messageId);
                    _batchedForProcessingMessages.Add(messageId);
                }

                // If the queue has already been completed (for example after an error), this query
                // stops early, but the IDs were already marked as queued.
                if (!TryAddToQueue(_messageBatches, validMessageIds, "message batch queue"))
                {
                    _logger.Warn($"Could not add batch of {validMessageIds.Count} messages - queue may be completed");
                    break;
                }
                _logger.Trace($"Added batch of {validMessageIds.Count} messages to processing queue");
            }

        } while (!String.IsNullOrEmpty(request.PageToken));

        _logger.Debug($"Completed processing query: {query}. Processed {messagesProcessedForQuery.Count} new messages");
    }

    /// <summary>
    /// True if the ID was seen earlier in this query or queued by any query in the current run.
    /// </summary>
    private bool IsAlreadyReferenced(string messageId, HashSet<string> inBatch) => inBatch.Contains(messageId) || _batchedForProcessingMessages.Contains(messageId);

    /// <summary>
    /// A completed BlockingCollection rejects every Add, so a fresh instance is needed for Find to
    /// run more than once on the same service.
    /// </summary>
    private void AddMessagesToBatchQueue()
    {
        if (_messageBatches.IsCompleted)
        {
            _messageBatches = new BlockingCollection<IList<string>>();
            _logger.Debug("Recreated message batch queue");
        }

        if (_failedMessageIdsRequireRetries.IsCompleted)
        {
            _failedMessageIdsRequireRetries = new BlockingCollection<string>();
            _logger.Debug("Recreated single message retry queue");
        }
    }

    /// <summary>
    /// Returns false instead of throwing. IsCompleted is true only once adding is complete and the
    /// collection is empty, so adding to a completed but non-empty queue passes the check and
    /// throws InvalidOperationException, which the catch handles.
    /// </summary>
    private bool TryAddToQueue<T>(BlockingCollection<T> blockingCollection, T item, string operationName)
    {
        try
        {
            if (blockingCollection.IsCompleted)
            {
                _logger.Warn($"Cannot add to {operationName} - already completed");
                return false;
            }

            blockingCollection.Add(item);
            return true;
        }
        catch (InvalidOperationException ex)
        {
            _logger.Warn(ex, $"Failed to add item to {operationName} - queue may be completed");
            return false;
        }
    }

    /// <summary>
    /// Marks a queue as producing no more items so its consumers can drain it and stop. Failures
    /// are logged as warnings and never thrown, which keeps this usable inside Find's error path.
    /// </summary>
    private void CompleteProducerIfNotAlready<T>(BlockingCollection<T> blockingCollection, string operationName)
    {
        try
        {
            if (!blockingCollection.IsCompleted)
            {
                blockingCollection.CompleteAdding();
                _logger.Debug($"Completed {operationName}");
            }
            else
            {
                _logger.Debug($"{operationName} was already completed");
            }
        }
        catch (ObjectDisposedException ex)
        {
            _logger.Warn(ex, $"Could not complete {operationName} - already disposed");
        }
        catch (InvalidOperationException ex)
        {
            _logger.Warn(ex, $"Could not complete {operationName} - invalid operation");
        }
    }

    /// <summary>
    /// Whole-batch fallback: every ID of the failed page is queued for a single request, including
    /// IDs whose callbacks may already have run.
    /// </summary>
    private void QueueMessagesForIndividualProcessing(IList<string> failedMessageIds)
    {
        if (failedMessageIds == null || !failedMessageIds.Any())
            return;

        foreach (var messageId in failedMessageIds)
        {
            if (!TryAddToQueue(_failedMessageIdsRequireRetries, messageId, "single message retry queue"))
            {
                _logger.Warn($"Could not queue message {messageId} for retry - queue completed");
            }
        }
    }

    /// <summary>
    /// Logs and rethrows, so a failure surfaces in Find as an AggregateException from the task's
    /// Wait.
    /// </summary>
    private void ConsumeMessageBatches(CancellationToken cancellationToken, bool returnSpamTrash)
    {
        try
        {
            _logger.Debug("Starting message batch processor for all queries...");

            // Process batch requests data from the queue (blocking consumer)
            ProcessMessageBatches(cancellationToken, returnSpamTrash);

            _logger.Debug("Message batch processor completed");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error in message batch processor");
            throw;
        }
    }

    /// <summary>
    /// Same wrapper pattern for the retry workers; a fault surfaces through the second Wait in
    /// Find.
    /// </summary>
    private void ProcessSingleMessageRetries(CancellationToken cancellationToken, bool returnSpamTrash)
    {
        try
        {
            _logger.Debug("Starting single message retry processor for all queries...");

            // Process single message requests data from the queue (blocking consumer)
            ProcessMessagesIndividuallyAfterBatchFailures(cancellationToken, returnSpamTrash);

            _logger.Debug("Single message retry processor completed - no emails remaining");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error in single message retry processor");
            throw;
        }
    }

    /// <summary>
    /// Handles one queued page at a time. Each page becomes one BatchRequest of full-format gets,
    /// and each item's result is routed to ProcessRequest through its callback.
    /// </summary>
    private void ProcessMessageBatches(CancellationToken cancellationToken, bool returnFaultedDeleted)
    {
        // Process batch requests immediately as data becomes available, blocking if no data available
        foreach (var messageBatchIds in _messageBatches.GetConsumingEnumerable(cancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();

            var currentBatch = new BatchRequest(_service, _batchUri);

            // Queue message requests
            foreach (var messageId in messageBatchIds)
            {
                // The lambda captures messageId from the foreach, which in C# is a new variable on
                // each iteration, so each callback sees its own ID.
                currentBatch.Queue<Message>(GetMessagesGetRequest(messageId, isMetadataRequest: false),
                    (message, error, _, _)
                        => ProcessRequest(messageId, message, error, returnFaultedDeleted));
            }

            _logger.Debug("Sending batched email request for {BatchRequestCount} items...", currentBatch.Count);
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                // The async batch is waited on synchronously inside the sync policy; callbacks run
                // while this wait is in progress.
                _batchPolicy.Execute(_ => currentBatch.ExecuteAsync(cancellationToken).Wait(cancellationToken),
                    new Context("GoogleMailDiscoveryService::ProcessMessageBatches => executing batch request"));
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates without sending the page to the retry queue.
                throw;
            }
            catch (AggregateException ae)
            {
                // Wait wraps failures in AggregateException; flattening logs every nested cause
                // before the whole page falls back to single requests.
                foreach (var ie in ae.Flatten().InnerExceptions)
                {
                    var message = $"Aggregate error executing batch request for email metadata. ({ie.GetFlattenedMessage()})";
                    _logger.Error(ie, message);
                }

                QueueMessagesForIndividualProcessing(messageBatchIds);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing batch request for email metadata.");
                QueueMessagesForIndividualProcessing(messageBatchIds);
            }
            finally
            {
                sw.Stop();
                // Requests slower than 5000 ms are logged as warnings, faster ones at debug level.
                if (sw.ElapsedMilliseconds > 5000)
                {
                    _logger.Warn("Long batch request: took {SwElapsedMilliseconds} ms.", sw.ElapsedMilliseconds);
                }
                else
                {
                    _logger.Debug("Batch request duration: {SwElapsedMilliseconds} ms.", sw.ElapsedMilliseconds);
                }
            }
        }
    }

    /// <summary>
    /// Handles one item of a batch response. A retryable error goes to the retry queue, a
    /// non-retryable one is tracked as an error and not retried, and a null message is both tracked
    /// and retried. Successful items are stored unless RecordMessageResponse returns null.
    /// </summary>
    private void ProcessRequest(string messageId, Message? message, RequestError? responseError, bool returnSpamTrash)
    {
        ApplyRateLimits();

        if (responseError != null)
        {
            var errorMessage = $"Batch response error for message ID {messageId}: [{responseError.Code}] {responseError.Message}.";

            if (GoogleApiPolicyHelper.IsRetryableRequestError(responseError))
            {
                errorMessage += " Retrying...";
                // A plain Add, not TryAddToQueue: it depends on Find keeping the retry queue open
                // until the batch consumer ends.
                _failedMessageIdsRequireRetries.Add(messageId);
            }
            else
            {
                _errorTracker.TrackError(_user, errorMessage);
            }

            _logger.Error(errorMessage);
            return;
        }

        if (message == null)
        {
            var messageWhenResponseIsNull = $"Batch response for message ID {messageId}. Message in callback was null. Retrying...";
            _logger.Error(messageWhenResponseIsNull);
            _errorTracker.TrackError(_user, messageWhenResponseIsNull);
            _failedMessageIdsRequireRetries.Add(messageId);
            return;
        }

        var scanItem = RecordMessageResponse(message, returnSpamTrash);

        if (scanItem == null)
            return;

        // Key is the message ID; the same lock guards the retry path's inserts.
        lock (_lockObject)
        {
            _scanItems.Add(messageId, scanItem);
        }
    }

    /// <summary>
    /// Blocks the calling thread until two shared named limiters allow another event: one with a
    /// one-second window and one with a 100-second window, using the configured limits. It does
    /// nothing when throttling is disabled.
    /// </summary>
    private void ApplyRateLimits()
    {

        if (!_configuration.GmailDiscoveryThrottleEnabled) return;

        var baseLimiterName = $"{nameof(GoogleMailDiscoveryService)}_MessagePer";
        RateLimiter.LimitEvent($"{baseLimiterName}Second", TimeSpan.FromSeconds(1), _configuration.GmailDiscoveryRequestPerSecondLimit).Wait();
        RateLimiter.LimitEvent($"{baseLimiterName}Minute", TimeSpan.FromSeconds(100), _configuration.GmailDiscoveryRequestPerHundredSecondsLimit).Wait();
    }

    /// <summary>
    /// Parallel.For over 0 to 2 runs two workers on the same consuming enumerable, so each ID is
    /// taken by exactly one worker. Both workers return once the queue is completed and empty.
    /// </summary>
    private void ProcessMessagesIndividuallyAfterBatchFailures(CancellationToken cancellationToken, bool returnFaultedDeleted)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Execute these in parallel
        Parallel.For(0, 2, new ParallelOptions { CancellationToken = cancellationToken }, _ =>
        {
            foreach (var messageId in _failedMessageIdsRequireRetries.GetConsumingEnumerable(cancellationToken))
            {
                // Metadata format with a field mask keeps the single retry requests smaller than
                // the full-format batch gets.
                var batchRetryRequest = GetMessagesGetRequest(messageId, isMetadataRequest: true);

                _logger.Debug("Executing single message request for failed batch response of message ID '{MessageId}'.",
                    messageId);
                try
                {
                    var message = _messagePolicy
                        .Execute(_ => batchRetryRequest.Execute(), new Context($"GoogleMailDiscoveryService => single request for batch failure of message ID '{messageId}'."));
                    _logger.Debug("Retry of message with ID {MessageId} succeeded.", messageId);
                    var emailScanItem = RecordMessageResponse(message, returnFaultedDeleted);

                    if (emailScanItem == null)
                        continue;

                    lock (_lockObject)
                    {
                        _scanItems.Add(messageId, emailScanItem);
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Tracked as a user-level error; the worker moves on to the next ID.
                    var error = $"Retry of message with ID {messageId} failed to succeed after multiple retries.";
                    _logger.Error(ex, error);
                    _errorTracker.TrackError(_user, error, true);
                }
            }
        });
    }

    private UsersResource.MessagesResource.GetRequest GetMessagesGetRequest(string messageId, bool isMetadataRequest)
    {
        var request = _service.Users.Messages.Get(_user.ExportUserName, messageId);
        request.PrettyPrint = false;
        // QuotaUser attributes the request's quota usage to the exported user.
        request.QuotaUser = _user.ExportUserName;

        if (isMetadataRequest)
        {
            request.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Metadata;
            // The field mask limits the response to internalDate, labelIds and sizeEstimate, which
            // are all RecordMessageResponse reads.
            request.Fields = string.Join(",", _messageMetadataHeaderFields);
            // For performance we can request only the fields we are interested in determining our e-mail date from
            request.MetadataHeaders = new global::Google.Apis.Util.Repeatable<string>(_internalDateMetadataHeader);
        }
        else
        {
            request.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Full;
        }

        return request;
    }

    /// <summary>
    /// Builds a scan item from a message, or returns null to skip it. The date comes from
    /// internalDate in epoch milliseconds, or DateTime.MinValue if absent. When the flag is set,
    /// each label ID is mapped to its name; for example, labels Label_7 and INBOX, with Label_7
    /// named Receipts and Receipts excluded, give null. IDs missing from the map are ignored.
    /// </summary>
    private EmailScanItem? RecordMessageResponse(Message message, bool returnFaultedDeleted)
    {
        var date = message.InternalDate.HasValue
            ? DateTimeUtility.FromEpochMilliseconds(message.InternalDate.Value)
            : DateTime.MinValue;

        if (returnFaultedDeleted)
        {
            EnsureLabelsNamesAreLoaded();

            if (_excludedFolders == null)
            {
                // Built once from configuration: blank entries are dropped and the rest trimmed
                // before the exact-name comparison below.
                _excludedFolders = [];
                foreach (var folder in _configuration.ExcludedFolders.Where(x => !String.IsNullOrWhiteSpace(x))
                             .Select(x => x.Trim()))
                {
                    _excludedFolders.Add(folder);
                }
            }

            foreach (var l in message.LabelIds ?? Enumerable.Empty<string>())
            {
                if (!_labelIdNamePairs.TryGetValue(l, out var labelName)) continue;

                if (!_excludedFolders.Contains(labelName)) continue;

                return null;
            }
        }

        // Both Key and Name of each folder are set to the raw label ID, not the label's display
        // name.
        var folderNames = message.LabelIds?.Select(add =>
            new EmailScanFolder { Key = add, Name = add, IsSubFolderOfInbox = false, IsReserved = false }).ToList();

        var emailScanItem = new EmailScanItem()
        {
            Date = date,
            IsArchived = !(message.LabelIds?.Any() ?? false), // Google do not specify in the label IDs if a e-mail is archived.
            IsDeleted = message.LabelIds?.Contains("TRASH") ?? false,
            Size = message.SizeEstimate ?? 0,
            // Gmail folders are mapped on this concept of LabelIds that get applied to messages.
            FoldersOrLabels = new HashSet<EmailScanFolder>(folderNames ?? new List<EmailScanFolder>())
        };
        return emailScanItem;
    }

    /// <summary>
    /// Double-checked locking loads labels once. The empty dictionary is assigned before the fetch,
    /// so a listing that still fails after retries is not attempted again; with an empty map, no
    /// message is excluded by label.
    /// </summary>
    private void EnsureLabelsNamesAreLoaded()
    {
        if (_labelIdNamePairs != null)
            return;

        lock (_labelsLockObject)
        {
            if (_labelIdNamePairs != null)
                return;

            _labelIdNamePairs = new();
            try
            {
                _logger.Debug("Listing labels");

                var policy = new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 250, 10000));
                policy.Execute(GetLabels, nameof(GetLabels));
            }
            catch (Exception ex)
            {
                _logger.Warn("Unable to list users labels. {ExMessage}", ex.Message);
            }
        }
    }

    /// <summary>
    /// Fills the ID-to-name map from users.labels.list. A null response or label list throws, so
    /// the retry executor in EnsureLabelsNamesAreLoaded can try again. Null labels are skipped, and
    /// a repeated ID keeps the last name.
    /// </summary>
    private void GetLabels()
    {
        var request = _service.Users.Labels.List(_user.ExportUserName);

        var forbidden = new List<System.Net.HttpStatusCode> { System.Net.HttpStatusCode.BadRequest };
        var response = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1,
            true, ScopeMessageType.Mail, forbidden);
        if (response?.Labels == null)
        {
            _logger.Error("Unable to list users labels. The response for users.labels.list is null");
            throw new GoogleExporterException("Unable to list users labels. The response for users.labels.list is null");
        }

        foreach (var label in response.Labels)
        {
            if (label == null)
            {
                _logger.Trace("Label is null");
                continue;
            }
            _logger.Debug("Label Id: {LabelId}, Name: {LabelName}", label.Id, label.Name);
            _labelIdNamePairs[label.Id] = label.Name;
        }
    }
}
