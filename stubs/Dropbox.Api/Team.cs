// Stand-in for the Dropbox.Api package (not served): the team routes and their results (members, namespaces,
// groups, features), read from the team's local folder (see DropboxClient.cs and TeamStore.cs).
using Dropbox.Api.Users;

namespace Dropbox.Api.Team;

public class TeamTeamRoutes
{
    private readonly TeamStore _store;

    internal TeamTeamRoutes(TeamStore store)
    {
        _store = store;
    }

    public Task<MembersListResult> MembersListAsync(MembersListArg arg) => MembersListAsync(arg.Limit, arg.IncludeRemoved);

    /// <summary>
    /// includeRemoved is ignored, so removed members are never listed, unlike the Dropbox API,
    /// which includes them when it is true.
    /// </summary>
    public Task<MembersListResult> MembersListAsync(uint limit = 1000, bool includeRemoved = false)
    {
        return Task.FromResult(MembersPage(0, limit));
    }

    public Task<MembersListResult> MembersListContinueAsync(string cursor)
    {
        var (offset, limit) = Paging.Read(cursor);
        return Task.FromResult(MembersPage(offset, limit));
    }

    public Task<List<MembersGetInfoItem>> MembersGetInfoAsync(MembersGetInfoArgs arg)
    {
        var members = _store.Members();
        return Task.FromResult(arg.Members.Select(selector =>
        {
            var member = members.FirstOrDefault(m => selector.Matches(m));
            return member == null ? new MembersGetInfoItem(selector.Value, null) : new MembersGetInfoItem(selector.Value, ToInfo(member, _store));
        }).ToList());
    }

    public Task<TeamNamespacesListResult> NamespacesListAsync(TeamNamespacesListArg arg)
    {
        var namespaces = Namespaces();
        // All namespaces come back in one page with HasMore false. The Dropbox API pages them by
        // the argument's limit.
        return Task.FromResult(new TeamNamespacesListResult(namespaces, Paging.Write(namespaces.Count, 0), false));
    }

    /// <summary>The namespaces after the cursor's offset (none, after a whole first page).</summary>
    public Task<TeamNamespacesListResult> NamespacesListContinueAsync(string cursor)
    {
        var namespaces = Namespaces();
        var offset = Math.Min(Paging.Read(cursor).Offset, namespaces.Count);
        return Task.FromResult(new TeamNamespacesListResult(namespaces.Skip(offset).ToList(), Paging.Write(namespaces.Count, 0), false));
    }

    private List<NamespaceMetadata> Namespaces()
    {
        // Members' shared folders are filtered out, so only team folders and member home folders
        // are listed. The Dropbox API also lists shared folder and app folder namespaces.
        return _store.Namespaces().Where(n => n.IsTeamFolder || !n.IsShared).Select(n => new NamespaceMetadata(n.Name, n.Id,
            n.IsTeamFolder ? NamespaceType.TeamFolder : NamespaceType.TeamMemberFolder, n.TeamMemberId)).ToList();
    }

    /// <summary>A team whose folder has team folders has a team space.</summary>
    public Task<FeaturesGetValuesBatchResult> FeaturesGetValuesAsync(FeaturesGetValuesBatchArg arg)
    {
        var hasTeamFolders = _store.Namespaces().Any(n => n.IsTeamFolder);
        var values = arg.Features.Select(f => new FeatureValue(f is Feature.HasTeamSharedDropbox && hasTeamFolders)).ToList();
        return Task.FromResult(new FeaturesGetValuesBatchResult(values));
    }

    /// <summary>The members of the group that are members of the team, in one page.</summary>
    public Task<GroupsMembersListResult> GroupsMembersListAsync(GroupsMembersListArg arg)
    {
        var id = (arg.Group as GroupSelector.GroupId)?.Value;
        var group = _store.Groups().FirstOrDefault(g => g.Id == id)
                    ?? throw new ApiException<string>("group_not_found", "group_not_found/");
        var members = _store.Members().Where(m => group.Emails.Contains(m.Email, StringComparer.OrdinalIgnoreCase))
            .Select(m => new GroupMemberInfo(ToInfo(m, _store).Profile, new GroupAccessType())).ToList();
        return Task.FromResult(new GroupsMembersListResult(members, string.Empty, false));
    }

