/*
 * Gives access to a statistics record and posts status messages, with an optional migration state.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.MigrationProcess.CheckItemState
{
    public interface IItemStatistics
    {
        UserStatistics UserStatistics { get; }

        void UpdateStatus(string message);
        void UpdateStatus(string message, MigrationState state);
    }
}
