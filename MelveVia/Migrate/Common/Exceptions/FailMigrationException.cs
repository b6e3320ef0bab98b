using System;

namespace MelveVia.Migrate.Common.Exceptions
{
    /// <summary>
    /// A failure that ends the migration of the item or job instead of being retried.
    /// </summary>
    [Serializable]
    public class FailMigrationException : Exception
    {
        public FailMigrationException()
        {
        }

        public FailMigrationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the inner exception's message as its own message.
        /// </summary>
        public FailMigrationException(Exception innerException)
            : this(innerException.Message, innerException)
        {
        }

        public FailMigrationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
