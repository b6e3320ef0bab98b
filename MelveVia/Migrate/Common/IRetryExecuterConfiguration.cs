namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Interface to be used by RetryExecuter
    /// </summary>
    public interface IRetryExecuterConfiguration
    {
        /// <summary>
        /// Gets the Count of Retries to be attempted for a failed execution.
        /// </summary>
        int RetryCount { get; }

        /// <summary>
        /// Gets the Time in millisecond to wait before retry execution.
        /// </summary>
        int SleepTime { get; }

        /// <summary>
        /// Gets the maximum amount of time in seconds to wait for the next try
        /// </summary>
        int MaxSleep { get; }
    }
}
