namespace MelveVia.Migrate.Migration.MigrationProcess.Models;

/// <summary>
/// Arguments of the migration worker that the process wrapper sets, under the names the worker's
/// options read (WorkerOptions).
/// </summary>
public static class Args
{
    public const string RetryFailedItems = "RetryFailedItems";

    public const string ParallelMigrationType = "ParallelMigrationType";
}
