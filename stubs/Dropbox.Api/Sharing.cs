// Stand-in for the Dropbox.Api package (not served): the sharing routes of a member client and their results. The
// members of a shared folder or file are those the team's local folder records (see TeamStore.cs): the member whose
// Dropbox holds it as owner, then its grants (team members as users, groups, other addresses as invitees).
namespace Dropbox.Api.Sharing;

public class SharingUserRoutes
{
    private readonly DropboxClient _client;

    internal SharingUserRoutes(DropboxClient client)
    {
        _client = client;
    }

    public Task<SharedFolderMembers> ListFolderMembersAsync(ListFolderMembersArgs arg)
    {
        var ns = Namespace(arg.SharedFolderId);
        var (users, groups, invitees) = Members(ns.TeamMemberId, _client.Store.GrantsOf(ns.Folder));
        return Task.FromResult(new SharedFolderMembers(users, groups, invitees, null));
    }

    /// <summary>
    /// Ignores the cursor and always returns an empty page with a null cursor. The Dropbox API
    /// instead returns the next page of members for a valid cursor and rejects an invalid one.
    /// </summary>
    public Task<SharedFolderMembers> ListFolderMembersContinueAsync(ListFolderMembersContinueArg arg)
    {
        return Task.FromResult(new SharedFolderMembers(new List<UserMembershipInfo>(), new List<GroupMembershipInfo>(), new List<InviteeMembershipInfo>(), null));
    }

    /// <summary>The file's owner and grants, and with IncludeInherited the grants of the shared folder it is in.</summary>
    public Task<SharedFileMembers> ListFileMembersAsync(ListFileMembersArg arg)
    {
        var file = _client.Files.Resolve(arg.File, true);
        var ns = _client.Store.NamespaceOf(file);
        var grants = _client.Store.GrantsOf(file);
        if (arg.IncludeInherited && ns is { IsShared: true })
        {
            grants.AddRange(_client.Store.GrantsOf(ns.Folder));
        }

        var (users, groups, invitees) = Members(ns?.TeamMemberId, grants);
        return Task.FromResult(new SharedFileMembers(users.Select(u => new UserFileMembershipInfo(u.AccessType, u.User)).ToList(), groups, invitees, null));
    }

    /// <summary>
    /// As with the folder variant, the cursor is ignored and the page is always empty, unlike the
    /// Dropbox API.
    /// </summary>
    public Task<SharedFileMembers> ListFileMembersContinueAsync(ListFileMembersContinueArg arg)
    {
        return Task.FromResult(new SharedFileMembers(new List<UserFileMembershipInfo>(), new List<GroupMembershipInfo>(), new List<InviteeMembershipInfo>(), null));
    }

    public Task<SharedFolderMetadata> GetFolderMetadataAsync(GetMetadataArgs arg)
    {
        var ns = Namespace(arg.SharedFolderId);
        // Access here is only ever owner or editor. The Dropbox API reports the caller's actual
        // access level, which may also be viewer.
        var access = ns.TeamMemberId == _client.Member.TeamMemberId ? AccessLevel.Owner : AccessLevel.Editor;
        var display = "/" + Path.GetFileName(ns.Folder);
        return Task.FromResult(new SharedFolderMetadata(ns.Name, ns.Id, display.ToLowerInvariant(), access, ns.IsTeamFolder, ns.IsTeamFolder)
        {
            AccessInheritance = new AccessInheritance(_client.Store.InheritsAccess(ns.Folder)),
        });
    }

    private TeamStore.NamespaceEntry Namespace(string sharedFolderId)
    {
        return _client.Store.Namespaces().FirstOrDefault(n => n.Id == sharedFolderId)
               ?? throw new ApiException<string>("invalid_id", "access_error/invalid_id/");
    }

