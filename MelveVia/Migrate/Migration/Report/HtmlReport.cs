/*
 * Writes a migration report as one HTML page, either for a single user (GenerateUserReport) or for
 * the whole run (GenerateFullReport). Both entry points follow the same skeleton. They write a
 * header whose state comes from the import success and failure counts, then a top bar. They open a
 * shell, write a sidebar table of contents and open the main area. They then append their sections
 * in a fixed order and finish by closing the shell and adding the footers and TOC script. Every
 * write goes through one StreamWriter, opened in the constructor and released in Dispose, so the
 * order of calls is the order of the markup. Most fragments are format strings fetched through
 * StringResolver; dynamic text is HTML-encoded before it is inserted. Per-item-type breakdowns are
 * built from StatRow sequences.
 */
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Attributes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.TotalStats;
using TotalStatistics = MelveVia.Migrate.Migration.Core.TotalStats.TotalStatistics;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

namespace MelveVia.Migrate.Migration.Report
{
    public partial class HtmlReport : IDisposable
    {
        /// <summary>
        /// The only output channel. Every Write method appends to it in call order, nothing is
        /// buffered separately, and this instance owns it until Dispose closes it.
        /// </summary>
        private readonly StreamWriter htmlFile;

        /// <summary>
        /// Takes the path of the report file. File.CreateText creates the file or truncates an
        /// existing one, and writes UTF-8. Content may not reach disk until Dispose flushes the
        /// writer.
        /// </summary>
        public HtmlReport(string file)
        {
            // Opening the file here means an invalid path or a permission problem fails at
            // construction, before any report method runs.
            htmlFile = File.CreateText(file);
        }

        // Small inline icons used for section headers.
        private static readonly string HeaderIconChart = HtmlExtensions.BarChartIcon(18);
        /// <summary>
        /// Both icons are built once when the type is initialised and shared by every instance. The
        /// chart icon heads the statistics sections; the gear icon heads the configuration and
        /// footer sections.
        /// </summary>
        private static readonly string HeaderIconSlider = HtmlExtensions.GearIcon(18);

        /// <summary>
        /// Builds the single-user report. Only configuration and userStatistics are required.
        /// Either result dictionary may be null, in which case that user simply has no failed-item
        /// entries. The sections are appended in the order of the calls below, so moving a call
        /// moves that section in the page.
        /// </summary>
        public void GenerateUserReport(Configuration configuration,
            string domain, MelveVia.Migrate.Migration.Core.TotalStats.TotalStatistics
            totalStatistics, IUserStatistics userStatistics, Dictionary<string,
            List<ItemResultExport>> allUserExportResults, Dictionary<string, List<ItemResultImport>>
            allUserImportResults, string averageExport, string averageImport, string runTime, string dateString)
        {
            // Checked up front because almost every later step dereferences configuration or
            // userStatistics. A null here would otherwise fail halfway through, leaving a
            // truncated HTML file.
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (userStatistics == null)
            {
                throw new ArgumentNullException(nameof(userStatistics));
            }

            // The import counts are read once and shared by the header state and the hero band, so
            // both reflect the same numbers.
            long successfulImports = userStatistics.TotalImportSuccess;
            long failedImports = userStatistics.TotalImportFailure;

            // The page state depends on import outcomes only; export failures do not influence it
            // here.
            var state = HtmlExtensions.ComputeReportState(successfulImports, failedImports);
            HtmlExtensions.AddHtmlHeader(htmlFile, state);

            HtmlExtensions.AddUserReportTopBar(htmlFile, configuration.CustomReportTitle,
                configuration.CustomImagePath, domain, userStatistics.UserId, dateString);

            // OpenShell has to come before the sidebar and main area, and it is balanced by the
            // CloseShell call near the end; dropping either leaves the layout unclosed.
            HtmlExtensions.OpenShell(htmlFile);

            // Counts the failed items for this user so the TOC can decide whether to list the
            // section. A null dictionary or a missing user key gives 0, which hides the entry. For
            // example, three stored export results give a badge of "3".
            int failedExportCount = (allUserExportResults != null
                && allUserExportResults.TryGetValue(userStatistics.UserId, out var userExports))
                ? userExports.Count : 0;
            int failedImportCount = (allUserImportResults != null
                && allUserImportResults.TryGetValue(userStatistics.UserId, out var userImports))
                ? userImports.Count : 0;
            // Evaluated once so the TOC entry and the section written further down cannot disagree
            // about whether link remediation appears.
            bool showLinkRemediation = LinkRemediationReportSection.ShouldShowForUser(
                configuration.MigrationPlatform,
                configuration.MigrationPlatformImport,
                userStatistics.LinkParserStats);

            // The TOC is written before any section, which is why the failure counts and the
            // remediation flag have to be known at this point.
            HtmlExtensions.AddSidebarToc(htmlFile,
                BuildUserReportTocItems(failedExportCount, failedImportCount, dateString, showLinkRemediation),
                ariaLabel: "Report sections");
            HtmlExtensions.OpenMain(htmlFile);

            // Each section writer appends directly to htmlFile, so this sequence is the visual
            // order of the page below the TOC.
            WriteUserReportHero(userStatistics, successfulImports, failedImports, averageExport, averageImport);
            WriteUserStatCards(userStatistics);
            WriteUserMigrationDetails(userStatistics, configuration);

            // The same flag that added the TOC entry gates the section, so the link never points
            // at a missing block.
            if (showLinkRemediation)
            {
                LinkRemediationReportSection.WriteForUser(htmlFile, userStatistics.LinkParserStats);
            }

            WriteUserFailedItemsSection(allUserExportResults, allUserImportResults, userStatistics);
            WriteUserFooter(dateString);

            // Closes the structure that OpenShell started. The footer, the TOC script and the
            // closing footer are then appended outside it, in that order.
            HtmlExtensions.CloseShell(htmlFile);
            HtmlExtensions.AddReportFooter(htmlFile);
            HtmlExtensions.AddSidebarTocScript(htmlFile);
            HtmlExtensions.AddRedesignedFooter(htmlFile);
        }

        /// <summary>
        /// User-report table of contents. The failed export and failed import
        /// entries only appear when there is something to show, with the
        /// number of failures as their badge.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<HtmlExtensions.TocItem>
            BuildUserReportTocItems(
                int failedExportCount,
                int failedImportCount,
                string dateString,
                bool showLinkRemediation)
        {
            // The summary and stats entries are always present; the rest depend on the arguments.
            // The first anchor comes from a resolved string, the second is the literal "stats".
            var items = new System.Collections.Generic.List<HtmlExtensions.TocItem>
            {
                new HtmlExtensions.TocItem(StringResolver.Resolve(-828704943), "User Summary", expandable: false),
                new HtmlExtensions.TocItem("stats", StringResolver.Resolve(-828758678))
            };

            // Added only when the caller decided the link-remediation section will be written,
            // keeping the TOC and the body in step.
            if (showLinkRemediation)
            {
                items.Add(new HtmlExtensions.TocItem(
                    StringResolver.Resolve(-828758718), "Link remediation"));
            }

            // A zero count leaves the entry out entirely. A positive count becomes the badge text
            // with "N0", so 1234 shows as "1,234" under an en-US current culture, because ToString
            // uses the current culture here.
            if (failedExportCount > 0)
            {
                items.Add(new HtmlExtensions.TocItem(
                    "failed-items-exports", "Failed Items", badge: failedExportCount.ToString("N0"),
                    tone: HtmlExtensions.BadgeTone.Danger));
            }
            // Same rule as the export entry, with its own anchor and label.
            if (failedImportCount > 0)
            {
                items.Add(new HtmlExtensions.TocItem(
                    "failed-items-imports", "Failed Folders", badge: failedImportCount.ToString("N0"),
                    tone: HtmlExtensions.BadgeTone.Danger));
            }

            // The configuration entry is always listed, whatever the failure counts.
            items.Add(new HtmlExtensions.TocItem("settings", "Configuration"));

            // This text has to match the one WriteUserFooter builds, so the TOC entry reads the
            // same as the footer it points to.
            string footerText = $"End of report • Generated {dateString}";
            // The footer entry passes the anchor first and its text second, the same as the
            // other entries.
            items.Add(new HtmlExtensions.TocItem("migration-footer", footerText, expandable: true));
            // Returned as a materialised list, so the caller can enumerate it more than once
            // without rebuilding it.
            return items;
        }

