/*
 * Wraps a UserStatistics instance and forwards status updates to it, supplying a default state
 * when the caller gives none.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.MigrationProcess.CheckItemState
{
    public class ItemStatistics : IItemStatistics
    {
        private readonly UserStatistics _statistics;

        public ItemStatistics(UserStatistics statistics)
        {
            _statistics = statistics;
        }
        public UserStatistics UserStatistics
        {
            get { return _statistics; }
        }

        public void UpdateStatus(string message)
        {
            // The one-argument overload always reports MigrationState.Starting, whatever stage the
            // caller is at.
            UserStatistics.UpdateStatus(message, MigrationState.Starting);
        }

        public void UpdateStatus(string message, MigrationState state)
        {
            UserStatistics.UpdateStatus(message, state);
        }
    }
}
