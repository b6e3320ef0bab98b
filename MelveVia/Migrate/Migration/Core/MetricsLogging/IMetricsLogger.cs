/*
 * Logs the process RAM usage, plus Redis memory usage and key counts through a given
 * StackExchange.Redis connection.
 */
using StackExchange.Redis;

namespace MelveVia.Migrate.Migration.Core.MetricsLogging
{
    public interface IMetricsLogger
    {
        void LogProcessRamUsage();
        void LogRedisMemoryUsage(ConnectionMultiplexer connection);
        void LogRedisKeyCount(ConnectionMultiplexer connection, RedisDatabase database, RedisKey key);
    }
}
