/*
 * Exports one user's Microsoft 365 mailbox for a co-existence migration in two passes that share
 * one set of handled message ids. InitializeForUser must run first, because it resolves the Graph
 * user id and builds the category map that later steps use. ExportUser then blocks on RunAsync,
 * which hands each folder to an IncrementalImapFolderProcessor through the orchestrator, publishes
 * category mappings, and captures delta tokens. Last, it scans the mailbox for messages received
 * after a cut-off taken before the first pass. Each scanned message that is not yet in the shared
 * set goes through ExportMessage, which checks history, fetches the message and records the
 * result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.Email;
using NLog;
using MessageIdHelper = MelveVia.Migrate.Migration.Core.MessageIdHelper;
using CustomExceptions = MelveVia.Migrate.Migration.Core.CustomExceptions;

/// <summary>
/// Implements the Microsoft mail message exporter
/// </summary>
internal sealed class MailMessageExporter : ItemExporterBase
{
    #region Attributes

    /// <summary>
    /// Identification logging
    /// </summary>
    private static readonly Logger logger = LogManager.GetLogger("IncExportMS");

    /// <summary>
    /// Supplies the user's Outlook categories for the category map and is passed to every folder
    /// processor and ItemExporter; it may be null, in which case the map is left empty.
    /// </summary>
    private readonly MsGraphCategoryHelper _graphCategoryHelper;

    /// <summary>
    /// Failed item manager
    /// </summary>
    private readonly IFailedItemManager _failedItemManager;

    /// <summary>
    /// Microsoft Graph service for accessing Microsoft 365 resources.
    /// </summary>
    private readonly IGraphService _graphService;

    /// <summary>
    /// Monitor of imported items
    /// </summary>
    private readonly IImportMonitor _monitor;

    /// <summary>
    /// Migration orchestrator for folder/message processing, category mappings, delta tokens and item-sync state.
    /// </summary>
    private readonly IInitialMigrationOrchestrator _migrationOrchestrator;

    /// <summary>
    /// User id of the user to export from
    /// </summary>
    private string _userId;

    /// <summary>
    /// Heartbeat: how many items we exported
    /// </summary>
    protected int ExportedCount;

    /// <summary>
    /// Map of category names to Outlook category GUIDs, resolved per user
    /// </summary>
    private Dictionary<string, string> _categoryIdMap;

    /// <summary>
    /// IDs of Mail that have been handled; prevents duplicate processing within a single migration run.
    /// </summary>
    private readonly ConcurrentHashSet<string> _exportedIds = new();

    #endregion

    /// <summary>
    /// Creates the Microsoft mail message exporter
    /// </summary>
    /// <param name="configuration">Configuration instance controlling export behavior.</param>
    /// <param name="graphService">Microsoft Graph service used to interact with Microsoft 365.</param>
    /// <param name="userConfiguration">User-specific configuration, including import/export identities.</param>
    /// <param name="monitor">Import monitor used to track export progress.</param>
    /// <param name="failedItemManager">Manager for recording failed export items.</param>
    /// <param name="categoryHelper">Helper holding the user's Outlook categories.</param>
    /// <param name="migrationOrchestrator">
    /// Optional orchestrator responsible for persisting item-sync state and
    /// driving incremental migration behavior after source data has been synced.
    /// </param>
    public MailMessageExporter(Configuration configuration,
        IGraphService graphService, UserConfiguration userConfiguration, IImportMonitor monitor,
        IFailedItemManager failedItemManager, MsGraphCategoryHelper categoryHelper,
        IInitialMigrationOrchestrator migrationOrchestrator = null)
        : base(configuration, userConfiguration.ImportName)
    {
        // Only the Graph service, configuration, user configuration, monitor and failed-item
        // manager are required; categoryHelper and migrationOrchestrator may be null, and RunAsync
        // throws later if the orchestrator is missing.
        ThrowIf.Argument.IsNull(graphService, "Microsoft Graph Service object not set. Verify the Microsoft 365 credentials have been specified and are correct.");
        ThrowIf.Argument.IsNull(configuration, "Migration attempt object of class Configuration not set. Export cannot continue.");
        ThrowIf.Argument.IsNull(userConfiguration, "User configuration object of class UserConfiguration not set. Export cannot continue.");

        ThrowIf.Argument.IsNull(monitor, "Monitor object of class IMonitor not set. Export cannot continue.");
        ThrowIf.Argument.IsNull(failedItemManager, "Failed item handler not set. Export cannot continue.");

        // _configuration and _user are declared outside this class, and every export step reads
        // them, including the IsCoop, MailStorage and ImportName values.
        _configuration = configuration;
        _graphService = graphService;
        _user = userConfiguration;
        _monitor = monitor;
        _failedItemManager = failedItemManager;
        _graphCategoryHelper = categoryHelper;
        _migrationOrchestrator = migrationOrchestrator;
    }

    /// <summary>
    /// Must be called before ExportUser or ExportMessage, since _userId and _categoryIdMap are only
    /// set here; calling it again replaces both.
    /// </summary>
    public void InitializeForUser(string userId)
    {
        // A bare account name is turned into an address through the helper with the configured
        // export domain before Graph is asked for the user.
        if(!StringUtil.IsValidEmail(userId))
        {
            userId = AsUserEmailHelper.ImportExportAsEmailAddress(userId, _configuration.ExportDomain,
                false);
        }

        // The Graph object id, not the address, is stored and used for every later Graph call; a
        // missing user or an empty id stops the migration of this user with
        // InvalidOperationException.
        _userId = _graphService.Users.GetUser(userId, -1)?.Id;
        if (String.IsNullOrEmpty(_userId))
            throw new InvalidOperationException("Unable to get MS Graph User Id for user " + userId +
                                                " - User cannot be migrated.");
        
        // The map is always non-null after this method, so PublishCategoryMappingsAsync gets an
        // empty dictionary rather than null when there are no categories.
        if (_graphCategoryHelper?.Categories != null)
        {
            // Keys compare case-insensitively, so two category names differing only in case
            // collapse into one entry and the later one in enumeration order wins.
            _categoryIdMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kvp in _graphCategoryHelper.Categories)
                _categoryIdMap[kvp.Key] = kvp.Value.Id;
            
                logger.Debug("Built category ID map with {Count} entries for user '{UserId}'",
                _categoryIdMap.Count, _userId);
        }
        else
        {
            _categoryIdMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            logger.Debug("No category mapping available for user '{UserId}'", _userId);
        }
    }

    /// <summary>
    /// Runs the export process for the current user.
    /// </summary>
    public void ExportUser(IUserStatistics userState)
    {
        // Blocks the caller until the whole async run ends, and passes CancellationToken.None, so
        // this entry point cannot cancel the export.
        TaskHelper.ExecuteSyncTask(() => RunAsync(userState, CancellationToken.None));
    }
    
    /// <summary>
    /// The async implementation of the run process.
    /// </summary>
    /// <param name="userState"></param>
    /// <param name="token"></param>
    private async Task RunAsync(IUserStatistics userState, CancellationToken token)
    {
        logger.Info("Mail Export Started for '{UserId}'", _userId);

        try
        {
            // Taken before any folder work starts, ten minutes before now: if the run starts at
            // 12:00 UTC the cut-off is 11:50, and the final scan picks up everything received
            // after 11:50, overlapping the main pass on purpose.
            var deltaEndDateTime = DateTime.UtcNow.AddMinutes(-10);
            logger.Debug("BEFORE ProcessFoldersAndMessagesAsync, delta end {DeltaEndDateTime}", deltaEndDateTime);

            // Well-known folders are loaded before processing because the later folder lookups and
            // drafts-hierarchy checks rely on this folder data for the user.
            await _graphService.MailFolders.InitializeWellKnownFoldersAsync(_userId, MsGraphMailFolder.MailFoldersSelect, token);
            logger.Debug("Well-known folders refreshed on main instance for '{UserId}'", _userId);

            // The orchestrator is optional in the constructor but required here, and this check
            // runs after the folder refresh, so a missing orchestrator still costs one Graph call.
            if (_migrationOrchestrator == null)
                throw new InvalidOperationException(
                    "CoMigrationOrchestrator is required for co-existence mail export.");

            logger.Debug("Delegating folder/message processing to CoMigrationOrchestrator");

            // Computed once and shared by every folder processor, so all folders use the same
            // received-date lower bound.
            var dateFilter = GetInitialSyncDateFilterForExport();

            // The orchestrator walks the folders and calls this delegate once per folder, giving
            // each processor the shared _exportedIds set so that the later gap scan skips messages
            // already handled here.
            await _migrationOrchestrator.ProcessFoldersAndMessagesAsync(
                _userId,
                _user.ImportName,
                userState,
                async (folder, messageUserState, ct) =>
                {
                    try
                    {
                        // A new processor is built per folder; it receives the date filter, the
                        // shared id set and the category helper, not this exporter.
                        var imapProcessor = new IncrementalImapFolderProcessor(
                            _configuration,
                            _user.ImportName,
                            _userId,
                            folder,
                            dateFilter,
                            _exportedIds,
                            _graphCategoryHelper);
                        await imapProcessor.ProcessAsync(messageUserState, ct).ConfigureAwait(false);
                    }
                    catch (ImportThreadException ex)
                    {
                        logger.Error(ex, "{Method}: ImportThreadException for folder '{FolderName}' ('{FolderId}') of '{UserId}'", nameof(RunAsync),
                            folder?.Name ?? "(null)", folder?.Id ?? "(null)", _userId);

                        // Only ImportThreadException is logged with folder context here; it and
                        // any other exception propagate to the orchestrator and from there to
                        // RunAsync's catch.
                        throw;
                    }
                }, token);

            logger.Info("Processed folders and messages for '{UserId}'", _userId);

            logger.Info("Publishing category mappings for '{UserId}'", _userId);
            // Publishes the map built in InitializeForUser after all folders are processed; if
            // InitializeForUser was never called, the map is null.
            await _migrationOrchestrator.PublishCategoryMappingsAsync(_userId, _user.ImportName, _categoryIdMap, userState, token);

            logger.Info("Mail Export Completed for '{UserId}'", _userId);

            if (_monitor != null)
            {
                // Stored ids are processed after the main pass and before delta tokens are
                // captured, with a null last argument.
                _monitor.ProcessStoredIds(userState, MessageType.Email, null);
            }

            logger.Info("Capturing delta tokens to persist for incremental sync");
            // Delta tokens are captured after the main pass and before the gap scan, so
            // incremental sync starts from state taken after the initial export.
            await _migrationOrchestrator.CaptureDeltaTokensAsync(_userId, token);
            logger.Info("Delta tokens captured successfully");

            logger.Info("Starting post-sync mailbox scan for messages received after {DeltaEndDateTime}",
                deltaEndDateTime);

            // The scan logs its own failures and rethrows only thread-ending exceptions, so a
            // failed scan otherwise still leads to the completed status below.
            await ProcessMailboxMessagesGapAndLiveChanges(
                deltaEndDateTime,
                userState,
                token);
            logger.Info("Post-sync mailbox scan completed");

            // Reached whenever the gap scan returns, including when it logged its own failure; the
            // state stays Active in both the completed and the failed branch.
            userState.UpdateStatus("Mail export completed", MigrationState.Active);

            // Forces a full collection and waits for finalizers once the run ends, so memory from
            // the exported messages is reclaimed before control returns.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }
        catch (Exception e)
        {
            // Any failure in the steps above, including a missing orchestrator, ends here; the
            // status is updated and the exception is rethrown to ExportUser's caller.
            logger.Error(e, "Fatal exception on Run() for '{UserId}'", _userId);

            userState.UpdateStatus("Mail export failed", MigrationState.Active);
            throw;
        }
    }

    /// <summary>
    /// Builds the Graph <c>$filter</c> on <c>receivedDateTime</c> used during the
    /// initial sync, based on the configured email start date.
    /// </summary>
    private string GetInitialSyncDateFilterForExport()
    {
        // With no configured start date the filter uses the earliest DateTime as an ISO
        // date.
        if (_configuration.EmailFromDate == DateTime.MinValue)
        {
            // With no start date, the filter uses DateTime.MinValue, so every message received
            // after the earliest representable instant qualifies.
            return $"receivedDateTime gt {DateTime.MinValue:yyyy-MM-ddTHH:mm:ssZ}";
        }

        // The date is formatted as it is stored, with T and Z as literal characters and no
        // time-zone conversion, giving for example "receivedDateTime gt" followed by the ISO
        // timestamp.
        var iso = _configuration.EmailFromDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
        return $"receivedDateTime gt {iso}";
    }

    /// <summary>
    /// Gap scan: asks Graph for every message received after the cut-off and exports those the main
    /// pass did not handle, so mail arriving during or after the initial sync is not lost.
    /// </summary>
    private async Task ProcessMailboxMessagesGapAndLiveChanges(
        DateTime deltaEndDateTime,
        IUserStatistics userState,
        CancellationToken token)
    {
        // The cut-off comes from DateTime.UtcNow, so the literal Z suffix matches the value's
        // actual zone.
        var filter = $"receivedDateTime gt {deltaEndDateTime:yyyy-MM-ddTHH:mm:ssZ}";
        logger.Info("Scanning mailbox for messages with filter {Filter}", filter);
        int gapSeeded = 0;
        int skipped = 0;

        try
        {
            // The callback runs once per returned message; an exception in one message is caught
            // inside the callback, so the remaining messages are still processed.
            await _graphService.Email.GetMailboxMessagesAsync(
                    _userId,
                    filter,
                    MsGraphMessage.MailMessageSelect,
                    msg =>
                    {
                        try
                        {
                            // SkipDuringScan returns true once it has called ExportMessage, so
                            // seeded counts messages handed to ExportMessage even if that call
                            // then stopped early on history or destination checks.
                            if (SkipDuringScan(msg, userState))
                                gapSeeded++;
                            else
                                skipped++;
                        }
                        catch (Exception ex) when (ex is not ImportThreadException
                                                   && ex is not CustomExceptions.ThreadJoinTimeoutIsOverException)
                        {
                            // Thread-ending exceptions are excluded by the filter and escape both
                            // the callback and the outer catch, ending the run through RunAsync's
                            // catch.
                            logger.Warn(ex, "Failed to seed gap-item mailId='{MailId}'", msg.Id);
                        }
                    },
                    token);

            logger.Info("Gap-items scan complete - seeded={Seeded}, skipped={Skipped}",
                gapSeeded, skipped);
        }
        catch (Exception e) when (e is not ImportThreadException
                                  && e is not CustomExceptions.ThreadJoinTimeoutIsOverException)
        {
            // Any other failure of the scan itself is only logged, so RunAsync continues to the
            // completed status.
            logger.Error(e, "Gap-items scan failed for '{UserId}'", _userId);
        }
    }

    /// <summary>
    /// Returns true only when the message was handed to ExportMessage; a message already in the
    /// shared set, or one whose parent folder cannot be found, returns false and is counted as
    /// skipped.
    /// </summary>
    private bool SkipDuringScan(MsGraphMessage message, IUserStatistics userState)
    {
        var mailId = message.Id;
        // This check reads the set without adding to it; ExportMessage does the atomic add, so a
        // message claimed in between is still rejected there.
        if (_exportedIds.Contains(mailId))
        {
            logger.Debug(
                "Skipping email '{MailId}' - already handled by main export flow",
                mailId);
            return false;
        }

        // The folder lookup needs the well-known folders loaded in RunAsync; a null result means
        // the message is not exported in this scan.
        var folder = _graphService.MailFolders.GetFolderById(message.ParentFolderId);
        if (folder == null)
        {
            logger.Warn(
                "Parent folder not found '{ParentFolderId}' for email '{MailId}'",
                message.ParentFolderId, mailId);
            return false;
        }

        logger.Debug(
            "Exporting email '{MailId}' into folder '{FolderName}'",
            mailId, folder.Name);

        // ExportMessage handles its own errors and rethrows only thread-ending exceptions, so a
        // failed export still returns true here.
        ExportMessage(message, userState, folder);
        return true;
    }

    /// <summary>
    /// Exports one message into the given folder and records the outcome; after any rethrown thread
    /// exception, the method either returns early on a duplicate or history hit, or saves a success
    /// or error result.
    /// </summary>
    public void ExportMessage(MsGraphMessage message, IUserStatistics userState,
        MsGraphMailFolder msGraphMailFolder)
    {
        logger.Debug("Processing mail message into folder id '{FolderId}', name '{FolderName}'",
            msGraphMailFolder?.Id ?? "NO FOLDER", msGraphMailFolder?.Name ?? "NO FOLDER");

        DateTime exportStartedAt = DateTime.Now;

        // The placeholder id is used in the error record if the method fails before the fetched
        // message's id is known.
        ItemResultExport result = new ItemResultExport(_configuration, _user.ImportName)
        {
            Id = $"MS_EXPORT_{Guid.NewGuid()}_ERROR"
        };


        string id = message.Id;

        // SentDateTime falls back to the current UTC time; this value feeds the destination check,
        // the details text and the failure record's date fallback.
        DateTime messageDateLoggable = message.SentDateTime?.DateTime ?? DateTime.UtcNow;
        // The retry record is built before the try block so that SaveItemError can attach it to
        // any failure below.
        result.FailedItem = _failedItemManager.CreateFailedItemRetry(_configuration, 
            _user.ImportName, id, MessageType.Email, O365FailedItemHelper.CreateFailedMailItemDictionary(id, message.ParentFolderId), 
            _user.ExportName);
        try
        {

            // Prevent duplicate processing of mail messages within of this migration
            if (!_exportedIds.Add(id)) {
                //Already being handled for this user/tenant pair - do not requeue
                logger.Debug("Gap-item mail message with Id '{MailId}' already being handled - skipping.",
                    id);
                // Add returns false when the id is already present, so only the first caller for
                // an id in this run gets past this point; the id stays in the set even if the
                // export below fails, so it is not retried during this run.
                return;
            }

            //Check free memory available
            MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, logger, id);

            // Outside IsCoop mode, a history entry keyed by the raw Graph id marks the message as
            // already migrated and saves a success-style result without fetching it.
            if (!_configuration.IsCoop && DIProvider.Resolve<IMigrationHistoryWorkerManager>()
                    .HadHistoryResult(_configuration, _user.ImportName, id))
            {
                logger.Debug("Gap-item (factory) mail message '{MailId}' already migrated", id);
                ItemResult.SaveAlreadyMigratedResult(_configuration, userState, id, _user.ImportName, MessageType.Email, true, true, "Already migrated according to migration history");
                return;
            }

            string? dataUniqueIdentifier = null;

            // dataUniqueIdentifier is always null here, so the monitor matches by id and date
            // only.
            if (!_configuration.IsCoop && _monitor.HadDestinationItem(MessageType.Email, id, messageDateLoggable, dataUniqueIdentifier))
            {
                logger.Debug("Gap-item destination message found '{MailId}'", id);
                ItemResult.SaveAlreadyMigratedResult(_configuration, userState, id, _user.ImportName, MessageType.Email, true, true, "Already present at destination");
                return;
            }

            // The fetched message is disposed when the method exits, on every path after a
            // successful fetch.
            using var graphMessage = FetchMessageWithHeaders(message, _userId);

            string messageId = graphMessage.InternetMessageId;
            // A message without an InternetMessageId cannot form the storage name below, so it is
            // reported as an error with a fresh placeholder id.
            if (messageId == null) {
                result.Id = $"MS_EXPORT_{Guid.NewGuid()}_ERROR";
                throw new MicrosoftExporterException("internetmessageid cannot be null");
            }
            // From here on, id is the fetched message's id, which the result, history check,
            // exporter, monitor and failure reporting all use.
            id = graphMessage.Id;
            string name = $"ID: '{messageDateLoggable}' Subject: '{graphMessage.Subject}";
            // The storage name joins the Internet message id and the import name, and is the
            // second key checked in migration history.
            string storageFileName = $"{messageId}_{_user.ImportName}";

            result.UserId = _user.ImportName;
            result.Details = name;
            result.DetailedType = "Email";
            result.Id = id;

            logger.Debug("Exporting gap-item email id '{MailId}' - type:Email, name:'{MailName}'", id,
                graphMessage.Subject ?? "NO NAME");

            var migrationHistoryWorkerManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();

            // A second history check runs after the fetch because only now is the Internet message
            // id known, so either the storage name or the id can match.
            if (!_configuration.IsCoop && GapItemHadHistory(migrationHistoryWorkerManager, storageFileName, id))
            {
                logger.Debug("Gap-item (factory) mail message '{MailId}' already migrated", id);
                ItemResult.SaveAlreadyMigratedResult(_configuration, userState, id, _user.ImportName, MessageType.Email, true, true, "Already migrated according to migration history");
                return;
            }

            // PDF export is skipped only when the unmodified S/MIME setting is on and the message
            // is detected as signed; in every other case exportPdf is true.
            bool exportPdf = !_configuration.ExchangeWsMigrateSmimeUnmodified || !graphMessage.IsSmimeDetected().IsSmimeSigned;

            bool success = true;
            long fullSize = 0;
            // Built per message with the export start time and category helper; the finally block
            // disposes it.
            var exporter = new ItemExporter(_configuration, _user, id, msGraphMailFolder, exportStartedAt, _graphCategoryHelper);

            try
            {
                // When the exporter reports the item as already processed, no MIME work is done,
                // success stays true and, outside IsCoop mode, the result is marked Created.
                if (!exporter.ItemHasBeenProcessed(_user.ImportName))
                {
                    if (exporter.ProcessMailMessageMime(graphMessage, userState, 0, false, result.FailedItem))
                    {
                        if (exporter.Save(exportPdf, null))
                        {
                            ExportedCount++;
                        }
                        else
                        {
                            success = false;
                        }
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if (!_configuration.IsCoop)
                {
                    // Created is used as the code for an item already migrated, and this result is
                    // still saved as a success below.
                    result.Code = (int)HttpStatusCode.Created;
                    result.Reason = "ALREADY MIGRATED ACCORDING TO IMPORTED MAS YML FILE";
                }

                //We can treat these as a success even if they have already been moved previously
                if (success)
                {
                    // Stays 0 when the item was already processed, because OriginalSize is only
                    // read after the branches above.
                    fullSize = exporter.OriginalSize;

                    //Save to migration progress
                    result.Save(true);

                    //Increment our counter
                    userState.EmailExportSuccess++;
                }
            }
            finally {
                // Disposal runs before the monitor check, whether processing succeeded, failed or
                // threw.
                exporter.Dispose();
            }

            //Check import status if configured - result save MUST occur first in case this triggers an early exit
            if (success && _monitor != null)
            {
                // The comment above requires result.Save to run first, since this call may end the
                // export early.
                _monitor.CheckImport(id, fullSize, userState, MessageType.Email, null);

                // A message counts as a draft if its folder lies in the drafts hierarchy or Graph
                // marks it as a draft, and only drafts get an item-sync record here.
                bool isDraft =
                    (msGraphMailFolder?.IsInDraftsHierarchy == true)
                    || graphMessage.IsDraft == true;

                // Unlike the failure path, this branch does not depend on IsCoop; it needs an
                // orchestrator, a draft and a non-empty message id.
                if (_migrationOrchestrator != null && isDraft && !string.IsNullOrEmpty(messageId))
                {
                    try
                    {
                        // The normalized id is published alongside the Graph id, and an error
                        // while publishing is only logged, so the export still counts as a
                        // success.
                        var mbNetMessageId = MessageIdHelper.NormalizeForGmailImport(messageId, _configuration.ImportDomain);
                        var syncIdSuccessOutcome = _configuration.MaasSettings?.SyncId;

                        TaskHelper.ExecuteSyncTask(() =>
                            _migrationOrchestrator.PublishItemSyncStateAsync(
                                _userId,
                                _user.ImportName,
                                mbNetMessageId,
                                id,
                                null ,syncIdSuccessOutcome));

                        logger.Debug(
                            "Recorded post-import status for gap-item email messageId='{MessageId}', alternateMessageId='{AlternateMessageId}', id='{MailId}'",
                            messageId, mbNetMessageId, id);
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ex,
                            "Failed to record post-import status for gap-item email id='{MailId}'",
                            id);
                    }
                }
            }
        }
        catch (ImportThreadException)
        {
            throw;
        }
        catch (CustomExceptions.ThreadJoinTimeoutIsOverException)
        {
            throw;
        }
        catch (Exception e)
        {
            // Any non-thread exception counts as one failure and is saved through SaveItemError
            // with the retry record built earlier.
            userState.EmailExportFailure++;

            SaveItemError(result, id, MessageType.Email, e, null);

            // Only in IsCoop mode with an orchestrator is the failure also published, using the
            // message's received time when present or otherwise the sent-date fallback.
            if (_configuration.IsCoop && _migrationOrchestrator != null)
            {
                try
                {
                    var syncIdFailedOutcome = _configuration.MaasSettings?.SyncId;
                    // An empty string is passed where the draft path passes a normalized message
                    // id; any error while publishing is logged and swallowed.
                    TaskHelper.ExecuteSyncTask(() =>
                        _migrationOrchestrator.PublishFailedMessageStateAsync(
                            _userId,
                            _user.ImportName,
                            string.Empty,
                            id,
                            syncIdFailedOutcome,
                            message.Subject,
                            message.ReceivedDateTime?.DateTime ?? messageDateLoggable,
                            e.Message));
                }
                catch (Exception ex)
                {
                    logger.Warn(ex,
                        "Failed to record structural failed dispatch outcome for gap-item email Id='{Id}'",
                        id);
                }
            }
        }
    }

    /// <summary>
    /// Returns false in IsCoop mode; otherwise true when history holds either the storage file name
    /// or the mail id for this user.
    /// </summary>
    private bool GapItemHadHistory(IMigrationHistoryWorkerManager historyManager, string storageFileName, string mailId)
    {
        if (_configuration.IsCoop)
        {
            return false;
        }

        return historyManager.HadHistoryResult(_configuration, _user.ImportName, storageFileName)
            || historyManager.HadHistoryResult(_configuration, _user.ImportName, mailId);
    }

    /// <summary>
    /// Both branches return a new message object fetched from Graph, which ExportMessage disposes.
    /// </summary>
    private MsGraphMessage FetchMessageWithHeaders(MsGraphMessage message, string userId)
    {
        // By default the full MIME content is downloaded into a backing stream; headers-only mode
        // skips that stream.
        if (!_configuration.MessageHeadersOnly)
            return FetchMessageFromMailMimeContent(message, userId);

        // Headers-only mode asks Graph for the header fields only and no body.
        return TaskHelper.ExecuteSyncTask(
            () => _graphService.Email.GetMessage(_userId, message.Id!, null, MsGraphMessage.MinimumMessageHeaderPropertiesWithHeaders));
    }

    /// <summary>
    /// The temporary file name is created on every call but is used only by the Crypto and File
    /// modes; Memory mode ignores it.
    /// </summary>
    private MsGraphMessage FetchMessageFromMailMimeContent(MsGraphMessage message, string userId)
    {
        // Pull the full MIME for the message into a backing stream chosen by the configured
        // intermediate storage mode.
        String inputFilename = MailMessageUtils.GetTempFileName(_configuration);
        Stream? backingStream = null;
        String? backingPath = null;

        switch (_configuration.MailStorage)
        {
            case IntermediateMailStorage.Memory:
                backingStream = new MemoryStream();
                break;
            case IntermediateMailStorage.Crypto:
                // The Crypto mode wraps the temporary file with MD5 hashing and the
                // DeleteAfterHashing file option.
                backingStream = new ResettableCryptoStream(inputFilename, FileHashType.MD5, FileHashType.MD5, BackingFileOperation.DeleteAfterHashing);
                break;
            case IntermediateMailStorage.File:
                backingStream = new FileStream(inputFilename, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                // Only File mode passes the path to Graph, so Memory and Crypto modes pass null
                // for it.
                backingPath = inputFilename;
                break;
            default:
                // Any storage mode outside the three handled ones stops this message with an
                // exception, which ExportMessage records as an item failure.
                throw new InvalidOperationException($"Unexpected MailStorage value {_configuration.MailStorage}");
        }

        // The stream is handed to the Graph call and not disposed here, so the returned message
        // object is responsible for it.
        return TaskHelper.ExecuteSyncTask(
            () => _graphService.Email.GetMessageMimeContent(message, backingStream, userId, backingPath, null));
    }
}
