using System;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Thrown when a lock shared across servers cannot be taken.
    /// </summary>
    public class DistributedLockException : Exception
    {
        public DistributedLockException(string message) : base(message)
        {
        }

        public DistributedLockException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
