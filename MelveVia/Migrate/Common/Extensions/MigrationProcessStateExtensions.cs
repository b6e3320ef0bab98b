using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Common.Extensions;

public static class MigrationProcessStateExtensions
{
    /// <summary>
    ///     Method will return true if the migration state is in a running state (not cancelled or complete).
    /// </summary>
    /// <param name="state">Migration state to check</param>
    /// <returns>True if the migration state is in a running state (not cancelled or complete)</returns>
    public static bool IsMigrationActive(this MigrationProcessState state)
    {
        // Pausing still counts as active; any state not listed, including paused, returns false.
        return state == MigrationProcessState.Initializing ||
            state == MigrationProcessState.Preparing ||
            state == MigrationProcessState.Running ||
            state == MigrationProcessState.Pausing;
    }
}
