namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary> Environment scanner status. </summary>
    public enum EnvironmentScannerStatus
    {
        /// <summary> No status was set.  This is the default. </summary>
        None = 0,
        /// <summary> The environment scanner is processing. </summary>
        Processing = 1,
        /// <summary> The environment scanner is updating statistics. </summary>
        UpdateStatistics = 2,
        /// <summary> The environment scanner has failed. </summary>
        Error = 3,
        /// <summary> The environment scanner has completed successfully. </summary>
        Complete = 4,
        /// <summary> The environment scanner has stopped due to user cancellation. </summary>
        Stopped = 5,
        /// <summary> The environment scanner is stopping due to user cancellation (will become Stopped when finished). </summary>
        Stopping = 6,
        /// <summary> The environment scanner is fetching items to scan. </summary>
        FetchingItemsToScan = 7,

        // Values that callers name and that had no member of their own.
        Pending = 8,
        Retry = 9,
        Scheduled = 10,

        // Other spellings that callers use for the values above.
        Completed = Complete,
        InProgress = Processing,
        Started = Processing,
        NotStarted = None,
    }
}
