/*
 * An exception that can carry a notification key next to its message. Only the (message,
 * notificationKey) constructor sets the key, so NotificationKey is null after any other
 * constructor.
 */
using System;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Shares its name with System.PlatformNotSupportedException, so the namespaces in scope at
    /// each call site decide which type is thrown or caught.
    /// </summary>
    [Serializable]
    public class PlatformNotSupportedException : Exception
    {
        private readonly string _notificationKey;

        public PlatformNotSupportedException()
        {
        }

        public PlatformNotSupportedException(string message, string notificationKey) : base(message)
        {
            _notificationKey = notificationKey;
        }

        public PlatformNotSupportedException(string message) : base(message)
        {
        }

        public PlatformNotSupportedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public string NotificationKey => _notificationKey;
    }
}
