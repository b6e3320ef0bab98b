/*
 * Writes two parts of the job's HTML report through the shared htmlFile writer. The first is the
 * opening hero card, with a success rate, a one-line outcome summary and a grid of run details.
 * The second is a pair of collapsible blocks per user, one for failed exports and one for failed
 * imports. Both methods only append markup at the writer's current position. Text values are
 * HTML-encoded before they are written.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;

namespace MelveVia.Migrate.Migration.Report
{
    public partial class HtmlReport
    {
        /// <summary>
        /// The opening band of the job report, at the summary anchor of the table of contents: the
        /// run's state, its success rate over import attempts, and the run's particulars.
        /// </summary>
        private void WriteRunHero(Configuration configuration, MelveVia.Migrate.Migration.Core.TotalStats.TotalStatistics totalStatistics,
            List<IUserStatistics> userStatisticsList, string averageExport, string averageImport, string runTime,
            string dateString, long successfulImports, long failedImports)
        {
            // The rate counts only import attempts; export counts do not enter it.
            long totalItems = successfulImports + failedImports;
            // Multiplying by 100.0 forces floating-point division, and the invariant culture gives
            // one decimal with a dot. For example, 7 successes of 8 attempts gives 87.5%. With no
            // attempts it shows a dash instead of dividing by zero.
            string rate = totalItems > 0 ? (successfulImports * 100.0 / totalItems).ToString("0.0", CultureInfo.InvariantCulture) + "%" : "-";
            // Zero failures is checked first, so zero attempts reads "All 0 items were imported.".
            // Otherwise, zero successes gives the "None of" text, and a mix gives for example "1
            // of 8 items failed to import.".
            string summary = failedImports == 0
                ? $"All {totalItems:N0} items were imported."
                : successfulImports == 0 ? $"None of {totalItems:N0} items could be imported." : $"{failedImports:N0} of {totalItems:N0} items failed to import.";
            // Null or empty run figures show as "-". Sizes go through
            // StringUtil.GetFormattedBytes, and the user count gets group separators in the
            // current culture. The list order is the display order.
            var details = new List<KeyValuePair<string, string>>
            {
                new("Source", configuration.MigrationPlatform.ToString()),
                new("Destination", configuration.MigrationPlatformImport.ToString()),
                new("Users", userStatisticsList.Count.ToString("N0")),
                new("Run time", string.IsNullOrEmpty(runTime) ? "-" : runTime),
                new("Avg export speed", string.IsNullOrEmpty(averageExport) ? "-" : averageExport),
                new("Avg import speed", string.IsNullOrEmpty(averageImport) ? "-" : averageImport),
                new("Total export size", StringUtil.GetFormattedBytes(totalStatistics.SizeExported)),
                new("Total import size", StringUtil.GetFormattedBytes(totalStatistics.SizeImported)),
                new("Generated", dateString ?? "-")
            };

            htmlFile.WriteLine("    <section class=\"card hero\" id=\"{0}\">", WebUtility.HtmlEncode(StringResolver.Resolve(-828704943)));
            // A null or empty CustomReportTitle falls back to the default heading.
            htmlFile.WriteLine("      <h1>{0}</h1>", WebUtility.HtmlEncode(string.IsNullOrEmpty(configuration.CustomReportTitle) ? "Migration Summary" : configuration.CustomReportTitle));
            // The rate is written unencoded because it is built only from digits, a dot, "%" or
            // "-".
            htmlFile.WriteLine("      <p class=\"hero__rate\"><strong>{0}</strong> success rate</p>", rate);
            htmlFile.WriteLine("      <p class=\"hero__summary\">{0}</p>", WebUtility.HtmlEncode(summary));
            htmlFile.WriteLine("      <dl class=\"pb-metadata-grid\">");
            foreach (var detail in details)
            {
                htmlFile.WriteLine("        <div><dt>{0}</dt><dd>{1}</dd></div>", WebUtility.HtmlEncode(detail.Key), WebUtility.HtmlEncode(detail.Value));
            }
            htmlFile.WriteLine("      </dl>");
            htmlFile.WriteLine("    </section>");
        }

        /// <summary>
        /// The user's failed exports and failed imports, each in its own block at the anchor the
        /// table of contents links to; a kind with no failures writes nothing.
        /// </summary>
        private void WriteUserFailedItemsSection(Dictionary<string, List<ItemResultExport>> allUserExportResults,
            Dictionary<string, List<ItemResultImport>> allUserImportResults, IUserStatistics userStatistics)
        {
            // Each of three cases skips the block: a missing dictionary, a user absent from it, or
            // an empty list. This way no empty collapsible heading is written. The Open and Close
            // calls must stay paired around the items to keep the markup balanced.
            if (allUserExportResults != null && allUserExportResults.TryGetValue(userStatistics.UserId, out var exports) && exports.Count > 0)
            {
                HtmlExtensions.OpenCollapsibleContentBlock(htmlFile, "Failed Items", "failed-items-exports", true);
                // Cast<ItemResult> lazily presents the typed list as the element type
                // WriteFailedExportItems takes, without copying it.
                WriteFailedExportItems(exports.Cast<ItemResult>());
                HtmlExtensions.CloseCollapsibleContentBlock(htmlFile);
            }
            if (allUserImportResults != null && allUserImportResults.TryGetValue(userStatistics.UserId, out var imports) && imports.Count > 0)
            {
                // The import block has its own title and element id, so it can appear beside the
                // export block for the same user without reusing the export block's id.
                HtmlExtensions.OpenCollapsibleContentBlock(htmlFile, "Failed Folders", "failed-items-imports", true);
                WriteFailedImportItems(imports.Cast<ItemResult>());
                HtmlExtensions.CloseCollapsibleContentBlock(htmlFile);
            }
        }
    }
}
