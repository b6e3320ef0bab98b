/*
 * Parameters for requesting one page of backup items; NextPageToken carries the paging cursor, and
 * every field may stay null.
 */
namespace MelveVia.Migrate.Migration.Backup.Models
{
    public sealed class BackupItemsRequest
    {
		public string? RestoreId { get; set; }
		public string? Domain { get; set; }
		public string? BucketName { get; set; }
		public string? UserId { get; set; }
		public string? NextPageToken { get; set; }
		public int? PageSize { get; set; }
		public bool? IsFolder { get; set; }
	}
}
