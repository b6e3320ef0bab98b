/*
 * Holds the ACL entries, sharing settings and role assignments for one id, with Id overridden onto
 * a private field marked as primary key. These members have no initializers, so each is null on a
 * new instance until assigned, unlike the empty lists in InternalSharePointItem.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public class InternalSharePointItemPermissions : InternalBase
{
    public InternalSharePointItemPermissions(Configuration configuration, string userId) : base(configuration, userId)
    {
    }

    public InternalSharePointItemPermissions()
    {
    }

    #region Properties

    private string _partitionId;

    [PrimaryKey(true, false)]
    public override string Id
    {
        get => _partitionId;
        set => _partitionId = value;
    }

    private List<AclItem> _aclItems;

    public List<AclItem> AclItems
    {
        get => _aclItems;
        set => _aclItems = value;
    }

    private ObjectSharingSettings _objectSharingSettings;

    public ObjectSharingSettings ObjectSharingSettings
    {
        get => _objectSharingSettings;
        set => _objectSharingSettings = value;
    }

    private List<SharePointRoleAssignment> _sharePointRoleAssignments;

    public List<SharePointRoleAssignment> SharePointRoleAssignments
    {
        get => _sharePointRoleAssignments;
        set => _sharePointRoleAssignments = value;
    }

    #endregion
}
