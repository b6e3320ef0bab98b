/*
 * Priority levels. None comes last with value 3, so an unset Priority is Low.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum Priority
    {
        Low,
        Normal,
        High,
        None
    }
}
