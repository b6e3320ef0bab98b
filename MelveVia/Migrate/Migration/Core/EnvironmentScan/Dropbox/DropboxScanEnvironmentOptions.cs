/*
 * Dropbox scan options; the only override is ReportType, which returns Dropbox so code that holds
 * the base options type can tell this variant apart.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Dropbox;

public class DropboxScanEnvironmentOptions : BaseScanEnvironmentOptions
{
    public DropboxScanEnvironmentOptions()
    {
            
    }

    public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.Dropbox;
}
