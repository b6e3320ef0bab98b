/*
 * Serializable exception type that carries only a message and an optional inner exception, through
 * three constructors forwarding to Exception.
 */
namespace MelveVia.Migrate.Migration.Core.CustomExceptions
{

    [Serializable]
    public class ThreadJoinTimeoutIsOverException : Exception
    {
        public ThreadJoinTimeoutIsOverException() { }
        public ThreadJoinTimeoutIsOverException(string message) : base(message) { }
        public ThreadJoinTimeoutIsOverException(string message, Exception innerException) : base(message, innerException) { }
    }
}
