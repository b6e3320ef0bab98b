/*
 * Describes a live report's configuration, item, failure flag, size in bytes and generation time.
 * MigrationItemId stays null unless set.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetLiveReportInfoResponse
    {
        public Guid ConfigurationId { get; set; }

        public string MigrationItemId { get; set; }

        public bool FailureItemsReport { get; set; }

        public long ReportDataSizeBytes { get; set; }

        public DateTime GeneratedOn { get; set; }
    }
}
