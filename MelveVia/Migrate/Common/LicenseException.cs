/*
 * A separate exception type with no members of its own. Its constructors forward message and inner
 * exception unchanged to Exception.
 */
using System;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class LicenseException : Exception
    {
        public LicenseException()
        {
        }

        public LicenseException(string message) : base(message)
        {
        }

        public LicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
