// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: users, groups, role definitions and role assignments, as the site collection keeps them. There is
// no directory behind the site: a user is known once a login or email address names it (an email address becomes a
// membership claims login), as SharePoint adds a user to a site on first use.
using Microsoft.SharePoint.Client.Utilities;

namespace Microsoft.SharePoint.Client
{
    public enum RoleType
    {
        None = 0,
        Guest = 1,
        Reader = 2,
        Contributor = 3,
        WebDesigner = 4,
        Administrator = 5,
        Editor = 6,
        Reviewer = 7,
        System = 255,
    }

    public class Principal : ClientObject
    {
        private readonly Func<PrincipalRecord> _locate;
        private PrincipalRecord _record;

        internal Principal(ClientRuntimeContext context, Func<PrincipalRecord> locate) : base(context)
        {
            _locate = locate;
        }

        public int Id => Record.Id;

        public string LoginName => Record.LoginName;

        public string Title => Record.Title;

        public PrincipalType PrincipalType => (PrincipalType)Record.PrincipalType;

        internal PrincipalRecord Record
        {
            get
            {
                ThrowIfNull();
                return _record;
            }
        }

        internal override void Fetch()
        {
            _record = _locate();
            ServerObjectIsNull = _record == null;
        }

        internal static Principal Of(ClientRuntimeContext context, WebLocation web, PrincipalRecord record)
        {
            var id = record.Id;
            Func<PrincipalRecord> locate = () => web.Site().Principals.FirstOrDefault(p => p.Id == id);
            Principal principal = record.PrincipalType == (int)PrincipalType.SharePointGroup
                ? new Group(context, web, locate)
                : new User(context, locate);
            principal.Preset(record);
            return principal;
        }

        internal void Preset(PrincipalRecord record)
        {
            _record = record;
            ServerObjectIsNull = false;
            MarkFetched();
        }
    }

    public class User : Principal
    {
        internal User(ClientRuntimeContext context, Func<PrincipalRecord> locate) : base(context, locate)
        {
        }

        public string Email => Record.Email ?? string.Empty;

        public bool IsSiteAdmin => Record.IsSiteAdmin;

        public string UserPrincipalName => Record.LoginName.StartsWith(SpSites.MembershipPrefix, StringComparison.OrdinalIgnoreCase)
            ? Record.LoginName.Substring(SpSites.MembershipPrefix.Length)
            : null;
    }

    public class Group : Principal
    {
        private readonly WebLocation _web;
        private UserCollection _users;

        internal Group(ClientRuntimeContext context, WebLocation web, Func<PrincipalRecord> locate) : base(context, locate)
        {
            _web = web;
        }

        /// <summary>
        /// Only Users is modelled on a group in this stub. The library's Group also has the owner,
        /// the description and the membership settings.
        /// </summary>
        public UserCollection Users => Child(ref _users, () => new UserCollection(Context, () => _web,
            site => Record.Members.Select(id => site.Principals.FirstOrDefault(p => p.Id == id)).Where(p => p != null)));
    }

    public class UserCollection : ClientObjectCollection<User>
    {
        private readonly Func<WebLocation> _web;
        private readonly Func<SiteRecord, IEnumerable<PrincipalRecord>> _select;

        internal UserCollection(ClientRuntimeContext context, Func<WebLocation> web, Func<SiteRecord, IEnumerable<PrincipalRecord>> select) : base(context)
        {
            _web = web;
            _select = select;
        }

        internal WebLocation Web => _web();

        internal override IEnumerable<User> FetchItems()
        {
            var web = _web();
            return _select(web.Site()).Where(p => p.PrincipalType != (int)PrincipalType.SharePointGroup)
                .Select(p => (User)Principal.Of(Context, web, p)).ToList();
        }
    }

    public class GroupCollection : ClientObjectCollection<Group>
    {
        private readonly Func<WebLocation> _web;

        internal GroupCollection(ClientRuntimeContext context, Func<WebLocation> web) : base(context)
        {
            _web = web;
        }

        public Group GetById(int id) => new Group(Context, _web(), () =>
            _web().Site().Principals.FirstOrDefault(p => p.Id == id && p.PrincipalType == (int)PrincipalType.SharePointGroup)
            ?? throw new ServerException("Group cannot be found.", "Microsoft.SharePoint.SPException", -2146232832));

        internal override IEnumerable<Group> FetchItems()
        {
            var web = _web();
            return web.Site().Principals.Where(p => p.PrincipalType == (int)PrincipalType.SharePointGroup)
                .Select(p => (Group)Principal.Of(Context, web, p)).ToList();
        }
    }

