/*
 * Read side of the statistics gathered during an environment scan. Summary file data, summary
 * email figures, file errors and mail result stats each come through their own getter, and Clear
 * resets what has been gathered. File errors come back as an IEnumerable rather than a list.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.File;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics
{
    public interface IEnvironmentStatisticsAggregator
    {
        FileReportDataBase GetSummaryFileReport();
        EmailStats GetSummaryEmailReport();
        IEnumerable<ScanErrorEntity> GetFileErrorsDeffered();
        MailScanResults GetMailResultStats();
        void Clear();
    }
}
