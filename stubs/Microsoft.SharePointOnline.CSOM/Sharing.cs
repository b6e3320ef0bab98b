// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: sharing of items. Sharing gives people their own role on the item (breaking its inheritance as
// SharePoint does), unsharing makes it inherit again, and an item's sharing settings tell who it is shared with and
// which sharing links it has, from what the store keeps for it.
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The kind of a sharing link (numbered as the product's own enum of the same name).</summary>
    public enum SharingLinkKind
    {
        Uninitialized = 0,
        Direct = 1,
        OrganizationView = 2,
        OrganizationEdit = 3,
        AnonymousView = 4,
        AnonymousEdit = 5,
        Flexible = 6,
    }

    public enum SharingOperationStatusCode
    {
        CompletedSuccessfully = 0,
        /// <summary>
        /// This stub has only these two codes. The library's enum has more, such as AccessDenied
        /// and AccessRequestsQueued.
        /// </summary>
        NoResolvedUsers = -1,
    }

    public class SharingResult : ClientObject
    {
        internal SharingResult(ClientRuntimeContext context) : base(context)
        {
        }

        public SharingOperationStatusCode StatusCode { get; internal set; }

        public string ErrorMessage { get; internal set; }
    }

    public class SharingLinkInfo
    {
        internal SharingLinkInfo(SharingLinkRecord record)
        {
            ShareId = record.ShareId;
            LinkKind = (SharingLinkKind)record.LinkKind;
            Url = record.Url;
            IsEditLink = record.IsEditLink;
            AllowsAnonymousAccess = record.AllowsAnonymousAccess;
            RequiresPassword = record.RequiresPassword;
            RestrictedShareMembership = record.RestrictedShareMembership;
            HasExternalGuestInvitees = record.HasExternalGuestInvitees;
            IsFormsLink = record.IsFormsLink;
            IsUnhealthy = record.IsUnhealthy;
            TypeId = record.TypeId;
            Created = record.Created;
            LastModified = record.LastModified;
            Expiration = record.Expiration;
            // In this stub, IsActive is worked out from Expiration alone, whereas the library
            // reports the value the service sends. It is true when Expiration is missing or cannot
            // be parsed, or when it lies after the present moment in UTC. For example, an
            // expiration that passed a day ago gives false.
            IsActive = !DateTime.TryParse(record.Expiration, out var expires) || expires.ToUniversalTime() > DateTime.UtcNow;
        }

        public Guid ShareId { get; }

        public SharingLinkKind LinkKind { get; }

        public string Url { get; }

        public bool IsEditLink { get; }

        public bool AllowsAnonymousAccess { get; }

        public bool RequiresPassword { get; }

        public bool RestrictedShareMembership { get; }

        public bool HasExternalGuestInvitees { get; }

        public bool IsFormsLink { get; }

        public bool IsUnhealthy { get; }

        public string TypeId { get; }

        public string Created { get; }

        public string LastModified { get; }

        public string Expiration { get; }

        public bool IsActive { get; }
    }

    public class ObjectSharingInformationUser : ClientObject
    {
        internal ObjectSharingInformationUser(ClientRuntimeContext context, PrincipalRecord user) : base(context)
        {
            Email = user.Email;
            // In this stub, a user counts as external only when "#ext#" appears in the login,
            // ignoring case. The library reports the flag the service sends.
            IsExternalUser = user.LoginName.Contains("#ext#", StringComparison.OrdinalIgnoreCase);
        }

        public string Email { get; }

        public bool IsExternalUser { get; }
    }

    public class ObjectSharingInformationUserCollection : ClientObjectCollection<ObjectSharingInformationUser>
    {
        private readonly List<ObjectSharingInformationUser> _users;

        internal ObjectSharingInformationUserCollection(ClientRuntimeContext context, List<ObjectSharingInformationUser> users) : base(context)
        {
            _users = users;
        }

        internal override IEnumerable<ObjectSharingInformationUser> FetchItems() => _users;
    }

    public class ObjectSharingInformation : ClientObject
    {
        internal ObjectSharingInformation(ClientRuntimeContext context, ItemSnapshot item) : base(context)
        {
            var site = item.Site.Value;
            var users = new List<PrincipalRecord>();
            if (item.Item.HasUniqueRoleAssignments)
            {
                foreach (var principal in item.Item.RoleAssignments.Select(a => site.Principals.FirstOrDefault(p => p.Id == a.PrincipalId)).Where(p => p != null))
                {
                    if (principal.PrincipalType == (int)Utilities.PrincipalType.User)
                    {
                        users.Add(principal);
                    }
                    else if (principal.Title.Contains("SharingLinks", StringComparison.Ordinal))
                    {
                        users.AddRange(principal.Members.Select(id => site.Principals.FirstOrDefault(p => p.Id == id)).Where(p => p != null));
                    }
                }
            }

            var sharedWith = users.Distinct().Select(u => new ObjectSharingInformationUser(context, u)).ToList();
            SharedWithUsersCollection = new ObjectSharingInformationUserCollection(context, sharedWith);
            SharingLinks = item.Item.SharingLinks.Select(l => new SharingLinkInfo(l)).ToArray();
            IsSharedWithGuest = sharedWith.Any(u => u.IsExternalUser);
            AnonymousEditLink = item.Item.SharingLinks.FirstOrDefault(l => l.LinkKind == (int)SharingLinkKind.AnonymousEdit)?.Url;
            AnonymousViewLink = item.Item.SharingLinks.FirstOrDefault(l => l.LinkKind == (int)SharingLinkKind.AnonymousView)?.Url;
        }

        public ObjectSharingInformationUserCollection SharedWithUsersCollection { get; }

        public SharingLinkInfo[] SharingLinks { get; }

        public bool IsSharedWithGuest { get; }

        public string AnonymousEditLink { get; }

        public string AnonymousViewLink { get; }
    }

    public class ObjectSharingSettings : ClientObject
    {
        private readonly Func<ItemSnapshot> _locate;
        private ObjectSharingInformation _information;
        private List<string> _permissions;

        internal ObjectSharingSettings(ClientRuntimeContext context, Func<ItemSnapshot> locate) : base(context)
        {
            _locate = locate;
        }

        public ObjectSharingInformation ObjectSharingInformation
        {
            get
            {
                Touch();
                return _information;
            }
        }

        /// <summary>The names of the roles the object can be shared with.</summary>
        public List<string> SharingPermissions
        {
            get
            {
                Touch();
                return _permissions;
            }
        }

        internal override void Fetch()
        {
            var item = _locate();
            _information = new ObjectSharingInformation(Context, item);
            _permissions = item.Site.Value.RoleDefinitions.Select(d => d.Name).ToList();
        }
    }

    internal static class SpSharing
    {
        /// <summary>The item at a URL (server-relative, or absolute on any server), for sharing.</summary>
        internal static ItemSnapshot Item(ClientRuntimeContext context, string url)
        {
            var server = context.Server;
            var relative = url;
            if (!url.StartsWith("/", StringComparison.Ordinal))
            {
                server = SpServer.Parse(url, out relative);
            }

            try
            {
                return SpPaths.Resolve(server, relative).Item ?? throw SpStore.ItemNotFound();
            }
            catch (ServerException exception) when (exception.ServerErrorTypeName != "System.ArgumentException")
            {
                throw new ServerException(exception.Message, "System.ArgumentException", exception.ServerErrorCode);
            }
        }

        /// <summary>The logins a people picker input names: a JSON array of entities (their Key) or a list of logins.</summary>
        internal static List<string> Logins(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return new List<string>();
            }

            if (input.TrimStart().StartsWith("[", StringComparison.Ordinal))
            {
                return JArray.Parse(input)
                    .Select(e => e.Type == JTokenType.Object ? (string)e["Key"] ?? (string)e["Description"] : (string)e)
                    .Where(k => !string.IsNullOrWhiteSpace(k))
                    .ToList();
            }

            return input.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }

        internal static void Share(ClientRuntimeContext context, SharingResult result, string url, string peoplePickerInput, string roleValue, int groupId)
        {
            var snapshot = Item(context, url);
            var web = snapshot.Location.Web;
            var logins = Logins(peoplePickerInput).Where(l => l.Contains('@') || l.Contains('|') || l.Contains('\\')).ToList();
            if (logins.Count == 0)
            {
                result.StatusCode = SharingOperationStatusCode.NoResolvedUsers;
                result.ErrorMessage = "No user could be resolved from the input.";
                return;
            }

            var roleText = roleValue?.StartsWith("role:", StringComparison.OrdinalIgnoreCase) == true ? roleValue.Substring(5) : roleValue;
            var userIds = web.MutateSite(site =>
            {
                var ids = logins.Select(l => SpSites.EnsureUser(site, l).Id).ToList();
                if (groupId > 0)
                {
                    var group = site.Principals.FirstOrDefault(p => p.Id == groupId && p.PrincipalType == (int)Utilities.PrincipalType.SharePointGroup)
                                ?? throw new ServerException("Group cannot be found.", "Microsoft.SharePoint.SPException", -2146232832);
                    group.Members.AddRange(ids.Where(id => !group.Members.Contains(id)));
                }
                else if (!int.TryParse(roleText, out var roleId) || site.RoleDefinitions.All(d => d.Id != roleId))
                {
                    throw new ServerException("The role " + roleValue + " does not exist.", "System.ArgumentException", -2147024809);
                }

                return ids;
            });

            if (groupId <= 0)
            {
                var roleId = int.Parse(roleText);
                snapshot.Location.Mutate(list =>
                {
                    var item = list.Items.First(i => i.Id == snapshot.Item.Id);
                    if (!item.HasUniqueRoleAssignments)
                    {
                        item.RoleAssignments = SpSites.EffectiveAssignments(snapshot.Location, list, item);
                        item.HasUniqueRoleAssignments = true;
                    }

                    foreach (var userId in userIds)
                    {
                        var assignment = item.RoleAssignments.FirstOrDefault(a => a.PrincipalId == userId);
                        if (assignment == null)
                        {
                            item.RoleAssignments.Add(assignment = new RoleAssignmentRecord { PrincipalId = userId });
                        }

                        if (!assignment.RoleDefinitionIds.Contains(roleId))
                        {
                            assignment.RoleDefinitionIds.Add(roleId);
                        }
                    }

                    return 0;
                });
            }

            result.StatusCode = SharingOperationStatusCode.CompletedSuccessfully;
        }

        internal static void Unshare(ClientRuntimeContext context, SharingResult result, string url)
        {
            var snapshot = Item(context, url);
            snapshot.Location.Mutate(list =>
            {
                var item = list.Items.First(i => i.Id == snapshot.Item.Id);
                item.HasUniqueRoleAssignments = false;
                item.RoleAssignments.Clear();
                item.SharingLinks.Clear();
                return 0;
            });
            result.StatusCode = SharingOperationStatusCode.CompletedSuccessfully;
        }
    }
}
