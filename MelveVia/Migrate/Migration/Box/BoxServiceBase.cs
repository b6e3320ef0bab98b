/*
 * Shared base for Box services. The constructor creates a BoxRequest, which authenticates
 * immediately, and a retry executer; derived classes add SetUp. The listing methods page through
 * Box endpoints with limit and offset, sending each request through the retry executer and
 * deserialising the JSON. They stop when the summed entry count reaches the reported total or a
 * page comes back empty. GetAllFilesFolders loads the user's favorites into _favorites before
 * walking the tree, and Parse reads that list to flag items, so it depends on that load having
 * happened.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Migration.Core;
using NLog;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using static MelveVia.Migrate.Migration.Box.BoxUserExporter;

namespace MelveVia.Migrate.Migration.Box
{
    /// <summary>
    /// base class for common Box service methods
    /// </summary>
    public abstract partial class BoxServiceBase
    {
        private static readonly Logger _logger = LogManager.GetLogger("BoxServiceBase");
        /// <summary>
        /// Created in the constructor and used for every API call in this class.
        /// </summary>
        protected BoxRequest _request;
        protected string _adminEmail;
        protected string _userId;
        /// <summary>
        /// Sent as the acting-user id on each request made here.
        /// </summary>
        protected string _userBoxId;
        protected Configuration _configuration;

        /// <summary>
        /// Set by GetAllFilesFolders and read by Parse; it is null until GetAllFilesFolders has
        /// run.
        /// </summary>
        private List<BoxItem> _favorites;

        protected readonly IRetryExecuter _retryExecuter;

        /// <summary>
        /// Set up any web or remote requests
        /// </summary>
        public abstract void SetUp();

        /// <summary>
        /// Constructing the BoxRequest throws BoxException if authentication fails, so a service
        /// never exists without a token.
        /// </summary>
        protected BoxServiceBase(Configuration configuration, string userId, string adminEmail, bool isTestConnection = false, int platformConnectionId = 0)
        {
            _configuration = configuration;
            _userId = userId;
            _adminEmail = adminEmail;

            _request = new BoxRequest(_configuration, _userId, adminEmail, isTestConnection, platformConnectionId);
            var retryCount = _configuration.BoxRetryCountExport;
            var executerConfig = new RetryExecuterManualConfiguration(retryCount, BoxRequest.SLEEP_TIME,
                10000);
            _retryExecuter = new RetryExecuterBase(executerConfig);
        }

        #region sync methods
        public List<BoxItem> GetAllFilesFolders(string parentFolderId, NameValueCollection parameters, string parentFolderName, int limit, ProcessBoxItemDelegate processItem, int alternateRootFolderDepth = 0)
        {
            try
            {
                // Favorites are fetched again, 100 per page, on each call, replacing the earlier
                // list.
                _favorites = GetFavorites(100);
                //favorites does not appear if we pull using https://api.box.com/2.0/folders/{id}/.
                // traverse over root folder to pull favorites
                var traverseFolder = !BoxConstants.RootFolderId.Equals(parentFolderId);

                return RecursiveFiles(parentFolderId, parameters, parentFolderName, limit, processItem, traverseFolder,
                    alternateRootFolderDepth);
            }
            catch (BoxException wex)
            {
                _logger.Warn(wex, wex.Message);
                throw;
            }
        }

        /// <summary>
        /// Pages through groups. For example, with limit 100 and 250 groups, pages of 100, 100 and
        /// 50 bring current to 250 and end the loop. The empty-page break stops the loop if
        /// TotalCount is never matched exactly. Unlike GetUsers, a BoxException is logged and null
        /// is returned.
        /// </summary>
        public List<BoxGroup> GetGroups(int limit)
        {
            try
            {
                _logger.Debug("Get Groups");
                var offset = 0;
                var current = 0;
                List<BoxGroup> groups = new List<BoxGroup>();
                BoxCollection<BoxGroup> result;
                do
                {
                    var url = BoxEndPoints.GroupsEndpointString(new NameValueCollection(), new BoxPaging() { Limit = limit, Offset = offset });
                    result = JsonConvert.DeserializeObject<BoxCollection<BoxGroup>>(_retryExecuter.Execute(() => _request.Request(url,
                        null,
                        RequestMethod.Get, _userBoxId), $"{nameof(GetGroups)} {url}"));
                    groups.AddRange(result.Entries);
                    if (result.Entries.Count == 0) break;
                    offset += limit;
                    current += result.Entries.Count;
                } while (result.TotalCount != current);
                _logger.Debug("Got {0} Groups", groups.Count);
                return groups;
            }
            catch (BoxException wex)
            {
                _logger.Warn(wex, wex.Message);
            }

            return null;
        }

        public List<BoxUser> GetUsers(int limit, string filterTerm = null, System.Threading.CancellationToken? cancellationToken = null)
        {
            BoxCollection<BoxUser> result;
            try
            {
                _logger.Debug("Get Users");
                var offset = 0;
                var current = 0;
                // The fields list is built from BoxUser's query keys; filter_term is added only
                // when given.
                var parameters = new NameValueCollection { { @"fields", ObjectExtensions.ToQueryKeys(new BoxUser(), ",") } };
                if (filterTerm != null) parameters.Add("filter_term", filterTerm);
                var users = new List<BoxUser>();
                do
                {
                    // Cancellation is checked before each page, so a cancelled token stops paging
                    // between requests.
                    cancellationToken?.ThrowIfCancellationRequested();
                    var url = BoxEndPoints.UserEndpointString(parameters, new BoxPaging() { Limit = limit, Offset = offset });
                    result = JsonConvert.DeserializeObject<BoxCollection<BoxUser>>(_retryExecuter.Execute(() => _request.Request(url,
                        null,
                        RequestMethod.Get, _userBoxId), $"{nameof(GetUsers)} {url}"));
                    users.AddRange(result.Entries);
                    if (result.Entries.Count == 0) break;
                    offset += limit;
                    current += result.Entries.Count;
                } while (result.TotalCount != current);
                _logger.Debug("Got {0} Users", users.Count);
                return users;
            }
            catch (BoxException wex)
            {
                _logger.Warn(wex, wex.Message);
                throw;
            }
        }

        /// <summary>
        /// Lists the user's collections, takes the one whose name is exactly "Favorites", and pages
        /// through its items. It returns an empty list when no collection matches. On a
        /// BoxException, it returns whatever pages were collected before the failure.
        /// </summary>
        public List<BoxItem> GetFavorites(int limit)
        {
            var favorites = new List<BoxItem>();
            try
            {
                _logger.Debug("Get User Favorites");
                var offset = 0;
                var current = 0;

                var parameters = new NameValueCollection { { @"fields", ObjectExtensions.ToQueryKeys(new BoxUser(), ",") } };

                var url = BoxEndPoints.CollectionEndpointString(parameters, new BoxPaging() { Limit = limit, Offset = offset });
                var boxCollection = JsonConvert.DeserializeObject<BoxCollection<BoxItem>>(_retryExecuter.Execute(() => _request.Request(url,
                    null,
                    RequestMethod.Get, _userBoxId), $"{nameof(GetFavorites)} {url}"));
                if (boxCollection?.Entries == null)
                {
                    _logger.Debug("No favorite collections founded");
                    return favorites;
                }

                var favoriteCollection = boxCollection.Entries.FirstOrDefault(x => x.Name.Equals("Favorites"));

                if (favoriteCollection != null)
                {
                    var favoritesId = favoriteCollection.Id;
                    if (!string.IsNullOrEmpty(favoritesId))
                    {
                        do
                        {
                            // offset still starts at 0 here, because the collections request above
                            // did not advance it.
                            url = BoxEndPoints.CollectionItemsEndpointString(favoritesId, parameters,
                                new BoxPaging() { Limit = limit, Offset = offset });
                            boxCollection = JsonConvert.DeserializeObject<BoxCollection<BoxItem>>(_retryExecuter.Execute(() => _request.Request(url,
                                null,
                                RequestMethod.Get, _userBoxId), $"{nameof(GetFavorites)} {url}"));
                            favorites.AddRange(boxCollection.Entries);
                            if (boxCollection.Entries.Count == 0) break;
                            offset += limit;
                            current += boxCollection.Entries.Count;
                        } while (boxCollection.TotalCount != current);

                        _logger.Debug("Got {0} User Favorites", favorites.Count);
                    }
                }
                else _logger.Debug("No favorite collection founded");
            }
            catch (BoxException wex)
            {
                _logger.Warn(wex, wex.Message);
            }

            return favorites;
        }
        #endregion sync methods

        /// <summary>
        /// Builds the item's path and, when processItem is given, hands the item to the caller. For
        /// example, with separator sep, url "A" and name "B" give "A" sep "B", which then gets sep
        /// prepended. An empty url gives sep "B".
        /// </summary>
        private string Parse(string url, BoxItem item, ProcessBoxItemDelegate processItem, out bool validPermission, bool traverseFolder, int numberFolder)
        {
            validPermission = true;

            if (_favorites.Any(x => x.Id == item.Id))
            {
                item.Favorite = true;
            }
            var path = url;
            if (!string.IsNullOrEmpty(path)) path += BoxConstants.FolderSeparator;

            path += item.Name;

            if (!path.StartsWith(BoxConstants.FolderSeparator)) path = BoxConstants.FolderSeparator + path;

            if (processItem != null)
            {
                if (traverseFolder)
                {
                    // Drops the first numberFolder entries of the item's path collection; if none
                    // remain, the parent id is set to "0".
                    item.PathCollection.Entries.RemoveRange(0, numberFolder);
                    if (!item.PathCollection.Entries.Any())
                        item.Parent.Id = @"0";
                }
                var collaborators = new BoxCollection<BoxCollaboration>();
                // Collaborations are fetched only when the sharing type is not None; otherwise an
                // empty collection is passed.
                if (_configuration.BoxDocumentSharingType != DocumentEmailSharingType.None)
                {
                    collaborators = GetCollaborations(item, path);
                }
                // The delegate's result becomes validPermission; without a delegate it stays true.
                validPermission = processItem(item, collaborators);
            }

            return path;
        }

        /// <summary>
        /// Query Box API for user email
        /// </summary>
        /// <exception cref="BoxException"></exception>
        protected string GetUserEmail(string domain)
        {
            // The address is built locally by AsUserEmailHelper from _userId and domain, and a
            // BoxException is thrown if it fails the email format check.
            var emailQuery = AsUserEmailHelper.ImportExportAsEmailAddress(_userId, domain);

            if (!StringUtil.IsValidEmail(emailQuery))
            {
                throw new BoxException(emailQuery + " is not a valid email address");
            }

            return emailQuery;
        }
    }
}
