/*
 * Selects whether a scan covers mail or files.
 */
namespace MelveVia.Migrate.Migration.Core.Enums
{
    public enum ScanType
    {
        Mail,
        File
    }
}