    public class RoleDefinition : ClientObject
    {
        private readonly RoleDefinitionRecord _record;

        internal RoleDefinition(ClientRuntimeContext context, RoleDefinitionRecord record) : base(context)
        {
            _record = record;
        }

        /// <summary>
        /// This stub gives a role definition only its Id and RoleTypeKind. The library's
        /// RoleDefinition also has Name, Description, Order and BasePermissions.
        /// </summary>
        public int Id => _record.Id;

        public RoleType RoleTypeKind => (RoleType)_record.RoleTypeKind;
    }

    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        private readonly List<RoleDefinition> _definitions;

        internal RoleDefinitionBindingCollection(ClientRuntimeContext context, List<RoleDefinition> definitions) : base(context)
        {
            _definitions = definitions;
        }

        internal override IEnumerable<RoleDefinition> FetchItems() => _definitions;
    }

    public class RoleAssignment : ClientObject
    {
        internal RoleAssignment(ClientRuntimeContext context, Principal member, RoleDefinitionBindingCollection bindings) : base(context)
        {
            Member = member;
            RoleDefinitionBindings = bindings;
        }

        public Principal Member { get; }

        public RoleDefinitionBindingCollection RoleDefinitionBindings { get; }
    }

    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        private readonly Func<(WebLocation Web, List<RoleAssignmentRecord> Assignments)> _read;

        internal RoleAssignmentCollection(ClientRuntimeContext context, Func<(WebLocation Web, List<RoleAssignmentRecord> Assignments)> read) : base(context)
        {
            _read = read;
        }

        internal override IEnumerable<RoleAssignment> FetchItems()
        {
            var (web, assignments) = _read();
            var site = web.Site();
            var result = new List<RoleAssignment>();
            foreach (var assignment in assignments)
            {
                var member = site.Principals.FirstOrDefault(p => p.Id == assignment.PrincipalId);
                if (member == null)
                {
                    continue;
                }

                var definitions = assignment.RoleDefinitionIds
                    .Select(id => site.RoleDefinitions.FirstOrDefault(d => d.Id == id))
                    .Where(d => d != null)
                    .Select(d => new RoleDefinition(Context, d))
                    .ToList();
                result.Add(new RoleAssignment(Context, Principal.Of(Context, web, member), new RoleDefinitionBindingCollection(Context, definitions)));
            }

            return result;
        }
    }
}

namespace Microsoft.SharePoint.Client.Utilities
{
    [Flags]
    public enum PrincipalType
    {
        None = 0,
        User = 1,
        DistributionList = 2,
        SecurityGroup = 4,
        SharePointGroup = 8,
        All = 15,
    }

    [Flags]
    public enum PrincipalSource
    {
        /// <summary>
        /// This stub defines only All. The library's PrincipalSource also names the four single
        /// sources (user info list, Windows, membership provider and role provider), and their
        /// flags together make up 15.
        /// </summary>
        All = 15,
    }

    public class PrincipalInfo
    {
        /// <summary>
        /// PrincipalInfo carries only LoginName in this stub. The library's class also gives
        /// DisplayName, Email, PrincipalId, JobTitle and Department.
        /// </summary>
        public string LoginName { get; internal set; }
    }

    public static class Utility
    {
        /// <summary>
        /// Finds the principal an input (login, email address or name; only an email address when the input is email
        /// only) names among the site's users and groups; a user not there yet is added for a login or an email address.
        /// </summary>
        public static ClientResult<PrincipalInfo> ResolvePrincipal(ClientRuntimeContext context, Web web, string input, PrincipalType scopes, PrincipalSource sources, UserCollection usersContainer, bool inputIsEmailOnly)
        {
            var result = new ClientResult<PrincipalInfo>();
            context.Enqueue(() =>
            {
                // The sources argument is never read in this stub, so the search always covers
                // only the site's own principals. In the library, sources chooses which of these
                // places are searched.
                var location = usersContainer?.Web ?? web.Location;
                var site = location.Site();
                var found = SpSites.FindPrincipal(site, input);
                var canAdd = !string.IsNullOrWhiteSpace(input) && (input.Contains('@') || (!inputIsEmailOnly && (input.Contains('|') || input.Contains('\\'))));
                if (inputIsEmailOnly && found != null && !string.Equals(found.Email, input.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    found = null;
                }

                if (found == null && canAdd && scopes.HasFlag(PrincipalType.User))
                {
                    found = location.MutateSite(s => SpSites.EnsureUser(s, input));
                }

                if (found != null && ((PrincipalType)found.PrincipalType & scopes) != 0)
                {
                    result.Value = new PrincipalInfo { LoginName = found.LoginName };
                }
            });
            return result;
        }
    }
}
