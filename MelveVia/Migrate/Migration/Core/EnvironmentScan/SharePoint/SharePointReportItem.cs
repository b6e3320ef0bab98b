/*
 * Report item that adds a library name and an external-sharing flag to the base item, and passes
 * the OneDrive report type to the base.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointReportItem: ReportItemBase
    {
        public SharePointReportItem() : base(EnvironmentScanReportType.OneDrive)
        {
            
        }
        public string Library { get; set; }

        
        public bool SharedExternally { get; set; }
    }
}
