/*
 * Serializable exception type offering the usual empty, message and message-plus-inner
 * constructors, each passing straight to Exception.
 */
namespace MelveVia.Migrate.Migration.Core.CustomExceptions
{

    [Serializable]
    public class ObtainTokenAccessException : Exception
    {
        public ObtainTokenAccessException() { }
        public ObtainTokenAccessException(string message) : base(message) { }
        public ObtainTokenAccessException(string message, Exception innerException) : base(message, innerException) { }
    }
}
