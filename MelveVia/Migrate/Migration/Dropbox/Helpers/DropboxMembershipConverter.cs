/*
 * Converts Dropbox SDK sharing memberships into the nested user and group types of
 * DropboxListMembers. Both converters map the access level through
 * DropboxHelper.GetScopeFromAccessLevel into the Tag of a new AccessType and copy the identity
 * fields one to one.
 */
using Dropbox.Api.Sharing;
using static MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListMembers;

namespace MelveVia.Migrate.Migration.Dropbox.Helpers;

public static class DropboxMembershipConverter
{
    /// <summary>
    /// Expects User to be set, since its fields are read without a null check; the SDK's Email
    /// property becomes MemberEmail.
    /// </summary>
    public static UserDetail ToUserDetail(UserMembershipInfo userMembershipInfo)
    {
        return new UserDetail
        {
            AccessType = new AccessType
            {
                Tag = DropboxHelper.GetScopeFromAccessLevel(userMembershipInfo.AccessType)
            },
            User = new User
            {
                TeamMemberId = userMembershipInfo.User.TeamMemberId,
                SameTeam = userMembershipInfo.User.SameTeam,
                AccountId = userMembershipInfo.User.AccountId,
                MemberEmail = userMembershipInfo.User.Email
            }
        };
    }

    /// <summary>
    /// Copies only the group's id, name and same-team flag.
    /// </summary>
    public static GroupDetail ToGroupDetail(GroupMembershipInfo groupMembershipInfo)
    {
        return new GroupDetail
        {
            AccessType = new AccessType
            {
                Tag = DropboxHelper.GetScopeFromAccessLevel(groupMembershipInfo.AccessType)
            },
            Group = new Group
            {
                GroupId = groupMembershipInfo.Group.GroupId,
                GroupName = groupMembershipInfo.Group.GroupName,
                SameTeam = groupMembershipInfo.Group.SameTeam
            }
        };
    }
}
