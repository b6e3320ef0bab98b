/*
 * Contract for producing the mail-scan HTML report from a configuration, scan options and mail
 * scan results, with a list of reports passed alongside them.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Report
{
    public interface IHtmlMailReportWriter
    {
        void GenerateReport(Configuration configuration, BaseScanEnvironmentOptions options, MailScanResults scanResults, List<string> reports);
    }
}
