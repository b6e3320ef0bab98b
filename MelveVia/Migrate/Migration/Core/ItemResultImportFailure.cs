/*
 * Records an import failure. The constructor that takes a user id tags the result with
 * OperationType.Import.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class ItemResultImportFailure : ItemResult
    {
        public ItemResultImportFailure(Configuration configuration) : base(configuration)
        {
        }

        public ItemResultImportFailure(Configuration configuration, string userId)
            : base(configuration, userId, OperationType.Import)
        {
        }

        /// <summary>
        /// The parameterless constructor satisfies the new() constraint on T in
        /// ItemResultManager.SaveToDbAccess.
        /// </summary>
        public ItemResultImportFailure()
        {
        }
    }
}
