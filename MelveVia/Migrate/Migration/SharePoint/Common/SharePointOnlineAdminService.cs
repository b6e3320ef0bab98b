namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;

    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Migration.Core;
    using MelveVia.Migrate.Migration.Microsoft;
    using MelveVia.Migrate.Migration.Microsoft.Exceptions;
    using MelveVia.Migrate.Migration.Microsoft.Interfaces;
    using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;

    using global::Microsoft.Graph.Models;

    using NLog;

    /// <summary>
    /// Use Sharepoint admin to get team sites
    /// </summary>
    public partial class SharePointOnlineAdminService : ISharePointAdminService
    {
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger(LogNames.Log);

        /// <summary>
        /// The configuration resolver.
        /// </summary>
        private readonly IConfigurationResolver configurationResolver;

        /// <summary>
        /// The csom.
        /// </summary>
        private readonly IOneDriveCsom oneDriveCsom;

        /// <summary>
        /// The graph service.
        /// </summary>
        private readonly IGraphService graphService;
      
        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointOnlineAdminService"/> class.
        /// </summary>
        /// <param name="oneDriveCsom">
        /// The One Drive Csom.
        /// </param>
        /// <param name="configurationResolver">
        /// The configuration Resolver.
        /// </param>
        /// <param name="graphService">
        /// The graph Service.
        /// </param>
        public SharePointOnlineAdminService(IOneDriveCsom oneDriveCsom, IConfigurationResolver configurationResolver, IGraphService graphService)
        {
            ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
            ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
            ThrowIf.Argument.IsNull(graphService, nameof(graphService));
            this.configurationResolver = configurationResolver;
            this.oneDriveCsom = oneDriveCsom;
            this.graphService = graphService;
        }

        /// <summary>
        /// The is site collection administrator.
        /// </summary>
        /// <param name="url">
        /// The url.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        public bool IsSiteCollectionAdministrator(string url)
        {
            ThrowIf.Argument.IsNull(url, nameof(url));
            return true;
        }

        /// <summary>
        /// Gets the name of the site.
        /// </summary>
        /// <param name="oneDriveConfig">The one drive configuration.</param>
        /// <returns>The one drive site url.</returns>
        /// <exception cref="System.Exception">Errors and exceptions.</exception>
        public string GetOneDriveSiteUrl(IOneDriveConfig oneDriveConfig)
        {
            try
            {
                ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));

                // This method is not thread safe so called one by one
                MutexLocker.LockAndExecute(() =>
                    {
                        // The config may be swapped for one carrying the user principal name, and
                        // the drive lookup below then uses that address.
                        oneDriveConfig = this.CheckEmailIsUserId(false, oneDriveConfig);
                    }, $"CheckEmailIsUserId user: {this.configurationResolver.Domain}");

                return MutexLocker.LockAndExecute(() =>
                    {
                            return this.graphService.Users.GetUserDrive(oneDriveConfig.UserEmail, true);

                        }, $"GetSite domain is: {this.configurationResolver.Domain}");
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "{0}", ex.Message);
                // The exception is logged and rethrown unchanged, so callers still see the
                // original error.
                throw;
            }
        }

        /// <summary>
        /// The check email is user id.
        /// </summary>
        /// <param name="isSitesMigration">
        /// The is Sites Migration.
        /// </param>
        /// <param name="oneDriveConfig">
        /// The one drive configuration.
        /// </param>
        /// <returns>
        /// The <see cref="IOneDriveConfig"/>.
        /// </returns>
        public IOneDriveConfig CheckEmailIsUserId(bool isSitesMigration, IOneDriveConfig oneDriveConfig)
        {
            ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));
            Log.Trace("Getting user with email address {0}", oneDriveConfig.UserEmail);

            var user = this.graphService.Users.GetUserQuery(oneDriveConfig.UserEmail, "Select");
            // No match and more than one match both fail, so the address must resolve to exactly
            // one user.
            if (user == null || !user.Any())
            {
                throw new SharePointMigrationException($"{oneDriveConfig.UserEmail} does not exist, is OneDrive enabled?");
            }

            if (user.Count > 1)
            {
                throw new SharePointMigrationException($"Got many duplicates of {oneDriveConfig.UserEmail}");
            }

            var name = user.First().UserPrincipalName;
            // A user without a principal name leaves the config as given.
            if (string.IsNullOrEmpty(name))
            {
                return oneDriveConfig;
            }

            Log.Trace("Retrieved display name {0}", name);

            // Don't change user
            if (string.Equals(name, oneDriveConfig.UserEmail, StringComparison.InvariantCultureIgnoreCase))
            {
                return oneDriveConfig;
            }

            Log.Trace("Given user email does not match display name existing {0} actual {1} ", oneDriveConfig.UserEmail, name);

            // A new config is built with the resolved name and the isSitesMigration flag, keeping
            // the original domain.
            return new OneDriveConfig(oneDriveConfig.DomainName, name, isSitesMigration);
        }

        /// <summary>
        /// The get team sites.
        /// </summary>
        /// <param name="users">
        /// The users.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation Token.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        public List<UserConfiguration> GetTeamSites(List<UserConfiguration> users, CancellationToken? cancellationToken = null)
        {
            ThrowIf.Argument.IsNull(users, nameof(users));
            var teams = new List<UserConfiguration>();
            try
            {
                Log.Debug("Reads team conversations guid");
                this.ReadTeamConversationsGuid(teams);
                // Cancellation is only checked between the two reads, and is rethrown below so it
                // is not swallowed by the general catch.
                cancellationToken?.ThrowIfCancellationRequested();

                this.ReadTeamGroup(teams);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and the teams read so far are returned, so the
                // result can be partial or empty.
                Log.Warn(ex, "Failed to read the sharepoint teams, {0}", ex.Message);
            }

            return teams;
        }

        private void ReadTeamGroup(List<UserConfiguration> teams)
        {
            // This also lists personal sites by admin
            var sharePointSites = this.oneDriveCsom.GetSiteCollections(OneDriveHelper.GetCheckSharePointAdminUrl(configurationResolver.Configuration.ExchangeWsDomainNameExport, configurationResolver.Configuration.SharePointHybridExport, configurationResolver.Configuration.SharePointAdminUrlExport)).Where(team => !string.IsNullOrEmpty(team.Title) && !string.IsNullOrEmpty(team.Url));

            foreach (var sitesItem in sharePointSites)
            {
                var property = new Uri(sitesItem.Url);

                // A site already added, matched by URL ignoring case, is skipped so it is not
                // listed twice.
                if (teams.Any(configuration => configuration.ExportName.Equals(sitesItem.Url, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                // The export name is the URL-decoded path and query, e.g. "/sites/My%20Team"
                // becomes "/sites/My Team".
                var team = new SharePointTeamSiteExport(WebUtility.UrlDecode(property.PathAndQuery), sitesItem.Title, null) { SiteUrl = sitesItem.Url };
                SharePointTeamSiteHelper.AddUserConfiguration(this.configurationResolver.Configuration, teams, team);
                var teamSites = new Dictionary<string, ISharePointTeamSiteExport>();
                Log.Debug("Reading team sub sites");
                try
                {
                    this.oneDriveCsom.GetSubSiteCollections(sitesItem.Url, teamSites);
                    // The filter tests the parent site URL, not each sub-site, so once the parent
                    // is in teams no sub-site passes; entries are otherwise not checked against
                    // teams.
                    var otherTeams = teamSites.Where(pair => !teams.Any(m => m.ExportName.Equals(sitesItem.Url, StringComparison.OrdinalIgnoreCase)));
                    foreach (KeyValuePair<string, ISharePointTeamSiteExport> site in otherTeams)
                    {
                        SharePointTeamSiteHelper.AddUserConfiguration(this.configurationResolver.Configuration, teams, site.Value);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Failed to read the teams, error was {0}", ex.Message);
                }
            }
        }
    }
}
