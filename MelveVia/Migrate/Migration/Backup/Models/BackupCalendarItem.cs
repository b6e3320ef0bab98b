/*
 * Data holder for a backed-up calendar, keyed by Id and linked to its owner through UserId.
 */
namespace MelveVia.Migrate.Migration.Backup.Models;

public class BackupCalendarItem
{
    public string Id { get; set; }
    public string RestoreId { get; set; }
    public string UserId { get; set; }
    public string Name { get; set; }
    public string SourceId { get; set; }
    public string MetadataReference { get; set; }

}
