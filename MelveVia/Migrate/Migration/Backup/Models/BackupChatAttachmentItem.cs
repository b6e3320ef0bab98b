/*
 * Data holder for a backed-up chat attachment, with a long FileSize so sizes beyond int range fit.
 */
namespace MelveVia.Migrate.Migration.Backup.Models;

public class BackupChatAttachmentItem
{
    public string Id { get; set; }
    public string ResourceName { get; set; }
    public string BlobReference { get; set; }
    public string ParentFolderId { get; set; }
    public string ContentType { get; set; }
    public long FileSize { get; set; }

}
