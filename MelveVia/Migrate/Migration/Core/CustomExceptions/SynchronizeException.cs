/*
 * Serializable exception type with the empty, message and inner-exception constructors, all
 * forwarding to the base class.
 */
namespace MelveVia.Migrate.Migration.Core.CustomExceptions
{
    [Serializable]
    public class SynchronizeException : Exception
    {
        public SynchronizeException() { }
        public SynchronizeException(string message) : base(message) { }
        public SynchronizeException(string message, Exception innerException) : base(message, innerException) { }
    }
}