    private (List<UserMembershipInfo> Users, List<GroupMembershipInfo> Groups, List<InviteeMembershipInfo> Invitees) Members(string ownerId, IEnumerable<TeamStore.Grant> grants)
    {
        var team = _client.Store.Members();
        var teamGroups = _client.Store.Groups();
        var users = new List<UserMembershipInfo>();
        var groups = new List<GroupMembershipInfo>();
        var invitees = new List<InviteeMembershipInfo>();
        var owner = ownerId == null ? null : team.FirstOrDefault(m => m.TeamMemberId == ownerId);
        if (owner != null)
        {
            users.Add(new UserMembershipInfo(AccessLevel.Owner, new UserInfo(owner.AccountId, owner.Email, owner.TeamMemberId, true)));
        }

        foreach (var grant in grants)
        {
            var access = AccessLevel.Of(grant.Access);
            var group = grant.Group == null ? null : teamGroups.FirstOrDefault(g => g.Name == grant.Group);
            var member = grant.Email == null ? null : team.FirstOrDefault(m => string.Equals(m.Email, grant.Email, StringComparison.OrdinalIgnoreCase));
            if (group != null)
            {
                groups.Add(new GroupMembershipInfo(access, new GroupInfo { GroupId = group.Id, GroupName = group.Name, GroupManagementType = "company_managed", GroupType = "team", MemberCount = (uint)group.Emails.Count, SameTeam = true }));
            }
            else if (member != null && member != owner)
            {
                users.Add(new UserMembershipInfo(access, new UserInfo(member.AccountId, member.Email, member.TeamMemberId, true)));
            }
            else if (member == null && grant.Email != null)
            {
                invitees.Add(new InviteeMembershipInfo(access, new InviteeInfo(grant.Email)));
            }
        }

        return (users, groups, invitees);
    }
}

public class AccessLevel
{
    public static readonly AccessLevel Owner = new("owner");
    public static readonly AccessLevel Editor = new("editor");
    public static readonly AccessLevel Viewer = new("viewer");

    private readonly string _tag;

    private AccessLevel(string tag)
    {
        _tag = tag;
    }

    internal static AccessLevel Of(string tag) => new(tag);

    public bool IsOwner => _tag == "owner";

    public bool IsEditor => _tag == "editor";

    public bool IsViewer => _tag == "viewer";

    public bool IsViewerNoComment => _tag == "viewer_no_comment";

    public bool IsTraverse => _tag == "traverse";

    public bool IsOther => _tag == "other";

    public override string ToString() => _tag;
}

public class UserInfo
{
    public UserInfo(string accountId, string email, string teamMemberId, bool sameTeam)
    {
        AccountId = accountId;
        Email = email;
        TeamMemberId = teamMemberId;
        SameTeam = sameTeam;
    }

    public string AccountId { get; }

    public string Email { get; }

    public string TeamMemberId { get; }

    public bool SameTeam { get; }
}

public class GroupInfo
{
    public string GroupId { get; init; }

    public string GroupName { get; init; }

    /// <summary>
    /// GroupManagementType and GroupType are plain strings here, where Dropbox.Api uses union
    /// types.
    /// </summary>
    public string GroupManagementType { get; init; }

    public string GroupType { get; init; }

    public bool IsOwner { get; init; }

    public uint? MemberCount { get; init; }

    public bool SameTeam { get; init; }
}

public class InviteeInfo
{
    public InviteeInfo(string email)
    {
        AsEmail = email == null ? null : new Email(email);
    }

    public bool IsEmail => AsEmail != null;

    public Email AsEmail { get; }

    /// <summary>An invitee given by email address.</summary>
    public class Email
    {
        public Email(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}

public abstract class MembershipInfo
{
    protected MembershipInfo(AccessLevel accessType)
    {
        AccessType = accessType;
    }

    public AccessLevel AccessType { get; }
}

public class UserMembershipInfo : MembershipInfo
{
    public UserMembershipInfo(AccessLevel accessType, UserInfo user)
        : base(accessType)
    {
        User = user;
    }

