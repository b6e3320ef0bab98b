/*
 * Statistics handling for users who share a source account. BuildMultipleSourceAccountMap groups
 * user configurations under a source-account key, and a unique statistics id can be derived from
 * either a user configuration or a statistics object. The contract also builds the nested data to
 * send and can clone statistics or subtract one set (subtrahend) from another (minuend).
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core.Interfaces
{
    public interface IMultipleSourceAccountStatisticsSynchronizer
    {
        void Synchronize(IUserStatistics statistics);
        Dictionary<string, Dictionary<string, object>> BuildStatisticsToSend(IUserStatistics statistics);
        string GetUniqueStatisticsId(UserConfiguration userConfiguration);
        string GetUniqueStatisticsId(IUserStatistics statistics);
        /// <summary>Builds source-account index from config (user stats, test config, groups, system statistics).</summary>
        Dictionary<string, List<UserConfiguration>> BuildMultipleSourceAccountMap(Configuration configuration);

        IUserStatistics SubtractStatistics(IUserStatistics minuend, IUserStatistics subtrahend);
        IUserStatistics CloneStatistics(IUserStatistics source);
    }
}
