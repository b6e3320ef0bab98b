namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    using MelveVia.Migrate.Migration.Core;

    /// <summary>
    /// The Office 365 group half of the team site listing.
    /// </summary>
    public partial class SharePointOnlineAdminService
    {
        /// <summary>
        /// Adds the site of every Office 365 group (the sites behind team conversations) of the
        /// domain as a unified-group team site, once per site address.
        /// </summary>
        private void ReadTeamConversationsGuid(List<UserConfiguration> teams)
        {
            foreach (var group in this.graphService.Groups.GetOffice365Groups(this.configurationResolver.Domain))
            {
                if (!Guid.TryParse(group.Id, out var groupId))
                {
                    continue;
                }

                var siteUrl = this.graphService.Groups.GetO365GroupSharePointUrl(groupId);
                if (string.IsNullOrEmpty(siteUrl) ||
                    teams.Any(configuration => configuration.ExportName.Equals(siteUrl, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                var team = new SharePointTeamSiteExport(WebUtility.UrlDecode(new Uri(siteUrl).PathAndQuery), group.DisplayName, UserType.SharePointUnifiedGroup) { SiteUrl = siteUrl };
                SharePointTeamSiteHelper.AddUserConfiguration(this.configurationResolver.Configuration, teams, team);
            }
        }
    }
}
