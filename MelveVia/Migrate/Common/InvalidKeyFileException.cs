/*
 * A distinct exception type with no members of its own. The three constructors pass message and
 * inner exception straight through to Exception.
 */
using System;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class InvalidKeyFileException : Exception
    {
        public InvalidKeyFileException()
        {
        }

        public InvalidKeyFileException(string message) : base(message)
        {
        }

        public InvalidKeyFileException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
