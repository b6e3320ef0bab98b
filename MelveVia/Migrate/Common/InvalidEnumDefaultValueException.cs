/*
 * An exception type adding nothing beyond Exception. The standard constructors hand message and
 * inner exception to the base unchanged, so only the type distinguishes it.
 */
using System;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class InvalidEnumDefaultValueException : Exception
    {
        public InvalidEnumDefaultValueException()
        {
        }

        public InvalidEnumDefaultValueException(string message) : base(message)
        {
        }

        public InvalidEnumDefaultValueException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
