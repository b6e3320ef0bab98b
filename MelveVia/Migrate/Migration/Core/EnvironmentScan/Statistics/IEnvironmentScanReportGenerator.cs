/*
 * Separate entry points for producing the file-scan report and the email-scan report from the same
 * scan options.
 */
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics
{
    public interface IEnvironmentScanReportGenerator
    {
        void GenerateFileReport(BaseScanEnvironmentOptions options);
        void GenerateEmailReport(BaseScanEnvironmentOptions options);
    }
}
