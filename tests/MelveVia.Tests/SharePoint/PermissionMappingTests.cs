/*
 * Checks how permissions read from a source become SharePoint roles and principals, using only
 * static calls with inline data. The Google and SharePoint 2007 tests use OneDriveAclHelper's
 * lookups in both directions, and the CSOM test round-trips every enum value through
 * CSOMEnumMapper. The package test joins a roles table, a scope's assignments and a user/group map
 * in SharePointMigrationApiExportHelper.RoleAssignments. The last test checks that the exporter's
 * deduplication keeps one entry per member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.ManifestReader;
using Microsoft.SharePoint.Client;
using Xunit;
using OneDriveGroupCollection = MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.OneDriveGroupCollection;
using SPPrincipalType = Microsoft.SharePoint.Client.Utilities.PrincipalType;

namespace MelveVia.Tests.SharePoint
{
    // How access rights cross between platforms: the role tables of OneDriveAclHelper (Google
    // sources and SharePoint 2007 exports), the CSOM enum mapping, and the role assignments read
    // from a Migration API export package.
    public class PermissionMappingTests
    {
        /// <summary>
        /// In these calls the first flag marks a Google source, the second overrides the folding
        /// and the third selects the shared-drive table, as the assertions at the end of this test
        /// show. A role with no folded name, such as Design, gives null.
        /// </summary>
        [Fact]
        public void Google_roles_fold_into_reader_editor_and_on_shared_drives_content_manager()
        {
            Assert.Equal("Reader", OneDriveAclHelper.GetRoleDef(RoleDefId.Reader, true, false, false));
            Assert.Equal("Reader", OneDriveAclHelper.GetRoleDef(RoleDefId.DisableInheritancePlusDenyWrite, true, false, false));
            Assert.Equal("Editor", OneDriveAclHelper.GetRoleDef(RoleDefId.Owner, true, false, false));
            Assert.Equal("Editor", OneDriveAclHelper.GetRoleDef(RoleDefId.DisableInheritance, true, false, false));
            Assert.Null(OneDriveAclHelper.GetRoleDef(RoleDefId.Design, true, false, false));

            // On shared drives DenyWriteDelete is the role that stays Reader, while DenyWrite and
            // Owner rise to Content Manager and Contributor stays Editor.
            Assert.Equal("Reader", OneDriveAclHelper.GetRoleDef(RoleDefId.DisableInheritancePlusDenyWriteDelete, true, false, true));
            Assert.Equal("Content Manager", OneDriveAclHelper.GetRoleDef(RoleDefId.DisableInheritancePlusDenyWrite, true, false, true));
            Assert.Equal("Content Manager", OneDriveAclHelper.GetRoleDef(RoleDefId.Owner, true, false, true));
            Assert.Equal("Editor", OneDriveAclHelper.GetRoleDef(RoleDefId.Contributor, true, false, true));

            // Overriding, or a source other than Google, keeps the role's own name.
            Assert.Equal(RoleDefId.Design.ToString(), OneDriveAclHelper.GetRoleDef(RoleDefId.Design, true, true, true));
            Assert.Equal(RoleDefId.Design.ToString(), OneDriveAclHelper.GetRoleDef(RoleDefId.Design, false, false, true));
        }

        [Fact]
        public void Role_names_map_back_to_role_definitions()
        {
            Assert.Equal(RoleDefId.Read, OneDriveAclHelper.GetRoleDef("Visitors"));
            Assert.Equal(RoleDefId.Contribute, OneDriveAclHelper.GetRoleDef("Content Manager"));
            Assert.Equal(RoleDefId.FullControl, OneDriveAclHelper.GetRoleDef("Owner"));
            Assert.Equal(RoleDefId.Edit, OneDriveAclHelper.GetRoleDef("Edit"));
            // The lookup does not match lowercase "reader", and a name it does not match returns
            // the default RoleDefId rather than throwing.
            Assert.Equal(default(RoleDefId), OneDriveAclHelper.GetRoleDef("reader"));
        }

        [Fact]
        public void SharePoint_2007_roles_and_principals_are_read_by_name()
        {
            // 2007 role names are matched ignoring case ("OWNER", "disableinheritancepluswrite"),
            // and the result is a plain int.
            Assert.Equal((int)RoleDefId.Viewer, OneDriveAclHelper.GetRoleDefinitionId2007("ViewOnly"));
            Assert.Equal((int)RoleDefId.FullControl, OneDriveAclHelper.GetRoleDefinitionId2007("OWNER"));
            Assert.Equal(2, OneDriveAclHelper.GetRoleDefinitionId2007("disableinheritancepluswrite"));
            Assert.Equal(0, OneDriveAclHelper.GetRoleDefinitionId2007("NoPermission"));
            Assert.Throws<ArgumentOutOfRangeException>(() => OneDriveAclHelper.GetRoleDefinitionId2007("design"));

            // Principal types are matched ignoring case as well, and null throws
            // ArgumentOutOfRangeException rather than NullReferenceException.
            Assert.Equal(SPPrincipalType.SharePointGroup, OneDriveAclHelper.GetPrincipalType2007("SharePointGroup"));
            Assert.Equal(SPPrincipalType.DistributionList, OneDriveAclHelper.GetPrincipalType2007("distributionlist"));
            Assert.Throws<ArgumentOutOfRangeException>(() => OneDriveAclHelper.GetPrincipalType2007(null));

            // The highest listed role decides; known names win over the permission mask, and a mask
            // that maps to none of the three roles gives nothing.
            Assert.Equal("Owner", OneDriveAclHelper.GetHighestRoleSharePoint2007(" Owner , Reader", false, false));
            // The role list is split on commas with each name trimmed and matched in any case.
            Assert.Equal("Owner", OneDriveAclHelper.GetHighestRoleSharePoint2007("disableinheritancepluswrite,owner", false, false));
            // An empty list yields an empty string, not null.
            Assert.Equal(string.Empty, OneDriveAclHelper.GetHighestRoleSharePoint2007("", false, false));
            // An unknown name falls back to the permission mask: a Contributor mask gives Editor,
            // while a Design mask gives an empty string.
            Assert.Equal("Editor", OneDriveAclHelper.GetRoleSharePoint2007("unknown", (int)RoleDefId.Contributor, true, false));
            Assert.Equal(string.Empty, OneDriveAclHelper.GetRoleSharePoint2007("unknown", (int)RoleDefId.Design, true, false));
        }

        [Fact]
        public void Csom_roles_and_principal_kinds_map_both_ways()
        {
            // Every RoleType must map to a SharePointRoleType that maps back to it, so adding a
            // RoleType member without a mapping fails here.
            foreach (var role in Enum.GetValues<RoleType>())
            {
                Assert.Equal(role, CSOMEnumMapper.Map(CSOMEnumMapper.Map(role)));
            }

            // The mapping is not name for name, and a SharePointRoleType with no CSOM counterpart
            // maps to None, so round trips are only guaranteed from the CSOM side.
            Assert.Equal(SharePointRoleType.Owner, CSOMEnumMapper.Map(RoleType.Reviewer));
            Assert.Equal(RoleType.None, CSOMEnumMapper.Map(SharePointRoleType.RestrictedReader));

            foreach (var kind in Enum.GetValues<SPPrincipalType>())
            {
                Assert.Equal(kind, CSOMEnumMapper.Map(CSOMEnumMapper.Map(kind)));
            }

            Assert.Equal(SPPrincipalType.None, CSOMEnumMapper.Map(SharePointPrincipalType.DomainGroup));
            // A combined flag value is not split into its members; it maps to None.
            Assert.Equal(SharePointPrincipalType.None, CSOMEnumMapper.Map(SPPrincipalType.User | SPPrincipalType.SecurityGroup));
        }

        [Fact]
        public void Package_role_assignments_become_one_assignment_per_principal_with_each_of_its_roles()
        {
            // Two numeric role ids and one non-numeric id; the Type text is matched in any case,
            // since "reader" becomes Reader.
            var roles = new List<DeploymentRoles>
            {
                new DeploymentRoles
                {
                    Role = new[]
                    {
                        new DeploymentRole { RoleId = "1073741829", Title = "Full Control", Type = "Administrator" },
                        new DeploymentRole { RoleId = "1073741826", Title = "Read", Type = "reader" },
                        new DeploymentRole { RoleId = "custom", Title = "Not a number", Type = "Reader" },
                    }
                }
            };
            // Principal 7 is a site admin with an email, 9 is a domain group and 12 is a
            // SharePoint group; principal 99 is absent from the map.
            var map = new DeploymentUserGroupMap
            {
                UserCollection = new List<OneDriveUserCollection.Result>
                {
                    new OneDriveUserCollection.Result { Id = 7, Email = "ann@contoso.test", LoginName = "i:0#.f|membership|ann@contoso.test", Title = "Ann", IsSiteAdmin = true },
                    new OneDriveUserCollection.Result { Id = 9, LoginName = "c:0t.c|tenant|all", Title = "Everyone", IsDomainGroup = true },
                },
                GroupCollection = new List<OneDriveGroupCollection.Result>
                {
                    new OneDriveGroupCollection.Result { Id = 12, Title = "Site Members" },
                }
            };
            // Principal 7 has an admin role, a duplicate reader role and the non-numeric role;
            // principal 99 is unknown, and role 404 is not in the roles table.
            var scope = new DeploymentRoleAssignment
            {
                Assignment = new[]
                {
                    new DeploymentAssignment { PrincipalId = "7", RoleId = "1073741829" },
                    new DeploymentAssignment { PrincipalId = "7", RoleId = "1073741826" },
                    new DeploymentAssignment { PrincipalId = "7", RoleId = "1073741826" },
                    new DeploymentAssignment { PrincipalId = "9", RoleId = "1073741826" },
                    new DeploymentAssignment { PrincipalId = "12", RoleId = "1073741826" },
                    new DeploymentAssignment { PrincipalId = "99", RoleId = "1073741826" },
                    new DeploymentAssignment { PrincipalId = "7", RoleId = "custom" },
                    new DeploymentAssignment { PrincipalId = "12", RoleId = "404" },
                }
            };

            var result = SharePointMigrationApiExportHelper.RoleAssignments(roles, scope, map);

            // One assignment per principal, in order of first appearance; the assignment for
            // principal 99, which the map lacks, is dropped.
            Assert.Equal(new[] { 7, 9, 12 }, result.Select(r => r.Member.Id));
            var ann = result[0];
            Assert.Equal((SharePointPrincipalType.User, "ann@contoso.test", true), (ann.Member.PrincipalType, ann.Member.Email, ann.Member.IsSiteAdmin));
            // The repeated reader binding collapses to one, and the "custom" role, whose id is not
            // a number, does not appear.
            Assert.Equal(new[] { (1073741829, SharePointRoleType.Administrator), (1073741826, SharePointRoleType.Reader) },
                ann.RoleDefinitionBindings.Select(r => (r.Id, r.RoleTypeKind)));
            // The domain-group flag makes the principal a DomainGroup rather than a User.
            Assert.Equal(SharePointPrincipalType.DomainGroup, result[1].Member.PrincipalType);
            // A SharePoint group's login name is taken from its title.
            Assert.Equal((SharePointPrincipalType.SharePointGroup, "Site Members"), (result[2].Member.PrincipalType, result[2].Member.LoginName));

            // A scope with no assignments, or null roles and map, gives an empty list rather than
            // an exception.
            Assert.Empty(SharePointMigrationApiExportHelper.RoleAssignments(roles, new DeploymentRoleAssignment(), map));
            Assert.Empty(SharePointMigrationApiExportHelper.RoleAssignments(null, scope, null));
        }
        [Fact]
        public void Google_export_keeps_one_entry_per_member_with_its_highest_role()
        {
            // Local factory that keeps the list below short; the link flag defaults to a direct
            // permission.
            AclItem Acl(string user, string role, bool link = false) => new AclItem { User = user, Role = role, IsSharingLinkPermission = link };
            var items = new List<AclItem>
            {
                Acl("a@x.com", "Permission=Read"), Acl(null, "Read"), Acl("A@x.com", "Permission=Write"),
                Acl("b@x.com", "Read"), Acl("b@x.com", "Read"), Acl("a@x.com", "Read", true)
            };

            var kept = global::MelveVia.Migrate.Migration.SharePoint.OneDriveExporterBase.DeduplicateConflictingAclItems(items, out var conflicting, out var conflicts);

            Assert.True(conflicting);
            Assert.Equal(new[] { "Permission=Write", "Read", "Read", "Read" }, kept.Select(a => a.Role));
            Assert.True(kept.Last().IsSharingLinkPermission);
            Assert.Equal(new[] { true, false }, conflicts.Select(c => c.HasRoleConflict));

            // Without a member listed twice there is nothing to change: null, and the caller keeps its list.
            Assert.Null(global::MelveVia.Migrate.Migration.SharePoint.OneDriveExporterBase.DeduplicateConflictingAclItems(
                new List<AclItem> { Acl("a@x.com", "Read"), Acl("a@x.com", "Write", true) }, out conflicting, out _));
            // A sharing-link entry and a direct entry for the same user do not count as a repeated
            // member.
            Assert.False(conflicting);
        }
    }
}
