using System.Text;
using StackExchange.Redis;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Names shared by the workers of a multi-server migration for one user's history: the Redis
    /// list it is pushed to and the mutex that guards its local store.
    /// </summary>
    public static class MigrationHistoryHelper
    {
        /// <summary>
        /// The Redis key of a user's history list: the migration's name and the user, so that two
        /// migrations of one user keep separate histories.
        /// </summary>
        public static byte[] GetKey(Configuration configuration, string userId)
        {
            return Encoding.UTF8.GetBytes($"{configuration.ApplicationName}:{userId?.ToLowerInvariant()}");
        }

        public static string GetMutexId(Configuration configuration, string userId)
        {
            return $"MigrationHistory_{configuration.ApplicationName}_{userId?.ToLowerInvariant()}";
        }

        /// <summary>
        /// Reads one entry of a user's Redis history list back into a record of that user.
        /// </summary>
        public static MigrationHistoryCache ConvertToMigrationHistory(RedisValue value, string userId)
        {
            var history = new MigrationHistoryCache();
            history.FromBytes((byte[])value);
            history.UserId = userId;
            return history;
        }
    }
}
