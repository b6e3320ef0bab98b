/*
 * Holds every migration run by id, ignoring case, for the lifetime of the primary. TryAdd replaces
 * a finished run that has the same id but refuses while the existing run is still active. The lock
 * makes that check-and-replace one step, so two starts of one batch cannot both succeed.
 */
using System.Collections.Concurrent;

namespace ObbeNo.MasterService;

public class OverallMigrationsState : IOverallMigrationsState
{
    private readonly ConcurrentDictionary<string, MigrationRun> _runs = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _gate = new();

    public bool TryAdd(MigrationRun run)
    {
        ArgumentNullException.ThrowIfNull(run);
        lock (_gate)
        {
            if (_runs.TryGetValue(run.MigrationId, out var existing) && existing.IsActive)
            {
                return false;
            }

            _runs[run.MigrationId] = run;
            return true;
        }
    }

    public MigrationRun Get(string migrationId) =>
        string.IsNullOrEmpty(migrationId) ? null : _runs.TryGetValue(migrationId, out var run) ? run : null;

    public IReadOnlyList<MigrationRun> GetAll() => _runs.Values.ToList();
}
