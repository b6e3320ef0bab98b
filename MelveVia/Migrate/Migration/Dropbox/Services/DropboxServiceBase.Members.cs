using System.Collections.Generic;
using System.Linq;
using Dropbox.Api.Sharing;
using static MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListMembers;

namespace MelveVia.Migrate.Migration.Dropbox.Services
{
    /// <summary>
    /// The membership half of the service base: who a shared folder or file is shared with, and
    /// whether a member owns it.
    /// </summary>
    public partial class DropboxServiceBase
    {
        private const uint FileMembersPageSize = 300;

        /// <summary>
        /// One page of the members of a shared folder (getUserDetails) or of a file (by its id),
        /// both in the form of a file's membership; an empty cursor asks for the first page.
        /// </summary>
        SharedFileMembers GetSharedFolderMembers(string id, string cursor = "", bool getUserDetails = true)
        {
            if (!getUserDetails)
            {
                return SdkService.ListFileMembers(this.MigrationContext, id, FileMembersPageSize, cursor);
            }

            var members = SdkService.ListFolderMembers(this.MigrationContext, id, cursor);
            return new SharedFileMembers(
                (members.Users ?? new List<UserMembershipInfo>()).Select(u => new UserFileMembershipInfo(u.AccessType, u.User)).ToList(),
                members.Groups?.ToList() ?? new List<GroupMembershipInfo>(),
                members.Invitees?.ToList() ?? new List<InviteeMembershipInfo>(),
                members.Cursor);
        }

        /// <summary>
        /// Every user member of a shared folder, with the access the folder gives them.
        /// </summary>
        public List<UserDetail> GetSharedFolderMembersList(string sharedFolderId)
        {
            var users = new List<UserDetail>();
            var cursor = string.Empty;
            do
            {
                var members = GetSharedFolderMembers(sharedFolderId, cursor, true);
                users.AddRange(members.Users.Select(u => new UserDetail
                {
                    AccessType = new AccessType { Tag = DropboxHelper.GetScopeFromAccessLevel(u.AccessType) },
                    User = new User
                    {
                        TeamMemberId = u.User?.TeamMemberId,
                        SameTeam = u.User?.SameTeam ?? false,
                        AccountId = u.User?.AccountId,
                        MemberEmail = u.User?.Email
                    }
                }));
                cursor = members.Cursor;
            }
            while (!string.IsNullOrEmpty(cursor));

            return users;
        }

        /// <summary>
        /// True when the member owns the shared folder; a folder that is not shared is owned by
        /// whoever has it.
        /// </summary>
        public bool IsSharedFolderOwner(string sharedFolderId, string userTeamMemberId, Models.V2.DropboxListFolder.ListFolderEntry entry)
        {
            if (string.IsNullOrEmpty(sharedFolderId))
            {
                return true;
            }

            return IsOwner(id => GetSharedFolderMembers(sharedFolderId, id, true), userTeamMemberId);
        }

        /// <summary>
        /// True when the member owns the shared file.
        /// </summary>
        public bool IsSharedFileOwner(string fileId, string userTeamMemberId, Models.V2.DropboxListFolder.ListFolderEntry entry)
        {
            return IsOwner(id => GetSharedFolderMembers(fileId, id, false), userTeamMemberId);
        }

        private static bool IsOwner(System.Func<string, SharedFileMembers> page, string userTeamMemberId)
        {
            var cursor = string.Empty;
            do
            {
                var members = page(cursor);
                if (members.Users.Any(u => u.AccessType.IsOwner && u.User?.TeamMemberId == userTeamMemberId))
                {
                    return true;
                }

                cursor = members.Cursor;
            }
            while (!string.IsNullOrEmpty(cursor));

            return false;
        }
    }
}
