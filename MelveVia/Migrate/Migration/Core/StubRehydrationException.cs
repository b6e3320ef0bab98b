/*
 * Exception type with the three standard constructors for message and inner exception, marked
 * serializable.
 */
using System;

namespace MelveVia.Migrate.Migration.Core
{
    [Serializable]
    public class StubRehydrationException : Exception
    {
        public StubRehydrationException() { }

        public StubRehydrationException(string message) : base(message) { }

        public StubRehydrationException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
