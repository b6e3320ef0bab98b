/*
 * Saves an item result through a database access, told whether it succeeded.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public interface IItemResultSaveStrategy
{
    bool Save(IDbAccess dbAccess, ItemResult result, bool isSuccess);
}
