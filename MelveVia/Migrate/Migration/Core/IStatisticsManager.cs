/*
 * Works on statistics within a configuration: removes one user's entry or clears all of them,
 * fetches user statistics through two getters, and gets item statistics by import name.
 */
namespace MelveVia.Migrate.Migration.Core;

public interface IStatisticsManager
{
    void Remove(Configuration configuration, string user);
    void Clear(Configuration configuration);
    IUserStatistics GetUserStatisticsNonCached(Configuration configuration, string user);
    IUserStatistics GetUserStatistics(Configuration configuration, string user);
    IItemStatistics GetItemStatistics(Configuration configuration, string importName);
}
