/*
 * Export-side site descriptor that keeps the base path analysis, carries its own Name and renders
 * itself as JSON for logging.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public class SharePointTeamSiteExport : SharePointTeamSiteBase, ISharePointTeamSiteExport
{
    private string _TeamSiteName;

    public SharePointTeamSiteExport(string serverRelativeUrl, string teamSiteName, UserType? userType = null) :
        base(serverRelativeUrl, teamSiteName, userType)
    {
        // This Name hides the base Name, so the constructor copies the base's stored site name
        // into it; code typed as the base still reads the base property.
        this.Name = _teamSiteName;
    }


    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }

    public string Name
    {
        get => _TeamSiteName;
        set => _TeamSiteName = value;
    }
}
