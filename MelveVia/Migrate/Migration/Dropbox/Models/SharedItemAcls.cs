/*
 * Holds the Dropbox SDK membership lists for one shared item, split into groups, users and
 * invitees. The constructor sets every list to empty, so callers can add entries without null
 * checks.
 */
using System.Collections.Generic;
using Dropbox.Api.Sharing;

namespace MelveVia.Migrate.Migration.Dropbox.Models;

public class SharedItemAcls
{
    public SharedItemAcls()
    {
        GroupMembershipInfo = new List<GroupMembershipInfo>();
        UserGroupMembershipInfo = new List<UserMembershipInfo>();
        InviteeMembershipInfo = new List<InviteeMembershipInfo>();
    }

    public List<GroupMembershipInfo> GroupMembershipInfo { get; set; }

    public List<UserMembershipInfo> UserGroupMembershipInfo { get; set; }

    public List<InviteeMembershipInfo> InviteeMembershipInfo { get; set; }
}
