/*
 * Recalculates total statistics in a single argument-free call.
 */
namespace MelveVia.Migrate.Migration.Core.TotalStats
{
    public interface ITotalStatisticsCollector
    {
        void RecalculateStatistics();
    }
}
