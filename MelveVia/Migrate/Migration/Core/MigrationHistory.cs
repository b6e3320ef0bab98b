namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The stored record that an item has been migrated for a user, with the hash of the item as it
    /// was migrated, so that a changed item can be told apart.
    /// </summary>
    public class MigrationHistory : InternalBase, IMigrationHistory
    {
        public MigrationHistory(Configuration configuration, string userId, string id) : base(configuration, userId)
        {
            Id = id;
        }

        /// <summary>
        /// Parameterless constructor for rows read back from storage.
        /// </summary>
        public MigrationHistory()
        {
        }

        public string Hash { get; set; } = string.Empty;
    }
}
