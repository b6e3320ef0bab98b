/*
 * Portal payload for time-bucketed statistics in two lists, static and dynamic, with HasAny
 * reporting whether either list holds a row.
 */
namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class TimeAggregateStatisticsForPortal : StatisticsForPortalBase
{
    /// <summary>
    /// Both lists start empty, so HasAny works on a fresh instance and returns false.
    /// </summary>
    public TimeAggregateStatisticsForPortal()
    {
        StaticItems = [];
        DynamicItems = [];
    }

    public List<TimeAggregateStatistics> StaticItems { get; set; }
    
    public List<TimeAggregateStatistics> DynamicItems { get; set; }

    public bool HasAny()
    {
        return StaticItems.Any() || DynamicItems.Any();
    }
}
