/*
 * A separate catchable exception type with no added state. Each constructor forwards its message
 * and inner exception directly to Exception.
 */
using System;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class InvalidEmailException : Exception
    {
        public InvalidEmailException()
        {
        }

        public InvalidEmailException(string message) : base(message)
        {
        }

        public InvalidEmailException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
