/*
 * Async publishing of migration-completed, item-completed and sync-state messages, each paired
 * with common attributes. Sync state also has its own flush call, and Reinit is the only
 * synchronous member.
 */
using MelveVia.Migrate.Migration.Core.MaaS.Models;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Core.MaaS.Interfaces
{
    public interface IMetadataPublisher
    {
        Task PublishMigrationCompletedAsync(IMigrationCompletedMetadata migrationMetadata, CommonAttributesMetadata attributesMetadata);
        Task PublishMigrationItemCompletedAsync(IItemMetadata itemMetadata, CommonAttributesMetadata attributesMetadata);
        Task PublishSyncStateAsync(string entityType, object data, CommonAttributesMetadata attributesMetadata);
        Task FlushSyncStateAsync();

        /// <summary>
        /// Frequently used to discard previously held resources.
        /// </summary>
        void Reinit();
    }
}
