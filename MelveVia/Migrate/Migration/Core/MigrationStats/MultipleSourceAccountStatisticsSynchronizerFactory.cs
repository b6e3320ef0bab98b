/*
 * Builds a multiple-source account statistics synchronizer; each call creates a new instance bound
 * to the given configuration.
 */
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class MultipleSourceAccountStatisticsSynchronizerFactory : IMultipleSourceAccountStatisticsSynchronizerFactory
{
    public IMultipleSourceAccountStatisticsSynchronizer GetSynchronizer(Configuration configuration)
    {
        return new MultipleSourceAccountStatisticsSynchronizer(configuration);
    }
}
