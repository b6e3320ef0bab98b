namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint
{
    /// <summary>
    /// Aggregated counters for a document-site scan, added to the shared file report data.
    /// </summary>
    public class SharePointReportAnalysisDatabase : FileReportDataBase
    {
        public SharePointReportAnalysisDatabase() { }

        public SharePointReportAnalysisDatabase(FileReportDataBase data) : base(data) { }

        /// <summary>
        /// Total number of site collection administrators.
        /// </summary>
        public long TotalSiteCollectionAdministrators { get; set; }
        /// <summary>
        /// Number of libraries whose last change is more than 12 months old.
        /// </summary>
        public long TotalLibraryCountLastModifiedOver12Months { get; set; }
        /// <summary>
        /// Number of libraries with no content.
        /// </summary>
        public long TotalLibraryCountEmpty { get; set; }

        /// <summary>
        /// Count of libraries where minor or major versioning is enabled
        /// </summary>
        public long TotalLibraryCountVersioningEnabled { get; set; }
        /// <summary>
        /// Number of libraries scanned.
        /// </summary>
        public long TotalLibraryCount { get; set; }
        /// <summary>
        /// Count of files that are checked out.
        /// </summary>
        public long TotalCheckedOutFiles { get; set; }
    }
}
