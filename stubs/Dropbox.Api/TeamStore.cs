// Stand-in for the Dropbox.Api package (not served): the local folder that holds the team's Dropbox (see
// DropboxClient.cs). Ids are derived from names and paths, so they stay the same from one run to the next.
// Sharing is kept in the folder too: `groups/<name>` lists a group's member emails (one a line), and `sharing`
// holds one grant a line, "<path in the folder>\t<access>\t<email or group:name>" (access: owner, editor,
// viewer, viewer_no_comment), or "<path>\tno_inherit" for a folder that does not inherit its parents' members.
// A folder of a member's Dropbox with grants is a shared folder of its own.
using System.Security.Cryptography;
using System.Text;
using Dropbox.Api.Auth;

namespace Dropbox.Api;

internal sealed class TeamStore
{
    private TeamStore(string root)
    {
        Root = root;
    }

    public string Root { get; }

    /// <summary>The access token names the folder, as a path or a file: URI.</summary>
    public static TeamStore Open(string accessToken)
    {
        var path = accessToken;
        if (Uri.TryCreate(accessToken, UriKind.Absolute, out var uri) && uri.IsFile)
        {
            path = uri.LocalPath;
        }

        if (string.IsNullOrEmpty(path) || !Path.IsPathRooted(path) || !Directory.Exists(path))
        {
            throw new AuthException(new AuthError(invalidAccessToken: true));
        }

        return new TeamStore(Path.GetFullPath(path));
    }

    public sealed record MemberEntry(string Email, string TeamMemberId, string AccountId, string Home, string HomeNamespaceId, bool IsAdmin);

    public sealed record NamespaceEntry(string Id, string Name, string Folder, bool IsTeamFolder, string TeamMemberId, bool IsShared);

    public sealed record Grant(string Access, string Email, string Group);

    public sealed record GroupEntry(string Id, string Name, List<string> Emails);

    public List<MemberEntry> Members()
    {
        var admins = File.Exists(Path.Combine(Root, "team-admins"))
            ? File.ReadAllLines(Path.Combine(Root, "team-admins")).Select(l => l.Trim()).Where(l => l.Length > 0).ToHashSet(StringComparer.OrdinalIgnoreCase)
            : new HashSet<string>();
        var members = Path.Combine(Root, "members");
        if (!Directory.Exists(members))
        {
            return new List<MemberEntry>();
        }

        return Directory.GetDirectories(members).OrderBy(d => d, StringComparer.Ordinal).Select(d =>
        {
            var email = Path.GetFileName(d);
            return new MemberEntry(email, "dbmid:" + Hash("member:" + email.ToLowerInvariant()), "dbid:" + Hash("account:" + email.ToLowerInvariant()),
                d, NamespaceId("members/" + email), admins.Contains(email));
        }).ToList();
    }

    public MemberEntry Member(string teamMemberId)
    {
        return Members().FirstOrDefault(m => m.TeamMemberId == teamMemberId)
               ?? throw new ApiException<Team.MembersGetInfoItem>(null, "member_not_found: " + teamMemberId);
    }

    public List<NamespaceEntry> Namespaces()
    {
        var members = Members();
        var list = members.Select(m => new NamespaceEntry(m.HomeNamespaceId, m.Email, m.Home, false, m.TeamMemberId, false)).ToList();
        var team = Path.Combine(Root, "team");
        if (Directory.Exists(team))
        {
            list.AddRange(Directory.GetDirectories(team).OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => new NamespaceEntry(NamespaceId("team/" + Path.GetFileName(d)), Path.GetFileName(d), d, true, null, true)));
        }

        foreach (var folder in SharingLines().Where(l => l.Length == 3).Select(l => FullPath(l[0])).Distinct().Where(Directory.Exists))
        {
            var owner = members.FirstOrDefault(m => folder.StartsWith(m.Home + Path.DirectorySeparatorChar, StringComparison.Ordinal));
            if (owner != null)
            {
                list.Add(new NamespaceEntry(NamespaceId("shared/" + Relative(folder)), Path.GetFileName(folder), folder, false, owner.TeamMemberId, true));
            }
        }

        return list;
    }

    /// <summary>The grants recorded for a file or folder.</summary>
    public List<Grant> GrantsOf(string fullPath)
    {
        return SharingLines().Where(l => l.Length == 3 && FullPath(l[0]) == fullPath)
            .Select(l => l[2].StartsWith("group:", StringComparison.Ordinal) ? new Grant(l[1], null, l[2].Substring(6)) : new Grant(l[1], l[2], null))
            .ToList();
    }

    /// <summary>False for a folder recorded as not inheriting its parents' members.</summary>
    public bool InheritsAccess(string fullPath) => !SharingLines().Any(l => l.Length == 2 && l[1] == "no_inherit" && FullPath(l[0]) == fullPath);

    public List<GroupEntry> Groups()
    {
        var groups = Path.Combine(Root, "groups");
        return !Directory.Exists(groups)
            ? new List<GroupEntry>()
            : Directory.GetFiles(groups).OrderBy(f => f, StringComparer.Ordinal).Select(f => new GroupEntry("g:" + Hash("group:" + Path.GetFileName(f)), Path.GetFileName(f),
                File.ReadAllLines(f).Select(l => l.Trim()).Where(l => l.Length > 0).ToList())).ToList();
    }

    private List<string[]> SharingLines()
    {
        var file = Path.Combine(Root, "sharing");
        return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Trim().Length > 0).Select(l => l.Split('\t').Select(p => p.Trim()).ToArray()).ToList() : new List<string[]>();
    }

    private string FullPath(string relative) => Path.GetFullPath(Path.Combine(Root, relative.Trim('/')));

    private string Relative(string fullPath) => Path.GetRelativePath(Root, fullPath).Replace('\\', '/');

    /// <summary>The namespace whose folder holds the path, if any.</summary>
    public NamespaceEntry NamespaceOf(string fullPath)
    {
        return Namespaces().Where(n => fullPath.Equals(n.Folder, StringComparison.Ordinal) || fullPath.StartsWith(n.Folder + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            .OrderByDescending(n => n.Folder.Length).FirstOrDefault();
    }

    /// <summary>A file or folder id: "id:" and a hash of its place in the store.</summary>
    public string ItemId(string fullPath) => "id:" + Hash("item:" + Relative(fullPath));

    /// <summary>Finds a file or folder by its id, anywhere in the store.</summary>
    public string FindById(string id)
    {
        return Directory.EnumerateFileSystemEntries(Root, "*", SearchOption.AllDirectories).FirstOrDefault(p => ItemId(p) == id);
    }

    private static string NamespaceId(string relative)
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes("namespace:" + relative));
        return (BitConverter.ToUInt64(bytes, 0) % 10_000_000_000UL).ToString();
    }

    private static string Hash(string text)
    {
        return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text)), 0, 16).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
