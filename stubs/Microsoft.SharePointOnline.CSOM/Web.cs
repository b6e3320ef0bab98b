// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: webs and site collections, their users, groups and lists, and the sharing calls of a web.
namespace Microsoft.SharePoint.Client
{
    public class WebCreationInformation
    {
        public string Url { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public bool UseSamePermissionsAsParentSite { get; set; }

        public string WebTemplate { get; set; }
    }

    public class Web : ClientObject
    {
        private readonly Func<WebLocation> _locate;
        private WebLocation _location;
        private WebRecord _record;
        private ListCollection _lists;
        private WebCollection _webs;
        private List _siteUserInfoList;
        private GroupCollection _siteGroups;
        private UserCollection _siteUsers;
        private User _currentUser;
        private FieldCollection _availableFields;
        private FolderCollection _folders;

        internal Web(ClientRuntimeContext context, Func<WebLocation> locate) : base(context)
        {
            _locate = locate;
        }

        public Guid Id => Record.Id;

        public string Title => Record.Title;

        public string Url => Location.AbsoluteUrl;

        public string ServerRelativeUrl => Location.Url;

        public ListCollection Lists => Child(ref _lists, () => new ListCollection(Context, this));

        public FolderCollection Folders => Child(ref _folders, () => new FolderCollection(Context));

        public WebCollection Webs => Child(ref _webs, () => new WebCollection(Context, this));

        public List SiteUserInfoList => Child(ref _siteUserInfoList, () => new List(Context, () =>
        {
            var root = Location.SiteWeb();
            return new ListLocation(root, new ListRef { Id = SpStore.StableId(root.Site().Id + "/users"), Url = "_catalogs/users", Title = "User Information List" });
        }, SpLists.UserInformation) { IsUserInformationList = true });

        public GroupCollection SiteGroups => Child(ref _siteGroups, () => new GroupCollection(Context, () => Location));

        public UserCollection SiteUsers => Child(ref _siteUsers, () => new UserCollection(Context, () => Location, site => site.Principals));

        public User CurrentUser => Child(ref _currentUser, () => new User(Context, () =>
        {
            var id = SpSites.CurrentUserId(Context, Location);
            return Location.Site().Principals.First(p => p.Id == id);
        }));

        /// <summary>The fields the web's lists can use: the built-in ones of a document library.</summary>
        public FieldCollection AvailableFields => Child(ref _availableFields, () => new FieldCollection(Context,
            () => Location == null ? null : SpSites.BuiltInFields(true),
            null));

        internal WebLocation Location
        {
            get
            {
                Touch();
                return _location;
            }
        }

        private WebRecord Record
        {
            get
            {
                Touch();
                return _record;
            }
        }

        /// <summary>The site's user for a login or email address, added to the site's users when not there yet.</summary>
        public User EnsureUser(string logonName)
        {
            PrincipalRecord ensured = null;
            Context.Enqueue(() =>
            {
                // Here any name that is not blank is added to the site as a new user, whereas
                // SharePoint Online looks the name up in the directory and throws when it finds no
                // such user.
                if (string.IsNullOrWhiteSpace(logonName))
                {
                    throw new ServerException("The specified user could not be found.", "Microsoft.SharePoint.SPException", -2146232832);
                }

                ensured = Location.MutateSite(site => SpSites.EnsureUser(site, logonName));
            });
            return new User(Context, () => ensured == null ? null : Location.Site().Principals.FirstOrDefault(p => p.Id == ensured.Id));
        }

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl) =>
            new Folder(Context, () => FolderSnapshot.ByUrl(Context, serverRelativeUrl));

        public Folder GetFolderByServerRelativePath(ResourcePath serverRelativePath) => GetFolderByServerRelativeUrl(serverRelativePath.DecodedUrl);

        public File GetFileByServerRelativePath(ResourcePath serverRelativePath) => new File(Context, () =>
        {
            var item = SpPaths.Resolve(Context.Server, serverRelativePath.DecodedUrl).Item;
            return item is { Item.IsFolder: false } ? item : throw SpStore.NotFound("File Not Found. The file " + serverRelativePath.DecodedUrl);
        });

