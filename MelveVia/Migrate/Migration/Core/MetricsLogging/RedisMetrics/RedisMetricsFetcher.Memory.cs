using MelveVia.Migrate.Common;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.MetricsLogging.RedisMetrics
{
    public partial class RedisMetricsFetcher
    {
        /// <summary>
        /// The MEMORY section of the INFO command of every server the connection reaches, as
        /// name/value pairs; with several servers a name is prefixed with its server's endpoint.
        /// </summary>
        public Dictionary<string, string> GetServerMemoryInfo(ConnectionMultiplexer connection)
        {
            ThrowIf.Argument.IsNull(connection, nameof(connection));
            try
            {
                var result = new Dictionary<string, string>();
                var endPoints = connection.GetEndPoints();
                foreach (var endPoint in endPoints)
                {
                    var prefix = endPoints.Length > 1 ? endPoint + ":" : string.Empty;
                    foreach (var pair in connection.GetServer(endPoint).Info(RedisFields.MEMORY.ToString()).SelectMany(group => group))
                    {
                        result[prefix + pair.Key] = pair.Value;
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                throw new RedisMetricsException("Could not retrieve Redis memory info.", e);
            }
        }
    }
}
