namespace MelveVia.Migrate.Migration.MigrationProcess.Models;

/// <summary>
/// The child processes the process wrapper starts.
/// </summary>
public static class ChildProcessArgs
{
    /// <summary>
    /// The migration worker's executable (ThreadController.StrMigrationWorker), started once for
    /// each content type of a user in parallel mode.
    /// </summary>
    public const string MigrationProcessTypeParallel = "MigrationWorker.exe";
}
