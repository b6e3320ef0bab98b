/*
 * Creates an item statistics object for a given configuration and import name.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.MigrationProcess.CheckItemState
{
    public interface IItemStatisticsManager
    {
        IItemStatistics GetItemStatistics(Configuration configuration, string importName);
    }
}
