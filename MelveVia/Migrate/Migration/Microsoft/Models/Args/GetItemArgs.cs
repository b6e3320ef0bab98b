/*
 * Holds the inputs for fetching a single SharePoint item. The list id and site URL are required
 * and checked at construction, and the other identifiers (unique id, list item id, folder URL,
 * library) are assigned afterwards. SiteUrl is read-only once built, while ListUniqueId keeps a
 * setter that skips the emptiness check.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Microsoft.Models.Args
{
    public class GetItemArgs
    {
        private string _listUniqueId;
        private int _retryCount;
        private readonly string _siteUrl;
        private IUserStatistics _statistics;
        private string _userId;
        /// <summary>
        /// Holds a SharePointDocumentLibrary object, exposed through LibraryTitle.
        /// </summary>
        private SharePointDocumentLibrary _libraryTitle;
        private string _listServerRelativeUrl;
        private string _googleFolder;
        /// <summary>
        /// Stays Guid.Empty until set, just as listItemId stays 0, so an unset identifier is still
        /// a valid value here.
        /// </summary>
        private Guid _uniqueId;
        private string _serverRelativeFolderUrl;
        private int listItemId;
        /// <summary>
        /// Defaults to true, so the description column is included unless a caller turns it off.
        /// </summary>
        private bool includeDescriptionColumn = true;

        public GetItemArgs(string listUniqueId, string siteUrl)
        {
            ThrowIf.Argument.IsEmpty(listUniqueId);
            ThrowIf.Argument.IsEmpty(siteUrl);
            ListUniqueId = listUniqueId;
            _siteUrl = siteUrl;
        }

        public string ListUniqueId { get => _listUniqueId; set => _listUniqueId = value; }

        public int RetryCount { get => _retryCount; set => _retryCount = value; }

        public string SiteUrl => _siteUrl;

        public IUserStatistics Statistics { get => _statistics; set => _statistics = value; }

        public string UserId { get => _userId; set => _userId = value; }

        public SharePointDocumentLibrary LibraryTitle { get => _libraryTitle; set => _libraryTitle = value; }

        public string ListServerRelativeUrl { get => _listServerRelativeUrl; set => _listServerRelativeUrl = value; }

        public string GoogleFolder { get => _googleFolder; set => _googleFolder = value; }

        public Guid UniqueId { get => _uniqueId; set => _uniqueId = value; }

        public string ServerRelativeFolderUrl { get => _serverRelativeFolderUrl; set => _serverRelativeFolderUrl = value; }

        public int ListItemId { get => listItemId; set => listItemId = value; }
        public bool IncludeDescriptionColumn { get => includeDescriptionColumn; set => includeDescriptionColumn = value; }
    }
}
