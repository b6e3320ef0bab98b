namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Texts and names the migration process's wrapper writes into a user's statistics.
    /// </summary>
    public static partial class Constants
    {
        public static class AppConstants
        {
            /// <summary>
            /// Opens the message of an exception the migration process throws.
            /// </summary>
            public const string ExceptionMessage = "Migration process:";

            /// <summary>
            /// The group of the migration context's settings in the statistics.
            /// </summary>
            public const string MigrationContext = "MigrationContext";

            public const string MigrateItemsInParallel = "MigrateItemsInParallel";

            /// <summary>
            /// The status of a user whose parallel workers were interrupted after their migration had finished.
            /// </summary>
            public const string MigrationFinished = "Migration finished";
        }

        /// <summary>
        /// The status texts of a migration's steps, as the process wrapper shows them.
        /// </summary>
        public static class MigrationScript
        {
            public const string InitializeMigration = "Initializing migration";

            public const string InterruptMigration = "Migration interrupted";
        }

        /// <summary>
        /// The date format of the parallel statistics' start and end times: the one the workers write
        /// them in (ParallelStatistics.DATE_TIME_FORMAT), so that the wrapper reads them back.
        /// </summary>
        public static class DateTimeFormat
        {
            public const string DateTimeRoundtripKindFormat = "yyyy-MM-dd HH:mm:ss";
        }
    }
}
