namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// All times are in milliseconds and are read through IRetryExecuterConfiguration by the
    /// policies.
    /// </summary>
    public class RetryExecuterManualConfiguration : IRetryExecuterConfiguration
    {
        /// <summary>
        /// manual configuration for retry policy
        /// </summary>
        /// <param name="retryCount">how many retries before we fail</param>
        /// <param name="sleepTime">between retries</param>
        /// <param name="maxSleep">max time to sleep between retries</param>
        public RetryExecuterManualConfiguration(int retryCount, int sleepTime, int maxSleep = 10000)
        {
            RetryCount = retryCount;
            SleepTime = sleepTime;
            MaxSleep = maxSleep;
        }

        public static RetryExecuterManualConfiguration Default()
        {
            // 20 retries, with a 250 ms base doubling roughly every 2.6 retries, capped at 10 s.
            return new RetryExecuterManualConfiguration(20, 250, 10000);
        }

        public int RetryCount
        {
            get; private set;
        }

        public int SleepTime
        {
            get; private set;
        }

        public int MaxSleep
        {
            get; private set;
        }
    }
}
