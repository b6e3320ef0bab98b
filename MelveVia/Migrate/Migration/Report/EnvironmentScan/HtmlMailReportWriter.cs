/*
 * Renders the results of a mail environment scan into a single HTML file in the scan output
 * folder. GenerateReport checks its inputs and derives an overall Ok, Warning or Error state from
 * error counts. It then streams the page from top to bottom through one StreamWriter: header, top
 * bar, sidebar navigation, summary cards, option details, a per-user results table and an optional
 * list of linked reports. AddRows and AddRow build the per-user table in a StringBuilder, and they
 * also append users from the requested scan range that produced no result. Because output is
 * sequential, the call order in GenerateReport is the page order, and the anchor ids given to the
 * sidebar must match the ids the section methods write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Report;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using NLog;
using static MelveVia.Migrate.Migration.Report.EnvironmentScan.HtmlExtensions;

namespace MelveVia.Migrate.Migration.Report.EnvironmentScan
{
    public partial class HtmlMailReportWriter : IHtmlMailReportWriter
    {
        /// <summary>
        /// Bare file name, joined to the options' output folder when the report is generated;
        /// setting ReportFileName before GenerateReport changes where the file is written.
        /// </summary>
        private string m_ReportFileName = "ScanResults.html";

        private readonly Logger m_Logger = LogManager.GetLogger("HtmlMailReportWriter");

        /// <summary>
        /// Written, HTML-encoded, as a CSS class name on the corrupted-count span of every row that
        /// has errors.
        /// </summary>
        private string ReportLicense = "Requires attention";

        /// <summary>
        /// Icon markup is built once per type at 18 pixels and reused by every report any instance
        /// produces.
        /// </summary>
        private static readonly string GearIconSvg = HtmlExtensions.GearIcon(18);
        private static readonly string ChartIconSvg = HtmlExtensions.BarChartIcon(18);

        public string ReportFileName
        {
            get => m_ReportFileName;
            set => m_ReportFileName = value;
        }

        /// <summary>
        /// A null options object counts as not a scan, so callers get the backup wording instead of
        /// an exception.
        /// </summary>
        private static bool IsScanOptions(BaseScanEnvironmentOptions options)
        {
            return options != null && options.ScanType == EnvironmentScanType.Scan;
        }

        /// <summary>
        /// Decides whether the Scan Range rows appear; the caller then reads From.Value and
        /// To.Value, which throw if either date is unset, so this may only be true when both are
        /// present.
        /// </summary>
        private static bool ShouldShowMailScanRange(MailScanResults scanResults)
        {
            return HtmlExtensions.ShouldShowScanRange(scanResults.Email.From, scanResults.Email.To);
        }

        /// <summary>
        /// Writes the report to OutputFolderPath combined with ReportFileName, replacing any file
        /// of that name. Null arguments throw before anything is written. Any later failure,
        /// including one from ValidateReportFileName or from I/O, is logged and swallowed, so the
        /// return alone does not tell the caller that the file exists; reports may be null and then
        /// no Reports section or link is produced.
        /// </summary>
        public void GenerateReport(
            Configuration configuration,
            BaseScanEnvironmentOptions options,
            MailScanResults scanResults,
            List<string> reports)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (scanResults == null)
            {
                throw new ArgumentNullException("scanResults");
            }

            // Missing Email or UserEmails are replaced with empty objects on the caller's own
            // results instance, so every later section can dereference them without further
            // checks.
            scanResults.Email ??= new MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email.EmailStats();
            scanResults.UserEmails ??= new Dictionary<string, MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email.UserEmailStatistics>();

            try
            {
                // Local time is captured once; it feeds the top bar and the summary subtitle and,
                // converted to UTC, the Date row and footer, so all timestamps describe the same
                // moment.
                DateTime startTime = System.DateTime.Now;
                m_Logger.Debug("Generate HTML for mail scan");

                ValidateReportFileName(ReportFileName);
                string fullPath = System.IO.Path.Combine(options.OutputFolderPath, ReportFileName);
                ReportState state;
                bool isUserMode = configuration.MigrationType == Core.Enums.MigrationType.User;
                int userCount = scanResults.UserEmails.Count;
                // A user counts as successful when its Errors list is null or empty.
                int successfulUserCount = scanResults.UserEmails.Count(kvp => (kvp.Value.Errors?.Count ?? 0) == 0);

                // Example: TotalErrors 0 gives Ok whatever the users show; 4 users that all have
                // errors give Error; 4 users with one clean gives Warning. Errors with no user
                // entries at all also give Warning, because the Error branch needs userCount above
                // zero.
                state = scanResults.TotalErrors == 0 ? ReportState.Ok
                      : (userCount > 0 && successfulUserCount == 0) ? ReportState.Error
                      : ReportState.Warning;

                // StreamWriter(path) creates or truncates the file and flushes on disposal, so an
                // exception part way through leaves whatever was already flushed on disk.
                using (var streamWriter = new System.IO.StreamWriter(fullPath))
                {
                    AddHtmlHeader(streamWriter, state);
                    AddFullReportTopBar(streamWriter, "Email Scan Report", configuration.CustomImagePath, configuration.ExportDomain, startTime.FormatAsFolderString(), isUserMode);
                    OpenShell(streamWriter);
                    // The TOC ids must match id attributes written by the section methods, such as
                    // report-count-stats in AddSummaryCards and reports-section in
                    // AddReportsSection, or those sidebar links have no target.
                    AddSidebarToc(streamWriter, BuildTocItems(reports), "Report navigation");
                    OpenMain(streamWriter);

                    // Sections appear on the page in exactly this call order; moving a call moves
                    // its section.
                    AddTopBar(streamWriter, configuration, scanResults, startTime, state, options);
                    AddSummaryCards(streamWriter, configuration, scanResults, startTime);
                    AddSetupSnapshot(streamWriter, configuration, scanResults, startTime, options);
                    AddConfigurationSection(streamWriter, scanResults, options);
                    AddReportsSection(streamWriter, reports);

                    CloseShell(streamWriter);

                    AddSidebarTocScript(streamWriter);
                    streamWriter.WriteLine("</div>");
                    // The version string is HTML-encoded before being placed in the footer markup.
                    streamWriter.WriteLine($"    <div class=\"footer-version\">Application Version: {WebUtility.HtmlEncode(MelveVia.Migrate.Common.VersionHelper.GetAppVersionString())}</div>");
                    streamWriter.WriteLine($"    <div class=\"footer-generated\">Report generated: {startTime.ToUniversalTime().ToString("dd/MM/yyyy HH:mm:ss 'UTC'")}</div>");
                    streamWriter.WriteLine("  </body>\r\n</html>");
                    AddRedesignedFooter(streamWriter);
                }

                m_Logger.Debug("Finished generating HTML for mail scan");
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex, "Error in HTML report writer:");
            }
        }

        /// <summary>
        /// The Reports entry is added under the same null-or-empty test AddReportsSection uses to
        /// skip its section; keep both conditions identical so the link and its target appear
        /// together.
        /// </summary>
        private IEnumerable<HtmlExtensions.TocItem> BuildTocItems(List<string> reports)
        {
            var items = new List<HtmlExtensions.TocItem>
            {
                new HtmlExtensions.TocItem("report-count-stats", "Summary", false, null, HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.TocItem("configuration-section", "Setup", false, null, HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.TocItem("errors-section", "Issues", false, null, HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.TocItem("user-results-section", "Results", false, null, HtmlExtensions.BadgeTone.Neutral)
            };

            if (reports != null && reports.Count > 0)
            {
                items.Add(new HtmlExtensions.TocItem("reports-section", "Reports", false, null, HtmlExtensions.BadgeTone.Neutral));
            }

            return items;
        }

        /// <summary>
        /// Sums attachment size and archived counts over all UserEmails values (zero for an empty
        /// dictionary) and renders six stat cards through HtmlExtensions.AddStatGrid inside the
        /// section the Summary link points to.
        /// </summary>
        private void AddSummaryCards(
            System.IO.StreamWriter streamWriter,
            Configuration configuration,
            MailScanResults scanResults,
            DateTime startTime)
        {
            long totalAttachmentSize = scanResults.UserEmails.Values.Sum(stat => stat.TotalAttachmentSize);
            long totalArchived = scanResults.UserEmails.Values.Sum(stat => stat.Archived);
            long totalEncrypted = scanResults.UserEmails.Values.Sum(stat => stat.Encrypted);

            // The third card's label follows the platform: for Office365 TotalFolders is labelled
            // Mailboxes, otherwise Folders. Only the Archived Mailboxes and Errors cards change
            // badge tone, and only when their count is above zero.
            var cards = new List<HtmlExtensions.StatCard>
            {
                new HtmlExtensions.StatCard("Items Found", scanResults.Email.TotalEmails.ToString(Extensions.ReportFormatting.Count), $"Attachments total: {totalArchived}", HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.StatCard("Total Size", StringUtil.StrFormatByteSizeCustom(scanResults.Email.TotalSizeBytes, 2), $"Attachment size: {StringUtil.StrFormatByteSizeCustom(totalAttachmentSize, 2)}", HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.StatCard(configuration.MigrationPlatform == MigrationPlatformExport.Office365 ? "Mailboxes" : "Folders", scanResults.Email.TotalFolders.ToString(Extensions.ReportFormatting.Count), "Collection boundaries", HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.StatCard("Archived Mailboxes", totalArchived.ToString(Extensions.ReportFormatting.Count), totalArchived > 0 ? "Supported for export" : "No archived mailboxes", totalArchived > 0 ? HtmlExtensions.BadgeTone.Warning : HtmlExtensions.BadgeTone.Neutral),
                new HtmlExtensions.StatCard("Errors", scanResults.TotalErrors.ToString(Extensions.ReportFormatting.Count), scanResults.TotalErrors > 0 ? "Requires attention" : "No archived mailboxes", scanResults.TotalErrors > 0 ? HtmlExtensions.BadgeTone.Error : HtmlExtensions.BadgeTone.Success),
                new HtmlExtensions.StatCard("Users", scanResults.UserEmails.Count.ToString(Extensions.ReportFormatting.Count), "Mailboxes scanned", HtmlExtensions.BadgeTone.Neutral)
            };

            streamWriter.WriteLine("    <section class=\"card section\" id=\"report-count-stats\">");
            streamWriter.WriteLine("      <div class=\"section-header\">");
            streamWriter.WriteLine("        <div class=\"section-header__left\">");
            streamWriter.WriteLine("          <div class=\"section-summary__main\">");
            streamWriter.WriteLine("            <div class=\"section-header__icon\">" + ChartIconSvg + "</div>");
            streamWriter.WriteLine("            <h2 class=\"section-header__title\"><span>Summary</span></h2>");
            // The subtitle shows startTime in local time, unlike the Date row and footer, which
            // convert it to UTC.
            streamWriter.WriteLine($"          <p class=\"section-header__subtitle\">{WebUtility.HtmlEncode($"Overview generated on {startTime.ToString("dd/MM/yyyy HH:mm:ss")}")}</p>");
            streamWriter.WriteLine("</div>");
            HtmlExtensions.AddStatGrid(streamWriter, cards);
            streamWriter.WriteLine("        </div>\r\n      </div>\r\n    </section>");
        }

        /// <summary>
        /// Writes two tables: settings (scan range when shown, export kind, platform, UTC date) and
        /// totals (users, items, data size, errors).
        /// </summary>
        private void AddSetupSnapshot(
            System.IO.StreamWriter streamWriter,
            Configuration configuration,
            MailScanResults scanResults,
            DateTime startTime,
            BaseScanEnvironmentOptions options)
        {
            streamWriter.WriteLine("    <section class=\"section\">\r\n      <div class=\"section-details card\">");
            streamWriter.WriteLine("          <div class=\"section-summary__main\">");
            streamWriter.WriteLine("            <div class=\"section-header__icon\">" + GearIconSvg + "</div>");
            streamWriter.WriteLine("            <h2 class=\"section-summary__title\"><span>Option Details</span></h2>");
            streamWriter.WriteLine("            <p class=\"section-header__subtitle\">Export type, date, totals and activity summary</p>");
            streamWriter.WriteLine("</div>");
            streamWriter.WriteLine("          <div class=\"details-list\">");
            streamWriter.WriteLine("<div class=\"table-shell\">\r\n<table class=\"table\">");
            streamWriter.WriteLine("<thead>\r\n<tr>\r\n<th scope=\"col\">Setting</th>\r\n<th scope=\"col\">Value</th>\r\n</tr>\r\n</thead>");
            streamWriter.WriteLine("<tbody>");

            if (ShouldShowMailScanRange(scanResults))
            {
                streamWriter.WriteLine("<tr><td>Scan Range</td><td>Time Scan Start : {0}</td></tr>", scanResults.Email.From.Value.ToString("dd/MM/yyyy HH:mm:ss"));
                streamWriter.WriteLine("<tr><td>Scan End</td><td>Time Scan End   : {0}</td></tr>", scanResults.Email.To.Value.ToString("dd/MM/yyyy HH:mm:ss"));
                // The Scan Mode row needs both a shown scan range and Scan-type options.
                if (IsScanOptions(options))
                {
                    streamWriter.WriteLine("<tr><td>Scan Mode</td><td>Priority (Scan Mode)</td></tr>");
                }
            }

            // The wording depends only on ScanType: Scan gives Mail Items Scan, any other type
            // gives Mail Items Backup.
            streamWriter.WriteLine("<tr><td>Migrate Export</td><td>{0}</td></tr>", WebUtility.HtmlEncode(IsScanOptions(options) ? "Mail Items Scan" : "Mail Items Backup"));
            streamWriter.WriteLine("<tr><td>Platform</td><td>{0}</td></tr>", WebUtility.HtmlEncode(configuration.MigrationPlatform.GetDescription()));
            streamWriter.WriteLine("<tr><td>Date</td><td>{0}</td></tr>", startTime.ToUniversalTime().ToString("dd/MM/yyyy HH:mm:ss 'UTC'"));
            streamWriter.WriteLine("</tbody>\r\n</table>\r\n</div>");

            streamWriter.WriteLine("<div class=\"table-shell\">\r\n<table class=\"table\">");
            streamWriter.WriteLine("<thead><tr><th scope=\"col\">Total</th><th scope=\"col\">Value</th></tr></thead>");
            streamWriter.WriteLine("<tbody>");
            // This counts result entries only; targets from the scan range that failed without
            // producing an entry are not included.
            streamWriter.WriteLine("<tr><td>Total Users Scanned</td><td>{0}</td></tr>", scanResults.UserEmails.Count);
            streamWriter.WriteLine("<tr><td>Total Email Items</td><td>{0}</td></tr>", scanResults.Email.TotalEmails);
            streamWriter.WriteLine("<tr><td>Total Data Size</td><td>{0}</td></tr>", StringUtil.StrFormatByteSizeCustom(scanResults.Email.TotalSizeBytes, 2));
            streamWriter.WriteLine("<tr><td>Total Errors Count</td><td>{0}</td></tr>", scanResults.TotalErrors);
            streamWriter.WriteLine("</tbody>\r\n</table>\r\n</div>");
            streamWriter.WriteLine("          </div>\r\n      </div>\r\n    </section>");
        }

        /// <summary>
        /// Wraps the per-user table. The header built here must have as many cells as each row from
        /// AddRow and as the colspan in AddRows: 10 columns, or 13 when ShowAdditionalInformation
        /// adds attachment size, mailbox type and archive availability.
        /// </summary>
        private void AddConfigurationSection(
            System.IO.StreamWriter streamWriter,
            MailScanResults scanResults,
            BaseScanEnvironmentOptions options)
        {
            streamWriter.WriteLine("    <section class=\"section\" id=\"configuration-section\">");
            streamWriter.WriteLine("      <div class=\"section-header error-breakdown-header section-container\">\r\n        <div class=\"section-header__left\">");

            // Example: 1 entry gives "1 user processed", while 0 or 2 give "0 users processed" and
            // "2 users processed".
            string usersLabel = string.Format("{0} user{1} processed", scanResults.UserEmails.Count, scanResults.UserEmails.Count == 1 ? string.Empty : "s");

            streamWriter.WriteLine("          <div class=\"section-summary__main\">");
            streamWriter.WriteLine("            <h2 class=\"section-header__title\">");
            streamWriter.WriteLine("              <span>Configuration Details</span></h2>");
            streamWriter.WriteLine("          <p class=\"section-header__subtitle\">{0}</p>", WebUtility.HtmlEncode(usersLabel));
            streamWriter.WriteLine("</div>");

            // The table is built in memory and written in one call; WriteLine(object) writes the
            // builder's ToString().
            var sb = new StringBuilder();
            sb.AppendWindowsEndOfLine("<div class=\"table-container\">");
            sb.AppendWindowsEndOfLine("<table class=\"details-table\">");
            sb.AppendWindowsEndOfLine("<thead><tr>");
            sb.AppendWindowsEndOfLine("<th>Email Address</th>");
            sb.AppendWindowsEndOfLine("<th>Overall Status</th>");
            sb.AppendWindowsEndOfLine("<th>Number of Emails</th>");
            sb.AppendWindowsEndOfLine("<th>Archived</th>");
            sb.AppendWindowsEndOfLine("<th>Encrypted</th>");
            sb.AppendWindowsEndOfLine("<th>Corrupted</th>");
            sb.AppendWindowsEndOfLine("<th>Oldest Item</th>");
            sb.AppendWindowsEndOfLine("<th>Newest Item</th>");
            sb.AppendWindowsEndOfLine("<th>Size</th>");
            sb.AppendWindowsEndOfLine("<th>Average Size</th>");

            if (options.ShowAdditionalInformation)
            {
                sb.AppendWindowsEndOfLine("<th>Attachment Size</th>");
                sb.AppendWindowsEndOfLine("<th>Mailbox Type</th>");
                sb.AppendWindowsEndOfLine("<th>Archive Available</th>");
            }

            sb.AppendWindowsEndOfLine("</tr></thead><tbody>");

            AddRows(scanResults, options, sb);

            sb.AppendWindowsEndOfLine("</tbody></table>");
            sb.AppendWindowsEndOfLine("</div>");
            streamWriter.WriteLine(sb);

            streamWriter.WriteLine("        </div>\r\n      </div>\r\n    </section>");
        }

        /// <summary>
        /// Lists each generated report as a link whose href is the encoded name, so a bare file
        /// name resolves relative to the folder that holds this HTML file. Names are sorted with
        /// the default string comparer before rendering.
        /// </summary>
        private void AddReportsSection(System.IO.StreamWriter streamWriter, List<string> reports)
        {
            if (reports == null || reports.Count == 0)
            {
                return;
            }

            streamWriter.WriteLine("    <section class=\"section\" id=\"reports-section\">");
            streamWriter.WriteLine("      <div class=\"section-details card\">");

            // Example: one report gives "1 report generated", three give "3 reports generated".
            string reportsLabel = string.Format("{0} report{1} generated", reports.Count, reports.Count == 1 ? string.Empty : "s");

            streamWriter.WriteLine("          <div class=\"section-summary__main\">");
            streamWriter.WriteLine("            <h2 class=\"section-summary__title\">");
            streamWriter.WriteLine("              <span>Reports</span></h2>");
            streamWriter.WriteLine("          <p class=\"section-header__subtitle\">{0}</p>", WebUtility.HtmlEncode(reportsLabel));
            streamWriter.WriteLine("</div>");
            streamWriter.WriteLine("          <div class=\"file-list\">");

            foreach (var reportName in reports.OrderBy(name => name))
            {
                var encodedName = WebUtility.HtmlEncode(reportName);
                // The same encoded name serves as both link target and visible text.
                streamWriter.WriteLine("            <div class=\"file-row\"><a href=\"{0}\">", encodedName);
                streamWriter.WriteLine(
                    "              <span class=\"file-row__icon\">" +
                    "<svg viewBox=\"0 0 24 24\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">" +
                    "<path d=\"M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8z\"/>" +
                    "<polyline points=\"14 2 14 8 20 8\"/>" +
                    "</svg></span>" +
                    "<span class=\"file-row__text\">" +
                    "<span class=\"file-row__actions\"><span class=\"view-link\">View report<svg viewBox=\"0 0 24 24\"><path d=\"M7 17 17 7\"/><path d=\"M8 7h9v9\"/></svg></span></span>");
                streamWriter.WriteLine("                  <span class=\"file-row__name\">{0}</span>", encodedName);
                streamWriter.WriteLine("                </span></a></div>");
            }

            streamWriter.WriteLine("          </div>\r\n      </div>\r\n    </section>");
        }

        /// <summary>
        /// Appends one row per UserEmails entry in dictionary enumeration order. If any requested
        /// targets have no result, it then adds two full-width message rows: a heading, and the
        /// names joined by " - ". i ends equal to the number of rendered rows and chooses the
        /// heading wording.
        /// </summary>
        private void AddRows(MailScanResults scanResults, BaseScanEnvironmentOptions options, StringBuilder sb)
        {
            // Must equal the header cell count in AddConfigurationSection so the message rows span
            // the whole table.
            int columns = options.ShowAdditionalInformation ? 13 : 10;
            int i = 0;
            foreach (var item in scanResults.UserEmails)
            {
                var stat = item.Value;
                int errorCount = stat.Errors?.Count ?? 0;

                AddRow(sb, stat, errorCount, options.ShowAdditionalInformation);
                i++;
            }

            var hiddenFailedUsersInScanRange = GetHiddenFailedUsersInScanRange(scanResults, options);
            if (hiddenFailedUsersInScanRange.Count == 0)
            {
                return;
            }

            string userSuffix = hiddenFailedUsersInScanRange.Count == 1 ? string.Empty : "s";

            // Example: 2 rendered users and 1 hidden give "1 user in the scan range failed and are
            // not listed above:"; 0 rendered and 3 hidden give "No users were scanned
            // successfully. 3 users in the scan range failed:".
            string hiddenUserList = i != 0
                ? $"{hiddenFailedUsersInScanRange.Count} user{userSuffix} in the scan range failed and are not listed above:"
                : $"No users were scanned successfully. {hiddenFailedUsersInScanRange.Count} user{userSuffix} in the scan range failed:";

            sb.AppendWindowsEndOfLine("<tr>");
            sb.AppendWindowsEndOfLine($"<td colspan='{columns}' class='column-message'>{hiddenUserList}</td>");
            sb.AppendWindowsEndOfLine("</tr>");
            sb.AppendWindowsEndOfLine("<tr>");
            // The names are already encoded by FormatScopedUserList; the heading is built only
            // from counts and fixed text.
            sb.AppendWindowsEndOfLine($"<td colspan='{columns}' class='column-message'>{FormatScopedUserList(hiddenFailedUsersInScanRange, " - ")}</td>");
            sb.AppendWindowsEndOfLine("</tr>");
        }

        /// <summary>
        /// Returns requested scan targets that have no entry in UserEmails. Entries whose
        /// ExportType is the all-users marker are dropped first, so an all-users scan reports
        /// nobody as hidden. Null ItemsToScan, or a range made only of such entries, gives an empty
        /// list.
        /// </summary>
        private static List<ItemToScan> GetHiddenFailedUsersInScanRange(MailScanResults scanResults, BaseScanEnvironmentOptions options)
        {
            if (options.ItemsToScan is null)
            {
                return new List<ItemToScan>();
            }

            List<ItemToScan> scanRangeUsers = options.ItemsToScan.Where(item => item.ExportType != CsvHelpers.FileAttributeForAlluser).ToList();
            if (scanRangeUsers.Count == 0)
            {
                return scanRangeUsers;
            }

            // Case-insensitive set of every identifier a result carries, both ItemKey and User, so
            // a target matches on whichever one it shares.
            var renderedUsers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var stat in scanResults.UserEmails.Values)
            {
                if (!string.IsNullOrEmpty(stat.ItemKey))
                {
                    renderedUsers.Add(stat.ItemKey);
                }

                if (!string.IsNullOrEmpty(stat.User))
                {
                    renderedUsers.Add(stat.User);
                }
            }

            return scanRangeUsers.Where(item => !renderedUsers.Contains(item.ItemKey.ToString()) && (string.IsNullOrEmpty(item.ExportUserName) || !renderedUsers.Contains(item.ExportUserName))).ToList();
        }

        /// <summary>
        /// Each target is shown by ExportUserName, falling back to ImportUserName and then to an
        /// empty string; every name is HTML-encoded before joining.
        /// </summary>
        private string FormatScopedUserList(IEnumerable<ItemToScan> users, string separator)
        {
            return string.Join(
                separator,
                users.Select(item => WebUtility.HtmlEncode(
                    !string.IsNullOrEmpty(item.ExportUserName)
                        ? item.ExportUserName
                        : (item.ImportUserName ?? string.Empty))));
        }

        /// <summary>
        /// Renders one table row from a user's statistics: 10 cells, plus 3 when isAdditional,
        /// matching the header built in AddConfigurationSection.
        /// </summary>
        private void AddRow(System.Text.StringBuilder sb, MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email.UserEmailStatistics stat, int errorCount, bool isAdditional)
        {
            // Errors with items give has-error-status, errors with no items give error-row, and no
            // errors give an empty class.
            var rowClass = errorCount > 0 && stat.TotalEmails > 0
                ? "has-error-status"
                : errorCount > 0 && stat.TotalEmails == 0
                    ? "error-row"
                    : string.Empty;

            // An explicit ScanStatus wins; otherwise the text comes from errorCount.
            var statusText = string.IsNullOrEmpty(stat.ScanStatus)
                ? errorCount > 0 ? "Errors" : "Success"
                : stat.ScanStatus;

            // The colour follows errorCount first, so with no errors the status is ok whatever
            // ScanStatus says. With errors, Partial in any case is a warning and any other text is
            // an error. Example: ScanStatus "partial" with 2 errors gives status--warn; an empty
            // ScanStatus with 2 errors gives "Errors" with status--error.
            var statusClass = errorCount == 0
                ? "status--ok"
                : string.Equals(statusText, "Partial", System.StringComparison.OrdinalIgnoreCase)
                    ? "status--warn"
                    : "status--error";

            var encryptedFlag = stat.Encrypted > 0 ? $"{stat.Encrypted} mails are encrypted" : "Mail items are not encrypted";
            var errorFlag = errorCount > 0 ? $"{errorCount} Errors - Mail user is corrupt</span> <span class=\"{WebUtility.HtmlEncode(ReportLicense)}\">{errorCount} corrupted</span>" : "Mail items are not encrypted";

            string userEmail = stat.User ?? string.Empty;
            string email = userEmail;
            string localPart;
            string domain;

            int atIndex = email.IndexOf('@');
            if (atIndex > 0)
            {
                localPart = email.Substring(0, atIndex);
                domain = email;
            }
            else
            {
                localPart = email;
                domain = string.Empty;
            }

            // All user-derived text is encoded here before it is placed in the markup.
            string rowUserInitials = WebUtility.HtmlEncode(GetRowDisplayInitials(email));
            string rowUserEmail = WebUtility.HtmlEncode(localPart);
            string rowUserDomain = WebUtility.HtmlEncode(domain);

            string userIdentityMarkup = !string.IsNullOrEmpty(domain)
                ? $"<span class='cell-primary'><span class='row-display-user row-display-user--framed'>{rowUserInitials}</span><span class='row-display-user-name'>{rowUserEmail}</span><span class='row-display-user-email'>{rowUserDomain}</span></span>"
                : $"<span class='cell-primary'><span class='row-display-user row-display-user--framed'>{rowUserInitials}</span><span class='row-display-user-name'>{rowUserEmail}</span></span>";

            sb.AppendWindowsEndOfLine("<tr class='" + rowClass + "'>");
            sb.AppendWindowsEndOfLine("<td>" + userIdentityMarkup + "</td>");
            sb.AppendWindowsEndOfLine($"<td><span class='status {statusClass}'>{WebUtility.HtmlEncode(statusText ?? string.Empty)}</span></td>");
            sb.AppendWindowsEndOfLine($"<td class='col-size'>{stat.TotalEmails.ToString(Extensions.ReportFormatting.Count)}</td>");
            sb.AppendWindowsEndOfLine($"<td class='col-size'>{stat.Archived.ToString(Extensions.ReportFormatting.Count)}</td>");
            sb.AppendWindowsEndOfLine("<td class='col-size'>" + encryptedFlag + "</td>");
            sb.AppendWindowsEndOfLine("<td class='col-size'>" + errorFlag + "</td>");
            // Dates use the sortable "s" pattern; a missing date yields an empty cell.
            sb.AppendWindowsEndOfLine("<td>" + (stat.OldestItem?.ToString("s") ?? string.Empty) + "</td>");
            sb.AppendWindowsEndOfLine("<td>" + (stat.NewestItem?.ToString("s") ?? string.Empty) + "</td>");
            // Byte counts are formatted by StringUtil with two decimals, as in the summary cards.
            sb.AppendWindowsEndOfLine("<td class='col-size'>" + StringUtil.StrFormatByteSizeCustom(stat.TotalSize, 2) + "</td>");
            sb.AppendWindowsEndOfLine("<td class='col-size'>" + StringUtil.StrFormatByteSizeCustom(stat.AverageSize, 2) + "</td>");

            if (isAdditional)
            {
                sb.AppendWindowsEndOfLine("<td class='col-size'>" + StringUtil.StrFormatByteSizeCustom(stat.TotalAttachmentSize, 2) + "</td>");
                sb.AppendWindowsEndOfLine("<td>" + WebUtility.HtmlEncode(stat.MailboxType ?? string.Empty) + "</td>");
                // HasArchiveMailbox is written with its default ToString.
                sb.AppendWindowsEndOfLine($"<td>{stat.HasArchiveMailbox}</td>");
            }

            sb.AppendWindowsEndOfLine("</tr>");
        }

        private static string GetRowDisplayInitials(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return string.Empty;
            }

            string normalizedUser = email;
            int atIndex = normalizedUser.IndexOf('@');
            if (atIndex > 0)
            {
                normalizedUser = normalizedUser.Substring(0, atIndex);
            }

            string[] parts = normalizedUser.Split(new[] { '.', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 0)
            {
                return string.Empty;
            }

            if (parts.Length == 1)
            {
                string first = parts[0];
                return (first.Length >= 2 ? first.Substring(0, 2) : first).ToUpperInvariant();
            }

            var builder = new StringBuilder(2);
            // The loop stops once two letters are collected, so "a.b.c" gives AB.
            for (int i = 0; i < parts.Length && builder.Length < 2; i++)
            {
                if (parts[i].Length > 0)
                {
                    builder.Append(parts[i][0]);
                }
            }

            return builder.ToString().ToUpperInvariant();
        }
    }
}