        public static ObjectSharingSettings GetObjectSharingSettings(ClientRuntimeContext context, string objectUrl, int groupId, bool useSimplifiedPolicies) =>
            new ObjectSharingSettings(context, () => SpSharing.Item(context, objectUrl));

        /// <summary>Gives the people of a people picker input the role (or the membership of the group) on the object.</summary>
        public static SharingResult ShareObject(ClientRuntimeContext context, string url, string peoplePickerInput, string roleValue, int groupId, bool propageAcl, bool sendEmail, bool includeAnonymousLinkInEmail, string emailSubject, string emailBody, bool useSimplifiedRoles)
        {
            var result = new SharingResult(context);
            // The ACL propagation flag and the e-mail arguments (sendEmail, the anonymous link
            // flag, the subject and the body) are ignored, so this stub never sends an invitation,
            // whereas SharePoint mails the invitees when sendEmail is true.
            context.Enqueue(() => SpSharing.Share(context, result, url, peoplePickerInput, roleValue, groupId));
            return result;
        }

        public static SharingResult UnshareObject(ClientRuntimeContext context, string url)
        {
            var result = new SharingResult(context);
            context.Enqueue(() => SpSharing.Unshare(context, result, url));
            return result;
        }

        internal override void Fetch()
        {
            _location = _locate();
            _record = _location.Web();
        }
    }

    public class WebCollection : ClientObjectCollection<Web>
    {
        private readonly Web _parent;

        internal WebCollection(ClientRuntimeContext context, Web parent) : base(context)
        {
            _parent = parent;
        }

        public Web Add(WebCreationInformation parameters)
        {
            WebLocation created = null;
            var web = new Web(Context, () => created ?? throw SpStore.NotFound("The web site " + parameters.Url));
            Context.Enqueue(() => created = SpSites.CreateWeb(_parent.Location, parameters.Url, parameters.Title, parameters.Description, parameters.WebTemplate, parameters.UseSamePermissionsAsParentSite));
            return web;
        }

        internal override IEnumerable<Web> FetchItems()
        {
            var parent = _parent.Location;
            var result = new List<Web>();
            foreach (var dir in Directory.EnumerateDirectories(parent.Dir).OrderBy(d => d, StringComparer.Ordinal))
            {
                if (System.IO.File.Exists(Path.Combine(dir, SpStore.WebFile)) && !System.IO.File.Exists(Path.Combine(dir, SpStore.SiteFile)))
                {
                    var location = new WebLocation(parent.Server, parent.Combine(Path.GetFileName(dir)), parent.SiteUrl);
                    result.Add(new Web(Context, () => location));
                }
            }

            return result;
        }
    }

    public partial class Site : ClientObject
    {
        private readonly Func<WebLocation> _locate;
        private WebLocation _location;
        private SiteRecord _record;
        private Web _rootWeb;

        internal Site(ClientRuntimeContext context, Func<WebLocation> locate) : base(context)
        {
            _locate = locate;
        }

        public Guid Id => Record.Id;

        public uint MaxItemsPerThrottledOperation => Record.MaxItemsPerThrottledOperation;

        public Web RootWeb => Child(ref _rootWeb, () => new Web(Context, () => Location));

        internal WebLocation Location
        {
            get
            {
                Touch();
                return _location;
            }
        }

        private SiteRecord Record
        {
            get
            {
                Touch();
                return _record;
            }
        }

        internal override void Fetch()
        {
            _location = _locate();
            _record = _location.Site();
        }
    }

    internal static partial class SpSites
    {
        /// <summary>The id of the user the context acts as, who is added to the site on first use.</summary>
        internal static int CurrentUserId(ClientRuntimeContext context, WebLocation web)
        {
            var login = context.CurrentLogin;
            return FindPrincipal(web.Site(), login)?.Id ?? web.MutateSite(site => EnsureUser(site, login).Id);
        }
    }
}
