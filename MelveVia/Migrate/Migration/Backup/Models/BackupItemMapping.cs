/*
 * Mutable record linking an item id to its access list, parent, and folder name and path; AclList
 * starts as an empty list.
 */
using MelveVia.Migrate.Migration.Core;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Backup.Models
{
    public sealed class BackupItemMapping
    {
		public string? Id { get; set; }
		public List<AclItem> AclList { get; set; } = new List<AclItem>();
		public bool AclChangedItemSpecific { get; set; }
		public string? Parent { get; set; }
		public string? FolderName { get; set; }
		public string? FolderPath { get; set; }
	}
}
