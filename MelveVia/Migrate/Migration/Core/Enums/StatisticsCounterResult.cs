/*
 * Outcome recorded with a statistics counter: none, success or failure.
 */
namespace MelveVia.Migrate.Migration.Core.Enums
{
    public enum StatisticsCounterResult
    {
        None,
        Success,
        Failure
    }
}
