using System;
using System.Collections.Generic;
using System.IO;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;
using Xunit;

namespace MelveVia.Tests.Connectors
{
    // The file scan's HTML report as the scan process writes it: the summary page, dated in the
    // folder form, with the run state from the error ratio (up to 5 % of the items is a warning,
    // more is an error), with the row of each user the scan wrote (here a Dropbox source's columns:
    // root folder, files, folders).
    public class ScanReportTests
    {
        private static string WriteReport(long errors, long files)
        {
            var folder = Directory.CreateTempSubdirectory("scanreport").FullName;
            var configuration = new Configuration(false) { ApplicationName = "ScanTest", MigrationPlatform = MigrationPlatformExport.Dropbox };
            var writer = new HtmlFileReportWriter(configuration, folder) { ReportFileName = "report.html" };

            writer.WriteSingleUserFileReportRow(new ScanProcessUserContextBase("jdoe", "jdoe@example.test", "/data/jdoe", "User") { UserFilesCount = files });
            writer.WriteFileReportSummary(new FileReportDataBase { ErrorCount = errors, TotalFileCount = files }, new DateTime(2026, 1, 31, 13, 5, 0), new List<string>());

            var html = File.ReadAllText(Path.Combine(folder, "report.html"));
            Directory.Delete(folder, true);
            return html;
        }

        [Fact]
        public void The_summary_page_is_written_with_the_users_rows_and_the_run_state_of_its_error_ratio()
        {
            var html = WriteReport(3, 100);
            Assert.Contains("2026-01-31 13-05-00", html);
            Assert.Contains("<td>/data/jdoe</td><td class='num'>100</td><td class='num'>0</td>", html);
            Assert.Contains("state-warning", html);

            Assert.Contains("state-error", WriteReport(6, 100));
            Assert.Contains("state-success", WriteReport(0, 100));
        }
    }
}
