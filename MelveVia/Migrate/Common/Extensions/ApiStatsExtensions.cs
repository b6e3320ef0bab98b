using System.Collections.Concurrent;

namespace MelveVia.Migrate.Common.Extensions
{
    /// <summary>
    /// The connectors count their API calls per key in a shared dictionary; the import monitors
    /// report it through GetApiStats.
    /// </summary>
    public static class ApiStatsExtensions
    {
        public static void IncrementApiLogCount(this ConcurrentDictionary<string, long> apiStats, string key)
        {
            apiStats.AddOrUpdate(key, 1, (_, count) => count + 1);
        }
    }
}
