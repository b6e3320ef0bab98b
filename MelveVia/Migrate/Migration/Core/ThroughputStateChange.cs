/*
 * Callback signature that receives an APIThroughputStatistics instance.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public delegate void ThroughputStateChange(APIThroughputStatistics stats);
}
