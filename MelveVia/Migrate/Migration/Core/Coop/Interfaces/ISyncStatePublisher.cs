using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Core.Coop.Interfaces
{
    /// <summary>
    /// Service for publishing sync state events to Redis.
    /// Note: NOT a cache - sync state is PERSISTENT data used for delta sync recovery.
    /// </summary>
    public interface ISyncStatePublisher
    {
        /// <summary>
        /// Queue folder mapping for publishing.
        /// </summary>
        Task PublishFolderMappingAsync(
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
            int wellKnownFolderType = 0);

        /// <summary>
        /// Queue delta token for publishing.
        /// </summary>
        Task PublishDeltaTokenAsync(
            string userId,
            string importName,
            string folderId,
            string tokenValue,
            DeltaTokenType tokenType,
            string deltaLink);

        /// <summary>
        /// Queue item sync state for publishing.
        /// </summary>
        Task PublishItemSyncStateAsync(
            string userId,
            string importName,
            string internetMessageId,
            string sourceId,
            string targetId = null,
            string syncId = null,
            string displayName = null,
            System.DateTime? receivedDateTime = null);

        /// <summary>
        /// Queue failed message state for publishing.
        /// </summary>
        Task PublishFailedMessageStateAsync(
            string userId,
            string importName,
            string messageId,
            string sourceId,
            string syncId,
            string displayName = null,
            System.DateTime? receivedDateTime = null,
            string errorMessage = null);

        /// <summary>
        /// Queue failed folder state for publishing.
        /// </summary>
        Task PublishFailedFolderStateAsync(
            string userId,
            string importName,
            string folderId,
            string displayName,
            string syncId,
            string errorMessage = null);

        /// <summary>
        /// Force flush all pending records to Redis.
        /// </summary>
        Task FlushAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Queue category mapping for publishing.
        /// Maps Outlook category names to destination platform's native IDs (e.g., Gmail labels).
        /// </summary>
        Task PublishCategoryMappingAsync(
            string userId,
            string importName,
            string categoryName,
            string sourceCategoryId,
            string destinationLabelId,
            bool isVirtual = false,
            int priorityScore = 0);

        /// <summary>
        /// Queue calendar mapping for publishing.
        /// Maps Google calendar IDs to MS Graph calendar IDs.
        /// </summary>
        Task PublishCalendarMappingAsync(
            string userId,
            string importName,
            string sourceCalendarId,
            string destinationCalendarId,
            string displayName,
            bool isPrimary = false,
            string deltaLink = null,
            string tokenValue = null,
            string permissions = null,
            System.DateTime? deltaWindowEnd = null);

        /// <summary>
        /// Re-initialise the service (for reuse after disposal).
        /// </summary>
        void Reinit();
    }
}
