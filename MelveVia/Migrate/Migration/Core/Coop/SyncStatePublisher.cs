/*
 * Publishes per-user migration sync state (folder, category and calendar mappings, delta tokens,
 * per-message states and failure records) through an injected metadata publisher, and can flush or
 * reinitialize that publisher. Each public publish method checks its required arguments at once,
 * then hands a lambda to ExecutePublishWithRetry. The lambda builds the model object and passes
 * it, with the shared common attributes, to PublishSyncStateAsync. The first argument of that call
 * differs by method: the import name for folder and calendar mappings, or a fixed mode name for
 * tokens, item states, categories and failed folders.
 */
using MelveVia.Migrate.Migration.Core.Coop.Interfaces;
using MelveVia.Migrate.Migration.Core.Coop.Models;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.MaaS.Interfaces;
using MelveVia.Migrate.Migration.Core.MaaS.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Enums;
using NLog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Core.Coop
{
    public class SyncStatePublisher : ISyncStatePublisher
    {
        /// <summary>
        /// Receives every model built here, plus the flush and reinit calls; shared by all methods
        /// of this instance.
        /// </summary>
        private readonly IMetadataPublisher _publisher;
        /// <summary>
        /// Passed unchanged with every publish call; its Domain is logged once at construction.
        /// </summary>
        private readonly CommonAttributesMetadata _attributesMetadata;
        /// <summary>
        /// One executer with a fixed manual configuration, shared by every publish and flush call
        /// of this instance.
        /// </summary>
        private readonly RetryExecuterBase _retryExecuter;
        private static readonly Logger Logger = LogManager.GetLogger("COOP");

        public SyncStatePublisher(IMetadataPublisher metadataPublisher, CommonAttributesMetadata attributesMetadata)
        {
            _publisher = metadataPublisher ?? throw new ArgumentNullException(nameof(metadataPublisher));
            _attributesMetadata = attributesMetadata ?? throw new ArgumentNullException(nameof(attributesMetadata));
            _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 2500, 10000));
            Logger.Debug("SyncStatePublisher initialized with domain '{0}'", attributesMetadata.Domain);
        }

        public Task PublishFolderMappingAsync(
            string userId,
            string importName,
            string sourceFolderId,
            string destinationLabelId,
            string destinationPath,
            string parentFolderId = null,
            string displayName = null,
            bool isInDeletedItems = false,
            bool isVirtual = false,
            string virtualParentFolderId = null,
            int priorityScore = 0,
            int wellKnownFolderType = 0)
        {
            // Argument checks run before the retry wrapper, so invalid input throws straight from
            // this method instead of inside the returned Task, and is never retried.
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(importName, nameof(importName));
            ThrowIf.Argument.IsEmpty(sourceFolderId, nameof(sourceFolderId));
            // A virtual folder may have no destination label; only real folders must name one.
            if (!isVirtual)
            {
                ThrowIf.Argument.IsEmpty(destinationLabelId, nameof(destinationLabelId));
            }

            return ExecutePublishWithRetry(async () =>
            {
                // The mapping is built inside the lambda, so each call of the lambda creates a new
                // object.
                var folderMapping = MailFolderMapping.Create(
                    userId: userId,
                    sourceFolderId: sourceFolderId,
                    destLabelId: destinationLabelId,
                    parentFolderId: parentFolderId,
                    displayName: displayName,
                    destinationPath: destinationPath,
                    isInDeletedItems: isInDeletedItems,
                    isVirtual: isVirtual,
                    virtualParentFolderId: virtualParentFolderId,
                    priorityScore: priorityScore,
                    wellKnownFolderType: wellKnownFolderType);

                await _publisher.PublishSyncStateAsync(importName, folderMapping, _attributesMetadata);
            }, "folder mapping for user " + userId + "/" + sourceFolderId);
        }

        public Task PublishDeltaTokenAsync(
            string userId,
            string importName,
            string folderId,
            string tokenValue,
            DeltaTokenType tokenType,
            string deltaLink)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(importName, nameof(importName));
            ThrowIf.Argument.IsEmpty(folderId, nameof(folderId));
            ThrowIf.Argument.IsEmpty(tokenValue, nameof(tokenValue));

            // Converted once outside the lambda; the same string goes into the Id, the TokenType
            // field and nothing else, while the log and description use the enum itself.
            var tokenTypeString = tokenType.ToString();

            return ExecutePublishWithRetry(async () =>
            {
                // deltaLink is not checked and may be null or empty. The Id is derived from user,
                // folder and token type only, not from the token value.
                var mailDeltaToken = new MailDeltaToken
                {
                    Id = MailDeltaToken.GenerateId(userId, folderId, tokenTypeString),
                    UserId = userId,
                    FolderId = folderId,
                    TokenValue = tokenValue,
                    TokenType = tokenTypeString,
                    DeltaLink = deltaLink,
                    LastUpdated = DateTime.UtcNow,
                    ImportName = importName
                };

                Logger.Debug("Publishing {2} delta token for user '{0}' folder '{1}'",
                            userId, folderId, tokenType);

                // Published under the fixed DeltaToken mode name, not under importName, which
                // travels inside the token object instead.
                await _publisher.PublishSyncStateAsync(ManualModeNames.DeltaToken, mailDeltaToken, _attributesMetadata);
            }, $"delta token for user {userId}/{folderId}/{tokenType}");
        }

        public Task PublishCalendarMappingAsync(
            string userId,
            string importName,
            string sourceCalendarId,
            string destinationCalendarId,
            string displayName,
            bool isPrimary = false,
            string deltaLink = null,
            string tokenValue = null,
            string permissions = null,
            DateTime? deltaWindowEnd = null)
        {
            // The source and destination calendar ids are required; displayName is accepted but
            // not passed to CalendarMapping.Create.
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(importName, nameof(importName));
            ThrowIf.Argument.IsEmpty(sourceCalendarId, nameof(sourceCalendarId));
            ThrowIf.Argument.IsEmpty(destinationCalendarId, nameof(destinationCalendarId));

            return ExecutePublishWithRetry(async () =>
            {
                var calendarMapping = CalendarMapping.Create(
                    userId,
                    sourceCalendarId,
                    destinationCalendarId,
                    isPrimary,
                    deltaLink,
                    tokenValue,
                    permissions,
                    deltaWindowEnd);
                await _publisher.PublishSyncStateAsync(importName, calendarMapping, _attributesMetadata);
            }, "calendar mapping for user " + userId + "/" + sourceCalendarId);
        }

        public Task PublishItemSyncStateAsync(
            string userId,
            string importName,
            string internetMessageId,
            string sourceId,
            string targetId = null,
            string syncId = null,
            string displayName = null,
            DateTime? receivedDateTime = null)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(importName, nameof(importName));
            ThrowIf.Argument.IsEmpty(internetMessageId, nameof(internetMessageId));
            ThrowIf.Argument.IsEmpty(sourceId, nameof(sourceId));

            return ExecutePublishWithRetry(async () =>
            {
                // Built with the factory for the initial sync message; it is published under the
                // fixed MailItemSyncState mode name, the same one the failed-message path uses.
                var itemSyncState = MailItemSyncState.CreateForInitialSyncMessage(
                    userId, importName, internetMessageId, sourceId, targetId, syncId, displayName, receivedDateTime);

                Logger.Debug("Publishing message sync state for user '{0}' with InternetMessageId '{1}' and SourceId '{2}'",
                            userId, internetMessageId, sourceId);

                await _publisher.PublishSyncStateAsync(WorkModeNames.MailItemSyncState, itemSyncState, _attributesMetadata);
            }, "message sync state for user " + userId + "/" + sourceId);
        }

        public Task PublishFailedMessageStateAsync(
            string userId,
            string importName,
            string messageId,
            string sourceId,
            string syncId,
            string displayName = null,
            DateTime? receivedDateTime = null,
            string errorMessage = null)
        {
            // Only user and import name are required here, because a failed message may lack
            // either its message id or its source id.
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(importName, nameof(importName));

            return ExecutePublishWithRetry(async () =>
            {
                var mailItemSyncState = MailItemSyncState.CreateForFailedMessage(
                    userId: userId,
                    importName: importName,
                    messageId: messageId,
                    sourceId: sourceId,
                    syncId: syncId,
                    displayName: displayName,
                    receivedDateTime: receivedDateTime,
                    errorMessage: errorMessage);

                Logger.Debug("Publishing failed message state for user '{0}' with IMAP source '{1}'",
                            userId, messageId ?? sourceId);

                await _publisher.PublishSyncStateAsync(WorkModeNames.MailItemSyncState, mailItemSyncState, _attributesMetadata);
            }, "failed message state for user " + userId + "/" + (!string.IsNullOrEmpty(messageId) ? messageId : sourceId));
        }

        public Task PublishFailedFolderStateAsync(
            string userId,
            string importName,
            string folderId,
            string displayName,
            string syncId,
            string errorMessage = null)
        {
            // A failed folder needs its folder id, but no destination label or path.
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(importName, nameof(importName));
            ThrowIf.Argument.IsEmpty(folderId, nameof(folderId));

            return ExecutePublishWithRetry(async () =>
            {
                // Created with only user, source folder, display name and an empty destination
                // path, so every other mapping field keeps the factory's default.
                var folderMapping = MailFolderMapping.Create(
                    userId: userId,
                    sourceFolderId: folderId,
                    displayName: displayName,
                    destinationPath: string.Empty);

                // Stamped after Create so the record carries the time of this publish attempt.
                folderMapping.LastUpdated = DateTime.UtcNow;

                Logger.Debug("Publishing failed folder state for user '{0}' with folder ID '{1}'",
                            userId, folderId);

                // Sent under the fixed FolderMapping mode name, unlike PublishFolderMappingAsync,
                // which uses importName.
                await _publisher.PublishSyncStateAsync(ManualModeNames.FolderMapping, folderMapping, _attributesMetadata);
            }, "failed folder state for user " + userId + "/" + folderId);
        }

        public Task PublishCategoryMappingAsync(
            string userId,
            string importName,
            string categoryName,
            string sourceCategoryId,
            string destinationLabelId,
            bool isVirtual = false,
            int priorityScore = 0)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(importName, nameof(importName));
            ThrowIf.Argument.IsEmpty(categoryName, nameof(categoryName));
            // As with folders, a virtual category may omit its destination label; sourceCategoryId
            // is never checked.
            if (!isVirtual)
            {
                ThrowIf.Argument.IsEmpty(destinationLabelId, nameof(destinationLabelId));
            }

            return ExecutePublishWithRetry(async () =>
            {
                var categoryMapping = MailCategoryLabelMapping.Create(
                    userId: userId,
                    sourceCategoryId: sourceCategoryId,
                    categoryName: categoryName,
                    destinationLabelId: destinationLabelId,
                    isVirtual: isVirtual,
                    priorityScore: priorityScore);

                await _publisher.PublishSyncStateAsync(WorkModeNames.CategoryMapping, categoryMapping, _attributesMetadata);
            }, "category mapping for user " + userId + "/" + categoryName);
        }

        /// <summary>
        /// The flush goes through the same retry wrapper, so a failed flush is logged and handed to
        /// the retry executer like a publish.
        /// </summary>
        public Task FlushAsync(CancellationToken cancellationToken = default)
        {
            return ExecutePublishWithRetry(async () =>
            {
                Logger.Debug("Flushing all buffered sync state data");
                await _publisher.FlushSyncStateAsync();
                Logger.Debug("Successfully flushed all buffered sync state data");
            }, "flush operation");
        }

        /// <summary>
        /// Calls the publisher directly and synchronously, without retry or logging of failures.
        /// </summary>
        public void Reinit()
        {
            Logger.Debug("Reinitializing sync state publisher service");
            _publisher.Reinit();
        }

        /// <summary>
        /// Central execution method that handles retry logic and error logging
        /// </summary>
        private async Task ExecutePublishWithRetry(Func<Task> publishAction, string operationDescription)
        {
            // Runs the synchronous retry executer on a thread-pool thread so callers still get an
            // awaitable Task.
            await Task.Run(() => _retryExecuter.Execute(() =>
            {
                try
                {
                    // Runs the async publish action synchronously inside the executer's callback,
                    // so its exceptions surface here.
                    TaskHelper.ExecuteSyncTask(publishAction);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Failed to publish {0}: {1}", operationDescription, ex.Message);
                    // Rethrown after logging so the retry executer sees the failure; swallowing it
                    // would make every attempt look successful.
                    throw;
                }
            }, operationDescription, false, false));
        }
    }
}
