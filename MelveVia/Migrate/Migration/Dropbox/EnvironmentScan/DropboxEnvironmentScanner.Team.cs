using System;
using System.Linq;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using static MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListMembers;

namespace MelveVia.Migrate.Migration.Dropbox.EnvironmentScan
{
    /// <summary>
    /// The team half of the scanner: the roles of the team folder's members for the permission
    /// cache, and the handling of a failure that ends a user's scan.
    /// </summary>
    public partial class DropboxEnvironmentScanner
    {
        /// <summary>
        /// Loads the members and groups of the team folder's namespace, with their access, into
        /// the permission cache as the root every folder is compared with.
        /// </summary>
        private void SeedRoleCacheFromTeamMembers(IDropboxServiceReader dropboxServiceReader)
        {
            var namespaceId = dropboxServiceReader.GetTeamFolderNamespaceId();
            if (string.IsNullOrEmpty(namespaceId))
            {
                _logger.Warn("No team folder namespace to seed member roles from");
                return;
            }

            var users = dropboxServiceReader.GetSharedFolderMembersList(namespaceId);
            var groups = new System.Collections.Generic.List<GroupDetail>();
            var cursor = string.Empty;
            do
            {
                var members = dropboxServiceReader.GetSharedFolderMembersRaw(namespaceId, cursor);
                groups.AddRange((members.Groups ?? new System.Collections.Generic.List<global::Dropbox.Api.Sharing.GroupMembershipInfo>())
                    .Where(g => !string.IsNullOrEmpty(g.Group?.GroupId))
                    .Select(g => new GroupDetail
                    {
                        AccessType = new AccessType { Tag = DropboxHelper.GetScopeFromAccessLevel(g.AccessType) },
                        Group = new Group { GroupId = g.Group.GroupId, GroupName = g.Group.GroupName, IsOwner = g.Group.IsOwner, SameTeam = g.Group.SameTeam }
                    }));
                cursor = members.Cursor;
            }
            while (!string.IsNullOrEmpty(cursor));

            _permissionCache.InitializeTeamFolderMembers(users, groups);
        }

        /// <summary>
        /// Records a failure that ended the scan of an export as a user-level error; the failed user
        /// row is written only when asked.
        /// </summary>
        private void HandleGlobalException(Exception exception, ItemToScan item, bool writeReportRow)
        {
            _logger.Error(exception, "Scan of {0} failed", item.ExportUserName);
            AddError(item.ExportUserName, exception.Message, true);
            if (writeReportRow)
            {
                WriteFailedUserRow(item);
            }
        }
    }
}
