/*
 * An exception type with no behavior beyond Exception. Its three constructors hand message and
 * inner exception directly to the base, so callers can catch it on its own.
 */
using System;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class ItemAlreadyExportingException : Exception
    {
        public ItemAlreadyExportingException()
        {
        }

        public ItemAlreadyExportingException(string message) : base(message)
        {
        }

        public ItemAlreadyExportingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
