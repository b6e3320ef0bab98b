/*
 * Builds SharePoint role assignments from an exported scope's assignments. For each assignment,
 * the principal id is looked up among the map's users and then its groups, and the role id among
 * the roles of all role collections. Entries that do not match are dropped. Assignments to the
 * same principal are merged into one entry, whose bindings hold each role id once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.ManifestReader
{
    /// <summary>
    /// Turns the role assignment of an exported scope into SharePoint role assignments: one per
    /// principal of the package's user and group map, with each role the scope gives it.
    /// </summary>
    public static class SharePointMigrationApiExportHelper
    {
        public static List<SharePointRoleAssignment> RoleAssignments(List<DeploymentRoles> deploymentRoles,
            DeploymentRoleAssignment deploymentRoleAssignment, DeploymentUserGroupMap userGroupMap)
        {
            var result = new List<SharePointRoleAssignment>();
            // A missing assignment element, or a missing list inside it, gives an empty result
            // instead of an exception.
            if (deploymentRoleAssignment?.Assignment == null)
            {
                return result;
            }

            // Null collections and collections without roles are skipped, and all roles are
            // flattened into one list. A role id is therefore matched across every collection, and
            // the first match wins.
            var roles = deploymentRoles?.Where(r => r?.Role != null).SelectMany(r => r.Role).ToList() ?? new List<DeploymentRole>();
            foreach (var assignment in deploymentRoleAssignment.Assignment)
            {
                var member = Principal(assignment.PrincipalId, userGroupMap);
                var role = roles.FirstOrDefault(r => r.RoleId == assignment.RoleId);
                // The assignment is skipped for an unknown principal, an unknown role, or a role
                // id that is not an integer.
                if (member == null || role == null || !int.TryParse(role.RoleId, out var roleId))
                {
                    continue;
                }

                // An unknown or empty Type leaves roleType at the enum's default value; the failed
                // parse is ignored.
                Enum.TryParse(role.Type, true, out SharePointRoleType roleType);
                var roleDefinition = new SharePointRoleAssignment.RoleDefinition { Id = roleId, RoleTypeKind = roleType };

                // Entries are merged by id plus principal type, so a user and a group with the
                // same id stay separate. For example, (principal 7, role 2) and then (7, role 3)
                // give one entry with bindings 2 and 3, and a repeated (7, 2) adds nothing.
                var roleAssignment = result.FirstOrDefault(r => r.Member.Id == member.Id && r.Member.PrincipalType == member.PrincipalType);
                if (roleAssignment == null)
                {
                    result.Add(new SharePointRoleAssignment { Member = member, RoleDefinitionBindings = new List<SharePointRoleAssignment.RoleDefinition> { roleDefinition } });
                }
                else if (roleAssignment.RoleDefinitionBindings.All(r => r.Id != roleId))
                {
                    roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
                }
            }

            return result;
        }

        /// <summary>
        /// A user of the map (a person, or a directory group when it is a domain group) or one of its
        /// site groups; null for an id the map does not hold.
        /// </summary>
        private static SharePointUser Principal(string principalId, DeploymentUserGroupMap userGroupMap)
        {
            // A non-numeric principal id cannot match any user or group.
            if (!int.TryParse(principalId, out var id))
            {
                return null;
            }

            // Users are searched before groups, so an id present in both collections resolves to
            // the user.
            var user = userGroupMap?.UserCollection?.FirstOrDefault(u => u.Id == id);
            if (user != null)
            {
                return new SharePointUser
                {
                    Id = user.Id,
                    Email = user.Email,
                    LoginName = user.LoginName,
                    Title = user.Title,
                    IsSiteAdmin = user.IsSiteAdmin,
                    PrincipalType = user.IsDomainGroup ? SharePointPrincipalType.DomainGroup : SharePointPrincipalType.User
                };
            }

            var group = userGroupMap?.GroupCollection?.FirstOrDefault(g => g.Id == id);
            return group == null
                ? null
                : new SharePointUser { Id = group.Id, LoginName = group.LoginName ?? group.Title, Title = group.Title, PrincipalType = SharePointPrincipalType.SharePointGroup };
        }
    }
}
