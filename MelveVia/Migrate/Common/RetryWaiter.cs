using System;
using System.Threading;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// The wait between two polls of a lock.
    /// </summary>
    public static class RetryWaiter
    {
        public const int POLL_INTERVAL = 100;

        /// <summary>
        /// Sleeps one poll interval (never past waitTime) and adds the time slept to retryTime.
        /// Returns true, without sleeping, once retryTime has reached waitTime; a negative waitTime
        /// never runs out.
        /// </summary>
        public static bool Sleep(int waitTime, ref int retryTime)
        {
            if (waitTime >= 0 && retryTime >= waitTime)
            {
                return true;
            }

            int sleep = waitTime >= 0 ? Math.Min(POLL_INTERVAL, waitTime - retryTime) : POLL_INTERVAL;
            Thread.CurrentThread.Join(sleep);
            retryTime += sleep;
            return false;
        }
    }
}
