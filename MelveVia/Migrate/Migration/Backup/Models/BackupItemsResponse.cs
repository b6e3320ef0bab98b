/*
 * Wraps a status code and message around an optional page of results of type T.
 */
namespace MelveVia.Migrate.Migration.Backup.Models
{
    public sealed class BackupItemsResponse<T>
		where T : class
	{
		public int StatusCode { get; set; }
		public string? Message { get; set; }
		public BackupItemsResults<T>? Result { get; set; }
	}
}
