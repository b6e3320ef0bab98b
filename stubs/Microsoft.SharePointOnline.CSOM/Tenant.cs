// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: the tenant administration calls. The tenant's sites are the site collections in the store: for an
// http(s) admin URL, those on every host of the tenant's name (contoso, contoso-my, contoso-admin); for a folder,
// those under that folder.
using Microsoft.SharePoint.Client;

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public class SiteCreationProperties
    {
        public string Url { get; set; }

        public string Title { get; set; }

        public string Owner { get; set; }

        public string Template { get; set; }
    }

    public class SiteProperties : ClientObject
    {
        internal SiteProperties(ClientRuntimeContext context, WebLocation site) : base(context)
        {
            var record = site.Site();
            Url = site.AbsoluteUrl;
            Title = site.Web().Title;
            Template = record.Template;
        }

        public string Url { get; }

        public string Title { get; }

        public string Template { get; }
    }

    public class SPOSitePropertiesEnumerable : ClientObjectCollection<SiteProperties>
    {
        private readonly int _startIndex;

        internal SPOSitePropertiesEnumerable(ClientRuntimeContext context, int startIndex) : base(context)
        {
            _startIndex = startIndex;
        }

        internal override IEnumerable<SiteProperties> FetchItems() => SpSites.TenantScopes(Context)
            .SelectMany(scope => SpSites.SiteCollectionsUnder(scope.Server, scope.Url))
            .Skip(_startIndex)
            .Select(site => new SiteProperties(Context, site))
            .ToList();

        // Every site from the start index is in this one page, so none follows.
        public int NextStartIndex => -1;

        public string NextStartIndexFromSharePoint => null;
    }

    public class SpoOperation : ClientObject
    {
        private readonly Func<bool> _isComplete;
        private bool _complete;

        internal SpoOperation(ClientRuntimeContext context, Func<bool> isComplete) : base(context)
        {
            _isComplete = isComplete;
        }

        public bool IsComplete
        {
            get
            {
                Touch();
                return _complete;
            }
        }

        internal override void Fetch() => _complete = _isComplete();
    }

    public class Tenant : ClientObject
    {
        public Tenant(ClientRuntimeContext context) : base(context)
        {
        }

        /// <summary>Makes a user an administrator of a site collection, or no longer one.</summary>
        public void SetSiteAdmin(string siteUrl, string loginName, bool isSiteAdmin)
        {
            Context.Enqueue(() =>
            {
                var server = SpServer.Parse(siteUrl, out var relative);
                var site = SpSites.FindWebAt(server, relative);
                if (site == null || !site.IsRootWeb)
                {
                    throw new ServerException("Cannot get site " + siteUrl + ".", "Microsoft.Online.SharePoint.Common.SpoNoSiteException", -1);
                }

                site.MutateSite(record =>
                {
                    SpSites.EnsureUser(record, loginName).IsSiteAdmin = isSiteAdmin;
                    return 0;
                });
            });
        }

        /// <summary>Creates a site collection, with its owner as administrator; the operation completes at once.</summary>
        public SpoOperation CreateSite(SiteCreationProperties siteCreationProperties)
        {
            var server = SpServer.Parse(siteCreationProperties.Url, out var relative);
            Context.Enqueue(() => SpSites.CreateSiteCollection(server, relative, siteCreationProperties.Title,
                string.IsNullOrEmpty(siteCreationProperties.Template) ? "STS#0" : siteCreationProperties.Template,
                siteCreationProperties.Owner, true));
            return new SpoOperation(Context, () => SpSites.FindWebAt(server, relative) is { IsRootWeb: true });
        }

        public SPOSitePropertiesEnumerable GetSiteProperties(int startIndex, bool includeDetail) =>
            new SPOSitePropertiesEnumerable(Context, startIndex);

        /// <summary>Like GetSiteProperties; the start index is a number given as text (anything else starts at the first site).</summary>
        public SPOSitePropertiesEnumerable GetSitePropertiesFromSharePoint(string startIndex, bool includeDetail) =>
            new SPOSitePropertiesEnumerable(Context, int.TryParse(startIndex, out var start) ? start : 0);
    }
}
