/*
 * Google Drive analysis totals: the shared file report figures plus external sharing and ownership
 * counts and counts of distinct domain and external users.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class GoogleDriveReportAnalysisData : FileReportDataBase
    {
        public GoogleDriveReportAnalysisData()
        {
        }

        /// <summary>
        /// Copies every shared figure from an existing FileReportDataBase through the base copy
        /// constructor; the Drive-specific counts declared here stay at zero.
        /// </summary>
        public GoogleDriveReportAnalysisData(FileReportDataBase data): base (data)
        {
        }

        public long FolderCountSharedExternally { get; set; } = 0;
        public long FileCountSharedExternally { get; set; } = 0;
        public long FolderCountOwnedExternally { get; set; } = 0;
        public long FileCountOwnedExternally { get; set; } = 0;
        public long UniqueDomainUsers { get; set; } = 0;
        public long UniqueExternalUsers { get; set; } = 0;
        public long UsersDifferentfromOwnerCount { get; set; } = 0;
    }
}
