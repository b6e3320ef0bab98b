namespace ObbeNo.MasterService;

/// <summary>
/// The runs the primary knows of, by migration id (the batch id).
/// </summary>
public interface IOverallMigrationsState
{
    /// <summary>
    /// Adds the run, unless a run of the same migration is still active; returns whether it was
    /// added. A finished run is replaced.
    /// </summary>
    bool TryAdd(MigrationRun run);

    MigrationRun Get(string migrationId);

    IReadOnlyList<MigrationRun> GetAll();
}
