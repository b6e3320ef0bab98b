using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;

namespace MelveVia.Migrate.Migration.Report.EnvironmentScan;

public partial class HtmlFileReportWriter
{
    /// <summary>
    /// The "Filters &amp; Skipping" section the table of contents links to: the date range and
    /// scan type that filtered the run, and what it skipped or could not take.
    /// </summary>
    private void WriteScanConfigurationSection(FileReportDataBase data, DateTime runDateTime, StreamWriter sw, BaseScanEnvironmentOptions? options)
    {
        sw.WriteLine(@"
            <!-- Filters & Skipping -->
            <div class='section' id='scan-configuration'>
                <hr class='section-divider' />");
        sw.WriteLine("    <div class='panel'>");
        sw.WriteLine("        <div class='panel-header' style='display:flex;align-items:center;gap:0.5rem;'><div class='panel-icon'>" + GearIcon + "</div>");
        sw.WriteLine("            Filters &amp; Skipping");
        sw.WriteLine("</div>");
        sw.WriteLine("        <div class='panel-body'><table class='summary global'><tbody>");
        if (ShouldUseExportDateParameters(data))
        {
            WriteSummaryRow(sw, "Export From:", data.From?.ToString("M/d/yyyy") ?? "-");
            WriteSummaryRow(sw, "Export To:", data.To?.ToString("M/d/yyyy") ?? "-");
        }
        WriteSummaryRow(sw, "Scan type", IsEnvironmentScan(options) ? "Selective Scan" : "Full Scan");
        WriteSummaryRow(sw, "Skipped files, Skipped folders & Permissions:", data.TotalSkippedFilesCount.ToString("N0"));
        WriteSummaryRow(sw, "Limitations", data.LimitationCount.ToString("N0"), data.LimitationCount > 0 ? "warning" : string.Empty);
        sw.WriteLine("        </tbody></table></div>");
        sw.WriteLine("</div></div>");
    }

    /// <summary>
    /// A summary row whose row carries a style class (for example "error").
    /// </summary>
    private static void WriteSummaryRow(StreamWriter sw, string key, string? value, string cssClass)
    {
        if (value is null)
        {
            return;
        }

        sw.WriteLine("<tr class='{0}'><th>{1}</th><td>{2}</td></tr>", System.Net.WebUtility.HtmlEncode(cssClass),
            System.Net.WebUtility.HtmlEncode(key), System.Net.WebUtility.HtmlEncode(value));
    }
}
