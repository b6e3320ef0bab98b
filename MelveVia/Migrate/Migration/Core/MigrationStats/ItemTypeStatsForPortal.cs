/*
 * Pairs an item type name with its item count and total size.
 */
namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class ItemTypeStatsForPortal
{
    public string ItemType { get; set; }
    public long Count { get; set; }
    public long Size { get; set; }
}
