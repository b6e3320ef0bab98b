/*
 * Tracks metadata lists on one SharePoint site by title and reads and writes their rows as
 * TeamMetadataEntry objects. The constructor resolves the Graph site id from the URL once.
 * SetUpMetadata and TryGetExistingMetadataItems find a list by name through Graph, with
 * SetUpMetadata creating the list and its note columns when none is found, and both record the
 * title and list id in _fsListNameztoIds. GetMetadataIdByListTitle reads only that cache, so one
 * of those two calls must run first for a title. UpdateMetadata bulk-writes entries through CSOM,
 * GetMetadataItems reads them back through MapListItemsToMetadataEntries, and RemoveList deletes a
 * list through Graph and evicts its cached titles.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata
{
    /// <summary>
    /// Creates, reads and writes the metadata list on one site. Titles already resolved are cached
    /// per instance, and RemoveList drops the titles that map to the removed list.
    /// </summary>
    public class TeamMetadataManager : ITeamMetadataManager
    {
        private static readonly Logger _logger = LogManager.GetLogger(Globals.LOGGER_PREFIX + nameof(TeamMetadataManager));
        /// <summary>
        /// These are the four note columns created on each new list and requested when reading
        /// rows. The list is static, so every instance shares it. The Ex_ListId column is not in it
        /// and is passed separately when reading and writing.
        /// </summary>
        private static List<string> customList = new List<string> { SharePointHelper.TeamsCustomList_UniqueCol_SourceItemId, SharePointHelper.TeamsCustomList_UniqueCol_DestinationItemId, SharePointHelper.TeamsCustomList_UniqueCol_ItemType, SharePointHelper.TeamsCustomList_UniqueCol_AdditionalData };
        private readonly string _spWebUrl;
        private readonly IOneDriveCsom _csom;
        private readonly IGraphService _graphservice;
        private readonly string _graphSiteId;
        /// <summary>
        /// Title-to-list-id cache. Keys use the default case-sensitive comparison while the Graph
        /// lookup ignores case, so "Teams" and "teams" become two keys that can hold the same id.
        /// </summary>
        private readonly Dictionary<string, string> _fsListNameztoIds = new Dictionary<string, string>();

        public TeamMetadataManager(IGraphService graphService, IOneDriveCsom csom, string siteUrl)
        {
            ThrowIf.Argument.IsNull(graphService, nameof(graphService));
            ThrowIf.Argument.IsNull(csom, nameof(csom));
            ThrowIf.Argument.IsNull(siteUrl, nameof(siteUrl));

            try
            {
                _spWebUrl = siteUrl;
                _graphservice = graphService;
                _csom = csom;
                // The site id is resolved once and reused for every Graph call. If resolution
                // throws, the error is logged and rethrown, so no instance is built without it.
                _graphSiteId = _csom.GetSiteIdByUrl(_spWebUrl);
            }
            catch (Exception e)
            {
                string type = Globals.LOGGER_PREFIX + nameof(TeamMetadataManager);
                _logger.Error(e, "Error trying to initialize all variables", type);
                throw;
            }
        }

        /// <summary>
        /// Get the metadata item id by the item title
        /// </summary>
        /// <param name="listTitle">Title of Team within folder list</param>
        /// <returns>string</returns>
        public string GetMetadataIdByListTitle(string listTitle)
        {
            string retVal = string.Empty;
            // Only the cache is consulted. A title not yet passed to SetUpMetadata or found by
            // TryGetExistingMetadataItems in this instance gives an empty string and a warning,
            // even when the list exists on the site.
            if (_fsListNameztoIds.TryGetValue(listTitle, out string itemId))
            {
                retVal = itemId;
            }
            else
            {
                _logger.Warn("Failed to get Metadata Item by ID: {0}", listTitle);
            }
            return retVal;
        }

        /// <summary>
        /// This method creates the metadata folder list if it does not already exist.
        /// </summary>
        /// <param name="metadataListTitle">The item title identifying which list to set up</param>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public void SetUpMetadata(string metadataListTitle)
        {
            ThrowIf.Argument.IsEmpty(metadataListTitle, nameof(metadataListTitle));

            try
            {
                _logger.Trace("Start call: {0}", metadataListTitle);

                // We can return immediately if we are tracking this list title already
                if (_fsListNameztoIds.ContainsKey(metadataListTitle)) { return; }

                if (string.IsNullOrEmpty(metadataListTitle))
                {
                    throw new ArgumentNullException(metadataListTitle);
                }
                // Titles over 50 characters throw before any Graph or CSOM call. A 51-character
                // title gives ArgumentException, which the catch logs and rethrows.
                if (metadataListTitle.Length > 50)
                {
                    throw new ArgumentException($"{nameof(metadataListTitle)} exceeds 50 characters");
                }

                // A list whose Graph name matches without regard to case is reused as is; its
                // columns are not created or checked.
                string id = GetMetadataItemIdByNameFromGraph(metadataListTitle);
                if (!string.IsNullOrEmpty(id))
                {
                    _logger.Trace("{0} item already exists", metadataListTitle);
                } // End of if
                else
                {
                    _logger.Trace("{0} does not exist. Creating list.", metadataListTitle);

                    // Create list
                    InternalSharePointList internalSPList = _csom.CreateSharePointList(
                        _spWebUrl,
                        metadataListTitle,
                        true,
                        100,
                        false,
                        false);
                    // The CSOM Guid becomes the cached id string, the same form that
                    // UpdateMetadata and GetMetadataItems later parse back with new Guid.
                    id = internalSPList.Id.ToString();

                    // Create all necessary columns
                    foreach (string columnName in customList)
                    {
                        // If creating any column throws, the title is not cached and the exception
                        // is rethrown. A later call for the same title then finds the list through
                        // Graph and goes straight to caching it.
                        string columnSchema = SharePointHelper.NoteFieldSchema(columnName);
                        _csom.CreateListFieldFromXml(_spWebUrl, columnName, internalSPList.Id, columnSchema, false);
                    } // End of foreach
                } // End of else

                // Add to collection of folder list names to metadata list ids
                if (!_fsListNameztoIds.ContainsKey(metadataListTitle))
                {
                    // Both branches end here, so a found list and a newly created one are cached
                    // alike.
                    _fsListNameztoIds.Add(metadataListTitle, id);
                } // End of if
            }
            catch (Exception e)
            {
                string info = "Error creating metadata folder";
                _logger.Error(e, info, metadataListTitle);
                throw;
            }
        }

        /// <summary>
        /// This method will gather all the metadata list items by the provided _spWebUrl and metadataListTitle.
        /// </summary>
        /// <param name="metadataListTitle">Metadata list title</param>
        /// <param name="items">Items found returned out</param>
        /// <returns>bool: true (if succeeded)</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public bool TryGetExistingMetadataItems(string metadataListTitle, out List<TeamMetadataEntry> items)
        {
            ThrowIf.Argument.IsEmpty(metadataListTitle, nameof(metadataListTitle));

            // items is set to an empty list first, so a false return still hands back a non-null,
            // empty list.
            items = new List<TeamMetadataEntry>();
            try
            {
                // The cache is tried before Graph, and only an id found through Graph is added to
                // it below.
                string listId = (_fsListNameztoIds.TryGetValue(metadataListTitle, out string cachedListId))
                    ? cachedListId
                    : GetMetadataItemIdByNameFromGraph(metadataListTitle);

                if (string.IsNullOrEmpty(listId))
                {
                    _logger.Trace("List does not exist under _spWebUrl: {0}", metadataListTitle);
                    // false means only that no list with this name exists; lookup and read
                    // failures throw instead.
                    return false;
                }

                if (!_fsListNameztoIds.ContainsKey(metadataListTitle))
                {
                    _fsListNameztoIds.Add(metadataListTitle, listId);
                }

                items = GetMetadataItems(listId);
                return true;
            }
            catch (Exception e)
            {
                string type = "Error getting metadata items";
                _logger.Error(e, type, metadataListTitle);
                throw;
            }
        }

        public void UpdateMetadata(string metadataListId, List<TeamMetadataEntry> metadata, bool updateExistingItems = false)
        {
            ThrowIf.Argument.IsEmpty(metadataListId, nameof(metadataListId));
            ThrowIf.Argument.IsNull(metadata, nameof(metadata));

            try
            {
                // An empty list returns before any CSOM call, so nothing is written.
                if (!metadata.Any())
                {
                    return;
                }

                _logger.Trace("Start call: {0}", metadataListId);
                List<List<KeyValuePair<string, string>>> rowInsertValues = new List<List<KeyValuePair<string, string>>>();
                foreach (TeamMetadataEntry fsitem in metadata)
                {
                    // Each entry becomes one row of column/value pairs. The item type is written
                    // as its enum name, which MapListItemsToMetadataEntries turns back with
                    // Enum.Parse.
                    List<KeyValuePair<string, string>> colValues = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>(SharePointHelper.TeamsCustomList_UniqueCol_SourceItemId, fsitem.TeamMetadataSourceId),
                        new KeyValuePair<string, string>(SharePointHelper.TeamsCustomList_UniqueCol_DestinationItemId, fsitem.TeamMetadataDestinationId),
                        new KeyValuePair<string, string>(SharePointHelper.TeamsCustomList_UniqueCol_ItemType, fsitem.TeamMetadataItemType.ToString()),
                        new KeyValuePair<string, string>(SharePointHelper.TeamsCustomList_UniqueCol_AdditionalData, fsitem.TeamMetadataAdditionalData)
                    };

                    // ListItemId adds a fifth pair only when positive. An entry with the default 0
                    // sends four pairs, while one with ListItemId 7 also sends Ex_ListId "7".
                    if (fsitem.ListItemId > 0)
                        colValues.Add(new KeyValuePair<string, string>(SharePointHelper.TeamsCustomList_UniqueCol_Ex_ListId, fsitem.ListItemId.ToString()));

                    rowInsertValues.Add(colValues);
                }

                // metadataListId must be a Guid string; anything else makes new Guid throw
                // FormatException, which is logged and rethrown. updateExistingItems is passed
                // through unchanged.
                _csom.BulkInsertListItems(_spWebUrl, new Guid(metadataListId), rowInsertValues, updateExistingItems);
            }
            catch (Exception e)
            {
                string type = "Unable to update metadata list";
                _logger.Error(e, type, metadataListId);
                throw;
            }
        }

        /// <summary>
        /// This method will gather all the metadata list items by _spWebUrl using _csom's ReadListItems.
        /// </summary>
        /// <param name="metadataListId">Metadata list id</param>
        /// <returns>List of TeamMetadataEntry found</returns>
        /// <exception cref="ArgumentException"></exception>
        public List<TeamMetadataEntry> GetMetadataItems(string metadataListId)
        {
            ThrowIf.Argument.IsEmpty(metadataListId, nameof(metadataListId));

            try
            {
                _logger.Trace("Start call: {0}", metadataListId);
                // Requests the four shared columns, plus Ex_ListId as a separate argument.
                List<CustomListItem> listItems = _csom.ReadListItems(_spWebUrl, new Guid(metadataListId),
                        customList,
                        SharePointHelper.TeamsCustomList_UniqueCol_Ex_ListId
                    );

                return MapListItemsToMetadataEntries(listItems);
            }
            catch (Exception e)
            {
                string type = "Error getting metadata items";
                _logger.Error(e, type, metadataListId);
                throw;
            }
        }

        /// <summary>
        /// Get the Id of the metadata folder list by the _spWebUrl and metadataListItem title.
        /// </summary>
        /// <param name="name">The title of the metadata list item</param>
        /// <returns>string of the Id or string.Empty if not found</returns>
        private string GetMetadataItemIdByNameFromGraph(string name)
        {
            // retVal holds the name being searched for, not the result; the result is returned
            // directly below.
            string retVal = name;
            _logger.Trace("Start call - name:{0}", retVal);

            // All lists on the site are fetched on every call, with no caching here. A null result
            // makes the null-conditional below yield no match and an empty string.
            List<global::Microsoft.Graph.Models.List> lists = _graphservice.Sites
                .GetSiteSharePointLists(_graphSiteId);

            // The first list whose Name equals the requested name, ignoring case, wins.
            global::Microsoft.Graph.Models.List matchingList = lists?
                .FirstOrDefault(m =>
                    string.Equals(m.Name, retVal, StringComparison.InvariantCultureIgnoreCase));

            if (matchingList is not null)
            {
                string url = matchingList.WebUrl;
                _logger.Trace("Item already exists. Final URL: {0}", url);
                return matchingList.Id;
            }

            return string.Empty;
        }

        public List<TeamMetadataEntry> MapListItemsToMetadataEntries(List<CustomListItem> listItems)
        {
            TeamMetadataEntry entry;
            List<TeamMetadataEntry> retVal = new List<TeamMetadataEntry>();
            // Null or empty input gives an empty list rather than null.
            if (listItems is null || !listItems.Any())
            {
                return retVal;
            } // End of if

            string itemTypeName;
            foreach (CustomListItem item in listItems)
            {
                entry = new TeamMetadataEntry
                {
                    ListItemId = item.Id
                };

                // A field missing from Fields leaves the property at its default, which is null
                // for strings. A present value that is not a string throws InvalidCastException.
                if (item.Fields.TryGetValue(SharePointHelper.TeamsCustomList_UniqueCol_SourceItemId, out object sourceId))
                    entry.TeamMetadataSourceId = (string)sourceId;

                if (item.Fields.TryGetValue(SharePointHelper.TeamsCustomList_UniqueCol_DestinationItemId, out object destinationId))
                    entry.TeamMetadataDestinationId = (string)destinationId;

                if (item.Fields.TryGetValue(SharePointHelper.TeamsCustomList_UniqueCol_ItemType, out object itemTypeValue))
                {
                    itemTypeName = (string)itemTypeValue;
                    // Enum.Parse here is case-sensitive and throws on a name the enum lacks or on
                    // null. The exception propagates to callers such as GetMetadataItems, which
                    // log and rethrow it.
                    entry.TeamMetadataItemType = (TeamMetadataItemType)Enum.Parse(typeof(TeamMetadataItemType), itemTypeName);
                }

                if (item.Fields.TryGetValue(SharePointHelper.TeamsCustomList_UniqueCol_AdditionalData, out object additionalData))
                    entry.TeamMetadataAdditionalData = (string)additionalData;

                retVal.Add(entry);
            } // End of foreach

            return retVal;
        }

        /// <summary>
        /// Remove a list by the item list id provided using Microsoft Graph
        /// </summary>
        /// <param name="listId">List Item Id</param>
        public void RemoveList(string listId)
        {
            _logger.Trace("Start call: {0}", listId);
            // Deletes the list through Graph and drops any cached title that maps to it.
            _graphservice.Sites.RemoveSiteSharePointList(_graphSiteId, listId);
            // ToList copies the matching titles before any removal, so the dictionary is not
            // changed while it is enumerated. Ids are compared ignoring case, so a Guid string in
            // another case still matches.
            foreach (string title in _fsListNameztoIds
                .Where(kv => string.Equals(kv.Value, listId, StringComparison.OrdinalIgnoreCase))
                .Select(kv => kv.Key).ToList())
            {
                _fsListNameztoIds.Remove(title);
            }
        }
    }
}
