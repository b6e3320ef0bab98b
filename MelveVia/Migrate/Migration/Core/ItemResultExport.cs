/*
 * Holds the result of one export operation on an item. The constructor that takes a user id tags
 * the result with OperationType.Export, and the FailedItem override carries the NotPersistable
 * attribute.
 */
using MelveVia.Migrate.Migration.Core.FailedItems;
using NLog;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class ItemResultExport : ItemResult
    {
        public ItemResultExport()
        {
        }

        public ItemResultExport(Configuration configuration)
            : base(configuration)
        {
        }

        public ItemResultExport(Configuration configuration, string userId)
            : base(configuration, userId, OperationType.Export)
        {
        }

        /// <summary>
        /// Overridden only to add the NotPersistable attribute; it still reads and writes like a
        /// plain auto-property.
        /// </summary>
        [NotPersistable]
        public override FailedItemRetry FailedItem { get; set; }
    }
}
