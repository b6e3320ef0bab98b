/*
 * Decides whether an item result is written. With saveOnlyFailedResults set, successes are
 * skipped.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class ItemResultSaveStrategy : IItemResultSaveStrategy
    {
        private readonly bool _saveOnlyFailedResults;

        public ItemResultSaveStrategy(bool saveOnlyFailedResults = false)
        {
            _saveOnlyFailedResults = saveOnlyFailedResults;
        }
        /// <summary>
        /// A skipped success returns true, so callers cannot tell it apart from a stored one. Every
        /// other case is passed to dbAccess.Save with true.
        /// </summary>
        public bool Save(IDbAccess dbAccess, ItemResult result, bool isSuccess)
        {
            if (_saveOnlyFailedResults && isSuccess)
                return true;

            return dbAccess.Save(result, true);
        }
    }
}
