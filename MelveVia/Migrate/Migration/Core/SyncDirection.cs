/*
 * Direction of a sync: push or pull.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum SyncDirection
    {
        Push,
        Pull
    }
}
