using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Sharing and permission details for one reported item.
    /// </summary>
    public class ItemReportOptions
    {
        /// <summary>
        /// Gets or sets the ObjectSharingSettings value.
        /// </summary>
        public ObjectSharingSettings ObjectSharingSettings { get; set; }

        /// <summary>
        /// Gets or sets the RoleAssignments value.
        /// </summary>
        public List<SharePointRoleAssignment> RoleAssignments { get; set; }

        /// <summary>
        /// Gets or sets the HasUniqueRoleAssignments value.
        /// </summary>
        public bool HasUniqueRoleAssignments { get; set; }
    }
}
