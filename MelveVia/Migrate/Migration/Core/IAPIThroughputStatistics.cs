namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Marks the API throughput statistics of a migration.
    /// </summary>
    public interface IAPIThroughputStatistics
    {
    }
}
