/*
 * Callback signature that receives an IUserStatistics instance.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public delegate void StateChange(IUserStatistics stats);
}
