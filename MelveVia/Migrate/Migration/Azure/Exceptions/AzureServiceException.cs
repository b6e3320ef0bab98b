/*
 * An exception type for Azure service failures, with the three usual constructors, marked
 * Serializable.
 */
using System;

namespace MelveVia.Migrate.Migration.Azure.Exceptions
{
    [Serializable]
    public class AzureServiceException : Exception
    {
        public AzureServiceException() { }

        public AzureServiceException(string message) : base(message) { }

        public AzureServiceException(string message, Exception innerException) : base(message, innerException) { }
    }
}
