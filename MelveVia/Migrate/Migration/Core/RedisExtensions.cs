/*
 * Lets callers pick a Redis database by a RedisDatabase enum value, whose integer is used as the
 * database index.
 */
using StackExchange.Redis;

namespace MelveVia.Migrate.Migration.Core
{
    public static class RedisExtensions
    {
        public static IDatabase GetDatabase(this ConnectionMultiplexer multiplexer, RedisDatabase database)
        {
            return multiplexer.GetDatabase((int)database);
        }
    }
}
