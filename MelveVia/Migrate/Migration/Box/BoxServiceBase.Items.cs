using System.Collections.Generic;
using System.Collections.Specialized;
using MelveVia.Migrate.Migration.Box.Models;
using Newtonsoft.Json;
using static MelveVia.Migrate.Migration.Box.BoxUserExporter;

namespace MelveVia.Migrate.Migration.Box
{
    /// <summary>
    /// The walking half of the service base: the folder tree below a folder, and the collaborations
    /// of an item.
    /// </summary>
    public abstract partial class BoxServiceBase
    {
        protected const string MEHOTD_DOWNLOAD_STREAM = "Download Box file stream";

        /// <summary>
        /// Lists the folder page by page (limit items a page), hands every item to processItem
        /// through Parse, and walks down into each folder whose processing succeeded. Returns every
        /// item found below the folder, files and folders alike, parents before their children.
        /// </summary>
        private List<BoxItem> RecursiveFiles(string parentFolderId, NameValueCollection parameters, string parentFolderName, int limit,
            ProcessBoxItemDelegate processItem, bool traverseFolder, int alternateRootFolderDepth)
        {
            var items = new List<BoxItem>();
            var offset = 0;
            int count;
            do
            {
                var url = BoxEndPoints.FoldersEndpointString(parentFolderId, parameters ?? new NameValueCollection(), new BoxPaging { Limit = limit, Offset = offset });
                var folder = JsonConvert.DeserializeObject<BoxFolder>(
                    _retryExecuter.Execute(() => _request.Request(url, null, RequestMethod.Get, _userBoxId), $"{nameof(RecursiveFiles)} {url}"),
                    new JsonSerializerSettings { Converters = new List<JsonConverter> { new BoxReadJsonConverter() } });
                var entries = folder?.ItemCollection?.Entries;
                if (entries == null)
                {
                    break;
                }

                count = entries.Count;
                foreach (var item in entries)
                {
                    var path = Parse(parentFolderName, item, processItem, out var validPermission, traverseFolder, alternateRootFolderDepth);
                    items.Add(item);
                    if (item.Type == BoxType.folder && validPermission)
                    {
                        items.AddRange(RecursiveFiles(item.Id, parameters, path, limit, processItem, traverseFolder, alternateRootFolderDepth));
                    }
                }

                offset += limit;
            }
            while (count == limit);

            _logger.Debug("Found {0} items below folder {1}", items.Count, parentFolderId);
            return items;
        }

        /// <summary>
        /// The collaborations on a folder or file, as the reader's user; none when the service
        /// refuses them.
        /// </summary>
        public BoxCollection<BoxCollaboration> GetCollaborations(BoxItem item, string itemName)
        {
            var url = item.Type == BoxType.folder
                ? BoxEndPoints.CollaborationsFolderPathEndpoint(item.Id)
                : BoxEndPoints.CollaborationsFilePathEndpoint(item.Id);
            try
            {
                return JsonConvert.DeserializeObject<BoxCollection<BoxCollaboration>>(
                    _retryExecuter.Execute(() => _request.Request(url, null, RequestMethod.Get, _userBoxId), $"{nameof(GetCollaborations)} {itemName}"))
                    ?? new BoxCollection<BoxCollaboration>();
            }
            catch (BoxException ex)
            {
                _logger.Warn(ex, "Unable to get the collaborations of {0}: {1}", itemName, ex.Message);
                return new BoxCollection<BoxCollaboration>();
            }
        }
    }
}
