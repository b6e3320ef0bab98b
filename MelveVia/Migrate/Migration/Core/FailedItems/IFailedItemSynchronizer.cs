/*
 * Synchronizes failed-item records for one user and clears them per user or per configuration.
 */
namespace MelveVia.Migrate.Migration.Core.FailedItems
{
    public interface IFailedItemSynchronizer
    {
        void Synchronize(Configuration configuration, string userId);
        void ClearAll(Configuration configuration);
        void ClearForUser(Configuration configuration, string userId);
    }
}
