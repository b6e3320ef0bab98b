using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.MasterService;

/// <summary>
/// A secondary takes items while it is online (status Ok) and runs fewer than its maximum. Among
/// those, the least busy one gets the item, or, with "allocate busy first", the busiest one, so
/// that the others stay free; on a tie the one that was given an item longest ago.
/// </summary>
public class MigrationBalancer : IMigrationBalancer
{
    public ActiveSecondaryServiceData SelectSecondaryService(IEnumerable<ActiveSecondaryServiceData> servers, bool allocateBusyFirst)
    {
        ArgumentNullException.ThrowIfNull(servers);

        var candidates = servers.Where(s => s != null && s.Status == SecondaryServiceStatus.Ok && s.RunningMigrationsCount < s.MaxUsers);
        var ordered = allocateBusyFirst
            ? candidates.OrderByDescending(s => s.RunningMigrationsCount)
            : candidates.OrderBy(s => s.RunningMigrationsCount);

        return ordered
            .ThenBy(s => s.LastMigrationStartTimeUtc)
            .ThenBy(s => s.MachineName, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
    }
}
