/*
 * Data holder for a backed-up contact with three string fields.
 */
namespace MelveVia.Migrate.Migration.Backup.Models;

public class BackupContactItem
{
    public string Id { get; set; }
    public string ResourceName { get; set; }
    public string MetadataReference { get; set; }

}
