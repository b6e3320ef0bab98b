/*
 * Exception raised when Redis metrics cannot be read, optionally wrapping the underlying error.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.MetricsLogging.RedisMetrics
{
    public class RedisMetricsException : Exception
	{
		public RedisMetricsException(string message) : base(message)
		{
		}

		public RedisMetricsException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
