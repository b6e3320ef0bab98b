/*
 * Marks a scanned difference as something missing or something extra.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    public enum DifferenceType
    {
        Missing,
        Extra
    }
}
