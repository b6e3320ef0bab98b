using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IMigrationItemRepository
{
    IEnumerable<MigrationItem> GetByConfigurationId(Guid configurationId);

    /// <summary>
    /// The batch's items among the given ids; ids of other batches are left out.
    /// </summary>
    IEnumerable<MigrationItem> GetByIds(Guid configurationId, List<int> ids);

    /// <summary>
    /// As <see cref="GetByIds"/>, with the fields a migration run needs.
    /// </summary>
    List<MigrationItemRef> GetRefsByIds(Guid configurationId, List<int> ids);

    /// <summary>
    /// The ids of all the batch's items that match the filter (its page is not applied); all ids
    /// when the filter is null.
    /// </summary>
    IEnumerable<int> GetIds(Guid configurationId, MigrationItemsFilter? filter);

    /// <summary>
    /// Encrypts the passwords that are still stored in plain text; returns how many there were.
    /// </summary>
    int EncryptPlaintextPasswords();

    /// <summary>
    /// Adds an item to its batch; returns its id.
    /// </summary>
    int Insert(MigrationItem item);

    /// <summary>
    /// Writes an item's fields over the stored item of its batch with its id.
    /// </summary>
    void Update(MigrationItem item);

    void Delete(Guid configurationId, List<int> ids);
}