        /// <summary>
        /// Hero band for the per-user report: initials, friendly name, item
        /// counts, a summary line, the user's metadata and a success gauge.
        /// </summary>
        private void WriteUserReportHero(
            IUserStatistics userStatistics,
            long successfulImports,
            long failedImports,
            string averageExport,
            string averageImport)
        {
            // Attempted imports are successes plus failures. With 90 successes and 10 failures
            // this is 100, and the rate below is 90.0.
            long totalItems = successfulImports + failedImports;
            // The rate stays null when nothing was imported or attempted, which avoids dividing by
            // zero. GetValueOrDefault later turns that case into 0.
            double? successRate = totalItems > 0 ? (successfulImports * 100.0 / totalItems) : null;
            // Initials come from the raw user id, not from the export name, so the avatar stays
            // stable even when a display name is set.
            string avatarInitials = GetUserInitials(userStatistics.UserId);
            // The string overload is used here: null or empty timestamps yield null, which the
            // detail list below turns into "-".
            string startTime = FormatReportEpochUtcToLocalDisplay(userStatistics.ExportStartTime);
            string endTime = FormatReportEpochUtcToLocalDisplay(userStatistics.ExportEndTime);
            string duration = userStatistics.ExportDuration;
            // Falls back to computing a duration only when none was recorded and both timestamps
            // parse with the current culture. The difference end minus start is formatted without
            // fractional seconds. If either parse fails, the duration stays empty and its line is
            // omitted.
            if (string.IsNullOrEmpty(duration)
                && !string.IsNullOrEmpty(userStatistics.ExportStartTime)
                && !string.IsNullOrEmpty(userStatistics.ExportEndTime)
                && DateTime.TryParse(userStatistics.ExportStartTime, out var startUtc)
                && DateTime.TryParse(userStatistics.ExportEndTime, out var endUtc))
            {
                duration = DateTimeUtility.ToStringWithoutFractionalDigits(endUtc - startUtc);
            }
            // A missing user id is replaced with a resolved fallback text, so the string
            // operations that follow never see null.
            string userId = userStatistics.UserId ?? StringResolver.Resolve(-828758644);
            // Keeps only the part before the first '@'; an id without '@' is used whole.
            string displayName = userId.Contains('@') ? userId.Substring(0, userId.IndexOf('@')) : userId;
            // Separators become spaces and the result is lower-cased, so "ab_cd-ef" gives "ab cd
            // ef". This is only the displayed name; the id itself is unchanged.
            string friendlyName = displayName.Replace('.', ' ').Replace('_', ' ').Replace('-', ' ').ToLowerInvariant();

            // Chooses the summary sentence. No failures uses the total, which also covers the case
            // where both counts are zero. No successes uses the total as well. A mixed result
            // reports the failure count. The surrounding words come from resolved strings.
            string subText;
            if (failedImports == 0)
            {
                subText = StringResolver.Resolve(-828758943) + totalItems.ToString("N0") + StringResolver.Resolve(-828758900);
            }
            else if (successfulImports == 0)
            {
                subText = StringResolver.Resolve(-828758165) + totalItems.ToString("N0") + StringResolver.Resolve(-828758513);
            }
            else
            {
                subText = StringResolver.Resolve(-828758296) + failedImports.ToString("N0") + StringResolver.Resolve(-828758513);
            }

            // Prefers an explicit export name when one was resolved; otherwise
            // falls back to the user id.
            string headingText = !string.IsNullOrWhiteSpace(userStatistics.UserExportName)
                ? userStatistics.UserExportName
                : userId;

            // Label/value pairs for the metadata list. The first pair is labelled "UserId" but
            // holds headingText, which may be the export name rather than the id.
            var detailItems = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
            {
                new System.Collections.Generic.KeyValuePair<string, string>("UserId", headingText)
            };
            // An unknown start time is shown as "-" instead of an empty cell; the end time and
            // duration get the same treatment.
            detailItems.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                "Export start", string.IsNullOrEmpty(startTime) ? "-" : startTime));
            detailItems.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                "Export end", string.IsNullOrEmpty(endTime) ? "-" : endTime));
            detailItems.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                "Duration", string.IsNullOrEmpty(duration) ? "-" : duration));
            // The averages arrive as items-per-second strings and are shown per minute, so "2.5"
            // is listed as "150.0".
            detailItems.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                "Avg export speed", FormatUserReportItemsPerMinute(averageExport)));
            detailItems.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                "Avg import speed", FormatUserReportItemsPerMinute(averageImport)));
            detailItems.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                "Total import size", StringUtil.GetFormattedBytes(userStatistics.SizeImported)));
            detailItems.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                "Total export size", StringUtil.GetFormattedBytes(userStatistics.SizeExported)));
            // Records the host that produced the report, read at the moment the report is written.
            detailItems.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                "Running application from", Environment.MachineName));
            // When no items were attempted the rate is 0, so the gauge draws as empty.
            double rate = successRate.GetValueOrDefault();
            // Formatted with the invariant culture, so the decimal separator in the gauge label
            // does not change with the machine's locale.
            string gaugeCentre = string.Format(CultureInfo.InvariantCulture, StringResolver.Resolve(-828759819), rate);
            // The gauge caption shows the exported size, not the imported size.
            string gaugeStatLabel = StringUtil.GetFormattedBytes(userStatistics.SizeExported);
            // From here the hero markup is emitted fragment by fragment. The WriteLine(format,
            // arg) calls fill the resolved format strings through the writer's format provider,
            // and every user-derived value is HTML-encoded first.
            htmlFile.WriteLine(StringResolver.Resolve(-828759869));
            htmlFile.WriteLine(StringResolver.Resolve(-828759842));
            htmlFile.WriteLine(StringResolver.Resolve(-828754053));
            htmlFile.WriteLine(StringResolver.Resolve(-828759925));
            // The friendly name is written here and again in the identity block below, with the
            // same format string.
            htmlFile.WriteLine(StringResolver.Resolve(-828754113), WebUtility.HtmlEncode(friendlyName));
            // The total is passed as a number, so its formatting follows the writer's format
            // provider rather than an explicit culture.
            htmlFile.WriteLine(StringResolver.Resolve(-828759177), totalItems);
            htmlFile.WriteLine(StringResolver.Resolve(-828706955));
            htmlFile.WriteLine(StringResolver.Resolve(-828759286));
            htmlFile.WriteLine(StringResolver.Resolve(-828759043));
            htmlFile.WriteLine(StringResolver.Resolve(-828712166));
            htmlFile.WriteLine(StringResolver.Resolve(-828759074));
            htmlFile.WriteLine(StringResolver.Resolve(-828759110), WebUtility.HtmlEncode(avatarInitials));
            htmlFile.WriteLine(StringResolver.Resolve(-828709367));
            htmlFile.WriteLine(StringResolver.Resolve(-828754113), WebUtility.HtmlEncode(friendlyName));
            htmlFile.WriteLine(StringResolver.Resolve(-828759453), WebUtility.HtmlEncode(userId));
            htmlFile.WriteLine(StringResolver.Resolve(-828706955));
            htmlFile.WriteLine(StringResolver.Resolve(-828759484));
            // Written as is: the sentence is assembled from resolved fragments and a formatted
            // count, with no user input.
            htmlFile.WriteLine(subText);
            htmlFile.WriteLine(StringResolver.Resolve(-828759511), WebUtility.HtmlEncode(gaugeStatLabel));
            // The duration line appears only when a duration was recorded or computed above.
            if (!string.IsNullOrEmpty(duration))
            {
                htmlFile.WriteLine(StringResolver.Resolve(-828759528), WebUtility.HtmlEncode(duration));
            }
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            htmlFile.WriteLine(StringResolver.Resolve(-828754384));
            // One row per detail pair, in the order they were added. The key and the value are
            // both encoded.
            foreach (var kv in detailItems)
            {
                htmlFile.WriteLine(
                    StringResolver.Resolve(-828754418),
                    WebUtility.HtmlEncode(kv.Key),
                    WebUtility.HtmlEncode(kv.Value));
            }
            // These closing fragments balance the blocks opened above; adding or removing an
            // opening fragment means adjusting how many are written.
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));

            htmlFile.WriteLine(StringResolver.Resolve(-828759340));
            htmlFile.WriteLine(StringResolver.Resolve(-828759367));
            var c = System.Globalization.CultureInfo.InvariantCulture;
            // Total length of the gauge arc; the filled and empty segments are fractions of it.
            // For a rate of 75, filled is 320.44, empty is 106.81 and the empty segment's offset
            // is -320.44. All three are formatted with two decimals in the invariant culture.
            double arcLength = 427.2566008882119;
            string arcLengthStr = arcLength.ToString("F2", c);
            double filledLen = arcLength * rate / 100d;
            double emptyLen = arcLength - filledLen;
            string filledStr = filledLen.ToString("F2", c);
            string emptyStr = emptyLen.ToString("F2", c);
            string emptyOffsetStr = (-filledLen).ToString("F2", c);
            htmlFile.WriteLine(StringResolver.Resolve(-828760731));
            htmlFile.WriteLine(StringResolver.Resolve(-828760761));
            // Rates within 0.0001 of either end use a single full-length stroke in one of two
            // styles. Only rates strictly in between use the split filled and empty segments
            // computed above.
            if (rate >= 99.9999)
            {
                htmlFile.WriteLine(StringResolver.Resolve(-828760595), arcLengthStr);
            }
            else if (rate <= 0.0001)
            {
                htmlFile.WriteLine(StringResolver.Resolve(-828760997), arcLengthStr);
            }
            else
            {
                htmlFile.WriteLine(StringResolver.Resolve(-828760954), filledStr, arcLengthStr);
                htmlFile.WriteLine(StringResolver.Resolve(-828760076), emptyStr, arcLengthStr, emptyOffsetStr);
            }
            htmlFile.WriteLine(StringResolver.Resolve(-828753168));
            // Writes the centre label of the gauge, the percentage text formatted earlier.
            htmlFile.WriteLine(StringResolver.Resolve(-828760539),
                htmlFile.NewLine != null ? WebUtility.HtmlEncode(gaugeCentre) : gaugeCentre);
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            // The success and failure legend is written only when something was attempted; an
            // empty run shows the gauge without it.
            if (totalItems > 0)
            {
                htmlFile.WriteLine(StringResolver.Resolve(-828754246));
                htmlFile.WriteLine(StringResolver.Resolve(-828760384), successfulImports);
                htmlFile.WriteLine(StringResolver.Resolve(-828761752), failedImports);
                htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            }
            // The final fragments close the gauge column, the hero layout and the hero section
            // itself.
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            htmlFile.WriteLine(StringResolver.Resolve(-828703853));
        }

        /// <summary>
        /// Writes the six stat cards for one user. "Items exported" counts all export attempts,
        /// successes plus failures, while "Items imported" counts successes only. The import card
        /// turns neutral rather than danger when there were failures; the failure cards carry the
        /// danger tone.
        /// </summary>
        private void WriteUserStatCards(IUserStatistics userStatistics)
        {
            var items = new List<HtmlExtensions.StatCard>
            {
                new HtmlExtensions.StatCard(
                    label: "Items exported",
                    value: (userStatistics.TotalExportSuccess + userStatistics.TotalExportFailure).ToString("N0"),
                    detail: string.Format("{0:N0} successful", userStatistics.TotalExportSuccess),
                    tone: HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.StatCard(
                    label: "Items imported",
                    value: userStatistics.TotalImportSuccess.ToString("N0"),
                    detail: userStatistics.TotalImportFailure > 0
                        ? string.Format("{0:N0} failed", userStatistics.TotalImportFailure)
                        : "no failures",
                    tone: userStatistics.TotalImportFailure > 0 ? HtmlExtensions.BadgeTone.Neutral : HtmlExtensions.BadgeTone.Success),
                new HtmlExtensions.StatCard(
                    label: "Failed exports",
                    value: userStatistics.TotalExportFailure.ToString("N0"),
                    detail: userStatistics.TotalExportFailure > 0 ? "review recommended" : "clean run",
                    tone: userStatistics.TotalExportFailure > 0 ? HtmlExtensions.BadgeTone.Danger : HtmlExtensions.BadgeTone.Success),
                new HtmlExtensions.StatCard(
                    label: "Failed imports",
                    value: userStatistics.TotalImportFailure.ToString("N0"),
                    detail: userStatistics.TotalImportFailure > 0 ? "review recommended" : "clean run",
                    tone: userStatistics.TotalImportFailure > 0 ? HtmlExtensions.BadgeTone.Danger : HtmlExtensions.BadgeTone.Success),
                new HtmlExtensions.StatCard(
                    label: "Total import size",
                    value: StringUtil.GetFormattedBytes(userStatistics.SizeImported),
                    detail: "Imported data",
                    tone: HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.StatCard(
                    label: "Total export size",
                    value: StringUtil.GetFormattedBytes(userStatistics.SizeExported),
                    detail: "Exported data",
                    tone: HtmlExtensions.BadgeTone.Neutral),
            };

            // Section header with the chart icon, then the card grid, then the section close. The
            // grid has to sit between the header fragments and the closing fragment.
            htmlFile.WriteLine(StringResolver.Resolve(-828762109));
            htmlFile.WriteLine(StringResolver.Resolve(-828704513));
            htmlFile.WriteLine(StringResolver.Resolve(-828751804), HeaderIconChart);
            htmlFile.WriteLine(StringResolver.Resolve(-828762082));
            htmlFile.WriteLine(StringResolver.Resolve(-828761865));
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            HtmlExtensions.AddStatGrid(htmlFile, items);
            htmlFile.WriteLine(StringResolver.Resolve(-828703853));
        }

        /// <summary>
        /// Writes the per-item-type table for one user. Rows with no activity at all shrink to just
        /// the name. The other rows get a success bar and the four counts.
        /// </summary>
        private void WriteUserMigrationDetails(IUserStatistics userStatistics, Configuration configuration)
        {
            htmlFile.WriteLine(StringResolver.Resolve(-828761921));
            htmlFile.WriteLine(StringResolver.Resolve(-828704513));
            htmlFile.WriteLine(StringResolver.Resolve(-828751804), HeaderIconChart);
            htmlFile.WriteLine(StringResolver.Resolve(-828761237));
            htmlFile.WriteLine(StringResolver.Resolve(-828761263));
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            htmlFile.WriteLine(StringResolver.Resolve(-828761332));
            htmlFile.WriteLine(StringResolver.Resolve(-828761099));
            htmlFile.WriteLine(StringResolver.Resolve(-828761552));
            // Rows arrive in the fixed order of EnumerateUserStatEntries, so the table order never
            // depends on the data.
            foreach (var entry in EnumerateUserStatEntries(userStatistics))
            {
                // All four counters zero means the type was never touched; a short row with only
                // the encoded name is written and the bar is skipped.
                if (entry.GetExportSuccess() + entry.GetImportSuccess() + entry.GetExportFailure() + entry.GetImportFailure() == 0)
                {
                    htmlFile.WriteLine(
                        StringResolver.Resolve(-828761538),
                        WebUtility.HtmlEncode(entry.GetName()));
                    continue;
                }

                // The bar reflects import outcomes only. With 3 successes and 1 failure it splits
                // 75/25. A type that was only exported has itemTotal 0, so both percentages are 0
                // and no segment is drawn.
                long itemSuccess = entry.GetImportSuccess();
                long itemFail = entry.GetImportFailure();
                long itemTotal = itemSuccess + itemFail;
                double itemPct = itemTotal > 0 ? (itemSuccess * 100d / itemTotal) : 0d;
                double itemRemPct = itemTotal > 0 ? (100d - itemPct) : 0d;
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                // Both percentages use the same resolved format in the invariant culture, so the
                // values in the style attributes always use a dot as the decimal separator.
                string pct = itemPct.ToString(StringResolver.Resolve(-828752049), inv);
                string rem = itemRemPct.ToString(StringResolver.Resolve(-828752049), inv);

                htmlFile.WriteLine(StringResolver.Resolve(-828715582));
                htmlFile.WriteLine(StringResolver.Resolve(-828761390), WebUtility.HtmlEncode(entry.GetName()));
                htmlFile.WriteLine(StringResolver.Resolve(-828761418));
                // A segment is emitted only when it has width: an all-success row gets just the
                // success segment, and an all-failure row gets just the remainder.
                if (itemPct > 0)
                {
                    htmlFile.Write(StringResolver.Resolve(-828752255), pct);
                }
                if (itemRemPct > 0)
                {
                    htmlFile.Write(StringResolver.Resolve(-828762776), rem);
                }
                htmlFile.WriteLine(StringResolver.Resolve(-828762788));
                // Column order is export success, import success, export failure, import failure.
                // The failure cells receive an extra resolved marker only when their count is
                // above zero.
                htmlFile.WriteLine(StringResolver.Resolve(-828762834), entry.GetExportSuccess());
                htmlFile.WriteLine(StringResolver.Resolve(-828762834), entry.GetImportSuccess());
                htmlFile.WriteLine(StringResolver.Resolve(-828762864),
                    entry.GetExportFailure() > 0 ? StringResolver.Resolve(-828762633) : string.Empty, entry.GetExportFailure());
                htmlFile.WriteLine(StringResolver.Resolve(-828762864),
                    entry.GetImportFailure() > 0 ? StringResolver.Resolve(-828762633) : string.Empty, entry.GetImportFailure());
                htmlFile.WriteLine(StringResolver.Resolve(-828703075));
            }
            htmlFile.WriteLine(StringResolver.Resolve(-828714323));
            htmlFile.WriteLine(StringResolver.Resolve(-828703853));
        }

        /// <summary>
        /// Enumerates the per-item-type counters of a user in fixed display order.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<StatRow> EnumerateUserStatEntries(IUserStatistics userStatistics)
        {
            // Yields thirteen rows lazily, so the counters are read only while the caller
            // enumerates. The names and order match EnumerateTotalStatEntries, and
            // GetMigrationSummaryUnionRowAccentClass matches on these same names. Each StatRow
            // takes export success, import success, export failure and import failure, in that
            // positional order.
            yield return new StatRow("Email",
                userStatistics.EmailExportSuccess, userStatistics.EmailImportSuccess,
                userStatistics.EmailExportFailure, userStatistics.EmailImportFailure);
            yield return new StatRow("Appointments",
                userStatistics.AppointmentExportSuccess, userStatistics.AppointmentImportSuccess,
                userStatistics.AppointmentExportFailure, userStatistics.AppointmentImportFailure);
            yield return new StatRow("Tasks",
                userStatistics.TaskExportSuccess, userStatistics.TaskImportSuccess,
                userStatistics.TaskExportFailure, userStatistics.TaskImportFailure);
            yield return new StatRow("Notes",
                userStatistics.NoteExportSuccess, userStatistics.NoteImportSuccess,
                userStatistics.NoteExportFailure, userStatistics.NoteImportFailure);
            yield return new StatRow("Contacts",
                userStatistics.ContactExportSuccess, userStatistics.ContactImportSuccess,
                userStatistics.ContactExportFailure, userStatistics.ContactImportFailure);
            yield return new StatRow("Documents",
                userStatistics.DocumentExportSuccess, userStatistics.DocumentImportSuccess,
                userStatistics.DocumentExportFailure, userStatistics.DocumentImportFailure);
            yield return new StatRow(StringResolver.Resolve(-828708512),
                userStatistics.DocumentFolderExportSuccess, userStatistics.DocumentFolderImportSuccess,
                userStatistics.DocumentFolderExportFailure, userStatistics.DocumentFolderImportFailure);
            yield return new StatRow(StringResolver.Resolve(-828757273),
                userStatistics.LinkParserExportSuccess, userStatistics.LinkParserImportSuccess,
                userStatistics.LinkParserExportFailure, userStatistics.LinkParserImportFailure);
            yield return new StatRow("Groups",
                userStatistics.GroupExportSuccess, userStatistics.GroupImportSuccess,
                userStatistics.GroupExportFailure, userStatistics.GroupImportFailure);
            yield return new StatRow(StringResolver.Resolve(-828757305),
                userStatistics.GroupMemberExportSuccess, userStatistics.GroupMemberImportSuccess,
                userStatistics.GroupMemberExportFailure, userStatistics.GroupMemberImportFailure);
            yield return new StatRow(StringResolver.Resolve(-828757285),
                userStatistics.ChatMessageExportSuccess, userStatistics.ChatMessageImportSuccess,
                userStatistics.ChatMessageExportFailure, userStatistics.ChatMessageImportFailure);
            yield return new StatRow(StringResolver.Resolve(-828757329),
                userStatistics.SiteMetadataExportSuccess, userStatistics.SiteMetadataImportSuccess,
                userStatistics.SiteMetadataExportFailure, userStatistics.SiteMetadataImportFailure);
            yield return new StatRow("Other Exports",
                userStatistics.OtherExportSuccess, userStatistics.OtherImportSuccess,
                userStatistics.OtherExportFailure, userStatistics.OtherImportFailure);
        }

        /// <summary>
        /// Enumerates the run-wide per-item-type counters in fixed display order.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<StatRow> EnumerateTotalStatEntries(TotalStatistics totalStatistics)
        {
            // Same thirteen rows, names and order as the per-user version, read from the run
            // totals instead. Keeping the two lists aligned keeps the overall and per-user tables
            // comparable.
            yield return new StatRow("Email",
                totalStatistics.EmailExportSuccess, totalStatistics.EmailImportSuccess,
                totalStatistics.EmailExportFailure, totalStatistics.EmailImportFailure);
            yield return new StatRow("Appointments",
                totalStatistics.AppointmentExportSuccess, totalStatistics.AppointmentImportSuccess,
                totalStatistics.AppointmentExportFailure, totalStatistics.AppointmentImportFailure);
            yield return new StatRow("Tasks",
                totalStatistics.TaskExportSuccess, totalStatistics.TaskImportSuccess,
                totalStatistics.TaskExportFailure, totalStatistics.TaskImportFailure);
            yield return new StatRow("Notes",
                totalStatistics.NoteExportSuccess, totalStatistics.NoteImportSuccess,
                totalStatistics.NoteExportFailure, totalStatistics.NoteImportFailure);
            yield return new StatRow("Contacts",
                totalStatistics.ContactExportSuccess, totalStatistics.ContactImportSuccess,
                totalStatistics.ContactExportFailure, totalStatistics.ContactImportFailure);
            yield return new StatRow("Documents",
                totalStatistics.DocumentExportSuccess, totalStatistics.DocumentImportSuccess,
                totalStatistics.DocumentExportFailure, totalStatistics.DocumentImportFailure);
            yield return new StatRow(StringResolver.Resolve(-828708512),
                totalStatistics.DocumentFolderExportSuccess, totalStatistics.DocumentFolderImportSuccess,
                totalStatistics.DocumentFolderExportFailure, totalStatistics.DocumentFolderImportFailure);
            yield return new StatRow(StringResolver.Resolve(-828757273),
                totalStatistics.LinkParserExportSuccess, totalStatistics.LinkParserImportSuccess,
                totalStatistics.LinkParserExportFailure, totalStatistics.LinkParserImportFailure);
            yield return new StatRow("Groups",
                totalStatistics.GroupExportSuccess, totalStatistics.GroupImportSuccess,
                totalStatistics.GroupExportFailure, totalStatistics.GroupImportFailure);
            yield return new StatRow(StringResolver.Resolve(-828757305),
                totalStatistics.GroupMemberExportSuccess, totalStatistics.GroupMemberImportSuccess,
                totalStatistics.GroupMemberExportFailure, totalStatistics.GroupMemberImportFailure);
            yield return new StatRow(StringResolver.Resolve(-828757285),
                totalStatistics.ChatMessageExportSuccess, totalStatistics.ChatMessageImportSuccess,
                totalStatistics.ChatMessageExportFailure, totalStatistics.ChatMessageImportFailure);
            yield return new StatRow(StringResolver.Resolve(-828757329),
                totalStatistics.SiteMetadataExportSuccess, totalStatistics.SiteMetadataImportSuccess,
                totalStatistics.SiteMetadataExportFailure, totalStatistics.SiteMetadataImportFailure);
            yield return new StatRow("Other Exports",
                totalStatistics.OtherExportSuccess, totalStatistics.OtherImportSuccess,
                totalStatistics.OtherExportFailure, totalStatistics.OtherImportFailure);
        }

        /// <summary>
        /// Lower-cases a value and replaces every character that is not a
        /// letter or digit with a dash, for use as an HTML id.
        /// </summary>
        private static string ToHtmlId(string value)
        {
            // Null or empty input returns a resolved fallback instead of an empty id.
            if (string.IsNullOrEmpty(value))
            {
                return StringResolver.Resolve(-828763959);
            }

            var builder = new StringBuilder();
            // Lower-cases first, then maps each character on its own: "Site Metadata" becomes
            // "site-metadata". Consecutive separators each become a dash, so "a  b" gives "a--b".
            // char.IsLetterOrDigit accepts non-ASCII letters, so those pass through unchanged.
            string lower = value.ToLowerInvariant();
            for (int i = 0; i < lower.Length; i++)
            {
                char character = lower[i];
                builder.Append(char.IsLetterOrDigit(character) ? character : '-');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes a table of failed export items, one row each, with the description and type in
        /// the first cell and the reason and id below. The caller supplies and filters the items.
        /// </summary>
        private void WriteFailedExportItems(IEnumerable<ItemResult> items)
        {
            htmlFile.WriteLine(StringResolver.Resolve(-828763951));
            htmlFile.WriteLine(StringResolver.Resolve(-828763978));
            htmlFile.WriteLine(StringResolver.Resolve(-828761552));
            foreach (ItemResult item in items)
            {
                // Ids that end with "_" plus the item's user id have that suffix removed for
                // display: "abc_user1" with user "user1" shows as "abc". If either value is null,
                // or the suffix is absent, the id is kept as is.
                string fullDetailsId = item.Id;
                if (fullDetailsId != null && item.UserId != null && fullDetailsId.EndsWith("_" + item.UserId))
                {
                    fullDetailsId = fullDetailsId.Substring(0, fullDetailsId.Length - (("_" + item.UserId).Length));
                }
                htmlFile.WriteLine(StringResolver.Resolve(-828763341), StringResolver.Resolve(-828710627));
                htmlFile.Write(StringResolver.Resolve(-828763384));
                // Prefers Details and falls back to the trimmed id, then to an empty string, so
                // the cell is never null.
                htmlFile.Write(StringResolver.Resolve(-828763168), WebUtility.HtmlEncode(item.Details ?? fullDetailsId ?? string.Empty));
                htmlFile.Write(StringResolver.Resolve(-828763196), WebUtility.HtmlEncode(item.DetailedType ?? StringResolver.Resolve(-828763224)));
                htmlFile.WriteLine(StringResolver.Resolve(-828702986));
                htmlFile.WriteLine(StringResolver.Resolve(-828763211));
                // The reason falls back to a resolved placeholder. The trimmed id is written
                // alongside it so the item can still be identified when Details replaced it above.
                htmlFile.WriteLine(StringResolver.Resolve(-828763250),
                    WebUtility.HtmlEncode(item.Reason ?? StringResolver.Resolve(-828763611)),
                    WebUtility.HtmlEncode(fullDetailsId ?? string.Empty));
                // The same closing fragment is written twice to balance two nested opening blocks
                // of this row.
                htmlFile.WriteLine(StringResolver.Resolve(-828763597));
                htmlFile.WriteLine(StringResolver.Resolve(-828763597));
                htmlFile.WriteLine(StringResolver.Resolve(-828703075));
            }
            htmlFile.WriteLine(StringResolver.Resolve(-828714323));
        }

        /// <summary>
        /// Import counterpart of WriteFailedExportItems, with the same id trimming and fallbacks.
        /// It differs in layout: the type gets its own line first, the trimmed id fills the second
        /// column, and the reason is written on its own.
        /// </summary>
        private void WriteFailedImportItems(IEnumerable<ItemResult> items)
        {
            htmlFile.WriteLine(StringResolver.Resolve(-828763951));
            htmlFile.WriteLine(StringResolver.Resolve(-828763420));
            htmlFile.WriteLine(StringResolver.Resolve(-828761552));
            foreach (ItemResult item in items)
            {
                // Same suffix trimming as for exports, so ids look alike in both tables.
                string fullDetailsId = item.Id;
                if (fullDetailsId != null && item.UserId != null && fullDetailsId.EndsWith("_" + item.UserId))
                {
                    fullDetailsId = fullDetailsId.Substring(0, fullDetailsId.Length - (("_" + item.UserId).Length));
                }
                htmlFile.WriteLine(StringResolver.Resolve(-828764828));
                htmlFile.WriteLine(StringResolver.Resolve(-828764863), WebUtility.HtmlEncode(item.DetailedType ?? StringResolver.Resolve(-828763224)));
                htmlFile.Write(StringResolver.Resolve(-828763384));
                htmlFile.Write(StringResolver.Resolve(-828763168), WebUtility.HtmlEncode(item.Details ?? fullDetailsId ?? string.Empty));
                htmlFile.Write(StringResolver.Resolve(-828763196), WebUtility.HtmlEncode(fullDetailsId ?? string.Empty));
                htmlFile.WriteLine(StringResolver.Resolve(-828702986));
                htmlFile.WriteLine(StringResolver.Resolve(-828764918), WebUtility.HtmlEncode(item.Reason ?? StringResolver.Resolve(-828763611)));
                htmlFile.WriteLine(StringResolver.Resolve(-828763597));
                htmlFile.WriteLine(StringResolver.Resolve(-828763597));
                htmlFile.WriteLine(StringResolver.Resolve(-828703075));
            }
            htmlFile.WriteLine(StringResolver.Resolve(-828714323));
        }

        /// <summary>
        /// Writes the configuration header block and the closing "End of report" line of the user
        /// report.
        /// </summary>
        private void WriteUserFooter(string dateString)
        {
            htmlFile.WriteLine(StringResolver.Resolve(-828764678));
            htmlFile.WriteLine(StringResolver.Resolve(-828764705));
            htmlFile.WriteLine(StringResolver.Resolve(-828764783));
            htmlFile.WriteLine(StringResolver.Resolve(-828751804), HeaderIconSlider);
            htmlFile.WriteLine(StringResolver.Resolve(-828712166));
            htmlFile.WriteLine(StringResolver.Resolve(-828765087));
            htmlFile.WriteLine(StringResolver.Resolve(-828765142));
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            htmlFile.WriteLine(StringResolver.Resolve(-828764945));
            htmlFile.WriteLine(StringResolver.Resolve(-828764187));
            htmlFile.WriteLine(StringResolver.Resolve(-828754752));
            // Must match the text built in BuildUserReportTocItems, or the TOC label and the
            // footer it points to will differ.
            string footerText = $"End of report • Generated {dateString}";
            htmlFile.WriteLine(StringResolver.Resolve(-828764172), WebUtility.HtmlEncode(footerText));
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            htmlFile.WriteLine(StringResolver.Resolve(-828764625));
        }

        /// <summary>
        /// Builds the run-wide report. The configuration, the totals and the user list are
        /// required; the result dictionaries and averages are passed through as given. The sections
        /// follow in the order of the calls below.
        /// </summary>
        public void GenerateFullReport(Configuration configuration,
            string domain, MelveVia.Migrate.Migration.Core.TotalStats.TotalStatistics totalStatistics, List<IUserStatistics> userStatisticsList,
            Dictionary<string, List<ItemResultExport>> allUserExportResults,
            Dictionary<string, List<ItemResultImport>> allUserImportResults,
            string averageExport, string averageImport,
            string runTime, string location, string dateString, ReportType reportType)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            if (totalStatistics == null) throw new ArgumentNullException(nameof(totalStatistics));
            if (userStatisticsList == null) throw new ArgumentNullException(nameof(userStatisticsList));

            // Only the Exchange migration type marks the report as enterprise, and that flag only
            // affects the top bar.
            bool isEnterpriseReport = configuration.MigrationType == MigrationType.Exchange;
            // Uses the run totals, where the user report uses one user's stats; the TOC entry and
            // the section further down both depend on this one flag.
            bool showLinkRemediation = LinkRemediationReportSection.ShouldShow(
                configuration.MigrationPlatform,
                configuration.MigrationPlatformImport,
                totalStatistics.LinkParserStats);

            // Compute the import counts once so the top-bar state badge and the
            // hero sections agree on what counts as a failure.
            long totalImport = totalStatistics.TotalImportSuccess;
            long totalFailures = totalStatistics.TotalImportFailure;
            // The page state, the run hero and the migration hero all receive these same two
            // counts, so their figures agree.
            var state = HtmlExtensions.ComputeReportState(totalImport, totalFailures);

            HtmlExtensions.AddHtmlHeader(htmlFile, state);
            HtmlExtensions.AddFullReportTopBar(htmlFile, configuration.CustomReportTitle,
                configuration.CustomImagePath, domain, dateString, isEnterpriseReport);

            HtmlExtensions.OpenShell(htmlFile);

            // Written before the sections, so the user count and the dry-run links are fixed by
            // the list as it is at this moment.
            HtmlExtensions.AddSidebarToc(htmlFile,
                BuildFullReportTocItems(userStatisticsList, dateString, reportType, showLinkRemediation),
                ariaLabel: "Report sections");
            HtmlExtensions.OpenMain(htmlFile);

            // Emits a notice only for Google import platforms; for any other platform it writes
            // nothing.
            WriteGoogleImportNotice(configuration);
            // Both hero writers receive the precomputed import counts instead of reading the
            // totals again.
            WriteRunHero(configuration, totalStatistics, userStatisticsList, averageExport,
                averageImport, runTime, dateString, totalImport, totalFailures);
            WriteMigrationHero(totalStatistics, userStatisticsList, runTime, totalImport, totalFailures);
            WriteMigrationSummaryCallout(totalStatistics, averageExport, averageImport, runTime, userStatisticsList);
            // Same gate as the TOC entry, so the sidebar link always has a target.
            if (showLinkRemediation)
            {
                LinkRemediationReportSection.WriteOverall(htmlFile, totalStatistics.LinkParserStats);
            }
            // The report type controls whether user rows link to per-user report files.
            WriteUserTable(userStatisticsList, dateString, reportType);
            WriteFooter(configuration);

            HtmlExtensions.CloseShell(htmlFile);
            HtmlExtensions.AddReportFooter(htmlFile);
            HtmlExtensions.AddSidebarTocScript(htmlFile);
            HtmlExtensions.AddRedesignedFooter(htmlFile);
        }

        /// <summary>
        /// Builds the table-of-contents entries for <see cref="GenerateFullReport"/>.
        /// Per-user report entries are added only for <see cref="ReportType.DryRun"/>.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<HtmlExtensions.TocItem>
            BuildFullReportTocItems(
                List<IUserStatistics> userStatisticsList,
                string dateString,
                ReportType reportType,
                bool showLinkRemediation)
        {
            // The summary and data-summary entries are always first. The Users entry shows the
            // list count, and the configuration entry always follows it.
            var items = new System.Collections.Generic.List<HtmlExtensions.TocItem>
            {
                new HtmlExtensions.TocItem(StringResolver.Resolve(-828704943), "Migration Summary", expandable: false),
                new HtmlExtensions.TocItem("data-migration-summary", StringResolver.Resolve(-828758678))
            };

            if (showLinkRemediation)
            {
                items.Add(new HtmlExtensions.TocItem(
                    StringResolver.Resolve(-828758718), "Link remediation"));
            }

            items.Add(new HtmlExtensions.TocItem(
                "users",
                $"Users ({userStatisticsList.Count})"));
            items.Add(new HtmlExtensions.TocItem("settings", "Configuration"));

            // Only dry runs list per-user report links, one for each user with a non-empty id. The
            // link is the resolved format filled with the sanitised id and the date string.
            // WriteUserTable builds the same link, so both must use the same format and arguments.
            if (reportType == ReportType.DryRun)
            {
                foreach (string userId in userStatisticsList.Select(item => item.UserId))
                {
                    if (!string.IsNullOrEmpty(userId))
                    {
                        string reportLink = string.Format(StringResolver.Resolve(-828746714),
                            StringUtil.SanitiseUserId(userId), dateString);
                        items.Add(new HtmlExtensions.TocItem(reportLink, StringResolver.Resolve(-828764469) + userId, expandable: true));
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Converts an items-per-second string into items per minute. Blank,
        /// unparsable, non-finite or non-positive values give <c>"-"</c>.
        /// </summary>
        public static string FormatItemsPerMinuteForTest(string itemsPerSecond) => FormatItemsPerMinute(itemsPerSecond);

        /// <summary>
        /// The user report uses the same conversion as the test entry point, so both give identical
        /// output.
        /// </summary>
        private static string FormatUserReportItemsPerMinute(string itemsPerSecond) => FormatItemsPerMinute(itemsPerSecond);

        private static string FormatItemsPerMinute(string itemsPerSecond)
        {
            // Examples: "2.5" gives "150.0". "abc", "2,5", "NaN", "0" and "-1" all give "-". The
            // parse uses the invariant culture with NumberStyles.Float, which allows no thousands
            // separator, so a comma decimal fails to parse.
            if (string.IsNullOrWhiteSpace(itemsPerSecond)) return "-";
            if (!double.TryParse(itemsPerSecond, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)) return "-";
            if (!double.IsFinite(value) || value <= 0) return "-";
            return string.Format(CultureInfo.InvariantCulture, "{0:F1}", value * 60d);
        }

        /// <summary>
        /// Returns null rather than "-" for empty input, leaving the placeholder to the caller.
        /// </summary>
        private static string FormatReportEpochUtcToLocalDisplay(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            // Strings without an offset are taken as UTC, and strings with one are adjusted to
            // UTC. The value is then shown in the machine's local zone in a fixed sortable
            // pattern.
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime parsed))
            {
                return parsed.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }

            // Text the invariant parse rejects is handed to DateTimeUtility.ParseUtcDateToLocal,
            // so its rules decide the result for those inputs.
            return DateTimeUtility.ParseUtcDateToLocal(value);
        }

        /// <summary>
        /// DateTime overload. The epoch and DateTime.MinValue both count as "never set" and show as
        /// "-".
        /// </summary>
        private static string FormatReportEpochUtcToLocalDisplay(DateTime value)
        {
            if (value == DateTimeUtility.EpochTime || value == DateTime.MinValue)
                return "-";

            DateTime local = ConvertSystemUtcToLocalForReport(value);
            return local.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Always converts to the zone of the machine running the report.
        /// </summary>
        private static DateTime ConvertSystemUtcToLocalForReport(DateTime value) => ConvertUtcToZone(value, TimeZoneInfo.Local);

        /// <summary>
        /// Helper method to convert UTC to the given time zone.
        /// </summary>
        /// <param name="value">utc time; values of local kind are returned unchanged</param>
        /// <param name="zone">The zone to convert to</param>
        /// <returns>The time in <paramref name="zone"/></returns>
        public static DateTime ConvertUtcToZone(DateTime value, TimeZoneInfo zone)
        {
            // The zone is required; a null zone is rejected before any conversion.
            ThrowIf.Argument.IsNull(zone);

            // Local values are returned unchanged, and Unspecified values are treated as UTC. An
            // Unspecified 12:00 converted to a UTC+2 zone becomes 14:00.
            if (value.Kind == DateTimeKind.Local)
            {
                return value;
            }
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(value, DateTimeKind.Utc), zone);
        }

        /// <summary>
        /// Shows an end time as a local start plus a duration. The same sentinels as above, or a
        /// blank duration, give "-". The duration is parsed with the invariant culture, so
        /// "01:30:00" added to a local start of 10:00 gives 11:30:00.
        /// </summary>
        private static string FormatReportEpochLocalPlusDurationHms(DateTime startUtc, string durationHms)
        {
            if (startUtc == DateTimeUtility.EpochTime || startUtc == DateTime.MinValue || string.IsNullOrWhiteSpace(durationHms))
                return "-";

            if (!TimeSpan.TryParse(durationHms, CultureInfo.InvariantCulture, out var duration))
                return "-";

            DateTime end = ConvertSystemUtcToLocalForReport(startUtc) + duration;
            return end.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Two-letter initials for the avatar, with "??" when there is no id.
        /// </summary>
        private static string GetUserInitials(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return "??";
            }

            // Only the part before the first '@' is used, so a domain never contributes letters.
            string local = userId.Contains('@')
                ? userId.Substring(0, userId.IndexOf('@'))
                : userId;

            // Empty tokens are dropped, so "ab..cd" splits into "ab" and "cd" and gives "AC". With
            // two or more tokens, the first letters of the first two are used.
            var tokens = local.Split(new[] { '.', '_', '-', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length >= 2 && tokens[0].Length > 0 && tokens[1].Length > 0)
            {
                return (tokens[0][0].ToString() + tokens[1][0]).ToUpperInvariant();
            }

            // A single token falls back to the raw local part, separators included: "x" gives "X",
            // "abc" gives "AB", and "-x" gives "-X".
            if (local.Length < 2)
            {
                return local.ToUpperInvariant();
            }

            return local.Substring(0, 2).ToUpperInvariant();
        }

        /// <summary>
        /// Human-readable product name for a <see cref="MigrationItemsBatchType" /> enum value (from
        /// <see cref="UserTypeDescriptionAttribute" />), or the raw enum name if the attribute is missing.
        /// </summary>
        public static string FormatBatchType(MigrationItemsBatchType batchType)
        {
            // Looks up the enum member by its name and reads the description attribute. A value
            // that is not a single named member, such as an undefined number or a flag
            // combination, finds no member and returns ToString's text.
            MemberInfo[] members = typeof(MigrationItemsBatchType).GetMember(batchType.ToString());
            if (members.Length > 0)
            {
                UserTypeDescriptionAttribute attribute = members[0].GetCustomAttribute<UserTypeDescriptionAttribute>();
                if (attribute != null && !string.IsNullOrEmpty(attribute.Description))
                {
                    return attribute.Description;
                }
            }

            return batchType.ToString();
        }

        /// <summary>
        /// Writes the four headline cards of the run report from the precomputed import counts and
        /// the user list.
        /// </summary>
        private void WriteMigrationHero(TotalStatistics totalStatistics,
            List<IUserStatistics> userStatisticsList, string runTime, long successfulImports, long failedImports)
        {
            long totalItems = successfulImports + failedImports;
            // Taken from the total export failure counter; it only steers the detail text and tone
            // of the failures card.
            long attemptedExports = totalStatistics.TotalExportFailure;
            // Counts users whose status is set and does not start with "Failed", ignoring case.
            // Statuses "Completed", "failed - auth" and null give 1.
            int usersProcessed = userStatisticsList.Count(item => !string.IsNullOrEmpty(item.Status)
                && !item.Status.StartsWith("Failed", StringComparison.OrdinalIgnoreCase));

            // "Items imported" shows successes against all attempts. The failures card shows the
            // export-failure text whenever that counter is non-zero, and it is green only when
            // both failure counts are zero.
            var stats = new System.Collections.Generic.List<HtmlExtensions.StatCard>
            {
                new HtmlExtensions.StatCard(
                    label: "Run duration",
                    value: FormatRunDurationForReport(runTime),
                    detail: string.IsNullOrEmpty(runTime) ? null : string.Format("raw {0}", runTime),
                    tone: HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.StatCard(
                    label: "Users in scope",
                    value: userStatisticsList.Count.ToString("N0"),
                    detail: string.Format(StringResolver.Resolve(-828765663), usersProcessed),
                    tone: HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.StatCard(
                    label: "Items imported",
                    value: successfulImports.ToString("N0"),
                    detail: $"of {totalItems:N0} attempted",
                    tone: HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.StatCard(
                    label: "Import failures",
                    value: failedImports.ToString("N0"),
                    detail: attemptedExports > 0
                        ? string.Format(StringResolver.Resolve(-828766862), attemptedExports)
                        : failedImports == 0 ? StringResolver.Resolve(-828765543) : "review recommended",
                    tone: failedImports == 0 && attemptedExports == 0 ? HtmlExtensions.BadgeTone.Success : HtmlExtensions.BadgeTone.Danger),
            };

            HtmlExtensions.AddStatGrid(htmlFile, stats);
        }

        /// <summary>
        /// Formats a run duration as hours and minutes, minutes and seconds,
        /// or seconds. Values that are not a time span are returned as given.
        /// </summary>
        private static string FormatRunDurationForReport(string runTimeRaw)
        {
            // Blank input gives "-", and text that is not a TimeSpan is returned unchanged, so
            // free-form run times still show.
            if (string.IsNullOrWhiteSpace(runTimeRaw))
                return "-";

            if (!TimeSpan.TryParse(runTimeRaw, CultureInfo.InvariantCulture, out TimeSpan duration))
                return runTimeRaw;

            // TotalHours carries whole days into the hour count: "1.02:00:00" is 26 hours and 0
            // minutes, and "01:05:30" is 1 hour and 5 minutes.
            if (duration.TotalHours >= 1d)
                return string.Format(StringResolver.Resolve(-828766893), (int)duration.TotalHours, duration.Minutes);

            // Under an hour shows minutes and seconds ("00:02:07" gives 2 and 7); under a minute
            // shows seconds only ("00:00:45" gives 45).
            if (duration.TotalMinutes >= 1d)
                return string.Format(StringResolver.Resolve(-828766941), duration.Minutes, duration.Seconds);

            return string.Format(StringResolver.Resolve(-828766925), duration.Seconds);
        }

        /// <summary>
        /// Emits a fixed notice block only when PlatformHelper reports a Google import platform.
        /// </summary>
        private void WriteGoogleImportNotice(Configuration configuration)
        {
            if (!PlatformHelper.IsGoogleImport(configuration.MigrationPlatformImport))
                return;

            htmlFile.WriteLine(StringResolver.Resolve(-828712904));
            htmlFile.WriteLine(StringResolver.Resolve(-828712933));
            htmlFile.WriteLine(StringResolver.Resolve(-828712166));
            htmlFile.WriteLine(StringResolver.Resolve(-828711962));
            htmlFile.WriteLine(StringResolver.Resolve(-828712032));
            htmlFile.WriteLine(StringResolver.Resolve(-828706955));
        }

        /// <summary>
        /// Writes the summary callout: a card grid, then one chart block per item type that saw any
        /// activity.
        /// </summary>
        private void WriteMigrationSummaryCallout(TotalStatistics totalStatistics, string averageExport,
            string averageImport, string runTime, List<IUserStatistics> userStatisticsList)
        {
            long importSuccess = totalStatistics.TotalImportSuccess;
            long importFailure = totalStatistics.TotalImportFailure;
            long exportFailure = totalStatistics.TotalExportFailure;
            long importAttempts = importSuccess + importFailure;
            // The rate is 0 when nothing was attempted; with 950 successes and 50 failures it is
            // 95.0.
            double successRate = importAttempts > 0 ? (importSuccess * 100.0 / importAttempts) : 0d;

            // The success card uses different cut-offs for its text and its tone. The text changes
            // at 99, 90 and 50, the tone at 90 and 50. So 95% reads "needs monitoring" with a
            // success tone, and 0 attempts shows 0.0% as "urgent action" in danger.
            var items = new System.Collections.Generic.List<HtmlExtensions.StatCard>
            {
                new HtmlExtensions.StatCard(
                    label: "Users in scope",
                    value: userStatisticsList.Count.ToString("N0"),
                    detail: userStatisticsList.Count == 1 ? "single user run" : "enterprise run",
                    tone: HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.StatCard(
                    label: "Items imported",
                    value: importSuccess.ToString("N0"),
                    detail: "successful import attempts",
                    tone: HtmlExtensions.BadgeTone.Success),
                new HtmlExtensions.StatCard(
                    label: "Import failures",
                    value: importFailure.ToString("N0"),
                    detail: importFailure > 0 ? "review recommended" : "clean run",
                    tone: importFailure > 0 ? HtmlExtensions.BadgeTone.Danger : HtmlExtensions.BadgeTone.Success),
                new HtmlExtensions.StatCard(
                    label: "Failed exports",
                    value: exportFailure.ToString("N0"),
                    detail: exportFailure > 0 ? "review recommended" : "clean run",
                    tone: exportFailure > 0 ? HtmlExtensions.BadgeTone.Danger : HtmlExtensions.BadgeTone.Success),
                new HtmlExtensions.StatCard(
                    label: "End-to-end success",
                    value: string.Format(CultureInfo.InvariantCulture, "{0:F1}%", successRate),
                    detail: successRate >= 99.0 ? "stable run" : successRate >= 90.0 ? "needs monitoring" :
                            successRate >= 50.0 ? "review required" : "urgent action",
                    tone: successRate >= 90 ? HtmlExtensions.BadgeTone.Success :
                          successRate >= 50 ? HtmlExtensions.BadgeTone.Warning :
                          HtmlExtensions.BadgeTone.Danger,
                    badge: StringResolver.Resolve(-828753261)),
                new HtmlExtensions.StatCard(
                    label: "Run duration",
                    value: runTime ?? "-",
                    detail: StringResolver.Resolve(-828766980),
                    tone: HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.StatCard(
                    label: "Total import size",
                    value: StringUtil.GetFormattedBytes(totalStatistics.SizeImported),
                    detail: string.Format("{0} exported", StringUtil.GetFormattedBytes(totalStatistics.SizeExported)),
                    tone: HtmlExtensions.BadgeTone.Neutral),
            };

            htmlFile.WriteLine(StringResolver.Resolve(-828704715));
            htmlFile.WriteLine(StringResolver.Resolve(-828714537));
            // The section heading is filled with the chart icon, the user count and the run time,
            // or a resolved placeholder when the run time is null.
            htmlFile.WriteLine(string.Format(StringResolver.Resolve(-828767065),
                HeaderIconChart, userStatisticsList.Count, runTime ?? StringResolver.Resolve(-828766422)));
            HtmlExtensions.AddStatGrid(htmlFile, items);
            htmlFile.WriteLine(StringResolver.Resolve(-828766458));

            // Types with all four counters at zero get no chart block, so the list holds only item
            // types this run touched.
            foreach (StatRow entry in EnumerateTotalStatEntries(totalStatistics))
            {
                if (entry.GetExportSuccess() != 0 || entry.GetImportSuccess() != 0
                    || entry.GetExportFailure() != 0 || entry.GetImportFailure() != 0)
                {
                    WriteStatChartBlock(entry);
                }
            }

            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            htmlFile.WriteLine(StringResolver.Resolve(-828703853));
        }

        /// <summary>
        /// Draws one item type's import bar with its labels. Export counts are not used here, so a
        /// type that was only exported reaches the no-items branch.
        /// </summary>
        private void WriteStatChartBlock(StatRow entry)
        {
            long importSuccess = entry.GetImportSuccess();
            long importFailure = entry.GetImportFailure();
            long itemsTotal = importSuccess + importFailure;
            bool hasItems = itemsTotal > 0;
            // With 45 successes and 5 failures this gives 90 and 10. When nothing was imported
            // both stay 0 and the bar segments are skipped.
            double successPercent = itemsTotal > 0 ? (importSuccess * 100d / itemsTotal) : 0d;
            double remainingPercent = hasItems ? (100d - successPercent) : 0d;
            var inv = System.Globalization.CultureInfo.InvariantCulture;

            htmlFile.WriteLine(StringResolver.Resolve(-828766235));
            // The accent class comes from the row's display name, so rows in the same family share
            // a colour class.
            htmlFile.WriteLine(StringResolver.Resolve(-828766271),
                GetMigrationSummaryUnionRowAccentClass(entry.GetName()),
                WebUtility.HtmlEncode(entry.GetName()));
            htmlFile.WriteLine(StringResolver.Resolve(-828766334));
            if (hasItems)
            {
                htmlFile.WriteLine(StringResolver.Resolve(-828752255), successPercent.ToString(StringResolver.Resolve(-828752049), inv));
                htmlFile.WriteLine(StringResolver.Resolve(-828762776), remainingPercent.ToString(StringResolver.Resolve(-828752049), inv));
            }
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            if (hasItems)
            {
                htmlFile.Write(StringResolver.Resolve(-828766306));
                // The total is always written for a row with imports; the failure count is
                // appended only when it is above zero.
                htmlFile.Write(StringResolver.Resolve(-828766596), itemsTotal);
                if (importFailure > 0)
                {
                    htmlFile.Write(StringResolver.Resolve(-828766645), importFailure);
                }
                htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            }
            else
            {
                // Rows without imports get a single resolved placeholder line instead of the
                // totals.
                htmlFile.WriteLine(StringResolver.Resolve(-828766660));
            }
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
        }

        /// <summary>
        /// Accent class for a per-item-type chart row.
        /// </summary>
        private static string GetMigrationSummaryUnionRowAccentClass(string displayName)
        {
            // Exact, case-sensitive matches against the names produced by the StatRow enumerators.
            // Renaming a row there means updating it here, or the row falls through to the default
            // class, as "Other Exports" already does.
            if (displayName == "Email")
                return StringResolver.Resolve(-828766487);

            if (displayName == "Appointments" || displayName == "Tasks" || displayName == "Notes")
                return StringResolver.Resolve(-828767995);

            if (displayName == "Contacts" || displayName == "Groups"
                || displayName == StringResolver.Resolve(-828757305))
                return StringResolver.Resolve(-828768171);

            if (displayName == "Documents" || displayName == StringResolver.Resolve(-828708512)
                || displayName == StringResolver.Resolve(-828757273)
                || displayName == StringResolver.Resolve(-828757329))
                return StringResolver.Resolve(-828767374);

            if (displayName == StringResolver.Resolve(-828757285))
                return StringResolver.Resolve(-828767283);

            return StringResolver.Resolve(-828767685);
        }

        /// <summary>
        /// Writes the users table: for each user, an avatar and identity cell, a status badge, four
        /// counts and, when something was imported, a success bar.
        /// </summary>
        private void WriteUserTable(IEnumerable<IUserStatistics> userStatisticsList, string dateString, ReportType reportType)
        {
            htmlFile.WriteLine(StringResolver.Resolve(-828704158));
            htmlFile.WriteLine(StringResolver.Resolve(-828637844));
            htmlFile.WriteLine(
                "              <h2 class=\"pb-h2\">{0} ({1})</h2>",
                "Users",
                userStatisticsList.Count(),
                userStatisticsList.Count() == 1 ? string.Empty : "s");
            htmlFile.WriteLine(StringResolver.Resolve(-828714820));
            htmlFile.WriteLine(StringResolver.Resolve(-828638206));

            foreach (var userStats in userStatisticsList)
            {
                // Row styling and the bar depend on import outcomes only.
                int successCount = userStats.TotalImportSuccess;
                int failCount = userStats.TotalImportFailure;
                int totalItems = successCount + failCount;

                double pct = totalItems > 0 ? (successCount * 100.0 / totalItems) : 0;
                double rem = totalItems > 0 ? (100.0 - pct) : 0;

                string rowClass;
                // A mixed result and an all-failed result get distinct row classes. No failures,
                // which includes a user with no items, leaves the class empty.
                if (failCount > 0 && successCount > 0)
                {
                    rowClass = StringResolver.Resolve(-828715917);
                }
                else if (failCount > 0 && successCount == 0)
                {
                    rowClass = StringResolver.Resolve(-828715957);
                }
                else
                {
                    rowClass = string.Empty;
                }

                // A null id becomes empty. The row is still written, with the fallback name and
                // "??" initials.
                string userId = userStats.UserId ?? string.Empty;
                string localPart;
                string email;
                // The full id is shown as the email line only when it contains '@'; otherwise only
                // the local part appears.
                if (userId.Contains('@'))
                {
                    localPart = userId.Substring(0, userId.IndexOf('@'));
                    email = userId;
                }
                else
                {
                    localPart = userId;
                    email = string.Empty;
                }

                string initials = GetUserInitials(userId);
                // The identity cell is built as markup first, because the dry-run branch may wrap
                // it in a link. Only the values inside it are encoded.
                var userCellBuilder = new StringBuilder(StringResolver.Resolve(-828709298));
                userCellBuilder.AppendFormat(StringResolver.Resolve(-828637366), WebUtility.HtmlEncode(initials));
                userCellBuilder.Append(StringResolver.Resolve(-828709367));
                userCellBuilder.AppendFormat(StringResolver.Resolve(-828637394),
                    WebUtility.HtmlEncode(string.IsNullOrEmpty(localPart) ? StringResolver.Resolve(-828758644) : localPart));
                if (!string.IsNullOrEmpty(email))
                {
                    userCellBuilder.AppendFormat(StringResolver.Resolve(-828759453), WebUtility.HtmlEncode(email));
                }
                userCellBuilder.Append(StringResolver.Resolve(-828706955));
                string userCell = userCellBuilder.ToString();

                // The link target uses the same resolved format as BuildFullReportTocItems, so TOC
                // links and table links point to the same per-user file. The href is encoded, but
                // the already-built cell markup is not.
                if (reportType == ReportType.DryRun && !string.IsNullOrEmpty(userId))
                {
                    string reportLink = string.Format(StringResolver.Resolve(-828746714),
                        StringUtil.SanitiseUserId(userId), dateString);
                    userCell = string.Format(StringResolver.Resolve(-828637424), WebUtility.HtmlEncode(reportLink), userCell);
                }

                htmlFile.WriteLine(StringResolver.Resolve(-828637204), rowClass);
                htmlFile.WriteLine(StringResolver.Resolve(-828637190), userCell);
                htmlFile.WriteLine(StringResolver.Resolve(-828702995));
                // Badge tone: green when nothing failed (including no items), red when all failed,
                // amber when mixed. This matches the row classes above.
                HtmlExtensions.BadgeTone tone = failCount == 0
                    ? HtmlExtensions.BadgeTone.Success
                    : successCount == 0 ? HtmlExtensions.BadgeTone.Danger : HtmlExtensions.BadgeTone.Warning;
                HtmlExtensions.AddBadge(
                    htmlFile,
                    userStats.Status ?? StringResolver.Resolve(-828763611),
                    tone,
                    leadingIcon: false,
                    trailingChevron: false);
                htmlFile.WriteLine(StringResolver.Resolve(-828702986));
                // Count column order: export success, import success, export failure, import
                // failure, all written through the same cell format.
                htmlFile.WriteLine(StringResolver.Resolve(-828762834), userStats.TotalExportSuccess);
                htmlFile.WriteLine(StringResolver.Resolve(-828762834), userStats.TotalImportSuccess);
                htmlFile.WriteLine(StringResolver.Resolve(-828762834), userStats.TotalExportFailure);
                htmlFile.WriteLine(StringResolver.Resolve(-828762834), userStats.TotalImportFailure);
                htmlFile.WriteLine(StringResolver.Resolve(-828702995));
                // The bar and its percentage label are emitted only when something was attempted.
                // The label uses a different resolved number format from the bar widths.
                if (totalItems > 0)
                {
                    var inv = System.Globalization.CultureInfo.InvariantCulture;
                    htmlFile.WriteLine(StringResolver.Resolve(-828637233));
                    htmlFile.WriteLine(StringResolver.Resolve(-828637270));
                    htmlFile.WriteLine(StringResolver.Resolve(-828752255), pct.ToString(StringResolver.Resolve(-828752049), inv));
                    htmlFile.WriteLine(StringResolver.Resolve(-828762776), rem.ToString(StringResolver.Resolve(-828752049), inv));
                    htmlFile.WriteLine(StringResolver.Resolve(-828703868));
                    htmlFile.WriteLine(StringResolver.Resolve(-828637304), pct.ToString(StringResolver.Resolve(-828637588), inv));
                    htmlFile.WriteLine(StringResolver.Resolve(-828703868));
                }
                htmlFile.WriteLine(StringResolver.Resolve(-828637577));
            }

            htmlFile.WriteLine(StringResolver.Resolve(-828714323));
            htmlFile.WriteLine(StringResolver.Resolve(-828703853));
        }

        /// <summary>
        /// Overload without a title; WriteSettingsBlock then uses the section name as the heading.
        /// </summary>
        private void WriteSettingsSection(Configuration configuration, string sectionName, bool wrapSectionName)
            => WriteSettingsBlock(configuration, sectionName, null, null, wrapSectionName);

        private void WriteSettingsSection(Configuration configuration, string sectionName, string title, List<Type> extraAttributes, bool wrapSectionName)
            => WriteSettingsBlock(configuration, sectionName, title, extraAttributes, wrapSectionName);

        private void WriteSettingsBlock(Configuration configuration, string sectionName, string title, List<Type> extraAttributes, bool wrapSectionName)
        {
            // Fetches the configuration entries for the section and drops the ones with blank
            // values before anything is written.
            var gridItems = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(
                System.Linq.Enumerable.ToList(ReportingLayoutHelper.GetItems(configuration, sectionName, extraAttributes)),
                e => !string.IsNullOrWhiteSpace(e.Value)));
            // An empty section is skipped entirely, so no empty collapsible block appears.
            if (gridItems.Count == 0)
                return;

            // Wrapping only affects the displayed heading. The item lookup above has already used
            // the unwrapped name.
            if (wrapSectionName)
            {
                sectionName = ReportingLayoutConstants.WrapSectionNameForReportFormat(sectionName);
            }
            HtmlExtensions.OpenCollapsibleContentBlock(htmlFile, title ?? sectionName, string.Empty, false);
            htmlFile.WriteLine("            <dl class=\"pb-metadata-grid\">");
            foreach (var entry in gridItems)
            {
                // Each entry is written as a definition term and value pair, both encoded, with
                // null treated as empty.
                htmlFile.WriteLine(
                    "                <div><dt class=\"pb-small\">{0}</dt><dd class=\"pb-small pb-body-strong\">{1}</dd></div>",
                    WebUtility.HtmlEncode(entry.DisplayName ?? string.Empty),
                    WebUtility.HtmlEncode(entry.Value ?? string.Empty));
            }
            htmlFile.WriteLine(StringResolver.Resolve(-828703868));
            HtmlExtensions.CloseCollapsibleContentBlock(htmlFile);
        }

        /// <summary>
        /// Writes the configuration footer of the run report: a header, then a sequence of settings
        /// sections. Each section writes nothing when it has no non-blank values.
        /// </summary>
        private void WriteFooter(Configuration configuration)
        {
            htmlFile.WriteLine(StringResolver.Resolve(-828764678));
            htmlFile.WriteLine(StringResolver.Resolve(-828637626));
            htmlFile.WriteLine(StringResolver.Resolve(-828637642) + HeaderIconSlider + StringResolver.Resolve(-828637459));
            htmlFile.WriteLine(StringResolver.Resolve(-828637484));

            // The list returned for the export platform is extended in place with the import
            // platform's attributes, so the first block sees both sets.
            List<Type> columnTypes = ReportingLayoutHelper.GetAttributesForExportPlatform(configuration.MigrationPlatform);
            columnTypes.AddRange(ReportingLayoutHelper.GetAttributesForImportPlatform(configuration.MigrationPlatformImport));
            WriteSettingsBlock(configuration, StringResolver.Resolve(-828638862), null, columnTypes, false);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828638901), false);

            string sectionName = StringResolver.Resolve(-828638882);
            // Platform-specific sections are titled with the section name plus the platform's enum
            // description. They pass that platform's attribute list so its own settings are
            // included.
            WriteSettingsSection(configuration, sectionName,
                string.Format(sectionName + StringResolver.Resolve(-828638972),
                    EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), configuration.MigrationPlatform)),
                ReportingLayoutHelper.GetAttributesForExportPlatform(configuration.MigrationPlatform), false);
            sectionName = StringResolver.Resolve(-828638960);
            WriteSettingsSection(configuration, sectionName,
                string.Format(sectionName + StringResolver.Resolve(-828638972),
                    EnumNameConverter.GetDescription(typeof(MigrationPlatformImport), configuration.MigrationPlatformImport)),
                ReportingLayoutHelper.GetAttributesForImportPlatform(configuration.MigrationPlatformImport), false);

            // These sections take their names from resolved strings and have their headings
            // wrapped through ReportingLayoutConstants.
            WriteSettingsSection(configuration, StringResolver.Resolve(-828638723), true);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828638766), true);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828638808), true);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828638790), true);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828639129), true);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828639168), true);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828639199), true);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828639179), true);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828639222), true);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828639202), true);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828638982), true);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828639023), true);
            WriteSettingsSection(configuration, StringResolver.Resolve(-828639059), true);

            // A second pair of platform-specific sections follows the same export-then-import
            // pattern as the pair above.
            sectionName = StringResolver.Resolve(-828639045);
            WriteSettingsSection(configuration, sectionName,
                string.Format(sectionName + StringResolver.Resolve(-828638972),
                    EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), configuration.MigrationPlatform)),
                ReportingLayoutHelper.GetAttributesForExportPlatform(configuration.MigrationPlatform), false);
            sectionName = StringResolver.Resolve(-828638366);
            WriteSettingsSection(configuration, sectionName,
                string.Format(sectionName + StringResolver.Resolve(-828638972),
                    EnumNameConverter.GetDescription(typeof(MigrationPlatformImport), configuration.MigrationPlatformImport)),
                ReportingLayoutHelper.GetAttributesForImportPlatform(configuration.MigrationPlatformImport), false);

            // Closes the footer section opened at the start of this method.
            htmlFile.WriteLine(StringResolver.Resolve(-828703853));
        }

        /// <summary>
        /// Disposing the writer flushes buffered output and closes the file. Until this runs the
        /// report on disk may be incomplete, and any write after it throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            htmlFile.Dispose();
        }

        /// <summary>
        /// One row of a per-item-type breakdown: display name plus export and
        /// import success and failure counts.
        /// </summary>
        private sealed class StatRow
        {
            /// <summary>
            /// Set once in the constructor and never changed, so a row is a fixed snapshot of the
            /// counters at enumeration time.
            /// </summary>
            private readonly string name;
            private readonly long exportSuccess;
            private readonly long importSuccess;
            private readonly long exportFailure;
            private readonly long importFailure;

            /// <summary>
            /// The four counts are positional longs, and the enumerators pass them in this exact
            /// order. Swapping two arguments still compiles, but the values land in the wrong
            /// columns and bars.
            /// </summary>
            public StatRow(string name, long exportSuccess, long importSuccess, long exportFailure, long importFailure)
            {
                this.name = name;
                this.exportSuccess = exportSuccess;
                this.importSuccess = importSuccess;
                this.exportFailure = exportFailure;
                this.importFailure = importFailure;
            }

            /// <summary>
            /// Plain accessors. The callers sum them or test them against zero to decide whether a
            /// row is drawn and how.
            /// </summary>
            public string GetName() => name;
            public long GetExportSuccess() => exportSuccess;
            public long GetImportSuccess() => importSuccess;
            public long GetExportFailure() => exportFailure;
            public long GetImportFailure() => importFailure;
        }
    }
}
