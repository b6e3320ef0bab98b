/*
 * Writes resource usage diagnostics to the log: process memory from an IProcessRamUsageProvider,
 * and Redis memory info and list lengths from an IRedisMetricsFetcher. Each method catches any
 * failure of the provider or fetcher and logs it at trace level, so logging never interrupts the
 * caller. Only a null Redis connection throws, from the argument check placed before the try.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.MetricsLogging.ProcessMetrics;
using MelveVia.Migrate.Migration.Core.MetricsLogging.RedisMetrics;
using NLog;
using StackExchange.Redis;
using System;
using System.Text;

namespace MelveVia.Migrate.Migration.Core.MetricsLogging
{
	public class MetricsLogger : IMetricsLogger
	{
		private readonly IRedisMetricsFetcher _redisMetricsFetcher;
		private readonly IProcessRamUsageProvider _processRamUsageProvider;
		private static readonly Logger _logger = LogManager.GetLogger(nameof(MetricsLogger));

		public MetricsLogger(IRedisMetricsFetcher redisMetricsFetcher, IProcessRamUsageProvider processRamUsageProvider)
		{
			_redisMetricsFetcher = redisMetricsFetcher ?? throw new ArgumentNullException(nameof(redisMetricsFetcher));
			_processRamUsageProvider = processRamUsageProvider ?? throw new ArgumentNullException(nameof(processRamUsageProvider));
		}

		public void LogProcessRamUsage()
		{
			try
			{
				var processMemoryUsageBytes = _processRamUsageProvider.GetCurrentRamUsageBytes();
				// Bytes are divided by 1024³, so 1,610,612,736 bytes gives 1.5 and triggers the
				// warning, while anything below 1,073,741,824 bytes is not logged.
				var processMemoryUsageGb = processMemoryUsageBytes / (Math.Pow(1024, 3));
				if (processMemoryUsageGb >= 1)
				{
					_logger.Warn($"Migration takes up more than 1Gb of RAM ({processMemoryUsageGb}Gb).");
				}
			}
			catch (Exception e)
			{
				_logger.Trace(e, $"Could not retrieve Process RAM usage metrics - ignoring.");
			}
		}

		public void LogRedisMemoryUsage(ConnectionMultiplexer connection)
		{
			ThrowIf.Argument.IsNull(connection, nameof(connection));
			try
			{
				var metrics = _redisMetricsFetcher.GetServerMemoryInfo(connection);
				// The message is one header line followed by one 'name: value' line per entry the
				// fetcher returns, all written as a single trace message.
				var builder = new StringBuilder($"Redis INFO (for {nameof(RedisFields)}.{nameof(RedisFields.MEMORY)}):");
				builder.AppendLine();
				foreach (var metric in metrics)
				{
					builder.AppendLine($"{metric.Key}: {metric.Value}");
				}
				_logger.Trace(builder.ToString());
			}
			catch (Exception e)
			{
				_logger.Trace(e, $"Could not retrieve Redis {nameof(RedisFields.MEMORY)} metrics - ignoring.");
			}
		}

		public void LogRedisKeyCount(ConnectionMultiplexer connection, RedisDatabase database, RedisKey key)
		{
			ThrowIf.Argument.IsNull(connection, nameof(connection));
			try
			{
				// The key's bytes are logged as Base64 text, so any key name can be printed.
				var keyName = Convert.ToBase64String(key);
				var keyCount = _redisMetricsFetcher.GetKeyEntryCount(connection, database, key);
				_logger.Trace($"Redis {database} database key '{keyName}' has {keyCount} entries.");
			}
			catch (Exception e)
			{
				_logger.Trace(e, "Could not retrieve Redis key entry count - ignoring.");
			}
		}
	}
}
