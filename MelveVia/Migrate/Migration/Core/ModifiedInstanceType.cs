/*
 * Whether a changed instance was modified or deleted.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum ModifiedInstanceType
    {
        Modified,
        Deleted
    }
}
