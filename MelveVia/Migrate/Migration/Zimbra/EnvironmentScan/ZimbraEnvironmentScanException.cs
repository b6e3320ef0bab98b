/*
 * An exception type with the three standard constructors, marked Serializable. It adds no members,
 * so callers can catch it apart from other exceptions.
 */
using System;

namespace MelveVia.Migrate.Migration.Zimbra.EnvironmentScan
{
    [Serializable]
    public class ZimbraEnvironmentScanException : Exception
    {
        public ZimbraEnvironmentScanException()
        {
        }

        public ZimbraEnvironmentScanException(string message) : base(message)
        {
        }

        public ZimbraEnvironmentScanException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
