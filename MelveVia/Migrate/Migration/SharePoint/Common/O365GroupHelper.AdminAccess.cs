using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common.Models;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// What CheckAddAdminOwnerMemberGroup needs: the side, the admin account, the Graph service of
/// that side, the group, and whether the admin already owns the group.
/// </summary>
public class CheckAddAdminOwnerMemberGroupArgs
{
    public bool IsExport { get; set; }
    public string AdminEmail { get; set; }
    public IGraphService GraphService { get; set; }
    public Guid GroupId { get; set; }
    public bool IsOwnedObject { get; set; }
}

public static partial class O365GroupHelper
{
    /// <summary>
    /// Makes the admin account a member and an owner of a group it does not own, so that the
    /// group's content can be read or written, and records the roles it added in
    /// PermissionsToRemove; GraphGroupService.CheckRemoveAdminO365Group takes them back.
    /// </summary>
    public static void CheckAddAdminOwnerMemberGroup(CheckAddAdminOwnerMemberGroupArgs args)
    {
        if (args.IsOwnedObject || string.IsNullOrEmpty(args.AdminEmail))
        {
            return;
        }

        if (!args.GraphService.Users.AllUsers.TryGetValue(args.AdminEmail, out var admin) || string.IsNullOrEmpty(admin?.UniqueId))
        {
            _logger.Warn("Admin {0} was not found in the tenant users; group {1} is read with the rights it has", args.AdminEmail, args.GroupId);
            return;
        }

        var existingMembers = args.GraphService.Groups.GetGroupMembers(args.GroupId) ?? new List<Core.InternalSystemGroupMember>();
        var cleanup = new GroupCleanup
        {
            Email = args.AdminEmail,
            GroupId = args.GroupId,
            ActiveDirectoryUserId = admin.UniqueId,
            IsExport = args.IsExport
        };

        foreach (var role in new[] { "member", "owner" })
        {
            if (existingMembers.Exists(m => string.Equals(m.MemberId, args.AdminEmail, StringComparison.OrdinalIgnoreCase)
                                            && string.Equals(m.MemberType, role, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            if (role == "owner")
            {
                args.GraphService.Groups.AddGroupOwner(args.GroupId, admin.UniqueId);
            }
            else
            {
                args.GraphService.Groups.AddGroupMember(args.GroupId, admin.UniqueId);
            }

            cleanup.PermissionsAdded.Add(role);
        }

        if (cleanup.PermissionsAdded.Count > 0)
        {
            PermissionsToRemove.Add(cleanup);
        }
    }
}
