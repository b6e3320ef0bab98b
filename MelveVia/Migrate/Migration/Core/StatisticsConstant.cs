namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Status texts that the exporters write to a user's statistics.
    /// </summary>
    public static class StatisticsConstant
    {
        public const string TEXT_PROCESSING = "Processing";
        public const string TEXT_MIGRATION = "Migration in progress";
        public const string TEXT_STOPPED = "Migration stopped";

        /// <summary>
        /// Prefix of a failure status; the reason follows it.
        /// </summary>
        public const string TEXT_FAILED = "Migration failed: ";
    }
}
