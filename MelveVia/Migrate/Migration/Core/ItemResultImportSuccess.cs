/*
 * Records a successful import. Its constructors mirror the other result types, and its FailedItem
 * override only adds the NotPersistable attribute.
 */
using MelveVia.Migrate.Migration.Core.FailedItems;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class ItemResultImportSuccess : ItemResult
    {
        public ItemResultImportSuccess(Configuration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// The user-id constructor is the only one that sets OperationType.Import on the base
        /// result.
        /// </summary>
        public ItemResultImportSuccess(Configuration configuration, string userId)
            : base(configuration, userId, OperationType.Import)
        {
        }

        public ItemResultImportSuccess()
        {
        }

        [NotPersistable]
        public override FailedItemRetry FailedItem { get; set; }
    }
}
