/*
 * Contract returning, for one user id, the message types that have failed items.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.MigrationProcess.Utils
{
    public interface IFailedItemTypesLookup
    {
        IReadOnlyCollection<MessageType> GetTypesWithFailedItems(string userId);
    }
}
