/*
 * Names a scan report and its path for one configuration. Both strings start empty.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetScanReportInfoResponse
    {
        public Guid ConfigurationId { get; set; }

        public string ReportName { get; set; } = string.Empty;

        public string ReportPath { get; set; } = string.Empty;
    }
}
