/*
 * Builds item statistics from user statistics fetched through a statistics manager resolved from
 * the dependency-injection provider.
 */
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.MigrationProcess.CheckItemState
{
    public class ItemStatisticsManager : IItemStatisticsManager
    {
        public ItemStatisticsManager()
        {
        }

        public IItemStatistics GetItemStatistics(Configuration configuration, string importName)
        {
            // Each call resolves the manager again and returns a new wrapper; nothing is cached.
            return new ItemStatistics((UserStatistics)DIProvider.Resolve<IStatisticsManager>().GetUserStatistics(configuration, importName));
        }
    }
}