    public UserInfo User { get; }
}

public class UserFileMembershipInfo : UserMembershipInfo
{
    public UserFileMembershipInfo(AccessLevel accessType, UserInfo user)
        : base(accessType, user)
    {
    }
}

public class GroupMembershipInfo : MembershipInfo
{
    public GroupMembershipInfo(AccessLevel accessType, GroupInfo group)
        : base(accessType)
    {
        Group = group;
    }

    public GroupInfo Group { get; }
}

public class InviteeMembershipInfo : MembershipInfo
{
    public InviteeMembershipInfo(AccessLevel accessType, InviteeInfo invitee)
        : base(accessType)
    {
        Invitee = invitee;
    }

    public InviteeInfo Invitee { get; }
}

public class SharedFolderMembers
{
    public SharedFolderMembers(List<UserMembershipInfo> users, List<GroupMembershipInfo> groups, List<InviteeMembershipInfo> invitees, string cursor)
    {
        Users = users;
        Groups = groups;
        Invitees = invitees;
        Cursor = cursor;
    }

    public List<UserMembershipInfo> Users { get; }

    public List<GroupMembershipInfo> Groups { get; }

    public List<InviteeMembershipInfo> Invitees { get; }

    /// <summary>Null when there is no further page.</summary>
    public string Cursor { get; }
}

public class SharedFileMembers
{
    public SharedFileMembers(List<UserFileMembershipInfo> users, List<GroupMembershipInfo> groups, List<InviteeMembershipInfo> invitees, string cursor)
    {
        Users = users;
        Groups = groups;
        Invitees = invitees;
        Cursor = cursor;
    }

    public List<UserFileMembershipInfo> Users { get; }

    public List<GroupMembershipInfo> Groups { get; }

    public List<InviteeMembershipInfo> Invitees { get; }

    public string Cursor { get; }
}

public class ListFolderMembersArgs
{
    public ListFolderMembersArgs(string sharedFolderId)
    {
        SharedFolderId = sharedFolderId;
    }

    public string SharedFolderId { get; }
}

public class ListFolderMembersContinueArg
{
    public ListFolderMembersContinueArg(string cursor)
    {
        Cursor = cursor;
    }

    public string Cursor { get; }
}

public class ListFileMembersArg
{
    /// <summary>
    /// The actions argument is dropped, and Limit is stored but never applied, so all members come
    /// back in one page. The Dropbox API returns at most limit members per page.
    /// </summary>
    public ListFileMembersArg(string file, object actions = null, bool includeInherited = true, uint limit = 100)
    {
        File = file;
        IncludeInherited = includeInherited;
        Limit = limit;
    }

    public string File { get; }

    public bool IncludeInherited { get; }

    public uint Limit { get; }
}

public class ListFileMembersContinueArg
{
    public ListFileMembersContinueArg(string cursor)
    {
        Cursor = cursor;
    }

    public string Cursor { get; }
}

public class GetMetadataArgs
{
    public GetMetadataArgs(string sharedFolderId)
    {
        SharedFolderId = sharedFolderId;
    }

    public string SharedFolderId { get; }
}

public class SharedFolderMetadata
{
    public SharedFolderMetadata(string name, string sharedFolderId, string pathLower, AccessLevel accessType, bool isTeamFolder, bool isInsideTeamFolder)
    {
        IsInsideTeamFolder = isInsideTeamFolder;
        Name = name;
        SharedFolderId = sharedFolderId;
        PathLower = pathLower;
        AccessType = accessType;
        IsTeamFolder = isTeamFolder;
    }

    public string Name { get; }

    public string SharedFolderId { get; }

    public string PathLower { get; }

    public AccessLevel AccessType { get; }

    public bool IsTeamFolder { get; }

    public bool IsInsideTeamFolder { get; }

    public AccessInheritance AccessInheritance { get; internal init; } = new(true);
}

public class AccessInheritance
{
    internal AccessInheritance(bool inherit)
    {
        IsInherit = inherit;
    }

    public bool IsInherit { get; }

    public bool IsNoInherit => !IsInherit;
}
