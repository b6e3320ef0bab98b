/*
 * Restores chat attachments from a backup by paging through attachment items from the backup items
 * provider. Each item becomes an InternalDocument that points at its stored blob rather than
 * carrying its bytes. Process resets the shared _exportedIds set, loads retry ids on a delta
 * migration, then runs PerformExport. Each page is exported in parallel through
 * ExportChatAttachment, and after every non-empty page the import monitor processes stored ids for
 * document permissions. Saving, follow-up processing and per-item error records go through the
 * document processor, and a stop request ends the run by throwing.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Backup.Exceptions;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Backup.Models;
using MelveVia.Migrate.Migration.Backup.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

namespace MelveVia.Migrate.Migration.Backup.Services;

public class BackupRestoreChatAttachmentsExporter : CloudStorageExporter, IBackupRestoreChatAttachmentsExporter
{
    private static readonly Logger _logger = LogManager.GetLogger(nameof(BackupRestoreChatAttachmentsExporter));

    private readonly IImportMonitor _importMonitor;
    private readonly IBackupItemsProvider _backupItemsProvider;
    private readonly IFailedItemManager _failedItemManager;
    private readonly IBackupRestoreDocumentProcessor _backupRestoreDocumentProcessor;
    private readonly bool _isDeltaMigration;
    private readonly string _exportEmailAddress;
    private readonly string _importEmailAddress;
    /// <summary>
    /// Attachment ids from earlier failed items, filled only on a delta migration and used to limit
    /// each page to those items.
    /// </summary>
    private List<string> _failedRetryItems = [];

    public BackupRestoreChatAttachmentsExporter(
        Configuration configuration,
        UserConfiguration userConfiguration,
        IUserStatistics userStatistics,
        ICloudStorageService storageService,
        IImportMonitor importMonitor,
        IBackupItemsProvider backupItemsProvider,
        IBackupRestoreDocumentProcessor backupRestoreDocumentProcessor,
        IFailedItemManager failedItemManager)
        : base(configuration, userConfiguration, userStatistics, storageService,
            StorageObjectType.Document)
    {
        _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
        _backupItemsProvider = backupItemsProvider ?? throw new ArgumentNullException(nameof(backupItemsProvider));
        _failedItemManager = failedItemManager ?? throw new ArgumentNullException(nameof(failedItemManager));
        _backupRestoreDocumentProcessor = backupRestoreDocumentProcessor ??
                                          throw new ArgumentNullException(nameof(backupRestoreDocumentProcessor));
        _exportEmailAddress = EmailAddressUtil.GetEmail(_userConfiguration.ExportName, _configuration.ExportDomain);
        _importEmailAddress = EmailAddressUtil.GetEmail(_userConfiguration.ImportName, _configuration.ImportDomain);
        _isDeltaMigration = _configuration.MigrationType == Core.Enums.MigrationType.DeltaMigration;
    }

    /// <summary>
    /// Clears _exportedIds in the finally block on success and failure alike, so duplicate tracking
    /// starts fresh on the next call.
    /// </summary>
    public void Process()
    {
        _userStatistics.UpdateStatus(WorkItemProgress.CurrentItem.ChatFiles,
            MigrationState.DataExportInProgress);
        _exportedIds = new HybridSet<string>(true);
        
        try
        {
            if (_isDeltaMigration)
            {
                _logger.Trace("Getting Failed Items to retry for UserId - {0} and UserExportName - {1}",
                    _userStatistics.UserId, _userStatistics.UserExportName);
                // Failed items are read for the DocumentPermission type and mapped through
                // GetContactId, matching the type and dictionary ExportChatAttachment uses when it
                // creates them; empty ids are dropped.
                _failedRetryItems = _failedItemManager
                    .GetFailedItems(_configuration, _userStatistics.UserId, MessageType.DocumentPermission,
                        _userStatistics.UserExportName).Select(failedItem =>
                    {
                        BackupFailedItemHelper.GetContactId(failedItem.SourceIds, out string contactId);
                        return contactId;
                    })
                    .Where(s => !string.IsNullOrEmpty(s)).ToList();
                _logger.Trace("Retrieved {0} FailItemsToRetry", _failedRetryItems.Count);
            }

            PerformExport();
        }
        catch (Exception ex)
        {
            // A stop throws inside the parallel loop, and Parallel.ForEach delivers such
            // exceptions as an AggregateException; it is rethrown here without an error log while
            // stopping.
            if (!Controller.Stop)
            {
                _logger.Error(ex, "An error occurred while processing exported objects.");
            }

            throw;
        }
        finally
        {
            _exportedIds.Clear();
        }
    }

    private void PerformExport()
    {
        var request = new BackupItemsRequest()
        {
            Domain = _configuration.ImportDomain,
            BucketName = _configuration.GetBackupCloudStorageExportBucketName(),
            UserId = _exportEmailAddress,
            RestoreId = _configuration.BackupRestoreSettings.ChatAttachmentsRestoreId
        };

        BackupItemsResponse<BackupChatAttachmentItem> backupResponse;
        do
        {
            backupResponse = TaskHelper.ExecuteSyncTask(() => _backupItemsProvider.GetAsync<BackupChatAttachmentItem>(
                request,
                _configuration.BackupRestoreSettings.ChatAttachmentsEndpoint));

            // A null page ends the loop because the loop condition then sees no token; an empty
            // page that carries a token moves on to the next page.
            if (backupResponse?.Result?.Items?.Any() == true)
            {
                IEnumerable<BackupChatAttachmentItem> backupChatAttachments = backupResponse.Result.Items;
                if (_isDeltaMigration)
                {
                    backupChatAttachments = backupResponse.Result.Items.Where(r => _failedRetryItems.Contains(r.Id));
                }

                // BackupExportThreadCount caps concurrent exports; ParallelOptions rejects zero or
                // values below -1, and -1 means no limit.
                var parallelOptions = new ParallelOptions()
                {
                    MaxDegreeOfParallelism = _configuration.BackupExportThreadCount
                };
                // ForEach returns only after every item in the page is finished, so the import
                // monitor below never runs while exports from the same page are still in progress.
                Parallel.ForEach(backupChatAttachments, parallelOptions, ExportChatAttachment);

                // Runs once per page with items, even when the delta filter left none of them to
                // export.
                _importMonitor.ProcessStoredIds(_userStatistics, MessageType.DocumentPermission);
            }

            if (!string.IsNullOrEmpty(backupResponse?.Result?.NextPageToken))
            {
                request.NextPageToken = backupResponse.Result.NextPageToken;
            }
        } while (!string.IsNullOrEmpty(backupResponse?.Result?.NextPageToken));
    }

    private void ExportChatAttachment(BackupChatAttachmentItem backupChatAttachment)
    {
        // Checked outside the try block so the stop exception is not saved as an item error and
        // instead aborts the parallel loop.
        if (Controller.Stop)
        {
            throw new CoreExportException(Common.WorkItemProgress.MigrationJobStopped);
        }

        // Built up front so any later failure for this item can be registered for retry on a delta
        // run.
        var failedItemWrapper =
            _failedItemManager.CreateFailedItemRetry(_configuration, _importUserId, backupChatAttachment.Id,
                MessageType.DocumentPermission,
                BackupFailedItemHelper.CreateContactDictionary(backupChatAttachment.Id), _exportUserId);

        try
        {
            // The lock is required because this method runs on several threads at once over the
            // shared _exportedIds; it is held only for the check, not for the export.
            lock (_exportedIdsLock)
            {
                // Deduplication uses the backup item Id, so an attachment repeated on a later page
                // is exported once.
                if (!_exportedIds.Add(backupChatAttachment.Id))
                {
                    _logger.Trace("Duplicate source item, skipping item with id {0}.", backupChatAttachment.Id);
                    return;
                }
            }

            var internalFile = GetInternalDocumentFromBackupChatAttachment(backupChatAttachment);
            _logger.Trace("Exported ChatAttachment with Original Path {0}",
                internalFile?.ParentFolders.FirstOrDefault());
            MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, internalFile.Id);

            // SaveDocument decides whether the document is kept, and ProcessChatAttachment runs
            // only when it returns true.
            bool shouldSave = _backupRestoreDocumentProcessor.SaveDocument(internalFile, true);
            if (shouldSave)
            {
                _backupRestoreDocumentProcessor.ProcessChatAttachment(internalFile);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            // The error is saved with an empty second argument and the retry record, then
            // swallowed so other items in the page carry on.
            _backupRestoreDocumentProcessor.SaveChatAttachmentItemError(backupChatAttachment?.Id, string.Empty, ex,
                failedItemWrapper);
        }
    }

    /// <summary>
    /// Builds a document that refers to the attachment's blob through CloudStorageObjectReference
    /// and a content URL from the storage service, with FileBytes left empty.
    /// </summary>
    private InternalDocument GetInternalDocumentFromBackupChatAttachment(
        BackupChatAttachmentItem backupChatAttachment)
    {
        try
        {
            // Any exception from here on, the null check included, is wrapped in a
            // BackupRestoreException, which the caller's catch then records as an item error.
            ThrowIf.Argument.IsNull(backupChatAttachment, nameof(backupChatAttachment));
            // The derived id is reused as OriginalLocation and CloudStorageOriginalLocation.
            var sourceId = GetChatAttachmentId(backupChatAttachment.Id);
            return new InternalDocument()
            {
                Id = sourceId,
                UserId = _userStatistics.UserId,
                AclChangedItemSpecific = false,
                AclList = new List<AclItem>(),
                Description = string.Empty,
                Extension = string.Empty,
                FileName = backupChatAttachment.ResourceName ?? string.Empty,
                FileSize = backupChatAttachment.FileSize,
                SourceContentHash = string.Empty,
                IsFolder = false,
                IsGoogleDocument = true,
                IsOwnDomain = true,
                IsPresentation = false,
                IsRestricted = false,
                MimeType = backupChatAttachment.ContentType ?? string.Empty,
                OwnerEmail = _importEmailAddress,
                IsOwnDocument = true,
                IsStarred = false,
                OriginalLocation = sourceId,
                ParentFolders = new List<string>() { backupChatAttachment.ParentFolderId },
                Title = backupChatAttachment.ResourceName ?? string.Empty,
                CloudStorageObjectReference = backupChatAttachment.BlobReference ?? string.Empty,
                CloudStorageOriginalLocation = sourceId,
                StreamType = DocumentLocationType.CloudStorage,
                FileBytes = new byte[] { },
                OriginalUriLocation = _storageService.GetCloudStorageContentUrl(backupChatAttachment.BlobReference),
                FolderNames = new List<string>() { "ChatAttachments" },
                IsBackupChatAttachment = true
            };
        }
        catch (Exception ex)
        {
            throw new BackupRestoreException("Backup Restore - Error while getting InternalDocument", ex);
        }
    }

    private string GetChatAttachmentId(string sourceId)
    {
        // Example: item id x, chat attachments restore id r2 and user id u1 give x-r2-u1, which is
        // then passed through SHA1().
        return $"{sourceId}-{_configuration.BackupRestoreSettings.ChatAttachmentsRestoreId}-{_userStatistics.UserId}"
            .SHA1();
    }
}
