/*
 * Exports a user's mail or chat messages from cloud storage. ProcessMailOrChat either runs a
 * partial migration over configured ids or lists metadata objects under prefixes built for the
 * user, domain and date range, handling each listed batch in parallel. Each metadata object is
 * read into a snapshot, skipped if already seen in this run or out of the date range, mapped to a
 * mail message and handed to a new CloudStorageItemExporter. That exporter's SaveMail calls back
 * into SetMessageContent to download the body. The exported-id set is created at the start of each
 * run and cleared at its end.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage;

public class CloudStorageMailExporter : CloudStorageExporter
{
    public const string DEPROVISIONING_RESTORE_CHATS_LABEL = "Migrated Chats";

    private readonly IImportMonitor _importMonitor;
    private readonly IMappingService _mappingService;

    /// <summary>
    /// The import monitor is required because every SaveMail call receives it; the mapping service
    /// is resolved from the DI provider.
    /// </summary>
    public CloudStorageMailExporter(Configuration? configuration, UserConfiguration? userConfiguration,
        IUserStatistics? userStatistics, CloudStorageService? storageService, IImportMonitor? importMonitor) : base(
        configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Mail)
    {
        ThrowIf.Argument.IsNull(importMonitor);
        _importMonitor = importMonitor;
        _mappingService = DIProvider.Resolve<IMappingService>();
    }

    /// <summary>
    /// Hides the base logger so this class logs under its own name.
    /// </summary>
    private new static readonly Logger _logger = LogManager.GetLogger("CloudStorageMailExporter");
    public void ProcessMailOrChat(StorageObjectType objectType = StorageObjectType.Mail)
    {
        _userStatistics.UpdateStatus($"Processing {(objectType == StorageObjectType.GoogleChat ? "Chat" : "Mail")}",
            MigrationState.InProgress);

        // A fresh set per run, so deduplication spans one run only.
        _exportedIds = new HybridSet<string>(true);

        try
        {
            if (_configuration.IsPartialMigration)
            {
                _HandlePartialMigration(objectType);
            }
            else
            {
                // GoogleChat uses the chat date range; any other type uses the email range.
                DateTime fromDate = objectType == StorageObjectType.GoogleChat
                    ? _configuration.ChatMessagesFromDate
                    : _configuration.EmailFromDate;
                DateTime toDate = objectType == StorageObjectType.GoogleChat
                    ? _configuration.ChatMessagesToDate
                    : _configuration.EmailToDate;

                // Each prefix is listed separately, and the callback receives the listed objects
                // in batches that are processed in parallel.
                foreach (string metadataKey in _storageService.BuildMetadataListPrefixes(_exportUserId,
                             _exportDomainName, objectType, fromDate, toDate))
                {
                    _storageService.ListObjects(metadataKey,
                        (objects) => { GetObjectFromMetadataAndProcess(objects); }, true);
                }
            }

            return;
        }
        catch (Exception exception)
        {
            // A failure caused by stopping is not logged but is still rethrown.
            if (!Controller.Stop)
            {
                _logger.Error(exception, $"Error occurred while processing {nameof(ProcessMailOrChat)}.");
            }
            throw;
        }
        finally
        {
            // Cleared in finally so the set is emptied even when the run fails.
            _exportedIds!.Clear();
        }
    }

    /// <summary>
    /// Types other than Mail and GoogleChat keep the empty list and end at the warning.
    /// </summary>
    private void _HandlePartialMigration(StorageObjectType objectType)
    {
        List<string>? migrationIds = new();

        if (objectType == StorageObjectType.Mail)
        {
            migrationIds = _configuration.PartialMigrationMailIds!;
        }
        else if (objectType == StorageObjectType.GoogleChat)
        {
            migrationIds = _configuration.PartialMigrationChatIds!;
        }

        if (migrationIds?.Count > 0)
        {
            _logger.Info("Processing partial {objectType} migration with {count} ids...", objectType, migrationIds.Count);

            // PartialMigration gets a processor for each snapshot and a handler for failures.
            _storageService.PartialMigration(migrationIds, ProcessPartialMailSnapshot,
                HandleMailProcessingException);
        }
        else
        {
            _logger.Warn("No {objectType} ids found for partial migration.", objectType);
        }
    }

    /// <summary>
    /// Every failure is counted and recorded as mail, with a null message id passed to
    /// SaveItemError. Errors raised while recording are logged here so they do not leave the
    /// handler.
    /// </summary>
    private void HandleMailProcessingException(Exception exception, string? id)
    {
        try
        {
            ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(_configuration, id, _userStatistics.UserId,
                MessageType.Mail);

            lock (CloudStorageExporter._statisticsLock)
            {
                _userStatistics.EmailExportFailure++;
            }

            ItemExporterBase.SaveItemError(itemResult, null, MessageType.Mail, exception);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error updating statistics for failed mail export for snapshot {id}", id);
        }
    }

    /// <summary>
    /// Parallel.ForEach blocks until the whole batch is done, with up to BackupExportThreadCount
    /// items at once; exceptions from items surface together as an AggregateException.
    /// </summary>
    private void GetObjectFromMetadataAndProcess(List<InternalCloudStorageObject>? objects)
    {
        ParallelOptions parallelOptions = new()
        {
            MaxDegreeOfParallelism = _configuration.BackupExportThreadCount
        };

        _ = Parallel.ForEach(objects, parallelOptions, GetObjectAndProcess);
    }

    /// <summary>
    /// Stopping throws instead of returning, so parallel and partial loops abort rather than
    /// skipping items quietly.
    /// </summary>
    private void ProcessPartialMailSnapshot(InternalCloudStorageObject? metadataFileObject)
    {
        if (Controller.Stop)
        {
            throw new CoreExportException("Process is stopped");
        }

        CloudStorageMailMetadata? snapshot =
            base.GetObjectFromMetadata<CloudStorageMailMetadata>(metadataFileObject.Id);

        if (snapshot == null)
        {
            _logger.Warn("Invalid metadata for {url}", metadataFileObject.Url);
            return;
        }

        // The lock is needed because parallel workers share the set; Add returns false for an id
        // already exported, so a duplicate snapshot is dropped.
        lock (_exportedIdsLock!)
        {
            if (!_exportedIds!.Add(snapshot.Id))
            {
                return;
            }
        }

        if (!(snapshot.IsChat
                ? MailFilter.CheckChatDateIsInRange(_configuration, snapshot.MessageId, snapshot.InternalSubject,
                    snapshot.InternalDate)
                : MailFilter.CheckMailDateIsInRange(_configuration, snapshot.MessageId, snapshot.InternalSubject,
                    snapshot.InternalDate)))
        {
            return;
        }

        MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, snapshot.Id);

        // The exporter is built with MessageType.Mail even for chats; SaveMail tells them apart by
        // the message's IsChat.
        CloudStorageItemExporter itemExporter =
            new(_configuration, _userConfiguration, _userStatistics, snapshot.Id, MessageType.Mail);
        try
        {
            // Use the mapping service to convert the snapshot to an InternalMailMessage
            IInternalMailMessage mailMessage = _mappingService.Map<CloudStorageMailMetadata, InternalMailMessage>(snapshot);
            mailMessage.SetConfiguration(_configuration);

            // Check if the source object is in archive
            bool isArchive = false;
            // bool.Parse accepts only "true" or "false" in any letter case and throws on anything
            // else.
            if (metadataFileObject.Metadata.ContainsKey("Type"))
            {
                isArchive = bool.Parse(metadataFileObject.Metadata["Type"]);
            }

            itemExporter.SaveMail(isArchive, _storageService, metadataFileObject.GetRefObjectName(), mailMessage,
                _storageService.CloudStorageDomain, _importMonitor, SetMessageContent);
        }
        finally
        {
            // Disposed in finally so the exporter is released even when SaveMail throws.
            itemExporter.Dispose();
        }
    }

    /// <summary>
    /// Serves as SaveMail's content callback: it downloads the stored object and loads it into the
    /// message.
    /// </summary>
    public static void SetMessageContent(bool isArchive, Configuration configuration,
        ICloudStorageService storageService, string? objectName, IInternalMailMessage mail)
    {
        ThrowIf.Argument.IsNull(configuration);
        ThrowIf.Argument.IsNull(storageService);
        ThrowIf.Argument.IsEmpty(objectName);
        ThrowIf.Argument.IsNull(mail);

        if (!string.IsNullOrEmpty(objectName))
        {
            string targetFileName = MailMessageUtils.GetTempFileName(configuration, mail);

            // Archive objects in deprovisioning mode are fetched raw; everything else is fetched
            // compressed.
            StreamType streamType =
                isArchive && configuration.IsDeprovisioningMode ? StreamType.Raw : StreamType.Compressed;

            IHashedStream hashedStream = storageService.DownloadObject(objectName, streamType, targetFileName);
            Stream stream = hashedStream.Stream;

            if (isArchive && configuration.IsDeprovisioningMode)
            {
                // An id already ending in MIGRATED_ITEM_SUFFIX is left alone. Otherwise any
                // LEGACY_MIGRATED_ITEM_DELETE_SUFFIX in it is replaced with that suffix, and an id
                // with neither is unchanged.
                if (!mail.MessageId.EndsWith(CloudStorageConstants.MIGRATED_ITEM_SUFFIX))
                {
                    mail.MessageId = mail.MessageId.Replace(CloudStorageConstants.LEGACY_MIGRATED_ITEM_DELETE_SUFFIX,
                        CloudStorageConstants.MIGRATED_ITEM_SUFFIX);
                }

                using Rfc822CryptoStream? rfc822Stream = stream as Rfc822CryptoStream;

                // Hashes are compared only when both are present. A mismatch throws, and SaveMail
                // records it as a failed item.
                if (!string.IsNullOrEmpty(mail.Md5Hash) && !string.IsNullOrEmpty(hashedStream.SourceHash))
                {
                    if (!hashedStream.SourceHash.Equals(mail.Md5Hash))
                    {
                        throw new InvalidSignatureException("Source hash does not match target hash");
                    }

                    _logger.Trace("Source hash does match target hash: {hash}", mail.Md5Hash);
                }

                // The backing file is kept when the stream is disposed, and the AES IV, key and
                // random block are kept on the message to read it back later.
                rfc822Stream.BackingFileOperation = BackingFileOperation.Persist;
                mail.StoreIVBytes = rfc822Stream.Aes.IV;
                mail.StoreKeyBytes = rfc822Stream.Aes.Key;
                mail.StoreRandomValue = rfc822Stream.RandomBlock;
            }
            else
            {
                using ResettableCryptoStream? cryptoStream = stream as ResettableCryptoStream;
                byte[] contents = cryptoStream.CopyAsByteArray(true);

                // Null contents leave the message as it was.
                if (contents != null)
                {
                    mail.SetFromMimeBytes(contents);

                    // Outside deprovisioning, when attachments are not migrated, the message loses
                    // its attachments. If labelling is on and a label is set, the label is added
                    // first.
                    if (!configuration.IsDeprovisioningMode && !configuration.MigrateAttachments)
                    {
                        if (configuration.LabelModifiedMessages &&
                            !string.IsNullOrEmpty(configuration.ModifiedMessagesLabel))
                        {
                            mail.AddLabel(configuration.ModifiedMessagesLabel);
                        }

                        mail.DropAttachments();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adapts ProcessPartialMailSnapshot to the per-item delegate that Parallel.ForEach calls.
    /// </summary>
    private void GetObjectAndProcess(InternalCloudStorageObject? cloudStorageObject)
    {
        ProcessPartialMailSnapshot(cloudStorageObject);
    }
}
