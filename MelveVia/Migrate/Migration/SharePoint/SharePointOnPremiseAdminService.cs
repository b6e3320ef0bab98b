/*
 * Builds the list of users to migrate from an on-premise SharePoint farm and looks up users'
 * personal (My Site) URLs. GetUsersList is the main path: it clears the per-run dictionaries,
 * reads HTML pages from the Central Administration URL with HtmlAgilityPack to find admin
 * containers and their groups, reads users through the CSOM wrapper and turns each into a
 * UserConfiguration, and then builds maps from user or group names to site ids. The four
 * dictionaries are instance state shared by these private steps, so each step depends on the ones
 * GetUsersList runs before it. The other public methods query the CSOM wrapper for a single user:
 * rewriting a claims-prefixed id, checking site collection admin rights, and reading a personal
 * site URL.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.SharePoint.Common;
using HtmlAgilityPack;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MelveVia.Migrate.Migration.SharePoint
{
    /// <summary>
    /// Class SharePointOnPremiseAdminService.
    /// Implements the <see cref="ISharePointAdminService" />
    /// </summary>
    /// <seealso cref="ISharePointAdminService" />

#pragma warning disable IDE1006 // Naming rule violations may be suppressed according to internal convention
    public partial class SharePointOnPremiseAdminService : ISharePointAdminService
#pragma warning restore IDE1006 // Naming rule violations may be suppressed according to internal convention
    {
        #region Private Members

        /// <summary>
        /// The sp on premise administrator password export
        /// </summary>
        private readonly string _sharePointOnPremiseAdministratorPasswordExport;
        /// <summary>
        /// The sp on premise administrator user export
        /// </summary>
        private readonly string _sharePointOnPremiseAdministratorUserExport;
        /// <summary>
        /// The configuration
        /// </summary>
        private readonly Configuration _configuration;
        /// <summary>
        /// The sharepoint csom
        /// </summary>
        private readonly IOneDriveCsom _sharepointCsom;
        /// <summary>
        /// The sp on premise domain name
        /// </summary>
        private readonly string _sharePointOnPremiseDomainName;
        /// <summary>
        /// The web request helper
        /// </summary>
        private readonly WebRequestHelper _webRequestHelper;
        /// <summary>
        /// The site permissions
        /// </summary>
        private readonly Dictionary<string, List<string>> sitePermissions =
            new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The site permissions include groups
        /// </summary>
        private readonly Dictionary<string, string> sitePermissionsWithGroups =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The team sites
        /// </summary>
        private readonly Dictionary<string, string> teamSites =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The team sites where user has permissions
        /// </summary>
        private readonly Dictionary<string, string> teamSitesWhereUserHasPermissions =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointOnPremiseAdminService"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="csom">The CSOM.</param>
        /// <exception cref="ArgumentNullException">param</exception>
        public SharePointOnPremiseAdminService(Configuration configuration, IOneDriveCsom csom)
        {
            // Both dependencies are required; a null configuration or CSOM wrapper fails here
            // rather than at the first request.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(csom, nameof(csom));
            _configuration = configuration;
            // The domain name and admin credentials are copied into fields once, so later changes
            // to these configuration properties are not seen by this instance; the Central
            // Administration and My Site URLs are read from the configuration on each use instead.
            _sharePointOnPremiseDomainName = _configuration.SharePointOnPremiseDomainNameExport;
            _sharePointOnPremiseAdministratorUserExport = _configuration.SharePointOnPremiseAdminNameExport;
            _sharePointOnPremiseAdministratorPasswordExport = _configuration.SharePointOnPremiseAdminPasswordExport;
            _sharepointCsom = csom;
            // This helper is shared by GetAdminsContainers and GetGroupsFromSite; GetPermissions
            // builds its own.
            _webRequestHelper = new WebRequestHelper(_configuration);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The logger
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("SharePointOnPremiseAdminService");

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the users list.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>List&lt;UserProperties&gt;.</returns>
        /// <exception cref="ArgumentException">siteUrl</exception>
        public List<UserConfiguration> GetUsersList(string siteUrl, CancellationToken? cancellationToken = null)
        {
            // The dictionaries below are instance fields, so overlapping calls on the same
            // instance would clear and refill the same maps.
            ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
            var users = new List<UserConfiguration>();
            // Clearing here keeps results from an earlier run out of this one, since the private
            // steps only add entries and Dictionary.Add throws on an id seen before.
            teamSites.Clear();
            sitePermissions.Clear();
            sitePermissionsWithGroups.Clear();
            teamSitesWhereUserHasPermissions.Clear();

            // Cancellation is only observed between steps; a step that has started runs to its
            // end.
            if (cancellationToken != null)
            {
                cancellationToken.Value.ThrowIfCancellationRequested();
            }

            // Admin Site Id - ContainerId
            GetAdminsContainers();

            // Get Users
            users.AddRange(GetUsers(siteUrl));
            // GetUsers is called above without a token, so on this path its per-user check does
            // not run and cancellation is seen only here, after all users are read.
            if (cancellationToken != null)
            {
                cancellationToken.Value.ThrowIfCancellationRequested();
            }

            // Get UserPermission - SiteId
            GetPermissions(users);
            if (cancellationToken != null)
            {
                cancellationToken.Value.ThrowIfCancellationRequested();
            }

            // Members Group SiteId
            AddContainerIdToSitePermissions();
            if (cancellationToken != null)
            {
                cancellationToken.Value.ThrowIfCancellationRequested();
            }

            // Runs last, after admin containers, users and both permission maps have been
            // gathered.
            GetTeamSites(users);
            if (cancellationToken != null)
            {
                cancellationToken.Value.ThrowIfCancellationRequested();
            }
            // Users skipped in GetUsers because of an error are not in this list; an empty list is
            // returned if the site has no users.
            return users;
        }

        /// <summary>
        /// Gets the users.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>System.Collections.Generic.List&lt;MelveVia.Migrate.Migration.Core.UserConfiguration&gt;.</returns>
        /// <exception cref="Exception">ERR_008: The site URL is null or empty.</exception>
        private List<UserConfiguration> GetUsers(string siteUrl, CancellationToken? cancellationToken = null)
        {
            // The public entry point already rejects an empty URL; this check covers any other
            // caller.
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new Exception("ERR_008: The site URL is null or empty.");
            }

            _logger.Debug("Getting users from site {0}", siteUrl);
            // The value 0 is passed straight to the CSOM wrapper; its meaning is defined there.
            var userList = _sharepointCsom.GetUsers(siteUrl, 0);
            _logger.Debug("Found {0} users", userList.Count());
            var users = new List<UserConfiguration>();
            foreach (PersonPropertiesCsom userSharePoint in userList)
            {
                if (cancellationToken != null)
                {
                    cancellationToken.Value.ThrowIfCancellationRequested();
                }
                try
                {
                    // The display name is split on its first space into given and family names,
                    // for example "Ana Maria Lopez" gives "Ana" and "Maria Lopez".
                    GetDisplayNameFromMailNickname(userSharePoint.DisplayName, out var givenName, out var knownAs);
                    // A missing account name becomes ConstantUtility.NoValueFound, so ExportName
                    // is never null or empty.
                    var hybridUpn = !string.IsNullOrEmpty(userSharePoint.AccountName)
                        ? userSharePoint.AccountName
                        : ConstantUtility.NoValueFound;

                    // Only user and document processing are switched on; mail, calendar, contacts,
                    // notes, sites and tasks are off, and each user gets a fresh password from
                    // PasswordGenerator.
                    var user = new UserConfiguration(_configuration)
                    {
                        ExportName = hybridUpn,
                        ImportName = ExtractUsernameFromAccountName(hybridUpn),
                        GivenName = givenName,
                        FamilyName = knownAs,
                        ObjectType = UserType.Mailbox,
                        ExportObjectType = UserType.Mailbox,
                        ProcessMail = false,
                        ProcessCalendar = false,
                        ProcessContacts = false,
                        ProcessUser = true,
                        ProcessDocuments = true,
                        ProcessNotes = false,
                        ProcessSites = false,
                        ProcessTasks = false,
                        Password = PasswordGenerator.Generate(10)
                    };
                    users.Add(user);
                }
                catch (OperationCanceledException)
                {
                    // Re-throw cancellation exception to propagate it up the call stack
                    // User-requested cancellation should not be logged as an error
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other failure drops only this user; the loop goes on with the rest.
                    _logger.Warn(ex, "Skipping user with error : {0}", ex.Message);
                }
            }

            return users;
        }

        /// <summary>
        /// Checks the email user unique identifier.
        /// </summary>
        /// <param name="isSitesMigration">if set to <c>true</c> [is sites migration].</param>
        /// <param name="oneDriveConfig">The OneDriveCsomConfig.</param>
        /// <returns>System.String.</returns>
        public IOneDriveConfig CheckEmailIsUserId(bool isSitesMigration, IOneDriveConfig oneDriveConfig)
        {
            // Only the UserEmail of the given config is used for the lookup, against the My Site
            // URL from the configuration.
            ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));
            _logger.Trace("Checking if {0} is an ID or an email address", oneDriveConfig.UserEmail);

            // An empty or null result leaves the config unchanged and only logs a trace.
            var personProperties =
                _sharepointCsom.GetPersonPropertiesFromEmail(_configuration.SharePointOnPremiseMySiteUrlExport,
                    oneDriveConfig.UserEmail, 0);
            if (!string.IsNullOrEmpty(personProperties))
            {
                _logger.Trace("****The info from the site: {0}", personProperties);
                // The prefix check is case-insensitive, and the value is cut right after the
                // prefix wherever it is found.
                if (personProperties.IndexOf("i:0#.w|", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    personProperties = personProperties.Substring(personProperties.IndexOf("i:0#.w|", StringComparison.OrdinalIgnoreCase) + 7);
                    if (!string.Equals(personProperties, oneDriveConfig.UserEmail,
                            StringComparison.InvariantCultureIgnoreCase))
                    {
                        _logger.Trace("The user id is a GUID and matches the email address. Original {0} -> New {1}",
                            oneDriveConfig.UserEmail, personProperties);
                        // A new OneDriveConfig is built only when the values differ; in every
                        // other case the caller gets back the same instance it passed in.
                        oneDriveConfig = new OneDriveConfig(oneDriveConfig.DomainName, personProperties,
                            isSitesMigration);
                    }
                }
            }
            else
            {
                _logger.Trace("The user email is null");
            }

            // Returns either the input config or the replacement built above.
            return oneDriveConfig;
        }

        /// <summary>
        /// Determines whether [is site collection administrator] [the specified URL].
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns><c>true</c> if [is site collection administrator] [the specified URL]; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException">url</exception>
        public bool IsSiteCollectionAdministrator(string url)
        {
            // Only null is rejected here; an empty URL is passed on to the CSOM call.
            ThrowIf.Argument.IsNull(url, nameof(url));
            var isSiteAdmin = false;
            try
            {
                // Only UnauthorizedAccessException is caught below, which yields false; any other
                // exception from this call reaches the caller.
                isSiteAdmin = _sharepointCsom.IsSiteAdmin(url, 0);
            }
            catch (UnauthorizedAccessException uae)
            {
                // The null check guards the message argument given to the logger.
                _logger.Warn(uae, uae.Message ?? string.Empty);
            }

            _logger.Debug("The URL {0} -> isSiteAdmin : {1}", url, isSiteAdmin);
            return isSiteAdmin;
        }

        /// <summary>
        /// Gets the one drive site URL.
        /// </summary>
        /// <param name="oneDriveConfig">The one drive configuration.</param>
        /// <returns><System.String.</returns>
        /// <exception cref="ArgumentNullException">userEmailAddress</exception>
        public string GetOneDriveSiteUrl(IOneDriveConfig oneDriveConfig)
        {
            // Unlike GetOneDriveMySitePersonalUrl, this method throws when no OneDrive is found
            // instead of returning null.
            ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));
            try
            {
                PersonPropertiesCsom user = null;

                // The lock name joins the site creation lock token with the domain name, so
                // GetOneDrive calls that use the same name run one at a time.
                MutexLocker.LockAndExecute(
                    () =>
                    {
                        user = _sharepointCsom.GetOneDrive(_configuration.SharePointOnPremiseMySiteUrlExport,
                            oneDriveConfig.SharePointUserId, 0);
                    },
                    $"{ConstantUtility.SiteCreationLockToken}{_configuration.SharePointOnPremiseDomainNameExport}"
                    );


                // A missing user or missing profile property map is treated as a transient failure
                // and reported as ERR_011.
                if (user?.UserProfileProperties != null)
                {
                    // When the PersonalSiteHostUrl key is absent no check is made and PersonalUrl
                    // is returned as it is.
                    if (user.UserProfileProperties.ContainsKey("PersonalSiteHostUrl"))
                    {
                        var personalSiteHostUrl = user.UserProfileProperties["PersonalSiteHostUrl"];
                        // An empty host URL or the literal text "NULL" means the user has no
                        // personal site.
                        if (string.IsNullOrEmpty(personalSiteHostUrl) ||
                            ("NULL").Equals(personalSiteHostUrl)) // Order of the if matters!!
                        {
                            throw new Exception($"Unable to find OneDrive for user {oneDriveConfig.UserEmail}");
                        }
                    }
                }
                else
                {
                    // Something went wrong. Perhaps some permissions issue.
                    throw new Exception("ERR_011: OneDrive not found, try again in a few minutes");
                }

                // Reached only when user and its property map are both non-null.
                return user.PersonalUrl;
            }
            catch (Exception ex)
            {
                // Every failure, including the two thrown above, is logged and then rethrown with
                // its stack trace kept.
                _logger.Warn(ex, "The user might not have a OneDrive account. Follow up mesaage: {0}", ex.Message);
                throw;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the admins containers.
        /// </summary>
        private void GetAdminsContainers()
                    {
            // Without a Central Administration URL no containers are read, so teamSites and
            // sitePermissions stay empty for this run.
            if (!string.IsNullOrEmpty(_configuration.SharePointOnPremiseCentralAdministrationUrlExport))
            {
                _logger.Debug("=====Getting the admin containers====");
                // The admin credentials, domain name and arguments false and 0 are handed to
                // WebRequestHelper as they are; their effect is defined there.
                var data =
                    _webRequestHelper.MakeGetRequest($"{_configuration.SharePointOnPremiseCentralAdministrationUrlExport}{ConstantUtility.User},{ConstantUtility.BrowseLDAPDistributionGroups.DistributionGroupBrowse},{ConstantUtility.BrowseLDAPDistributionGroups.DistributionGroupSelectionPage}",
                        string.Empty, _sharePointOnPremiseAdministratorUserExport,
                        _sharePointOnPremiseAdministratorPasswordExport,
                        false, 0, _sharePointOnPremiseDomainName);

                // The page is parsed only if it contains the searchGroups table id, so the
                // SelectSingleNode call below finds that table.
                if (data.Contains("searchGroups"))
                {
                    var doc = new HtmlDocument();
                    doc.LoadHtml(data);

                    // Only tr elements that are direct children of the table are selected.
                    var rows = doc.DocumentNode.SelectSingleNode("//table[@id='searchGroups']")
                        .SelectNodes("tr");

                    // Row 0 is skipped by the check below, so only the rows after the first are
                    // read.
                    for (var i = 0; i < rows.Count; i++)
                    {
                        if (i > 0)
                        {
                            var items = rows[i].SelectNodes("td");
                            // Each row must carry id and data-initialpermission attributes and at
                            // least two cells; a row without them throws and ends the whole
                            // method.
                            var id = rows[i].Attributes["id"].Value;

                            // Only rows whose data-initialpermission value is "true", in any case,
                            // are stored below.
                            var isAdminContainer = rows[i].Attributes["data-initialpermission"].Value;


                            // The second cell has placeholder texts and all dots removed, then
                            // trailing slashes trimmed; for example "site.one/" becomes "siteone".
                            var email = cleanDisplayName(items[1].InnerText).TrimEnd('/');
                            // A row whose cleaned text is empty is skipped even when it is marked
                            // as an admin container.
                            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(isAdminContainer)
                                                             && "true".Equals(isAdminContainer,
                                                                 StringComparison.OrdinalIgnoreCase))
                            {
                                _logger.Debug("Found admin Id {0} - {1}", id, email);
                                // Dictionary.Add throws if an id appears twice within one run.
                                teamSites.Add(id, email);
                                // Fills sitePermissions for this id; it runs only after the id is
                                // in teamSites, so a duplicate id has already thrown on the line
                                // above.
                                GetGroupsFromSite(id);
                            }
                        }
                    }

                }
                else
                {
                    _logger.Debug("No admin containers found");
                }
            }
            else
            {
                _logger.Debug("No admin URL found");
            }

        }

        /// <summary>
        /// Adds the container identifier to site permissions.
        /// </summary>
        private void AddContainerIdToSitePermissions()
        {
            // GetPermissions is given teamSites itself, so it may remove the My Site entry from
            // teamSites for the rest of the run.
            foreach (var siteGroups in GetPermissions(teamSites))
            {
                // When a key is already present the existing site id is kept and the later one is
                // dropped.
                if (!sitePermissionsWithGroups.ContainsKey(siteGroups.Key))
                {
                    sitePermissionsWithGroups.Add(siteGroups.Key, siteGroups.Value);
                }
            }
        }

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        /// <param name="sitePermissionsWithGroups">The site collections by identifier.</param>
        private Dictionary<string, string> GetPermissions(Dictionary<string, string> sitePermissionsWithGroups)
        {
            // A separate helper is built for each call instead of the _webRequestHelper field.
            WebRequestHelper webRequestHelper = new WebRequestHelper(_configuration);
            var idata = new Dictionary<string, string>();
            // FirstOrDefault returns a default pair with a null Key when no entry is the My Site
            // URL, which the check below handles.
            var record = sitePermissionsWithGroups.FirstOrDefault(IsMySiteSite);
            if (!string.IsNullOrEmpty(record.Key))
            {
                // Only the first My Site entry is removed, and it is removed from the dictionary
                // passed in, so the caller sees the change.
                sitePermissionsWithGroups.Remove(record.Key);
            }

            // The parameter hides the field of the same name; this loop reads the argument, not
            // the field.
            foreach (var siteGroups in sitePermissionsWithGroups)
            {
                _logger.Debug("Getting users of site collection {0}", siteGroups.Value);
                var siteId = siteGroups.Key;
                // The page address is built from the Central Administration URL, the user
                // collection page constant, the site id and the features page suffix.
                var userCollectionDetailsData = webRequestHelper.MakeGetRequest(_configuration.SharePointOnPremiseCentralAdministrationUrlExport + ConstantUtility.UserCollectionDetails + siteId + ConstantUtility._Layouts15AdminaspxPageOListSiteCollectionFeatures,
                    string.Empty,
                    _sharePointOnPremiseAdministratorUserExport,
                    _sharePointOnPremiseAdministratorPasswordExport,
                    false, 0, _sharePointOnPremiseDomainName);

                // Both table ids must appear in the page before it is parsed; otherwise the site
                // is only logged.
                if (userCollectionDetailsData.Contains("UsersInRolesTable") && userCollectionDetailsData.Contains("searchGroups"))
                {
                    var doc = new HtmlDocument();
                    doc.LoadHtml(userCollectionDetailsData);

                    // The check above looks for "UsersInRolesTable" and for the searchGroups
                    // table, which the rows are read from.
                    var rows = doc.DocumentNode
                        .SelectSingleNode("//table[@id='searchGroups']")
                        .SelectNodes("tr");

                    // Row 0 is skipped by the check below, so only the rows after the first are
                    // read.
                    for (var i = 0; i < rows.Count; i++)
                    {
                        if (i > 0)
                        {
                            var items = rows[i].SelectNodes("td");

                            // The key is the site value followed by the cleaned first cell, for
                            // example "siteone" and "a.b" give "siteoneab", since cleanDisplayName
                            // removes every dot.
                            var email = siteGroups.Value + cleanDisplayName(items[0].InnerText);
                            _logger.Debug("Adding {0} in {1}", email, siteId);
                            try
                            {
                                // The first site id stored for a key is kept; a repeated key
                                // throws, is logged and skipped.
                                idata.Add(email, siteId);
                            }
                            catch (Exception ex)
                            {
                                _logger.Warn(ex, "Site URL already added - {0}", ex.Message);
                            }

                        }
                    }
                }
                else
                {
                    _logger.Debug("No Users found in site");
                }
            }

            // Maps each built key to its site id; empty when no site page had the expected tables.
            return idata;
        }

        /// <summary>
        /// Gets the groups from site.
        /// </summary>
        /// <param name="id">The identifier.</param>
        private void GetGroupsFromSite(string id)
        {
            // The id comes from GetAdminsContainers, which has already added it to teamSites.
            _logger.Debug("Getting site groups {0}", id);
            var data =
                _webRequestHelper.MakeGetRequest($"{_configuration.SharePointOnPremiseCentralAdministrationUrlExport}{ConstantUtility.SiteUrlFromSiteCollection}{id}{ConstantUtility._Layouts15AdminaspxPageOListSiteCollectionFeatures}",
                    string.Empty, _sharePointOnPremiseAdministratorUserExport,
                    _sharePointOnPremiseAdministratorPasswordExport, false, 0, _sharePointOnPremiseDomainName);
            // The page must be non-empty and contain both "rscol" and "searchGroups" before it is
            // parsed; otherwise no entry is added for this id.
            if (!string.IsNullOrEmpty(data) && data.Contains("rscol") && data.Contains("searchGroups"))
            {
                var doc = new HtmlDocument();
                doc.LoadHtml(data);
                // Descendants also reaches rows of nested tables; the first row found is skipped
                // and each remaining row becomes a list of its trimmed cell texts.
                var rows = doc.DocumentNode
                    .SelectSingleNode("//table[@id='searchGroups']")
                    .Descendants("tr")
                    .Skip(1)
                    .Select(tr => tr.Elements("td").Select(td => td.InnerText.Trim()).ToList())
                    .ToList();
                var sitesMemberGroupId = new List<string>();
                foreach (var item in rows)
                {
                    // Rows with any cell count other than three are ignored.
                    if (item.Count == 3)
                    {
                        // Takes the second cell of the row, the same value as item[1].
                        var url = item.Skip(1).ToArray()[0];
                        _logger.Debug("Adding {0} - {1}", id, url);
                        sitesMemberGroupId.Add(url);
                    }
                }

                // The list is stored even when empty, so every id that passes the page check gets
                // an entry.
                sitePermissions.Add(id, sitesMemberGroupId);
            }
            else
            {
                _logger.Debug("No features found");
            }
        }

        /// <summary>
        /// Determines whether [is my site site] [the specified item].
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if [is my site site] [the specified item]; otherwise, <c>false</c>.</returns>
        private bool IsMySiteSite(KeyValuePair<string, string> item)
        {
            // The whole value is compared with the My Site URL ignoring case; a trailing slash on
            // one side only makes them differ.
            return (item.Value.Equals(_configuration.SharePointOnPremiseMySiteUrlExport,
                StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Cleans the display name.
        /// </summary>
        /// <param name="s">The string</param>
        /// <returns></returns>
        private static string cleanDisplayName(string s)
        {
            // Null and empty input are returned unchanged.
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }

            // Removes both placeholder texts and every dot, for example "[all authenticated]a.b"
            // becomes "ab".
            return s.Replace("[username removed]", string.Empty).Replace("[all authenticated]", string.Empty).Replace(".", "");
        }

        /// <summary>
        /// Gets the one drive.
        /// </summary>
        /// <param name="baseUrl">The base URL.</param>
        /// <param name="sharePointUserId">The SharePoint user unique identifier.</param>
        /// <returns>System.String.</returns>
        public string GetOneDriveMySitePersonalUrl(string baseUrl, string sharePointUserId)
        {
            // Only null is rejected; after these checks the method returns null instead of
            // throwing when no OneDrive is found.
            ThrowIf.Argument.IsNull(baseUrl, nameof(baseUrl));
            ThrowIf.Argument.IsNull(sharePointUserId, nameof(sharePointUserId));

            try
            {
                _logger.Debug("Getting one drive for {0}", sharePointUserId);
                // The value 0 is passed straight to the CSOM wrapper, as in the other GetOneDrive
                // call.
                PersonPropertiesCsom user = _sharepointCsom.GetOneDrive(baseUrl, sharePointUserId, 0);
                if (user != null)
                {
                    // A null property map throws here, and the catch below turns that into a
                    // warning and a null result.
                    if (user.UserProfileProperties.ContainsKey("PersonalSiteHostUrl"))
                    {
                        var personalSiteHostUrl = user.UserProfileProperties["PersonalSiteHostUrl"];
                        if (string.IsNullOrEmpty(personalSiteHostUrl) ||
                            ("NULL").Equals(personalSiteHostUrl)) // Order of the if matters!!
                        {
                            _logger.Warn($"Unable to find OneDrive for user {sharePointUserId}");
                        }
                    }

                    // An empty or "NULL" host URL is only warned about; PersonalUrl is still
                    // returned.
                    return user.PersonalUrl;
                }
                else
                {
                    _logger.Warn($"Unable to find OneDrive for user {sharePointUserId}");
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged as a warning and the method falls through to return null.
                _logger.Warn(ex, $"Unable to find OneDrive for user {sharePointUserId} - {ex.Message}");
            }

            // Reached when the user is not found or when an exception was caught.
            return null;
        }

        /// <summary>
        /// Extracts the username from account name.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <returns>System.String.</returns>
        private string ExtractUsernameFromAccountName(string accountName)
        {
            // Null or empty input gives ConstantUtility.NoValueFound instead of an empty name.
            if (string.IsNullOrEmpty(accountName))
            {
                return ConstantUtility.NoValueFound;
            }

            // Only the text after the first backslash is kept, for example "DOM\John.Smith"
            // becomes "John.Smith".
            var pos = accountName.IndexOf('\\');
            if (pos != -1)
            {
                accountName = accountName.Substring(pos + 1);
            }

            // The result is lower-cased, so "DOM\John.Smith" ends as "john.smith"; a name with no
            // backslash is lower-cased whole.
            return accountName.ToLowerInvariant();
        }

        /// <summary>
        /// Gets the display name from mail nickname.
        /// </summary>
        /// <param name="displayName">The display name</param>
        /// <param name="givenName">The given name</param>
        /// <param name="knownAs">The known as</param>
        /// <returns></returns>
        private void GetDisplayNameFromMailNickname(string displayName, out string givenName, out string knownAs)
        {
            // A missing display name sets both parts to ConstantUtility.NoValueFound.
            if (string.IsNullOrEmpty(displayName))
            {
                givenName = ConstantUtility.NoValueFound;
                knownAs = ConstantUtility.NoValueFound;
                return;
            }
            // Splitting on single spaces keeps empty parts, so a leading space gives an empty
            // given name.
            var aux = displayName.Split(' ');
            givenName = aux[0];
            // Every part after the first is joined back with single spaces and trimmed.
            knownAs = string.Join(" ", aux.Where((s, index) => index >= 1)).Trim();
            // A one-word name such as "Ana" leaves nothing after the first part, so the family
            // name becomes ConstantUtility.NoValueFound.
            knownAs = string.IsNullOrEmpty(knownAs) ? ConstantUtility.NoValueFound : knownAs;
        }
        #endregion
    }
}
