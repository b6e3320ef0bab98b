/*
 * Exception for Google Takeout export failures; unlike the Sites exceptions, it passes messages to
 * the base Exception unchanged.
 */
using System;

namespace MelveVia.Migrate.Migration.Google.Takeout
{
    [Serializable]
    public class GoogleTakeoutExportException : Exception
    {
        public GoogleTakeoutExportException()
        {
        }

        public GoogleTakeoutExportException(string message) : base(message)
        {
        }

        public GoogleTakeoutExportException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
