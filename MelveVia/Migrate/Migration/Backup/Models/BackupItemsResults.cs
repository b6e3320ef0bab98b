/*
 * One page of items and the token for the next page.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Backup.Models
{
    public sealed class BackupItemsResults<T>
		where T : class
	{
		public IList<T>? Items { get; set; }
		public string? NextPageToken { get; set; }
	}
}
