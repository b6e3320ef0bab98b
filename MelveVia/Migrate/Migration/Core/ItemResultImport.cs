/*
 * Holds the result of one import operation. ItemResultsHelper.ProcessResults builds one of these
 * for each batch result and saves it, whether the item succeeded or failed.
 */
using MelveVia.Migrate.Migration.Core.FailedItems;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class ItemResultImport : ItemResult
    {
        public ItemResultImport()
        {
        }

        public ItemResultImport(Configuration configuration)
            : base(configuration)
        {
        }

        public ItemResultImport(Configuration configuration, string userId)
            : base(configuration, userId, OperationType.Import)
        {
        }

        /// <summary>
        /// Carries the NotPersistable attribute, even though ProcessResults sets this property from
        /// the batch result before saving.
        /// </summary>
        [NotPersistable]
        public override FailedItemRetry FailedItem { get; set; }
    }
}
