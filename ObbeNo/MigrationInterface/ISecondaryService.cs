namespace ObbeNo.MigrationInterface;

/// <summary>
/// The secondary part of the migration service, as the service's host holds it. Its pending work
/// runs in the pending-operations loop that the host starts on a machine that runs a secondary
/// (IMigrationServicesRepository.ExecutePendingOperationsForMigrations).
/// </summary>
public interface ISecondaryService
{
    /// <summary>
    /// One pass of that loop: tells the primary which items this secondary runs, how many it may
    /// run, and its defaults (the heartbeat).
    /// </summary>
    void ExecutePendingOperations(bool usePrimaryService, uint maxMigrationProcesses, Guid migrationLogicalServiceId);
}
