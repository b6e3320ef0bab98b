namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The database a persisted type is kept in; DbContext maps each location to its own local
    /// database file.
    /// </summary>
    public enum DbContextLocation
    {
        SecureCacheData,
        SecureData,
        Statistics,
        SystemAddressBook,
        AuthCache,
        Results,
        DocumentMapping,
        History,
        PersistentHistory,
        FileData,
        DocumentRecord,
        DocumentRecordPersistent,
        CentralisedObject,
        FailedResultsCache,
        SuccessResultsCache,
        FailedItemRetry,
        HistoryCache,
        EnvironmentScan,
        EnvironmentScanFileStatistics,
        EnvironmentScanUniqueFileStatistics,
        EnvironmentScanUniqueFolderStatistics,
        EnvironmentScanFileCustomData,
        EnvironmentScanEmailStatistics,
        CentralHistory,
        DictionaryCache,
        Resources,
        CentralFailedItems,
        DomainDictionaryCache,
        ProcessMetrics
    }
}
