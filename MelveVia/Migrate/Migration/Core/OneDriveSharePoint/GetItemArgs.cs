using MelveVia.Migrate.Common;
using System;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Arguments for reading a single item. It can be found by UniqueId, by ListItemId or by folder
    /// address.
    /// </summary>
    public class GetItemArgs
    {
        /// <summary>
        /// Gets or sets the Library value.
        /// </summary>
        public InternalSharePointList Library { get; set; }

        /// <summary>
        /// Gets or sets the ListUniqueId value.
        /// </summary>
        public string ListUniqueId { get; set; }

        /// <summary>
        /// Gets or sets the ProcessItem value.
        /// </summary>
        public Delegates.ProcessOneDriveItemDelegate ProcessItem { get; set; }

        /// <summary>
        /// Gets or sets the RetryCount value.
        /// </summary>
        public int RetryCount { get; set; }

        /// <summary>
        /// Gets the SiteUrl value.
        /// </summary>
        public string SiteUrl { get; }

        /// <summary>
        /// Gets or sets the Statistics value.
        /// </summary>
        public IUserStatistics Statistics { get; set; }

        /// <summary>
        /// Gets or sets the UserId value.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the LibraryTitle value.
        /// </summary>
        public SharePointDocumentLibrary LibraryTitle { get; set; }

        public string ListServerRelativeUrl { get; set; }

        public string GoogleFolder { get; set; }

        public bool IsGoogle { get; set; }

        public Guid UniqueId { get; set; }

        /// <summary>
        /// Server-relative address of the folder that holds the item.
        /// </summary>
        public string ServerRelativeFolderUrl { get; set; }

        public int ListItemId { get; set; }

        /// <summary>
        /// Gets or sets the IncludeDescriptionColumn value.
        /// </summary>
        public bool IncludeDescriptionColumn { get; set; } = true;

        /// <summary>
        /// List id and site URL must both be non-empty; only these two are set here.
        /// </summary>
        public GetItemArgs(string listUniqueId, string siteUrl)
        {
            ThrowIf.Argument.IsEmpty(listUniqueId, nameof(listUniqueId));
            ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
            this.ListUniqueId = listUniqueId;
            SiteUrl = siteUrl;
        }
    }
}
