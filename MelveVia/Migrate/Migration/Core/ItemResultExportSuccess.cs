/*
 * Records a successful export. It takes the same three constructors as the other result types, and
 * it overrides FailedItem only to mark the property NotPersistable.
 */
using MelveVia.Migrate.Migration.Core.FailedItems;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public class ItemResultExportSuccess : ItemResult
    {
        public ItemResultExportSuccess(Configuration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Passes OperationType.Export together with the user id. The one-argument constructor
        /// leaves the operation type to ItemResult.
        /// </summary>
        public ItemResultExportSuccess(Configuration configuration, string userId)
            : base(configuration, userId, OperationType.Export)
        {
        }

        public ItemResultExportSuccess()
        {
        }

        [NotPersistable]
        public override FailedItemRetry FailedItem { get; set; }
    }
}
