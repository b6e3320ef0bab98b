/*
 * Uploads locally stored mail and chat messages to cloud storage, handling up to ten message ids
 * at once. ProcessMessages loads each id, applies the configured date filter and passes the
 * message to ProcessMessage. ProcessMessage skips messages whose metadata object is already in the
 * storage cache; otherwise it adjusts folder data when folder structure is archived and uploads
 * the data under a retry policy. UploadItemDataUsingStream writes the MIME object, then the JSON
 * metadata, then publishes the metadata, and asks for cleanup of anything uploaded if a step
 * fails. Every per-message result goes through ItemResultsHelper under one shared lock, because
 * the parallel workers report at the same time.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public partial class CloudStorageMailImporter : CloudStorageImporter
    {
        /// <summary>
        /// Resolved from the DI provider in the constructor and used to turn the concrete mail
        /// message into the metadata object that is uploaded and published.
        /// </summary>
        private readonly Common.Mappers.IMappingService _mapper;

        private static readonly Logger _log = LogManager.GetLogger("CloudStorageMailImporter");

        /// <summary>
        /// One instance is shared by all parallel workers and wraps each upload attempt made in
        /// ProcessMessage.
        /// </summary>
        private readonly Common.RetryExecuterBase _retryExecuter = new Common.RetryExecuterBase(new Common.RetryExecuterManualConfiguration(20, 5000, 10000));

        /// <summary>
        /// Serialises the ItemResultsHelper.ProcessResults calls that the parallel workers make for
        /// successes, duplicates and failures.
        /// </summary>
        private readonly object _lock = new object();

        public CloudStorageMailImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService mailStorageService)
            : base(configuration, userConfiguration, userStatistics, mailStorageService, StorageObjectType.Mail, MailMessageFactory.GetConcreteType())
        {
            _mapper = Common.DI.DIProvider.Resolve<Common.Mappers.IMappingService>();
        }

        public void ProcessMessages(List<string> ids, CloudStorageThreadExceptionCallback threadExceptionCallback)
        {
            try
            {
                _userStatistics.UpdateStatus("Processing Messages", MigrationState.InProgress);
                _log.Debug("Processing Messages");

                // Limit the maximum degree of parallelism
                ParallelOptions options = new ParallelOptions
                {
                    MaxDegreeOfParallelism = 10
                };

                // An exception thrown in any iteration stops the loop and reaches the catch below,
                // so the rest of the batch is abandoned and the caller is told only through the
                // callback.
                Parallel.ForEach(ids, options, id =>
                {
                    MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _log, id);

                    // The message is disposed after each iteration, whether it was uploaded, found
                    // to exist already, or filtered out by date.
                    using (IInternalMailMessage message = MailMessageFactory.Create(_configuration, _userId))
                    {
                        if (message.Load(id))
                        {
                            // Messages outside the configured date range are skipped with no
                            // result recorded for them.
                            if (MailFilter.CheckMessageDateIsInRange(_configuration, message))
                            {
                                ProcessMessage(message);
                            }
                        }
                        else
                        {
                            // A load failure aborts the whole batch, unlike upload failures, which
                            // ProcessMessage catches and records per message.
                            throw new Common.DatabaseException("Unable to load message " + id + " locally.");
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                string abortReason = "Failed to Process Messages - " + ex.Message;
                _log.Error(ex, abortReason);
                // ProcessMessages itself returns normally, and the wrapped exception is handed to
                // the caller's callback.
                threadExceptionCallback(new Common.CoreImportException(abortReason, ex));
            }
        }

        private void ProcessMessage(IInternalMailMessage message)
        {
            var messageType = message.IsChat ? MessageType.Chat : MessageType.Mail;
            // Used as the description in every result recorded for this message, whether it
            // succeeded, already existed or failed.
            var dateString = $"Date: {message.EmailDate}, Subject: {message.InternalSubject}";

            try
            {
                _log.Debug("Processing Id {0}, InternalMessageId {1}", message.Id, message.InternalMessageId);

                // The object type comes from GetObjectType, the same helper the upload path uses,
                // so chat messages are looked up under the chat type.
                var exists = DoesMessageAlreadyExist(message.Id,
                    message.InternalDate, // Match the message's metadata's DateTime (if it exists) 
                    GetObjectType(message),
                    message.SourceId
                );

                if (exists)
                {
                    // The data stream is never read for a duplicate, so the temporary file is
                    // removed here.
                    MailMessageUtils.CleanupTempFile(_configuration, message);

                    lock (_lock)
                    {
                        // Report that the original message was successfully read in, even though we've not actually stored this particular copy
                        ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(message.Id, ItemResult.RESULT_SUCCESS_EXISTS, ResultConstants.AlreadyExists, dateString, null)},
                            messageType, new[] { new ImportMessageBase(message.Id, 0) }, _userId, false, false, true);
                    }

                    return;
                }

                // When the folder structure is archived, the full folder name replaces the
                // special-folder flags, and all four flags are cleared.
                if (_configuration.ArchiveFolderStructure)
                {
                    _log.Debug("Retrieving FolderType for {0}", message.Id);
                    message.FolderName = ItemExporterBase.GetFullFolderName(_configuration, _userConfiguration, message);

                    message.IsInbox = false; message.IsSent = false; message.IsDraft = false; message.IsTrash = false;
                }

                _log.Debug("Retrieving DataStream for {0}", message.Id);
                using (var stream = MailMessageUtils.GetDataStream(_configuration, message))
                {
                    // Seeking back to the start before every attempt means a retry after a partial
                    // read sends the whole stream again.
                    _retryExecuter.Execute(() =>
                        {
                            stream.Seek(0, SeekOrigin.Begin);
                            UploadItemDataUsingStream(message, stream);
                        }, "Failed to upload message " + message.Id);
                }

                lock (_lock)
                {
                    // Unlike the already-exists branch, the success result carries the message
                    // size.
                    ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                        new[] { new BatchResult(message.Id, ItemResult.RESULT_SUCCESS, ResultConstants.Success, dateString, null) },
                        messageType, new[] { new ImportMessageBase(message.Id, message.MessageSize) }, _userId, false, false, true);
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including one after all upload retries, becomes a failure
                // result carrying FailedItemRetry, so the other messages keep going.
                _log.Error(ex, "Failed StorageMigration for Id '{0}'", message.Id);

                lock (_lock)
                {
                    ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                        new[] { new BatchResult(message.Id, ItemResult.RESULT_FAILURE, ex.Message, dateString, null, message.FailedItemRetry) },
                        messageType, _userId);
                }
            }
        }

        private void UploadItemDataUsingStream(IInternalMailMessage message, Stream stream)
        {
            CloudStorageContentReferences refs;
            // Records the names of objects already written, so a later failure can ask for them to
            // be cleaned up.
            var objectsUploaded = new List<string>();

            try
            {
                _log.Debug("Uploading Mime object for {0}", message.Id);
                refs = BuildContentReferences(true, message.Id, GetObjectType(message), ".mime", message.InternalDate,
                    string.Empty, StorageFileObjectType.None, null, message.SourceId);
                // The MIME object goes first, with the message's MD5 hash passed along.
                _storageService.UploadObject(refs.File, stream, true, message.Md5Hash);
                objectsUploaded.Add(refs.File.ObjectName);

                // The cast to the concrete type throws for any other implementation, and the catch
                // below handles that like any other failure.
                var metadata = _mapper.Map<InternalMailMessage, CloudStorageMailMetadata>((InternalMailMessage)message);

                using (var jsonStream = _storageService.GenerateJsonMetaDataStream(metadata, Formatting.Indented))
                {
                    _storageService.UploadObject(refs.Json, jsonStream, false);
                    objectsUploaded.Add(refs.Json.ObjectName);
                }

                // BlobReference is set only after the JSON upload has finished, so it changes only
                // what PublishItemMetadata receives.
                if (_configuration.MaasSettings.JobType == Migration.Core.MaaS.Models.MigrationJobType.InitialBackup && metadata != null)
                {
                    metadata.BlobReference = refs.File.ObjectName;
                }

                this.PublishItemMetadata(metadata, refs.Json.ObjectName, MessageType.Mail); //note: do not move before upload

            }
            catch (Exception ex)
            {
                // Cleanup runs before the rethrow, and the rethrow lets the retry executor see the
                // failure and try again.
                MaybeCleanupUploadedObjects(message.Id, objectsUploaded);
                _log.Error(ex, "Failure Uploading message using stream {0}", message.Id);
                throw;
            }

        }

        public bool DoesMessageAlreadyExist(string id, DateTime? date, StorageObjectType objectType, string sourceId = null)
        {
            // For an initial backup with a source id, the hash covers the source id, the literal
            // "UniqueId" and the id, so sourceId "S" with id "42" hashes "SUniqueId42". In every
            // other case only the id is hashed.
            var hashId = _configuration.IsInitialBackup && !string.IsNullOrEmpty(sourceId) ? Common.StringUtil.SHA1(sourceId + "UniqueId" + id) : Common.StringUtil.SHA1(id);
            string exportName = _storageService.BuildMetadataObjectName(_userId, _configuration.ImportDomain, objectType, date, hashId);
            // Only the storage service's cache is consulted, and any non-null hit counts as
            // existing.
            return _storageService.GetCloudStorageObjectFromCache(exportName, id) != null;
        }

        /// <summary>
        /// Chat messages map to the GoogleChat object type and every other message maps to Mail.
        /// </summary>
        StorageObjectType GetObjectType(IInternalMailMessage message)
        {
            if (message.IsChat)
            {
                return StorageObjectType.GoogleChat;
            }

            return StorageObjectType.Mail;
        }
    }
}
