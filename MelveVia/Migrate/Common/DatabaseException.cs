/*
 * Thrown by the schema savers when the connection type is not one they support; it adds only the
 * standard constructors.
 */
using System;
using System.Security.Permissions;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class DatabaseException : Exception
    {
        public DatabaseException()
        {
        }

        public DatabaseException(string message)
            : base(message)
        {
        }

        public DatabaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        
    }
}
