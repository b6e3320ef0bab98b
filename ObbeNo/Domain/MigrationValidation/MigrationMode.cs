namespace ObbeNo.Domain.MigrationValidation;

/// <summary>
/// How a migration run is started; the restart modes act only on what failed before.
/// </summary>
public enum MigrationMode
{
    StartMigration,
    CheckUsersOnly,
    RestartFailedUsers,
    RestartFailedItems
}
