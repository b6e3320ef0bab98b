/*
 * Reads Redis server memory info as name/value strings, and the entry count of one key in a given
 * database.
 */
using StackExchange.Redis;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.MetricsLogging.RedisMetrics
{
    public interface IRedisMetricsFetcher
    {
        Dictionary<string, string> GetServerMemoryInfo(ConnectionMultiplexer connection);
        long GetKeyEntryCount(ConnectionMultiplexer connection, RedisDatabase database, RedisKey key);
    }
}
