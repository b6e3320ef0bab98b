/*
 * A distinct exception type that adds no members of its own. Its three constructors pass message
 * and inner exception unchanged to Exception.
 */
using System;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class InvalidDataValueException : Exception
    {
        public InvalidDataValueException()
        {
        }

        public InvalidDataValueException(string message) : base(message)
        {
        }

        public InvalidDataValueException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
