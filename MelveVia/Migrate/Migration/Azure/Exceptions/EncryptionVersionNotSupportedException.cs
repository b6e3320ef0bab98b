/*
 * An exception type for an encryption version this code does not handle. It is marked Serializable
 * and offers the usual no-argument, message and inner-exception constructors.
 */
using System;

namespace MelveVia.Migrate.Migration.Azure.Exceptions
{
    [Serializable]
    public class EncryptionVersionNotSupportedException : Exception
    {
        public EncryptionVersionNotSupportedException()
        {

        }
        public EncryptionVersionNotSupportedException(string message) : base(message)
        {

        }

        public EncryptionVersionNotSupportedException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
