/*
 * Whether an item is migrated as a user or as a resource.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum ResourceMigrationType
    {
        User,
        Resource
    }
}
