/*
 * Declares per-user storage for Vault matters: saving, listing, deleting and sending them. Listing
 * and deleting also come in a LocalDb form, and BulkInsertObjectsInLocalDb accepts a list of any
 * type.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.Vault;

public interface IGoogleVaultDbAccess
{
    void DeleteMatter(string id, string userId);

    IEnumerable<InternalMatter> GetMatters(string userId);

    void SaveMatter(InternalMatter internalMatter);

    void SendMatters(string userId);

    void BulkInsertObjectsInLocalDb<T>(string userId, List<T> objectsToCache);

    void DeleteMatterInLocalDb(string id, string userId);

    IEnumerable<InternalMatter> GetMattersInLocalDb(string userId);
}
