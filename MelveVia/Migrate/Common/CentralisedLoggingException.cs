/*
 * Serializable exception with the three usual constructors: no arguments, a message, or a message
 * with an inner exception, each passed to the base.
 */
using System;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class CentralisedLoggingException : Exception
    {
        public CentralisedLoggingException()
        {
        }

        public CentralisedLoggingException(string message)
            : base(message)
        {
        }

        public CentralisedLoggingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
