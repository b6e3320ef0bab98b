/*
 * Serializable exception type with the three standard constructors and no members of its own
 * beyond what Exception provides.
 */
namespace MelveVia.Migrate.Migration.Core.CustomExceptions
{

    [Serializable]
    public class ConfigurationCheckException : Exception
    {
        public ConfigurationCheckException() { }
        public ConfigurationCheckException(string message) : base(message) { }
        public ConfigurationCheckException(string message, Exception innerException) : base(message, innerException) { }
    }
}
