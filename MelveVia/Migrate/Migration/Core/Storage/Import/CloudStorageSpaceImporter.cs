/*
 * Imports exported Google Spaces conversations. For each exported space it gathers the stored
 * messages in creation order, passes attachments and custom-emoji reactions to the supplied stream
 * callbacks, and uploads the space with its date range as one JSON object.
 * ProcessDirectMessageSpaces runs up to ten spaces at once. ProcessDirectMessageSpaceInternal
 * records one result per space, and ProcessDirectMessageSpaceInternalItems sends top-level
 * messages, then thread replies, through LoadSpaceInternalMessage. The parallel workers share
 * _dbAccess and _userStatistics, so every result write and counter update in this file runs under
 * _threadLockObject.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Core.Storage.Import
{
    public partial class CloudStorageSpaceImporter : CloudStorageImporter
    {
        #region Private Fields

        /// <summary>
        /// Created in the constructor and used by every parallel worker to load each InternalSpace
        /// by its exported id.
        /// </summary>
        private readonly IInternalObjectLoader _internalObjectLoader;

        #endregion Private Fields

        #region Public Fields

        public const string UPLOADED_CONTENT = "UPLOADED_CONTENT";

        #endregion Public Fields

        #region Protected Fields

        protected readonly List<string> CachedUploadedCustomEmojis = new();

        #endregion Protected Fields

        #region Private Fields

        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(CloudStorageSpaceImporter));
        /// <summary>
        /// Serializes result recording and statistics counter updates across the parallel workers
        /// started by ProcessDirectMessageSpaces.
        /// </summary>
        private readonly object _threadLockObject = new();

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Fixes the storage object type to GoogleSpaces and the internal object type to
        /// InternalSpace for the base importer.
        /// </summary>
        public CloudStorageSpaceImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
        : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.GoogleSpaces, typeof(InternalSpace))
        {
            _internalObjectLoader = new InternalObjectLoader();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Each id in exportedIds is loaded and processed on its own. The two callbacks supply the
        /// source stream for a message attachment and for a custom emoji.
        /// </summary>
        public void ProcessDirectMessageSpaces(List<string> exportedIds, Func<InternalSpaceMessageAttachment, string, Stream> getMessageAttachmentStream, Func<InternalCustomEmoji, string, Stream> getCustomEmojiSourceStream)
        {
            _logger.Debug(nameof(ProcessDirectMessageSpaces));
            _userStatistics.UpdateStatus(nameof(ProcessDirectMessageSpaces), MigrationState.InProgress);
            try
            {
                _userStatistics.UpdateStatus(nameof(ProcessDirectMessageSpaceInternal), MigrationState.InProgress);
                _logger.Debug("Total Spaces/Direct Messages to process");
                // At most ten spaces are processed at the same time.
                var options = new ParallelOptions() { MaxDegreeOfParallelism = 10 };

                // Per-space failures are recorded inside ProcessDirectMessageSpaceInternal and do
                // not stop the loop. An exception from the memory check or the load does escape,
                // and it reaches the catch below wrapped by Parallel.ForEach.
                Parallel.ForEach(exportedIds, options, (messageId) =>
                {
                    // Runs before the space is loaded, so an out-of-memory condition is raised
                    // before any work starts on that id.
                    MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, messageId);
                    var internalSpace = _internalObjectLoader.Load<InternalSpace>(messageId, _configuration, _userId);
                    ProcessDirectMessageSpaceInternal(internalSpace, getMessageAttachmentStream, getCustomEmojiSourceStream);
                });
            }
            catch (Exception ex)
            {
                // Whatever escapes the parallel loop, including the aggregate of worker
                // exceptions, is rethrown as a CoreImportException that keeps the original as its
                // inner exception.
                throw new CoreImportException($"An error occurred during message processing: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Returns the ids of one user's messages for a given source space. The isThreadReply flag
        /// selects either top-level messages or thread replies. Each named column is sorted
        /// ascending, with earlier names taking priority, and an empty list leaves the order to the
        /// data store.
        /// </summary>
        public static IEnumerable<string> GetInternalSpaceMessageCache(Configuration configuration, List<string> sortColumns, string userId, bool isThreadReply, string sourceId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(sortColumns, nameof(sortColumns));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            // All three conditions must match. For example, userId "u1", isThreadReply false and
            // sourceId "s1" return only u1's top-level messages in space s1.
            var filter = new Dictionary<string, object>
            {
                // The messages are stored per user under InternalBase.UserId.
                { nameof(InternalSpaceMessage.UserId), userId },
                { nameof(InternalSpaceMessage.IsThreadReply), isThreadReply },
                { nameof(InternalSpaceMessage.SourceId), sourceId }
            };
            var sortByColumns = new List<SortColumn>();
            if (sortColumns != null && sortColumns.Any())
            {
                sortByColumns.AddRange(sortColumns.Select(columnName => new SortColumn()
                {
                    ColumnName = columnName,
                    SortDirection = MelveVia.Grpc.Common.Models.Enums.SortDirection.SortDirectionAsc
                }));
            }

            // A data-access helper is created per call for the InternalSpaceMessage type and this
            // user.
            var dbAccessHelper = DbAccessFactory.Create(configuration, typeof(InternalSpaceMessage), userId);

            // Only the Id is projected, so callers load each message separately through
            // LoadInternalSpaceMessage.
            return dbAccessHelper
                .GetEntriesOrdered<InternalSpaceMessage>(filter, sortByColumns)
                .Select(c => c.Id);
        }

        /// <summary>
        /// Returns the loaded message, or null with a logged warning when Load reports failure.
        /// When dbAccessInternalMessage is passed, it is handed to the message instead of leaving
        /// the parameter null.
        /// </summary>
        public static InternalSpaceMessage LoadInternalSpaceMessage(Configuration configuration, string userId, string messageId, IDbAccess dbAccessInternalMessage = null)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(messageId, nameof(messageId));

            var result = new InternalSpaceMessage(configuration, userId, dbAccessInternalMessage);
            if (result.Load(messageId))
            {
                return result;
            }
            else
            {
                _logger.Warn("{0}. messageId:{1}", "Unable to load the message", messageId);
                return null;
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Writes exactly one result per space: success-exists when history already holds a result
        /// for the space, success after the items are imported, or failure with the exception
        /// message. The exception is not rethrown, so other spaces keep going.
        /// </summary>
        private void ProcessDirectMessageSpaceInternal(InternalSpace spaceInternalMessage, Func<InternalSpaceMessageAttachment, string, Stream> getMessageAttachmentStream, Func<InternalCustomEmoji, string, Stream> getCustomEmojiSourceStream)
        {
            try
            {
                // A space that already has a migration history result is treated as having nothing
                // new to translate and is not re-imported.
                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, spaceInternalMessage.Id))
                {
                    _logger.Debug("No Changes to translate.  Setting to success - {0}", spaceInternalMessage.Id);
                    lock (_threadLockObject)
                    {
                        ItemResultsHelper.ProcessResults(
                            _configuration,
                            _dbAccess,
                            _userStatistics,
                            new[] { new BatchResult(spaceInternalMessage.Id, ItemResult.RESULT_SUCCESS_EXISTS, "No Changes to translate") },
                            MessageType.GoogleSpace,
                            new IImportMessage[] { new ImportMessageBase(spaceInternalMessage.Id, 0) },
                            _userId);
                    }
                    // Skips the import so the success-exists result is the only one written for
                    // this space.
                    return;
                }
                ProcessDirectMessageSpaceInternalItems(spaceInternalMessage, getMessageAttachmentStream, getCustomEmojiSourceStream);
                lock (_threadLockObject)
                {
                    ItemResultsHelper.ProcessResults(
                        _configuration,
                        _dbAccess,
                        _userStatistics,
                        new[] { new BatchResult(spaceInternalMessage.Id, ItemResult.RESULT_SUCCESS, "Migration Successful") },
                        MessageType.GoogleSpace,
                        new IImportMessage[] { new ImportMessageBase(spaceInternalMessage.Id, 0) },
                        _userId);
                }
            }
            catch (Exception ex)
            {
                lock (_threadLockObject)
                {
                    ItemResultsHelper.ProcessResults(
                        _configuration,
                        _dbAccess,
                        _userStatistics,
                        new[] { new BatchResult(spaceInternalMessage.Id, ItemResult.RESULT_FAILURE, ex.Message) },
                        MessageType.GoogleSpace,
                        _userId);
                }
            }
        }

        /// <summary>
        /// Loads every message of the space in creation order, top-level messages first and then
        /// thread replies. It tracks the earliest and latest creation time, uploads the space JSON,
        /// publishes its metadata and then adds the count of gathered messages to the statistics.
        /// </summary>
        private void ProcessDirectMessageSpaceInternalItems(InternalSpace spaceInternalMessage, Func<InternalSpaceMessageAttachment, string, Stream> getMessageAttachmentStream, Func<InternalCustomEmoji, string, Stream> getAttachmentReactionStream)
        {
            var successCount = 0;
            try
            {
                _logger.Debug("Processing Space Conversations.  Id:{0}", spaceInternalMessage.Id);
                // The Json reference built here is the destination for the space JSON and is also
                // passed on for attachment and reaction processing.
                var outputGoogleReferences = BuildContentReferences(false, spaceInternalMessage.Id, StorageObjectType.GoogleSpaces);
                // MinValue marks "no date seen yet". If no message has a creation time, both dates
                // stay at MinValue on the space.
                DateTime conversationStartDate = DateTime.MinValue;
                DateTime conversationEndDate = DateTime.MinValue;
                var messageIds = GetInternalSpaceMessageCache(_configuration, new List<string> { nameof(InternalSpaceMessage.CreatedDateTime) }, _userId, false, spaceInternalMessage.SourceId);
                foreach (var dmId in messageIds)
                {
                    conversationStartDate =
                        LoadSpaceInternalMessage(spaceInternalMessage, getMessageAttachmentStream, getAttachmentReactionStream,
                        dmId, outputGoogleReferences, conversationStartDate, ref conversationEndDate, ref successCount);
                }

                // Thread replies are handled after all top-level messages, and each group is
                // sorted by CreatedDateTime on its own.
                var messageThreadIds = GetInternalSpaceMessageCache(_configuration, new List<string> { nameof(InternalSpaceMessage.CreatedDateTime) }, _userId, true, spaceInternalMessage.SourceId);
                foreach (var tmid in messageThreadIds)
                {
                    conversationStartDate =
                        LoadSpaceInternalMessage(spaceInternalMessage, getMessageAttachmentStream, getAttachmentReactionStream,
                        tmid, outputGoogleReferences, conversationStartDate, ref conversationEndDate, ref successCount);
                }

                // Set the Date
                spaceInternalMessage.ChatStartDate = conversationStartDate;
                spaceInternalMessage.LatestMessageDate = conversationEndDate;
                // Messages is cleared before serialization, so the gathered content goes out
                // through SpaceMessages in the uploaded JSON.
                spaceInternalMessage.Messages = null;

                // The dates must be assigned before this point because they are serialized into
                // the uploaded object.
                using (var json = _storageService.GenerateJsonMetaDataStream(spaceInternalMessage, Formatting.Indented))
                {
                    _storageService.UploadObject(outputGoogleReferences.Json, json);
                }
                // SpaceMessages is cleared after the upload, so the metadata published next does
                // not carry the message list.
                spaceInternalMessage.SpaceMessages = null;
                PublishItemMetadata(spaceInternalMessage, outputGoogleReferences.Json.ObjectName, MessageType.GoogleSpace);
                lock (_threadLockObject)
                {
                    // Adds successCount to the shared counter one increment at a time while
                    // holding the lock.
                    for (int i = 0; i < successCount; i++)
                    {
                        _userStatistics.ChatMessageImportSuccess++;
                    }
                }
            }
            catch (Exception ex)
            {
                lock (_threadLockObject)
                {
                    // On failure, the messages gathered before the exception are added to the
                    // failure counter instead of the success counter. The exception is then
                    // rethrown so the caller records a failure result for the space.
                    for (int i = 0; i < successCount; i++)
                    {
                        _userStatistics.ChatMessageImportFailure++;
                    }
                }
                _logger.Error(ex, "Conversation Error:{0}", spaceInternalMessage.Id);
                throw;
            }
        }

        /// <summary>
        /// Loads one message, processes its attachments and custom reactions, widens the
        /// conversation date range and appends the message to the space. The new start date is
        /// returned, while the end date and the success count are updated through their ref
        /// parameters. A message that cannot be loaded is skipped without being counted.
        /// </summary>
        private DateTime LoadSpaceInternalMessage(InternalSpace spaceInternalMessage, Func<InternalSpaceMessageAttachment,
            string, Stream> getMessageStream, Func<InternalCustomEmoji, string, Stream> getReactionStream, string messageId,
                CloudStorageContentReferences outputGoogleReferences, DateTime conversationStartDate, ref DateTime conversationEndDate, ref int successCount)
        {
            var message = LoadInternalSpaceMessage(_configuration, _userId, messageId);
            if (message == null)
            {
                return conversationStartDate;
            }

            if (message.Attachments != null && message.Attachments.Any())
            {
                ProcessAttachments(message, outputGoogleReferences.Json, getMessageStream);
            }

            if (message.Reactions != null && message.Reactions.Any())
            {
                ProcessCustomReactions(message, outputGoogleReferences.Json, getReactionStream);
            }

            // For example, messages created at 10:00, 09:00 and 11:00 leave the start at 09:00 and
            // the end at 11:00. Both are stored as UTC.
            if (message.CreatedDateTime is not null)
            {
                if (conversationStartDate == DateTime.MinValue || message.CreatedDateTime < conversationStartDate)
                {
                    conversationStartDate = message.CreatedDateTime.Value.UtcDateTime;
                }

                if (conversationEndDate == DateTime.MinValue || message.CreatedDateTime > conversationEndDate)
                {
                    conversationEndDate = message.CreatedDateTime.Value.UtcDateTime;
                }
            }

            spaceInternalMessage.SpaceMessages.Add(message);
            successCount++; // We use this because we cannot create a stream that is one large Record

            return conversationStartDate;
        }

        #endregion Private Methods
    }
}
