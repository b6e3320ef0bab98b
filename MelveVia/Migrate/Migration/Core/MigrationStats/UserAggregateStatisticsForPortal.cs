/*
 * Portal payload that wraps a list of per-user aggregate rows with the inherited domain name and
 * license key.
 */
namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class UserAggregateStatisticsForPortal : StatisticsForPortalBase
{
    public UserAggregateStatisticsForPortal()
    {
        Items = [];
    }

    public List<UserAggregateStatistics> Items { get; set; }
}
