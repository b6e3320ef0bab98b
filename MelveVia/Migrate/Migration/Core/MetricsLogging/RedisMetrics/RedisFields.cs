namespace MelveVia.Migrate.Migration.Core.MetricsLogging.RedisMetrics
{
    /// <summary>
    /// The sections of the Redis INFO command that the metrics are read from.
    /// </summary>
    public enum RedisFields
    {
        MEMORY
    }
}
