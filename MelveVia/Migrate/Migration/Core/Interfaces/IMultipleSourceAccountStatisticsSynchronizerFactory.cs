/*
 * Returns the synchronizer that handles statistics for users sharing a source account, for a given
 * configuration.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using System.Runtime.CompilerServices;

namespace MelveVia.Migrate.Migration.Core.Interfaces
{
    public interface IMultipleSourceAccountStatisticsSynchronizerFactory
    {
        IMultipleSourceAccountStatisticsSynchronizer GetSynchronizer(Configuration config);
    }
}
