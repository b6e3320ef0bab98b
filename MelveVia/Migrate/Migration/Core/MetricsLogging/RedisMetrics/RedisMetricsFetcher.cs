/*
 * Reads metrics from Redis for logging; GetKeyEntryCount returns the length of the list stored at
 * a key in the chosen database.
 */
using MelveVia.Migrate.Common;
using NLog;
using StackExchange.Redis;
using System;

namespace MelveVia.Migrate.Migration.Core.MetricsLogging.RedisMetrics
{
    public partial class RedisMetricsFetcher : IRedisMetricsFetcher
	{
		private static readonly Logger _logger = LogManager.GetLogger(nameof(RedisMetricsFetcher));

		public RedisMetricsFetcher()
		{ }

		public long GetKeyEntryCount(ConnectionMultiplexer connection, RedisDatabase database, RedisKey key)
		{
			ThrowIf.Argument.IsNull(connection, nameof(connection));
			try
			{
				// A missing key counts as 0. Any error, such as the key holding a value that is
				// not a list, is rethrown as RedisMetricsException.
				return connection.GetDatabase(database).ListLength(key);
			}
			catch (Exception e)
			{
				throw new RedisMetricsException("Could not retrieve Redis key entry count.", e);
			}
		}
	}
}
