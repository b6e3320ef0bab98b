namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// How fast an API answers a user's migration: from normal to throttled out.
    /// </summary>
    public enum APIThroughputState
    {
        Initialising,
        Normal,
        Slow,
        High,
        Throttling,
        ThrottledOut,
        Sufficient = Normal,
        Stable = Normal,
        NA = Normal,
        Throttled = Throttling,
        APIThrottlingDetected = Throttling,
        RequestingMore = Throttling,
        CriticalGraphThrottling = ThrottledOut,
        SharePointBlockedContinuousThrottling = ThrottledOut
    }
}
