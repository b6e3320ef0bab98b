/*
 * Groups an item's sharing settings, its role assignment list and a unique-assignments flag into
 * one mutable object; RoleAssignments has no default and stays null until set.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Microsoft.Models
{
    public class ItemReportOptions
    {
        #region properties

        public ObjectSharingSettings ObjectSharingSettings { get; set; }
        public List<SharePointRoleAssignment> RoleAssignments { get; set; }
        public bool HasUniqueRoleAssignments { get; set; }

        #endregion
    }
}
