using System;
using System.Collections.Generic;
using System.IO;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;
using Xunit;
using static MelveVia.Migrate.Migration.Report.EnvironmentScan.HtmlExtensions;

namespace MelveVia.Tests.Storage
{
    // The migration report and the scan reports are written inside the page frame of
    // HtmlExtensions: its run state colours the page, its file name check guards the report path,
    // its table of contents links the sections and its stat grids carry the figures.
    public class ReportFrameTests
    {
        [Fact]
        public void The_run_state_follows_the_failures_and_a_report_name_must_be_a_plain_file_name()
        {
            Assert.Equal(ReportState.Success, ComputeReportState(10, 0));
            Assert.Equal(ReportState.Warning, ComputeReportState(7, 3));
            Assert.Equal(ReportState.Error, ComputeReportState(0, 3));

            ValidateReportFileName("ScanResults.html");
            Assert.Throws<ArgumentException>(() => ValidateReportFileName("../ScanResults.html"));
            Assert.Throws<ArgumentException>(() => ValidateReportFileName(" "));
        }

        [Fact]
        public void The_table_of_contents_links_sections_and_report_files_and_the_stat_rows_are_encoded()
        {
            using var writer = new StringWriter();

            AddSidebarToc(writer, new[]
            {
                new TocItem("scan-summary", "Scan <Summary>"),
                new TocItem("UserReport-ann-2024.html", "Ann", badge: "3", tone: BadgeTone.Danger)
            }, "Scan Report");
            int written = AddStatGrid(writer, new List<StatCard>
            {
                new StatCard("Items", "1,234", "of <all>"),
                new StatCard("Errors", "0", tone: BadgeTone.Success)
            });

            string html = writer.ToString();
            Assert.Contains("href=\"#scan-summary\"", html);
            Assert.Contains("Scan &lt;Summary&gt;", html);
            Assert.Contains("href=\"UserReport-ann-2024.html\"", html);
            Assert.Contains("<span class=\"badge tone-danger\">3</span>", html);
            Assert.Equal(2, written);
            Assert.Contains("of &lt;all&gt;", html);
            Assert.DoesNotContain("<all>", html);
        }
    }
}
