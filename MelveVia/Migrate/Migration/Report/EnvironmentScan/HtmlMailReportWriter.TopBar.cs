/*
 * Writes the run bar of the mail-scan HTML report to the given writer. The report state is mapped
 * to both a badge tone and a badge label. Then come a meta line with the platform, export domain
 * and scan kind, an optional scanned date range, and the start time. The opening and closing
 * section tags are written in this one method and must stay paired.
 */
using System;
using System.Net;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;

namespace MelveVia.Migrate.Migration.Report.EnvironmentScan
{
    public partial class HtmlMailReportWriter
    {
        /// <summary>
        /// The band above the summary: the scan's state as a badge, the source platform and
        /// domain, the scan type, and the scanned date range when one was set.
        /// </summary>
        private void AddTopBar(System.IO.StreamWriter streamWriter, Configuration configuration, MailScanResults scanResults,
            DateTime startTime, HtmlExtensions.ReportState state, BaseScanEnvironmentOptions options)
        {
            // Any ReportState other than Success or Warning falls through to Danger. The badge
            // label on the next lines follows the same three-way split, so the two ternaries must
            // be changed together.
            var tone = state == HtmlExtensions.ReportState.Success ? HtmlExtensions.BadgeTone.Success
                : state == HtmlExtensions.ReportState.Warning ? HtmlExtensions.BadgeTone.Warning : HtmlExtensions.BadgeTone.Danger;
            streamWriter.WriteLine("    <section class=\"card section run-bar\">");
            streamWriter.Write("      <div class=\"run-bar__state\">");
            HtmlExtensions.AddBadge(streamWriter, state == HtmlExtensions.ReportState.Success ? "Completed" : state == HtmlExtensions.ReportState.Warning ? "Completed with issues" : "Failed", tone, leadingIcon: true);
            streamWriter.WriteLine("</div>");
            // A null ExportDomain becomes an empty string, so the line still renders with an empty
            // middle part instead of failing. IsScanOptions alone chooses between the Selective
            // and Full texts.
            streamWriter.WriteLine("      <div class=\"run-bar__meta\">{0} • {1} • {2}</div>",
                WebUtility.HtmlEncode(configuration.MigrationPlatform.GetDescription()),
                WebUtility.HtmlEncode(configuration.ExportDomain ?? string.Empty),
                WebUtility.HtmlEncode(IsScanOptions(options) ? "Selective Scan" : "Full Scan"));
            // The range line appears only when ShouldShowMailScanRange approves the results.
            // Either end may still be null and then shows as a dash. Dates use the current
            // culture's short date pattern ("d").
            if (ShouldShowMailScanRange(scanResults))
            {
                streamWriter.WriteLine("      <div class=\"run-bar__range\">Scanned from {0} to {1}</div>",
                    WebUtility.HtmlEncode(scanResults.Email.From?.ToString("d") ?? "-"),
                    WebUtility.HtmlEncode(scanResults.Email.To?.ToString("d") ?? "-"));
            }
            // Unlike the range line, the start time uses a fixed day-first, 24-hour pattern that
            // does not change with the culture.
            streamWriter.WriteLine("      <div class=\"run-bar__started\">Started {0}</div>", WebUtility.HtmlEncode(startTime.ToString("dd/MM/yyyy HH:mm:ss")));
            streamWriter.WriteLine("    </section>");
        }
    }
}
