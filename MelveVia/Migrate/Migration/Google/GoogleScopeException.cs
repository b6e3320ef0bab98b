/*
 * Serializable exception type with the three usual constructors, carrying nothing beyond a message
 * and an optional inner exception.
 */
using System;

namespace MelveVia.Migrate.Migration.Google
{
    [Serializable]
    public class GoogleScopeException : Exception
    {
        public GoogleScopeException()
        {
        }

        public GoogleScopeException(string message) : base(message)
        {
        }

        public GoogleScopeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
