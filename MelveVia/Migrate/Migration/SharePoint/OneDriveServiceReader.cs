/*
 * Reads a user's OneDrive or a SharePoint team site so its libraries, items, users and groups can
 * be exported. SetUp must run before the other members: it resolves `_config.AuthenticateUrl`,
 * creates the REST client, optionally caches the site's groups and users, and collects the
 * document libraries. For OneDrive the admin service supplies the URL; for sites it is built from
 * the stored target and the configured SharePoint URL. Afterwards the REST client serves paged
 * group and user listings and ranged downloads, while the CSOM service handles list enumeration,
 * item lookup, whole-file download and site details.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using static MelveVia.Migrate.Migration.Microsoft.Models.Delegates;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.SharePoint.Common;
using Microsoft.SharePoint.Client.Utilities;
using NLog;
using Newtonsoft.Json;
using MelveVia.Migrate.Migration.SharePoint.Exceptions;
using OneDriveGroupCollection = global::MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.OneDriveGroupCollection;
using PrincipalType = global::Microsoft.SharePoint.Client.Utilities.PrincipalType;
using SharePointMigrationException = global::MelveVia.Migrate.Migration.Microsoft.Exceptions.SharePointMigrationException;

namespace MelveVia.Migrate.Migration.SharePoint
{
    /// <summary>
    /// `_request` and `_config` stay null until SetUp runs, so every method that reads them depends
    /// on SetUp having succeeded first.
    /// </summary>
    public class OneDriveServiceReader : Microsoft.Interfaces.IOneDriveServiceReader
    {
        protected readonly string _adminUserName;
        protected string _serviceTargetUrl;
        protected IOneDriveConfig _config;
        protected string _domainName;
        protected bool _isSitesMigration;
        protected IOneDriveRest _request;
        protected IOneDriveCsom _csom;
        protected string _sharePointAdminUrl;
        protected readonly ISharePointAdminService SharePointAdminService;
        protected bool _isGoogle;
        protected string _userId;
        protected Configuration _configuration;
        /// <summary>
        /// Group id to login name, filled by GetUsersAndGroups; for a repeated id the first login
        /// name seen is kept.
        /// </summary>
        protected readonly Dictionary<int, string> _siteGroups = new Dictionary<int, string>();
        /// <summary>
        /// User id to email; users whose email is null or empty are never stored.
        /// </summary>
        protected readonly Dictionary<int, string> _siteUsers = new Dictionary<int, string>();
        /// <summary>
        /// GetSiteLists appends to this list and nothing in this class clears it, so each SetUp
        /// call adds its lists to the ones already held.
        /// </summary>
        protected List<InternalSharePointList> _libraryLists = new List<InternalSharePointList>();
        /// <summary>
        /// Base templates that GetSiteLists always keeps; more can be added as strings through the
        /// configuration's SharePointOnPremiseDocumentLibraryBaseTemplateExport.
        /// </summary>
        protected readonly int[] LibraryTypesToProcess = new[] { 101, 109, 700 };
        protected bool _isSharePointOnPremise;
        protected readonly ConfigurationResolver ConfigurationResolver;


        /// <summary>
        /// Only configuration, admin service, admin user name and domain name are checked for null;
        /// the other arguments are stored as given, and the REST client is not created until SetUp.
        /// </summary>
        public OneDriveServiceReader(Configuration configuration, ISharePointAdminService sharePointAdminService, string adminUserName, string domainName, string sharePointAdminUrl, bool isSharePointOnPremise,
          string userId, string serviceTargetUrl)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(sharePointAdminService, nameof(sharePointAdminService));
            ThrowIf.Argument.IsNull(adminUserName, nameof(adminUserName));
            ThrowIf.Argument.IsNull(domainName, nameof(domainName));

            _configuration = configuration;
            SharePointAdminService = sharePointAdminService;
            _serviceTargetUrl = serviceTargetUrl;
            _domainName = domainName;
            _adminUserName = adminUserName;
            _sharePointAdminUrl = sharePointAdminUrl;
            _isSharePointOnPremise = isSharePointOnPremise;
            _isGoogle = _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkspace;
            _userId = userId;

            // This resolver supplies SharePointUrl to SetUp and SharePointMyUrl to
            // GetOneDriveDetails, and is shared with the CSOM and REST clients.
            ConfigurationResolver = new ConfigurationResolver(_configuration, Direction.SourceToTarget, true);
            _csom = new OneDriveCsomService(ConfigurationResolver);
        }

        internal static Logger Log = LogManager.GetLogger("MelveVia.Migrate.Migration.SharePoint.OneDriveServiceReader");

        public IOneDriveConfig Config
        {
            get { return _config; }
        }

        public List<InternalSharePointList> LibraryLists
        {
            get { return _libraryLists; }
        }

        public bool IsGoogle
        {
            get { return _isGoogle; }
        }

        public string ServiceTargetUrl
        {
            get { return _serviceTargetUrl; }
        }

        /// <summary>
        /// Steps run in a fixed order: store config, resolve AuthenticateUrl, create the REST
        /// client, cache users and groups, then load lists. Both later steps need the URL and the
        /// client.
        /// </summary>
        public virtual void SetUp(bool isSitesMigration, IOneDriveConfig config, bool isEnvironmentScan = false)
        {
            _isSitesMigration = isSitesMigration;
            _config = config;
            if (!_isSitesMigration)
            {
                // The config returned by the admin service replaces the one passed in, and
                // GetOneDriveDetails then writes its URLs onto that returned object.
                _config = SharePointAdminService.CheckEmailIsUserId(isSitesMigration, config);
            }

            if (!isSitesMigration)
            {
                GetOneDriveDetails();
            }
            else
            {
                var serviceUrl = SetTeamSiteUrl(ConfigurationResolver.SharePointUrl);
                _config.AuthenticateUrl = serviceUrl;
            }

            if (!string.IsNullOrEmpty(_config.AuthenticateUrl))
            {
                _request = new OneDriveRestClient(ConfigurationResolver);
                if (!isEnvironmentScan)
                {
                    // Environment scans skip this step, so `_siteGroups` and `_siteUsers` stay
                    // empty in that mode.
                    GetUsersAndGroups();
                }
                GetSiteLists();
            }
            else
            {
                // Raised when no URL was resolved, so no client is created and no lists are read.
                throw new OneDriveExporterException("User information not found. Check username and try again. ");
            }
        }

        /// <summary>
        /// Files larger than 0 and smaller than 10485760 bytes are streamed without a temp file.
        /// For example, a 5,000,000-byte file passes null. A 0-byte or 20,000,000-byte file keeps
        /// the given temp path.
        /// </summary>
        public virtual Stream GetOneDriveStream(InternalDocument document, long from, long to, string tempFile,
          int retryCount = 0)
        {
            if (document.FileSize > 0 && document.FileSize < 10485760)
            {
                tempFile = null;
            }

            return _request.GetStream(document, from, to, tempFile, retryCount);
        }

        /// <summary>
        /// Downloads the whole file through CSOM from the resolved site URL, with the retry count
        /// starting at 0.
        /// </summary>
        public virtual Stream GetOneDriveStream(InternalDocument document, UserType userType, string tempFile)
        {
            return _csom.DownloadFileFromSharePoint(_config.AuthenticateUrl, document, userType, tempFile, 0);
        }

        /// <summary>
        /// Follows each page's Next link until there is none. Any exception ends the loop and is
        /// only logged, so the caller gets whatever groups were gathered before the failure.
        /// </summary>
        public virtual List<OneDriveGroupCollection.Result> GetSiteGroups(string resourceUrl = null)
        {
            var results = new List<OneDriveGroupCollection.Result>();
            try
            {
                Log.Debug("Fetching users and groups");
                do
                {
                    // Only the first pass can build the default endpoint; later passes reuse the
                    // Next link from the previous page.
                    if (resourceUrl == null)
                    {
                        resourceUrl = EndPoints.Group.Groups(_config.AuthenticateUrl);
                    }

                    Log.Debug("Group Collection Resource Url: {0}", resourceUrl);
                    var onedriveResponse = JsonConvert.DeserializeObject<OneDriveGroupCollection.Data>(_request.GetRequest(resourceUrl, 0, true, true));
                    Log.Debug("Group Collection Next Href: {0}", onedriveResponse?.Page?.Next);

                    // A page with no results ends paging but keeps the groups from earlier pages.
                    if (onedriveResponse?.Page?.Results == null)
                    {
                        Log.Warn("{name}", "No GROUPS FOUND");
                        break;
                    }
                    else
                    {
                        results.AddRange(onedriveResponse.Page.Results);
                        // Here only a null Next ends paging; GetSiteUsers also stops on an empty
                        // string.
                        if (onedriveResponse.Page.Next == null)
                        {
                            break;
                        }
                    }

                    resourceUrl = onedriveResponse.Page.Next;
                } while (true);

                Log.Debug("Finished Fetching users and groups: {0} records.", results.Count);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error occured while fetching group: {0}", ex.Message);
            }

            return results;
        }

        /// <summary>
        /// Same paging and error handling as GetSiteGroups, against the site's user endpoint.
        /// </summary>
        public virtual List<OneDriveUserCollection.Result> GetSiteUsers(string resourceUrl = null)
        {

            var results = new List<OneDriveUserCollection.Result>();
            try
            {
                Log.Debug("Fetching site's user collection");
                do
                {
                    if (resourceUrl == null)
                    {
                        resourceUrl = EndPoints.User.Users(_config.AuthenticateUrl, "true");
                    }

                    Log.Debug("Site User Collection Resource Url: {0}", resourceUrl);
                    var onedriveResponse = JsonConvert.DeserializeObject<OneDriveUserCollection.Data>(_request.GetRequest(resourceUrl, 0, true, true));
                    Log.Debug("Site User Collection Next Href: {0}", onedriveResponse?.Page?.Next);

                    if (onedriveResponse?.Page?.Results == null)
                    {
                        Log.Warn("{name}", "No USERS FOUND");
                        break;
                    }
                    else
                    {
                        results.AddRange(onedriveResponse.Page?.Results);
                        // Paging ends when Next is null or empty.
                        if (string.IsNullOrEmpty(onedriveResponse.Page?.Next))
                        {
                            break;
                        }
                    }

                    resourceUrl = onedriveResponse.Page.Next;
                } while (true);
                Log.Debug("Finished Fetching site's user collection: {0} records.", results.Count);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error occured while fetch users: {0}", ex.Message);
            }

            return results;
        }

        public virtual void ProcessFilesFolders(GetAllLibraryItemsArgs getAllItemsArgs)
        {
            _csom.GetAllFilesFolders(getAllItemsArgs);
        }

        public void GetOneDriveDetails()
        {
            try
            {
                var oneDriveUrlExport = SharePointAdminService.GetOneDriveSiteUrl(_config);

                if (!string.IsNullOrEmpty(oneDriveUrlExport))
                {
                    _config.ServerRelativeUrl = oneDriveUrlExport.Replace(ConfigurationResolver.SharePointMyUrl, String.Empty);
                    _config.AuthenticateUrl = oneDriveUrlExport;
                    Log.Debug("One Drive Url: {0}\nOne Drive Authenticate Url: {1}", _config.ServerRelativeUrl, _config.AuthenticateUrl);
                }
                else
                {
                    Log.Warn("OneDrive Site not found for userid: {0}", _config.SharePointUserId);
                    // An empty URL counts as no OneDrive; the catch below logs this exception and
                    // rethrows it, so SetUp fails.
                    throw new SharePointMigrationException("User information not found for " + _serviceTargetUrl + ", please check if the user has a a OneDrive Setup. ");
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error occured while fetching OneDrive details: {0}", ex.Message);
                throw;
            }
        }

        public virtual void GetSiteLists()
        {
            try
            {
                Log.Debug("Site {url}", _config.AuthenticateUrl);
                // A list is kept if its BaseTemplate number is in LibraryTypesToProcess, or if
                // that number's string form appears in the configured export list.
                _libraryLists.AddRange(_csom.GetLists(_config.AuthenticateUrl, false, true, 0).Where(itemList => LibraryTypesToProcess.Contains(itemList.BaseTemplate) || _configuration.SharePointOnPremiseDocumentLibraryBaseTemplateExport.Contains(itemList.BaseTemplate.ToString())));

                Log.Debug("\nSite {0}\nFoudn {1} lists\n BaseTemplate list {2} ", _config.AuthenticateUrl, _libraryLists.Count, string.Join(",", _configuration.SharePointOnPremiseDocumentLibraryBaseTemplateExport));

                // Logging per list happens only at debug level, so the list is not walked
                // otherwise.
                if (Log.IsDebugEnabled)
                {
                    _libraryLists.ForEach(x => Log.Debug("List Title: {title}, ListId: {listid}, ItemCount{items}", x.Title, x.Id, x.ItemCount));
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error occured while fetching lists: {0}", ex.Message);
                // Rethrown so a failed list read stops SetUp instead of leaving an empty library
                // set.
                throw;
            }

        }

        /// <summary>
        /// processByPath chooses the CSOM lookup by path; otherwise the item is looked up by id.
        /// </summary>
        public InternalSharePointItem ProcessItem(GetItemArgs getItemArgs, bool processByPath = false)
        {
            if (processByPath)
            {
                return _csom.ProcessItemByPath(getItemArgs);
            }
            return _csom.ProcessItemById(getItemArgs);
        }

        protected string SetTeamSiteUrl(string sharePointOnPremiseTeamSiteUrlExport)
        {
            string serviceTargetUrl;
            if (StringUtil.IsValidUrl(_serviceTargetUrl))
            {
                Log.Debug("URL: {url} is valid.", _serviceTargetUrl);
                serviceTargetUrl = _serviceTargetUrl;
            }
            else
            {
                Log.Debug("URL: {url} not valid.", _serviceTargetUrl);
                serviceTargetUrl = sharePointOnPremiseTeamSiteUrlExport + "/" + _serviceTargetUrl.TrimStart('/');
            }

            Log.Debug("URL: {url} is final.", _serviceTargetUrl);
            return serviceTargetUrl.TrimEnd('/');
        }

        /// <summary>
        /// Each call fetches every page again, and ids already cached are skipped. Because Where
        /// runs lazily during the loop, a repeated id within one response is also skipped after its
        /// first Add.
        /// </summary>
        protected void GetUsersAndGroups()
        {
            foreach (var group in GetSiteGroups().Where(result => !_siteGroups.ContainsKey(result.Id)))
            {
                _siteGroups.Add(group.Id, group.LoginName);
            }

            // Users without an email are dropped here and never reach the cache.
            foreach (var user in GetSiteUsers().Where(result => !_siteUsers.ContainsKey(result.Id) && !String.IsNullOrEmpty(result.Email)))
            {
                _siteUsers.Add(user.Id, user.Email);
            }

        }

        /// <summary>
        /// All three arguments are required; the library is walked through CSOM in environment-scan
        /// mode against the resolved site URL, with each item reported through the given callback.
        /// </summary>
        protected void GetFilesFoldersReport(InternalSharePointList
          library, ProcessReportItemDelegate processItem, SharePointScanProcessUserContext userContext)
        {
            ThrowIf.Argument.IsNull(library, nameof(library));
            ThrowIf.Argument.IsNull(processItem, nameof(processItem));
            ThrowIf.Argument.IsNull(userContext, nameof(userContext));

            var getAllItemsArgs = new GetAllLibraryItemsArgs(_configuration, library.Id.ToString(), _config.AuthenticateUrl)
            {
                Library = library,
                ProcessReportItem = processItem,
                UserContext = userContext,
                IsEnvironmentScan = true
            };

            _csom.GetAllFilesFolders(getAllItemsArgs);
        }

        /// <summary>
        /// The administrators come from the user list of `_config.AuthenticateUrl`, not from
        /// siteUrl; only the title is read from siteUrl, and retryCount applies only to that call.
        /// </summary>
        protected SharePointSiteDetail GetSiteAdminsSiteTitle(string siteUrl, int retryCount = 0)
        {
            var users = GetSiteUsers();
            var siteCollectionAdministrator = new List<SharePointUser>();

            if (users != null)
            {
                users.Where(x => x.IsSiteAdmin)
                  .ToList()
                  .ForEach((user) =>
                  {
                      siteCollectionAdministrator.Add(new SharePointUser
                      {
                          Email = user.Email,
                          Id = user.Id,
                          LoginName = user.LoginName,
                          PrincipalType = CSOMEnumMapper.Map(
                  (PrincipalType)Enum.Parse(typeof(PrincipalType), user.PrincipalType.ToString())),
                          Title = user.Title
                      });
                  });
            }

            var site = _csom.GetSiteDetails(siteUrl, retryCount);
            return new SharePointSiteDetail { CollectionAdministrators = siteCollectionAdministrator, Title = site.Title };
        }
    }
}
