/*
 * Carries a retry hint as either an absolute UTC time or a sleep in milliseconds. Each of the
 * first two constructors sets one and leaves the other at null or zero; the message constructors
 * set neither.
 */
using System;

namespace MelveVia.Migrate.Common
{

    [Serializable]
    public class RetryAfterTimeException : Exception
    {
        public RetryAfterTimeException(DateTime? dateTimeUtc)
        {
            RetryAfterTimeUtc = dateTimeUtc;
        }

        public RetryAfterTimeException(int sleepTimeMs)
        {
            SleepTimeMs = sleepTimeMs;
        }

        public RetryAfterTimeException(string message)
            : base(message)
        {
        }

        public RetryAfterTimeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public DateTime? RetryAfterTimeUtc { get; set; }
        public int SleepTimeMs { get; set; }
    }
}
