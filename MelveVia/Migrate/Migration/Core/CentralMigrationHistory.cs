
namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Central Storage Of Migration Histories
    /// </summary>
    public class CentralMigrationHistory : MigrationHistory
    {
        /// <summary>
        /// Adds nothing to the base; the type itself marks histories stored centrally.
        /// </summary>
        public CentralMigrationHistory(Configuration configuration, string userId, string id) : base(configuration, userId, id)
        {

        }

        /// <summary>
        /// Required for framework constructs
        /// </summary>
        public CentralMigrationHistory() { }
    }
}
