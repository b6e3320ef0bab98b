/*
 * Classifies a SharePoint site path and records its shape for the export and import descriptors.
 * The constructor trims the server-relative URL, picks a team type from its prefix, counts its
 * segments and flags whether the site and its parent are sub-sites. Unified-group and Microsoft
 * Team user types skip all of this and are only typed as TenantSitesTeams. The import class checks
 * sub-site paths against the 255 limit and full site URLs against the 136 limit.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;
using Newtonsoft.Json;
using Constants = global::MelveVia.Migrate.Common.Constants;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public abstract class SharePointTeamSiteBase
{
    public const string SUB_SITE_SPECIAL_CHARS = "#%\\\"*:";
    public const string SITE_SPECIAL_CHARS = @"#%*:{}+&~<>?/\|""";
    /// <summary>
    /// Limit for a sub-site's relative path, inclusive: 255 characters is still valid.
    /// </summary>
    public const int SUB_TEAM_SITE_URL_LENGTH = 255;
    /// <summary>
    /// Limit for a full site URL, exclusive: a URL must be shorter than 136 characters.
    /// </summary>
    public const int TEAM_SITE_URL_MAX_LENGTH = 136;

    protected string _teamSiteName;
    private string? _parentSubSitePath;
    private bool _parentSubSite;
    private int _pathDepth;
    private string _serverRelativePath;
    private string? _siteUrl;
    private bool _subSite;
    private TeamTypes _type;
    private string _userImportName;

    private protected SharePointTeamSiteBase(string serverRelativeUrl, string? teamSiteName, UserType? userType)
    {
        // For these user types the constructor returns at once, so ServerRelativeUrl and Name stay
        // null, PathDepth stays 0, and both sub-site flags stay false.
        if (userType.HasValue)
        {
            if (userType.Value == UserType.SharePointUnifiedGroup || userType.Value == UserType.MicrosoftTeam)
            {
                Type = TeamTypes.TenantSitesTeams;
                return;
            }
        }

        if (serverRelativeUrl == null)
        {
            serverRelativeUrl = string.Empty;
        }

        // Trimming slashes makes "/sites/hr/" and "sites/hr" give the same path and depth.
        ServerRelativeUrl = serverRelativeUrl.Trim('/');
        Type = GetTeamSiteTypeByUrl(ServerRelativeUrl);
        PathDepth = ServerRelativeUrl.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries).Length;
        // Tenant-team paths carry two leading segments, so only depth 3 or more is a sub-site;
        // "sites/hr/projects" has depth 3 and is a sub-site, while its parent "sites/hr" has depth
        // 2, so ParentSubSite is false.
        if (Type == TeamTypes.TenantSitesTeams)
        {
            SubSite = PathDepth >= 3;
            ParentSubSite = ParentPathDepth >= 3;
        }
        else
        {
            // For a Tenant path any segment makes a sub-site: "finance" gives SubSite true, but
            // its parent depth is 0, so ParentSubSite is false.
            SubSite = PathDepth >= 1;
            ParentSubSite = ParentPathDepth >= 1;
        }

        _teamSiteName = teamSiteName;
    }

    public string Name => _teamSiteName;

    public bool ParentSubSite
    {
        get => _parentSubSite;
        private set => _parentSubSite = value;
    }

    public int PathDepth
    {
        get => _pathDepth;
        private set => _pathDepth = value;
    }

    public string ServerRelativeUrl
    {
        get => _serverRelativePath;
        set => _serverRelativePath = value;
    }

    public string? SiteUrl
    {
        get => _siteUrl;
        set => _siteUrl = value;
    }

    public bool SubSite
    {
        get => _subSite;
        private set => _subSite = value;
    }

    public TeamTypes Type
    {
        get => _type;
        private set => _type = value;
    }

    public string? UserImportName
    {
        get => _userImportName;
        set => _userImportName = value;
    }

    protected int ParentPathDepth
    {
        get
        {
            // Reading this property also stores the parent path in _parentSubSitePath as a side
            // effect.
            if (string.IsNullOrEmpty(ServerRelativeUrl))
            {
                return 0;
            }

            var index = ServerRelativeUrl.LastIndexOf('/');
            
            // A path with no slash gets "/" as its parent, which splits into zero segments, so
            // depth 0.
            _parentSubSitePath = index != -1 ? ServerRelativeUrl.Substring(0, index) : "/";
            return _parentSubSitePath?.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries).Length ?? 0;
        }
    }

    private TeamTypes GetTeamSiteTypeByUrl(string serverRelativeUrl)
    {
        // The prefix test ignores case; any other path, including an empty one, is Tenant.
        if (serverRelativeUrl.StartsWith(Constants.MICROSOFT_TEAM_SITE_URL_PREFIX,
                StringComparison.InvariantCultureIgnoreCase)
            || serverRelativeUrl.StartsWith(Constants.SHAREPOINT_UNIFIEDGROUP_SITE_URL_PREFIX,
                StringComparison.InvariantCultureIgnoreCase))
        {
            return TeamTypes.TenantSitesTeams;
        }

        return TeamTypes.Tenant;
    }

    public enum TeamTypes
    {
        TenantSitesTeams,
        Tenant
    }
}
