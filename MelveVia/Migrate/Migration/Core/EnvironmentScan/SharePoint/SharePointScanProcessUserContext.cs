using MelveVia.Grpc.Common.Models;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint
{
    /// <summary>
    /// Running totals for a single user's scan, gathered while that user is processed.
    /// </summary>
    public class SharePointScanProcessUserContext : ScanProcessUserContextBase
    {
        public string SiteTitle;

        public bool IsTeamSite;
        /// <summary>
        /// Total count of all libraries for user
        /// </summary>
		public int TotalUserLibraries;
        /// <summary>
        /// Total of all checked out files for user.
        /// </summary>
		public long TotalUserCheckedOutFiles;

        /// <summary>
        /// Total of all permissions that are external for user.
        /// </summary>
		public long TotalUserExternalPermissionCount;

        /// <summary>
        /// Total count of all libraries that are empty for user.
        /// </summary>
        public int TotalUserLibraryCountEmpty;

        /// <summary>
        /// Total count of all libraries where minor ormajor versioning is enabled for user.
        /// </summary>
		public int TotalUserLibraryCountVersioningEnabled;

        /// <summary>
        /// Total count of all libraries that were modified over 12 months for user.
        /// </summary>
        public int TotalUserLibraryCountLastModifiedOver12Months;

        /// <summary>
        /// Total number of site collection administrators.
        /// </summary>
        public int TotalSiteCollectionAdministrators;

        private bool _reportOnFilePermissions;

        public SharePointScanProcessUserContext()
        {
            // These zeros are the field defaults anyway; the other constructor does not set them
            // and gets the same result.
            TotalUserCheckedOutFiles = 0;
            TotalUserExternalPermissionCount = 0;
            TotalUserLibraries = 0;
            TotalUserLibraryCountEmpty = 0;
            TotalUserLibraryCountVersioningEnabled = 0;
            TotalUserLibraryCountLastModifiedOver12Months = 0;
            TotalSiteCollectionAdministrators = 0;
        }

        /// <summary>
        /// Takes the export and import user names, folder and import type from the item; the item
        /// must not be null.
        /// </summary>
        public SharePointScanProcessUserContext(SharePointItemContext sharePointItemContext, bool reportOnFilePermissions):
            base(sharePointItemContext.Item.ExportUserName, sharePointItemContext.Item.ImportUserName, sharePointItemContext.Item.Folder, sharePointItemContext.Item.ImportType)
        {
            ReportOnFilePermissions = reportOnFilePermissions;
        }

        public bool ReportOnFilePermissions
        {
            get { return _reportOnFilePermissions; }

            set { _reportOnFilePermissions = value; }
        }
    }
}
