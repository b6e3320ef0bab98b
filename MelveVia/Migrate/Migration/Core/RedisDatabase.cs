namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The explicit values are database indexes, so renumbering them would point each kind of data
    /// at a different store.
    /// </summary>
    public enum RedisDatabase
    {
        MigrationHistory = 0,
        Statistics = 1,
        TempDataStatistics = 2,
        FailedItemsRetry = 3,
        Heartbeat = 4,

        // Other spellings that callers use for the values above.
        Migration = MigrationHistory,
    }
}
