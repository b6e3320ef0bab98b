/*
 * Fixed English texts the parallel migration controller reports; none of them holds a format
 * placeholder.
 */
namespace MelveVia.Migrate.Migration.Core.ParallelMigration
{
    /// <summary>
    /// Status and error texts of the parallel migration controller.
    /// </summary>
    public static class TraceResources
    {
        public const string ThereWereWarningsDuringMigration = "There were warnings during the migration.";
        public const string TheMigrationHasCompletedSuccessfully = "The migration has completed successfully.";
        /// <summary>
        /// Ends at the colon, with no placeholder for the type that was not supported.
        /// </summary>
        public const string ParallelMigrationTypeNotSupported = "Parallel migration type not supported:";
        public const string SupportRequestInformation = "Please contact support with the migration logs.";
    }
}
