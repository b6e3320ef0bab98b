/*
 * Records an export failure. Only the constructor that takes a user id passes OperationType.Export
 * to ItemResult; the other two leave the operation type to the base class.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class ItemResultExportFailure : ItemResult
    {
        public ItemResultExportFailure(Configuration configuration) : base(configuration)
        {
        }

        public ItemResultExportFailure(Configuration configuration, string userId)
            : base(configuration, userId, OperationType.Export)
        {
        }

        /// <summary>
        /// The parameterless constructor lets this type meet the new() constraint of
        /// ItemResultManager.SaveToDbAccess.
        /// </summary>
        public ItemResultExportFailure()
        {
        }
    }
}
