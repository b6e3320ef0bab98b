/// <summary>
/// Holder for two permission lists, ACL items and role assignments, both null until set. Getters
/// return the stored list itself, so a caller's changes to it show through this object, and setters
/// keep the reference given without copying it.
/// </summary>
internal sealed class PermissionState
{
    private System.Collections.Generic.List<MelveVia.Migrate.Migration.Core.AclItem> aclItems;

    private System.Collections.Generic.List<MelveVia.Migrate.Migration.Core.SharePointRoleAssignment> roleAssignments;

    public PermissionState()
    {
    }

    public System.Collections.Generic.List<MelveVia.Migrate.Migration.Core.AclItem> GetAclItems()
    {
        return this.aclItems;
    }

    public void SetAclItems(System.Collections.Generic.List<MelveVia.Migrate.Migration.Core.AclItem> items)
    {
        this.aclItems = items;
    }

    public System.Collections.Generic.List<MelveVia.Migrate.Migration.Core.SharePointRoleAssignment> GetRoleAssignments()
    {
        return this.roleAssignments;
    }

    public void SetRoleAssignments(System.Collections.Generic.List<MelveVia.Migrate.Migration.Core.SharePointRoleAssignment> assignments)
    {
        this.roleAssignments = assignments;
    }
}
