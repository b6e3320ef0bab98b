using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MelveVia.Migrate.Migration.SharePoint
{
    /// <summary>
    /// The team-site half of the on-premises admin service: which admin containers (team site
    /// collections) the listed users have permissions on, and those sites as items to migrate.
    /// </summary>
    public partial class SharePointOnPremiseAdminService
    {
        /// <summary>
        /// Returns the team sites where the given users have permissions (all admin containers found
        /// when none matched a user), the MySite host left out, each as a team site item.
        /// </summary>
        public List<UserConfiguration> GetTeamSites(List<UserConfiguration> users, CancellationToken? cancellationToken = default)
        {
            ThrowIf.Argument.IsNull(users, nameof(users));

            if (teamSites.Count == 0)
            {
                GetAdminsContainers();
            }

            GetPermissions(users);

            var sites = teamSitesWhereUserHasPermissions.Count > 0 ? teamSitesWhereUserHasPermissions : teamSites;
            var teams = new List<UserConfiguration>();
            foreach (var site in sites.Where(s => !IsMySiteSite(s)))
            {
                cancellationToken?.ThrowIfCancellationRequested();
                if (users.Any(u => site.Value.Equals(u.ExportName, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                _logger.Debug("Team site {0} - {1}", site.Key, site.Value);
                teams.Add(new UserConfiguration(_configuration)
                {
                    ExportName = site.Value,
                    ImportName = site.Value,
                    GivenName = site.Value,
                    ObjectType = UserType.TeamSite,
                    ExportObjectType = UserType.TeamSite,
                    ProcessMail = false,
                    ProcessCalendar = false,
                    ProcessContacts = false,
                    ProcessUser = false,
                    ProcessDocuments = true,
                    ProcessNotes = false,
                    ProcessSites = true,
                    ProcessTasks = false
                });
            }

            return teams;
        }

        /// <summary>
        /// Marks each admin container whose members (read by GetGroupsFromSite) name one of the
        /// users by account or import name.
        /// </summary>
        private void GetPermissions(List<UserConfiguration> users)
        {
            foreach (var site in sitePermissions)
            {
                if (!teamSites.TryGetValue(site.Key, out var siteUrl))
                {
                    continue;
                }

                var member = users.FirstOrDefault(u => site.Value.Any(m =>
                    (!string.IsNullOrEmpty(u.ExportName) && m.IndexOf(u.ExportName, StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (!string.IsNullOrEmpty(u.ImportName) && m.IndexOf(u.ImportName, StringComparison.OrdinalIgnoreCase) >= 0)));
                if (member != null)
                {
                    _logger.Debug("User {0} has permissions on {1}", member.ExportName, siteUrl);
                    teamSitesWhereUserHasPermissions[site.Key] = siteUrl;
                }
            }
        }
    }
}
