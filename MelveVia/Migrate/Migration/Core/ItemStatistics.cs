/*
 * Wraps an IUserStatistics and forwards status updates to it. The one-argument UpdateStatus always
 * reports MigrationState.InProgress.
 */
using static MelveVia.Migrate.Common.ThrowIf;

namespace MelveVia.Migrate.Migration.Core
{
    public class ItemStatistics : IItemStatistics
    {
        private readonly IUserStatistics _statistics;
        public ItemStatistics(IUserStatistics statistics)
        {
            _statistics = statistics;
        }

        public IUserStatistics UserStatistics => _statistics;

        public void UpdateStatus(string message)
        {
            UserStatistics.UpdateStatus(message, MigrationState.InProgress);
        }

        /// <summary>
        /// Passes both the message and the state straight through, so callers can report states
        /// other than InProgress.
        /// </summary>
        public void UpdateStatus(string message, MigrationState state)
        {
            UserStatistics.UpdateStatus(message, state);
        }
    }
}
