/*
 * Serializable exception type whose three constructors only forward to Exception's; it adds no
 * fields or behaviour of its own.
 */
namespace MelveVia.Migrate.Migration.Core.CustomExceptions
{
    [Serializable]
    public class StatisticsHydrationException : Exception
    {
        public StatisticsHydrationException() { }
        public StatisticsHydrationException(string message) : base(message) { }
        public StatisticsHydrationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
