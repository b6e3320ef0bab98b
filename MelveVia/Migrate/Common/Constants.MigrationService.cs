namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// The process names the migration service looks for when it starts.
    /// </summary>
    public static partial class Constants
    {
        /// <summary>
        /// The executable of an older primary migration service; a process left of it is ended
        /// when the service starts.
        /// </summary>
        public const string PRIMARY_SERVICE_PROCESS_NAME = "ObbeNo.MigrationService.exe";

        /// <summary>
        /// The migration worker's executable; workers left of an earlier run are ended when the
        /// primary service starts.
        /// </summary>
        public const string SERVICEPROCESS_NAME = "MigrationWorker.exe";
    }
}
