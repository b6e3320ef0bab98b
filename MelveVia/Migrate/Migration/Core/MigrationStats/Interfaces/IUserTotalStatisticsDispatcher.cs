/*
 * Sends per-user total statistics for a configuration. A parameterless factory creates the
 * dispatcher.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.MigrationStats.Interfaces
{
    public interface IUserTotalStatisticsDispatcher
    {
        void SendUserTotalStatistics(Configuration configuration, List<UserTotalStatistics> userStatistics);
    }

    public interface IUserTotalStatisticsDispatcherFactory
    {
        IUserTotalStatisticsDispatcher Create();
    }
}
