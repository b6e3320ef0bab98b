/*
 * Defines an exception type for configuration errors, with the three standard constructors, marked
 * serializable.
 */
using System;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class ConfigurationException : Exception
    {
        public ConfigurationException()
        {
        }

        public ConfigurationException(string message) : base(message)
        {
        }

        public ConfigurationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
