/*
 * A separate exception type carrying no extra data. Its constructors forward message and inner
 * exception unchanged to the base Exception.
 */
using System;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class InvalidSignatureException : Exception
    {
        public InvalidSignatureException()
        {
        }

        public InvalidSignatureException(string message) : base(message)
        {
        }

        public InvalidSignatureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