    /// <summary>
    /// The cursor is ignored and the page is always empty, unlike the Dropbox API, which continues
    /// from the cursor.
    /// </summary>
    public Task<GroupsMembersListResult> GroupsMembersListContinueAsync(GroupsMembersListContinueArg arg)
    {
        return Task.FromResult(new GroupsMembersListResult(new List<GroupMemberInfo>(), string.Empty, false));
    }

    private MembersListResult MembersPage(int offset, uint limit)
    {
        var members = _store.Members();
        var size = limit == 0 ? 1000 : (int)limit;
        var page = members.Skip(offset).Take(size).Select(m => ToInfo(m, _store)).ToList();
        var next = offset + page.Count;
        return new MembersListResult(page, Paging.Write(next, size), next < members.Count);
    }

    internal static TeamMemberInfo ToInfo(TeamStore.MemberEntry member, TeamStore store)
    {
        var groups = store.Groups().Where(g => g.Emails.Contains(member.Email, StringComparer.OrdinalIgnoreCase)).Select(g => g.Id).ToList();
        var profile = new MemberProfile(member.TeamMemberId, member.AccountId, member.Email, new Name(member.Email), member.HomeNamespaceId, groups);
        return new TeamMemberInfo(profile, member.IsAdmin ? AdminTier.TeamAdmin : AdminTier.MemberOnly);
    }
}

/// <summary>Cursors of this stand-in: the next offset and the page size.</summary>
internal static class Paging
{
    public static string Write(int offset, int limit) => $"{offset}:{limit}";

    public static (int Offset, uint Limit) Read(string cursor)
    {
        var parts = (cursor ?? string.Empty).Split(':');
        if (parts.Length != 2 || !int.TryParse(parts[0], out var offset) || !uint.TryParse(parts[1], out var limit))
        {
            throw new ApiException<string>("invalid_cursor", "invalid_cursor: " + cursor);
        }

        return (offset, limit);
    }
}

public class MembersListArg
{
    public MembersListArg(uint limit = 1000, bool includeRemoved = false)
    {
        Limit = limit;
        IncludeRemoved = includeRemoved;
    }

    public uint Limit { get; }

    public bool IncludeRemoved { get; }
}

public class MembersListResult
{
    public MembersListResult(List<TeamMemberInfo> members, string cursor, bool hasMore)
    {
        Members = members;
        Cursor = cursor;
        HasMore = hasMore;
    }

    public List<TeamMemberInfo> Members { get; }

    public string Cursor { get; }

    public bool HasMore { get; }
}

public class TeamMemberInfo
{
    public TeamMemberInfo(MemberProfile profile, AdminTier role)
    {
        Profile = profile;
        Role = role;
    }

    public MemberProfile Profile { get; }

    public AdminTier Role { get; }
}

public class MemberProfile
{
    public MemberProfile(string teamMemberId, string accountId, string email, Name name, string memberFolderId, List<string> groups)
    {
        TeamMemberId = teamMemberId;
        AccountId = accountId;
        Email = email;
        Name = name;
        MemberFolderId = memberFolderId;
        Groups = groups;
    }

    public string TeamMemberId { get; }

    public string AccountId { get; }

    public string Email { get; }

    public Name Name { get; }

    /// <summary>The namespace id of the member's home folder.</summary>
    public string MemberFolderId { get; }

    /// <summary>The ids of the member's groups.</summary>
    public List<string> Groups { get; }
}

public class AdminTier
{
    /// <summary>
    /// Only two tiers exist here; the Dropbox API also has user management admin and support admin
    /// tiers.
    /// </summary>
    public static readonly AdminTier TeamAdmin = new(true);
    public static readonly AdminTier MemberOnly = new(false);

    private AdminTier(bool isTeamAdmin)
    {
        IsTeamAdmin = isTeamAdmin;
    }

    public bool IsTeamAdmin { get; }

    public bool IsMemberOnly => !IsTeamAdmin;
}

/// <summary>
/// Only the email selector exists here; the Dropbox API can also select a member by team member id
/// or external id.
/// </summary>
public abstract class UserSelectorArg
{
    internal abstract string Value { get; }

    internal abstract bool Matches(TeamStore.MemberEntry member);

    public sealed class Email : UserSelectorArg
    {
        public Email(string value)
        {
            EmailValue = value;
        }

        private string EmailValue { get; }

        internal override string Value => EmailValue;

        internal override bool Matches(TeamStore.MemberEntry member) => string.Equals(member.Email, EmailValue, StringComparison.OrdinalIgnoreCase);
    }
}

