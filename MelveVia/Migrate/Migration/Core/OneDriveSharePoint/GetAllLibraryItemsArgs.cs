using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Arguments for reading every item of one library. SiteUrl, ListUniqueId and BatchSizeExport
    /// are fixed by the constructor; the rest is set by the caller.
    /// </summary>
    public class GetAllLibraryItemsArgs
    {
        /// <summary>
        /// Gets or sets the IsEnvironmentScan value.
        /// </summary>
        public bool IsEnvironmentScan { get; set; }

        /// <summary>
        /// Gets the BatchSizeExport value.
        /// </summary>
        public int BatchSizeExport { get; }

        /// <summary>
        /// Gets or sets the Library value.
        /// </summary>
        public InternalSharePointList Library { get; set; }

        /// <summary>
        /// Gets or sets the ListUniqueId value.
        /// </summary>
        public string ListUniqueId { get; set; }

        /// <summary>
        /// Gets or sets the ProcessReportItem value.
        /// </summary>
        public Delegates.ProcessReportItemDelegate ProcessReportItem { get; set; }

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
        /// Gets or sets the TestRead value.
        /// </summary>
        public bool TestRead { get; set; }

        /// <summary>
        /// Gets or sets the UserContext value.
        /// </summary>
        public SharePointScanProcessUserContext UserContext { get; set; }

        /// <summary>
        /// Gets or sets the PagingInfo value.
        /// </summary>
        public string PagingInfo { get; set; }

        /// <summary>
        /// Gets or sets the UserId value.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the SharePointDocumentLibrary value.
        /// </summary>
        public SharePointDocumentLibrary SharePointDocumentLibrary { get; set; }

        /// <summary>
        /// Server-relative address of the list the items are read from.
        /// </summary>
        public string ListServerRelativeUrl { get; set; }

        /// <summary>
        /// Folder used when the source is a Google drive rather than a library.
        /// </summary>
        public string GoogleFolder { get; set; }

        public bool IsGoogle { get; set; }

        public Delegates.PreProcessDelegate PreProcess { get; set; }

        /// <summary>
        /// Marks a Google shared drive, as distinct from a personal Google drive.
        /// </summary>
        public bool IsGoogleSharedDrive { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add fields without a null check.
        /// </summary>
        public List<string> CustomFields { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the IncludeDescriptionColumn value.
        /// </summary>
        public bool IncludeDescriptionColumn { get; set; } = true;

        /// <summary>
        /// Fails fast on an empty site URL or list id, before any field is set.
        /// </summary>
        public GetAllLibraryItemsArgs(Configuration configuration, string listUniqueId, string siteUrl)
        {
            ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
            ThrowIf.Argument.IsEmpty(listUniqueId, nameof(listUniqueId));
            this.ListUniqueId = listUniqueId;
            SiteUrl = siteUrl;

            // The batch size is read once from configuration, taking the on-premise value when
            // IsSharePointOnPremise(true) holds and the online value otherwise.
            BatchSizeExport = configuration.IsSharePointOnPremise(true) ? configuration.SharePointOnPremiseBatchSizeExport : configuration.SharePointBatchSizeExport;
        }
    }
}
