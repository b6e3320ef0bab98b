/*
 * Command carrying the ItemToMigrate whose migration should start.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class StartItemMigrationCommand
    {
        public ItemToMigrate Item { get; set; }
    }
}
