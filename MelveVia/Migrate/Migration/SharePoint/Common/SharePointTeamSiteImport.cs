/*
 * Import-side site descriptor that turns the analysed source path into a target site URL.
 * ValidateTeamSite cleans each path segment of unsupported characters and builds SiteUrl,
 * ParentSiteUrl and BaseUrl from the given base URL. It records whether the result fits the
 * applicable length limit and by how much it overruns. Tenant-team sites whose cleaned path has no
 * parent path are rejected with an exception after those properties are set.
 */
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Core;
using Newtonsoft.Json;
using Constants = global::MelveVia.Migrate.Common.Constants;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public class SharePointTeamSiteImport : SharePointTeamSiteBase, ISharePointTeamSiteImport
{
    private bool _isValidTeamSiteLength;
    private string? _parentSiteUrl;
    private string? _subSiteUrl;
    /// <summary>
    /// Characters over the applicable limit; negative when the URL is under it.
    /// </summary>
    private int _validTeamSiteLength;
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(SharePointTeamSiteImport));
    private string? _baseUrl;

    public SharePointTeamSiteImport(string serverRelativeUrl, string teamSiteName, UserType? userType = null) :
        base(serverRelativeUrl, teamSiteName, userType)
    {
        
        // The null check runs only for other explicitly given user types; the base always stores a
        // non-null trimmed path for them.
        if (userType is null || userType == UserType.SharePointUnifiedGroup || userType == UserType.MicrosoftTeam)
        {
            return;
        }

        if (ServerRelativeUrl == null)
        {
            throw new ArgumentNullException(nameof(ServerRelativeUrl));
        }
    }

    public bool IsValidTeamSiteLength
    {
        get => _isValidTeamSiteLength;
        private set => _isValidTeamSiteLength = value;
    }

    public string ParentSiteUrl
    {
        get => _parentSiteUrl;
        private set => _parentSiteUrl = value;
    }

    public string SubSiteUrl
    {
        get => _subSiteUrl;
        private set => _subSiteUrl = value;
    }

    public int ValidTeamSiteLength
    {
        get => _validTeamSiteLength;
        private set => _validTeamSiteLength = value;
    }

    public string? BaseUrl
    {
        get => _baseUrl;
        private set => _baseUrl = value;
    }

    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }
    /// <summary>
    /// Remove special characters which is not support in URL path
    /// </summary>
    public void ValidateTeamSite(string baseUrl)
    {
        string[] temp = ServerRelativeUrl.Split(Constants.WEB_URL_PATH_SEPARATOR);
        var pathInfo = new List<string?>();
        // Only TenantSitesTeams paths with two or more segments add anything here: the first
        // segment unchanged and the second cleaned with the default character set. Tenant paths
        // add nothing at this step.
        if (temp != null && temp.Length > 1)
        {
            if (Type == TeamTypes.TenantSitesTeams)
            {
                pathInfo.Add(temp[0]);
                pathInfo.Add(CreateValidSpecialCharTeamsiteForWebUrl(temp[1]));
            }
            
        }

        if (SubSite)
        {
            // For tenant teams the two leading segments are dropped, e.g. "sites/hr/projects/q1"
            // becomes "projects/q1"; Tenant sub-sites keep every segment.
            SubSiteUrl = Type == TeamTypes.TenantSitesTeams
                ? string.Join(Constants.WEB_URL_PATH_SEPARATOR_STRING, ServerRelativeUrl.Split(Constants.WEB_URL_PATH_SEPARATOR).Skip(2))
                : string.Join(Constants.WEB_URL_PATH_SEPARATOR_STRING, ServerRelativeUrl.Split(Constants.WEB_URL_PATH_SEPARATOR));

            string[] args = SubSiteUrl.Split(Constants.WEB_URL_PATH_SEPARATOR);
            for (var i = 0; i < args.Length; i++)
            {
                // Sub-site segments are cleaned with Constants.SUB_TEAM_SITE_REPLACE_UNDERSCORE as
                // the character set instead of the default.
                args[i] = CreateValidSpecialCharTeamsiteForWebUrl(args[i], Constants.SUB_TEAM_SITE_REPLACE_UNDERSCORE);
            }

            SubSiteUrl = string.Join(Constants.WEB_URL_PATH_SEPARATOR_STRING, args);
            pathInfo.Add(SubSiteUrl);
            // A 260-character sub-site path is invalid and gives ValidTeamSiteLength 5; exactly
            // 255 is valid with 0.
            IsValidTeamSiteLength = SubSiteUrl.Length <= SUB_TEAM_SITE_URL_LENGTH;
            ValidTeamSiteLength = SubSiteUrl.Length - SUB_TEAM_SITE_URL_LENGTH;
        }

        string validURLPath = string.Join(Constants.WEB_URL_PATH_SEPARATOR_STRING, pathInfo);

        // For a Tenant site that is not a sub-site, pathInfo is empty, so SiteUrl is the base URL
        // followed by a separator.
        SiteUrl = baseUrl + Constants.WEB_URL_PATH_SEPARATOR_STRING + validURLPath;

        if (!SubSite)
        {
            // For a root site the full URL is checked, e.g. 140 characters is invalid and gives 4.
            IsValidTeamSiteLength = SiteUrl.Length < TEAM_SITE_URL_MAX_LENGTH;
            ValidTeamSiteLength = GetValidTeamSiteLength(SiteUrl);
        }

        string parentPath = SharePointPathHelper.GetParentPath(validURLPath);
        ParentSiteUrl = baseUrl + Constants.WEB_URL_PATH_SEPARATOR_STRING + parentPath;

        BaseUrl = SharePointPathHelper.GetBaseUrl(SiteUrl);
        // The check runs after SiteUrl, ParentSiteUrl and BaseUrl are assigned, so those values
        // are already in the logged JSON when it throws.
        if (Type == TeamTypes.TenantSitesTeams && string.IsNullOrEmpty(parentPath))
        {
            _logger.Debug($"Invalid Teamsite Information: {this}");
            throw new SharePointImporterException($"Invalid Teamsite Information");
        }
    }


    /// <summary>
    /// Replaces the second dot of each adjacent pair with a space, keeping the length unchanged.
    /// </summary>
    private static string ReplaceDoubleDotWithSpace(string name)
    {
        char previousChar = ' ';
        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];

            if (c == '.')
            {
                if (i > 0 || i < name.Length)
                {
                    if (previousChar == '.' && c == '.')
                    {
                        int j = i;
                        name = name.Substring(0, i) + " " + name.Substring(j + 1);
                        // Setting c to a space means the next dot is compared against a space, so
                        // "a...b" becomes "a. .b" and not "a.  b".
                        c = ' ';
                    }
                }
            }

            previousChar = c;
        }

        return name;
    }

    /// <summary>
    /// Generate corresponding valid name for migration target
    /// </summary>
    /// <param name="fullTeamsiteUrl">the full URL of team site.</param>
    /// <returns>teamsite name that supported at migration target.</returns>
    private static string CreateValidSpecialCharTeamsiteForWebUrl(string fullTeamsiteUrl,
        string subTeamSiteSpecialChars = SUB_SITE_SPECIAL_CHARS)
    {
        string TeamSiteName = fullTeamsiteUrl;
        // A null segment throws ArgumentNullException.
        _ = TeamSiteName ?? throw new ArgumentNullException(nameof(TeamSiteName));

        char[] specialCharsTrimLeft = new[] {'_', ' ', Constants.DOT_CHAR};
        char[] specialCharsTrimRight = new[] {' ', Constants.DOT_CHAR};

        // Every character of the chosen set becomes a space, e.g. "My#Site:" with the default set
        // becomes "My Site ".
        Array.ForEach(subTeamSiteSpecialChars.ToCharArray(), c =>
            TeamSiteName = TeamSiteName.Replace(c.ToString(), " ")
        );

        // Trailing whitespace is trimmed before the equals-sign replacement, so spaces created
        // from trailing special characters are gone before the edge trims.
        TeamSiteName = TeamSiteName.TrimEnd().Replace(Constants.EQUAL_SIGN, Constants.DOUBLE_QUOTE);

        // Leading underscores, spaces and dots are trimmed, but only spaces and dots at the end.
        TeamSiteName = TeamSiteName.TrimStart(specialCharsTrimLeft);
        TeamSiteName = TeamSiteName.TrimEnd(specialCharsTrimRight);

        // Collapsing double dots comes last, after trimming.
        TeamSiteName = ReplaceDoubleDotWithSpace(TeamSiteName);

        return TeamSiteName;
    }


    /// <summary>
    /// Number of portal characters for team site url length
    /// compared to maximum valid length.
    /// </summary>
    /// <param name="fullTeamsiteUrl">URL of the team site collection.</param>
    /// <returns>Portal Character length</returns>
    private int GetValidTeamSiteLength(string fullTeamsiteUrl)
    {
        // Positive when the URL is too long, e.g. 140 characters gives 4.
        return fullTeamsiteUrl.Length - TEAM_SITE_URL_MAX_LENGTH;
    }
}
