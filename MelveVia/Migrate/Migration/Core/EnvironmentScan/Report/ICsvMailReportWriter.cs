/*
 * Writes CSV reports from mail scan results into an output folder and returns a list of strings. A
 * flag controls whether additional information is shown.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Report
{
    public interface ICsvMailReportWriter
    {
        List<string> GenerateReports(MailScanResults results, string outputFolder, bool showAdditionalInformation);
    }
}
