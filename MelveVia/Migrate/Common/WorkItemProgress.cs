namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Status texts that a user's statistics show while the migration works through the user's
    /// items.
    /// </summary>
    public static class WorkItemProgress
    {
        public const string MigrationJobStopped = "Migration job stopped";

        /// <summary>
        /// The kind of item being exported.
        /// </summary>
        public static class CurrentItem
        {
            public const string Calendars = "Exporting calendars";
            public const string ChatFiles = "Exporting chat files";
        }
    }
}
