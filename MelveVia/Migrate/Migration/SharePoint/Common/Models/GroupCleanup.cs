using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Models
{
    /// <summary>
    /// Roles the migration granted a user in a group so that it could work there, to be revoked
    /// once the group is done; IsExport tells the export side's grants from the import side's.
    /// </summary>
    public class GroupCleanup
    {
        public string Email { get; set; }

        public Guid GroupId { get; set; }

        public string ActiveDirectoryUserId { get; set; }

        public bool IsExport { get; set; }

        public List<string> PermissionsAdded { get; set; } = new List<string>();
    }
}
