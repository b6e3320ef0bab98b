namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Column names that stored items are filtered by.
    /// </summary>
    public static class DbColumn
    {
        /// <summary>
        /// The user an item was stored for (InternalBase.UserId).
        /// </summary>
        public const string ExportUserKey = nameof(InternalBase.UserId);
    }
}
