using System;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Represents the case where an exception occurred but it is not retryable and should cause the job to change to a terminal error state.
    /// </summary>
    [Serializable]
    public sealed class NonRetryableException : Exception
    {
        public NonRetryableException() { }

        public NonRetryableException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the inner exception's message as its own message.
        /// </summary>
        public NonRetryableException(Exception innerException)
            : this(innerException.Message, innerException)
        {
        }

        public NonRetryableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
