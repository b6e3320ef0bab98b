/*
 * A distinct exception type with no members of its own. Its constructors pass message and inner
 * exception straight to Exception.
 */
using System;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class MigrationHistoryClearingException : Exception
    {
        public MigrationHistoryClearingException()
        {
        }

        public MigrationHistoryClearingException(string message) : base(message)
        {
        }

        public MigrationHistoryClearingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