public class MembersGetInfoArgs
{
    public MembersGetInfoArgs(IEnumerable<UserSelectorArg> members)
    {
        Members = members.ToList();
    }

    public List<UserSelectorArg> Members { get; }
}

/// <summary>A member found (IsMemberInfo) or the selector that found none (IsIdNotFound).</summary>
public class MembersGetInfoItem
{
    internal MembersGetInfoItem(string selector, TeamMemberInfo memberInfo)
    {
        IdNotFound = memberInfo == null ? selector : null;
        MemberInfo = memberInfo;
    }

    public bool IsMemberInfo => MemberInfo != null;

    public TeamMemberInfo MemberInfo { get; }

    public bool IsIdNotFound => MemberInfo == null;

    public string IdNotFound { get; }
}

public class TeamNamespacesListArg
{
}

public class TeamNamespacesListResult
{
    public TeamNamespacesListResult(List<NamespaceMetadata> namespaces, string cursor, bool hasMore)
    {
        Namespaces = namespaces;
        Cursor = cursor;
        HasMore = hasMore;
    }

    public List<NamespaceMetadata> Namespaces { get; }

    public string Cursor { get; }

    public bool HasMore { get; }
}

public class NamespaceMetadata
{
    public NamespaceMetadata(string name, string namespaceId, NamespaceType namespaceType, string teamMemberId)
    {
        Name = name;
        NamespaceId = namespaceId;
        NamespaceType = namespaceType;
        TeamMemberId = teamMemberId;
    }

    public string Name { get; }

    public string NamespaceId { get; }

    public NamespaceType NamespaceType { get; }

    public string TeamMemberId { get; }
}

/// <summary>
/// Only two tags exist here; the Dropbox API type also has shared folder, app folder and other
/// namespaces.
/// </summary>
public class NamespaceType
{
    public static readonly NamespaceType TeamFolder = new("team_folder");
    public static readonly NamespaceType TeamMemberFolder = new("team_member_folder");

    private readonly string _tag;

    private NamespaceType(string tag)
    {
        _tag = tag;
    }

    public bool IsTeamFolder => _tag == "team_folder";

    public bool IsTeamMemberFolder => _tag == "team_member_folder";

    public override string ToString() => _tag;
}

public abstract class Feature
{
    public sealed class HasTeamSharedDropbox : Feature
    {
        public static readonly HasTeamSharedDropbox Instance = new();
    }
}

public class FeaturesGetValuesBatchArg
{
    public FeaturesGetValuesBatchArg(IEnumerable<Feature> features)
    {
        Features = features.ToList();
    }

    public List<Feature> Features { get; }
}

public class FeaturesGetValuesBatchResult
{
    public FeaturesGetValuesBatchResult(List<FeatureValue> values)
    {
        Values = values;
    }

    public List<FeatureValue> Values { get; }
}

/// <summary>A feature's value; IsHasTeamSharedDropbox is true when the team has a team space.</summary>
public class FeatureValue
{
    public FeatureValue(bool hasTeamSharedDropbox)
    {
        IsHasTeamSharedDropbox = hasTeamSharedDropbox;
    }

    public bool IsHasTeamSharedDropbox { get; }
}

public abstract class GroupSelector
{
    public sealed class GroupId : GroupSelector
    {
        public GroupId(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}

public class GroupsMembersListArg
{
    public GroupsMembersListArg(GroupSelector group, uint limit = 1000)
    {
        Group = group;
        Limit = limit;
    }

    public GroupSelector Group { get; }

    public uint Limit { get; }
}

public class GroupsMembersListContinueArg
{
    public GroupsMembersListContinueArg(string cursor)
    {
        Cursor = cursor;
    }

    public string Cursor { get; }
}

public class GroupsMembersListResult
{
    public GroupsMembersListResult(List<GroupMemberInfo> members, string cursor, bool hasMore)
    {
        Members = members;
        Cursor = cursor;
        HasMore = hasMore;
    }

    public List<GroupMemberInfo> Members { get; }

    public string Cursor { get; }

    public bool HasMore { get; }
}

public class GroupMemberInfo
{
    public GroupMemberInfo(MemberProfile profile, GroupAccessType accessType)
    {
        Profile = profile;
        AccessType = accessType;
    }

    public MemberProfile Profile { get; }

    public GroupAccessType AccessType { get; }
}

public class GroupAccessType
{
    public bool IsOwner { get; init; }

    public bool IsMember => !IsOwner;
}

public class GroupsPollError
{
    public bool IsInternalError { get; init; }
}
