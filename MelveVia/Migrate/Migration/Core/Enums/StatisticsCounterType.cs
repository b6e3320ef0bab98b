/*
 * Direction of a statistics counter: none, export or import.
 */
namespace MelveVia.Migrate.Migration.Core.Enums
{
    public enum StatisticsCounterType
    {
        None,
        Export,
        Import
    }
}
