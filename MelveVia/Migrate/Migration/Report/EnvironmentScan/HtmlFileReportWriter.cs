/*
 * Produces an HTML scan report in two phases. During a scan, each finished user or site is
 * rendered by WriteSingleUserFileReportRow as one table row and appended to a temporary file in
 * the output folder. At the end, WriteFileReportSummary writes the final report file, copies those
 * saved rows between the per-platform table header and closing markup, then deletes the temporary
 * file. The table's columns are chosen once in the constructor from the configured export
 * platform, and the row builder must emit the same cells for each platform, so the two switches
 * have to change together. Rows must all be written before the summary, because the summary
 * consumes and removes the temporary file.
 */
using System.Text;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Dropbox;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Report;

namespace MelveVia.Migrate.Migration.Report.EnvironmentScan;

public partial class HtmlFileReportWriter : IHtmlFileReportWriter
{
    private string _footerContent = "";
    /// <summary>
    /// Markup written after the copied per-user rows. InitContents sets it to close the tbody,
    /// table and panel-body, or to a standalone error table for platforms without columns.
    /// </summary>
    private string _footerContentEnd;
    /// <summary>
    /// Per-platform table opening with the column headings, written just before the copied rows.
    /// Its &lt;th&gt; count also sets the colspan of the empty-state placeholder row.
    /// </summary>
    private string _headerContent;
    /// <summary>
    /// Temporary file used by both phases: rows are appended here as users finish, and the final
    /// report reads it and then deletes it. The path is the output folder plus the application name
    /// and a fixed suffix, so writers with the same configuration and folder share one file.
    /// </summary>
    private readonly string _tempSummaryfilePath;
    private readonly string _tempFolderPath;
    private readonly Configuration _configuration;
    /// <summary>
    /// Export platform. It selects the header columns, the cells of each row and the
    /// platform-specific summary tables.
    /// </summary>
    private readonly MigrationPlatformExport _sourceService;
    /// <summary>
    /// Import platform. It is used for the per-user over-limit check and to decide whether the
    /// access-scope block is written.
    /// </summary>
    private readonly MigrationPlatformImport _scanTargetService;
    /// <summary>
    /// Style value passed with the Errors summary row when the error count is above zero.
    /// </summary>
    private string _footerContentStyle = "error";
    /// <summary>
    /// Default final report file name. It can be replaced through ReportFileName before the summary
    /// is written.
    /// </summary>
    private string _reportFileName = "overview.html";
    private readonly Logger _logger = LogManager.GetLogger("HtmlReportWriter");

    /// <summary>
    /// Icons are rendered once at size 18 and reused in the section headers.
    /// </summary>
    private static readonly string BarChartIcon = HtmlExtensions.BarChartIcon(18);
    private static readonly string GearIcon = HtmlExtensions.GearIcon(18);
    /// <summary>
    /// Static, so one lock object is shared by every instance in the process while a final report
    /// is written.
    /// </summary>
    private static readonly object _lock = new object();

    /// <summary>
    /// InitContents runs last because it switches on _sourceService, which must already be
    /// assigned. The header and closing markup are therefore fixed for the writer's lifetime, even
    /// if the configuration changes later.
    /// </summary>
    public HtmlFileReportWriter(Configuration configuration, string outputFolderPath)
    {
        _tempFolderPath = outputFolderPath;
        _tempSummaryfilePath = Path.Combine(outputFolderPath, configuration.ApplicationName + "_tempFileReportData.html");
        _configuration = configuration;
        _sourceService = _configuration.MigrationPlatform;
        _scanTargetService = _configuration.MigrationPlatformImport;

        InitContents();
    }

    /// <summary>
    /// Resolves the final report path from the output folder and the current ReportFileName, so a
    /// rename takes effect at the next summary write.
    /// </summary>
    private string GetFullFileName()
    {
        return Path.Combine(_tempFolderPath, ReportFileName);
    }

    /// <summary>
    /// Plain get and set with no check. The name is validated by
    /// HtmlExtensions.ValidateReportFileName only when WriteFileReportSummary runs.
    /// </summary>
    public string ReportFileName
    {
        get
        {
            return _reportFileName;
        }
        set
        {
            _reportFileName = value;
        }
    }

    /// <summary>
    /// Appends one row for a finished user to the temporary file. A status other than Failed is
    /// overwritten on the caller's context object: Warning when the user had zero items, otherwise
    /// Success. Any exception, including the NotImplementedException for unsupported platforms, is
    /// logged and swallowed, so the scan carries on and that user simply has no row.
    /// </summary>
    public void WriteSingleUserFileReportRow(ScanProcessUserContextBase userContext)
    {
        try
        {
            // Appends run through MutexLocker under a name built from the application name, the
            // same name that goes into the temporary file path.
            MutexLocker.LockAndExecute(() =>
            {
                _logger.Debug($"Writing new report entry.");

                using StreamWriter sw = new(_tempSummaryfilePath, true);

                if (userContext.ScanStatus != ScanProcessUserContextBase.ScanProcessStatus.Failed)
                {
                    // Example: a completed user with IsZeroItems true becomes Warning. That later
                    // gives the row the 'warning' class and a warning-toned badge.
                    userContext.ScanStatus = userContext.IsZeroItems ?
                        ScanProcessUserContextBase.ScanProcessStatus.Warning :
                        ScanProcessUserContextBase.ScanProcessStatus.Success;
                }

                // The async row builder is waited on synchronously so the row is fully written
                // before the writer is disposed and the mutex call returns.
                WriteSingleUserFileReportRow(userContext, sw).Wait();

                _logger.Debug("Writing new report entry completed.");
            }, "HtmlReportWriter: " + _configuration.ApplicationName, -1);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error writing single user file report");
        }
    }

    /// <summary>
    /// Writes the complete report file. The null check and file-name validation run before the try,
    /// so their exceptions reach the caller. Failures after that are only logged, which can leave a
    /// partly written file. Sections are written in a fixed order, and the sidebar links depend on
    /// the section ids they emit.
    /// </summary>
    public void WriteFileReportSummary(FileReportDataBase analysisData, DateTime datetime, List<string> reports, BaseScanEnvironmentOptions? options = null)
    {
        if (analysisData is null)
        {
            throw new ArgumentNullException(nameof(analysisData));
        }
        // Runs before any file is opened, so a rejected name throws without touching the output
        // folder.
        HtmlExtensions.ValidateReportFileName(ReportFileName);

        try
        {
            lock (_lock)
            {
                // The final file is opened without append, so an existing report with the same
                // name is replaced.
                _logger.Debug("Writing final html report file started");
                using StreamWriter sw = new(GetFullFileName());

                // Picks the page state from the error rate. Zero errors gives Success. Up to 5,000
                // errors gives Warning when there are no files or folders at all, or when errors
                // are at most 5% of files plus folders; anything else gives Error. Example: 100
                // errors over 1,500 files and 500 folders is 0.05, so Warning; 101 errors is about
                // 0.0505, so Error; 6,000 errors is Error at any size. The zero-total test comes
                // first, so the division only runs with a positive total.
                var runState = analysisData.ErrorCount switch
                {
                    0 => HtmlExtensions.ReportState.Success,
                    <= 5000 when analysisData.TotalFileCount + analysisData.TotalFolderCount <= 0
                        || (double)analysisData.ErrorCount / (analysisData.TotalFileCount + analysisData.TotalFolderCount) <= 0.05
                        => HtmlExtensions.ReportState.Warning,
                    _ => HtmlExtensions.ReportState.Error,
                };
                // Header, top bar, shell and main area are opened before any section. CloseShell
                // and the footer calls at the end close them, so every section must be written in
                // between.
                HtmlExtensions.AddHtmlHeader(sw, runState);
                HtmlExtensions.AddFullReportTopBar(sw, "Scan Report", _configuration.CustomImagePath,
                    _configuration.ExportDomain, datetime.FormatAsFolderString(), ShowMigrateObbeNo());
                HtmlExtensions.OpenShell(sw);
                // The sidebar is built from the same data and report list that decide which
                // optional sections are written, so optional entries only appear for sections that
                // exist.
                HtmlExtensions.AddSidebarToc(sw, BuildUnifiedScanTocItems(analysisData, reports), "Scan Report");
                HtmlExtensions.OpenMain(sw);

                // Sections are written in this order, which differs from the sidebar order; the
                // sidebar links to sections by id only.
                WriteReportPlatformInformation(sw);
                WriteScanConfigurationSection(analysisData, datetime, sw, options);
                WriteSecondaryStats(analysisData, datetime, sw, options);
                WriteNegativeAclAnalysisSection(analysisData, sw);
                WriteScanRunDetailsSection(analysisData, datetime, sw, options);

                sw.WriteLine(@"
                        <!-- Summary -->");
                sw.WriteLine(@"                     <div class='section' id='scan-summary'>");
                sw.WriteLine(@"                        <hr class='section-divider' />");
                sw.WriteLine("    <div class='panel'>");
                sw.WriteLine(@"                            <div class='panel-header' style='display:flex;align-items:center;gap:0.5rem;'>");
                sw.WriteLine(@"                                Summary");
                sw.WriteLine("<span class='panel-badge'>{0}</span>",
                    System.Net.WebUtility.HtmlEncode(EnumExtensions.GetDescription(_sourceService)));
                sw.WriteLine("</div>");

                // Summary tables go inside the panel opened above; the closing divs written next
                // end that panel and its section.
                WriteSummaryInternal(analysisData, sw);

                sw.WriteLine("</div></div>");

                // Computed before the per-user panel so the license alert, when present, sits
                // above the table.
                var alertDescription = GenerateReportResultAlert(analysisData);

                // Per-user results
                sw.WriteLine(@"
                    <!-- Per-User Results -->
                    <div class='section' id='scan-user-report-table'>");
                sw.WriteLine(@"                        <hr class='section-divider' />");
                sw.WriteLine("    <div class='panel'>");
                sw.WriteLine(@"                            <div class='panel-header' style='display:flex;justify-content:space-between;align-items:center;gap:0.5rem;'>");
                sw.WriteLine(@"                                Per-User Results");
                sw.WriteLine(@"                                <input type='search' class='user-table-search' placeholder='Search' aria-label='Search users' />");
                sw.WriteLine("</div>");

                // An empty alert string means no license flag was set, and no alert card is
                // written.
                if (!string.IsNullOrEmpty(alertDescription))
                    HtmlExtensions.AddAlertCard(sw, "The Scan process completed with issues", alertDescription,
                        HtmlExtensions.BadgeTone.Warning);

                // Per-user table header, then the rows collected in the temporary file.
                sw.Write(_headerContent);

                // Saved rows are copied line by line. ReadLine drops line breaks, which does not
                // affect the markup because each row is complete on its own. The temporary file is
                // deleted afterwards, so a second summary call with no new rows takes the
                // placeholder branch.
                if (File.Exists(_tempSummaryfilePath))
                {
                    using (var reader = new StreamReader(_tempSummaryfilePath))
                    {
                        string? line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            sw.Write(line);
                        }
                    }
                    // Clean content file at the end of writing, it's not needed anymore.
                    File.Delete(_tempSummaryfilePath);
                    _logger.Debug($"Temporary file deleted.");
                }
                else
                {
                    // No per-user rows were written: emit a single placeholder row spanning all columns.
                    if (!string.IsNullOrEmpty(_headerContent))
                    {
                        // Example: the Google, Google shared drives and Dropbox header has eight
                        // <th> cells, giving colspan 8. For unsupported platforms the header is
                        // empty and no placeholder row is written.
                        var columnCount = CountOccurrences(_headerContent);
                        sw.Write(string.Format("<tr><td colspan='{0}'>No per-user results were recorded for this scan.</td></tr>", columnCount));
                    }
                    _logger.Debug("Temporary file not found at path: {0}, no per-user rows were written.", _tempSummaryfilePath);
                }

                // Closes the per-user table and its panel body. For unsupported platforms this
                // writes the error table instead.
                sw.Write(_footerContentEnd);
                // Ends the panel and the section opened for the per-user results.
                sw.WriteLine("</div></div>");

                // Reports section
                WriteReportsSection(sw, reports);

                HtmlExtensions.CloseShell(sw);

                sw.WriteLine(@"
        </main>");
                // Version and generation time are HTML-encoded. The time is converted to UTC and
                // shown day first.
                sw.WriteLine("<p class='report-version'>Version {0}", System.Net.WebUtility.HtmlEncode(VersionHelper.GetAppVersionString()));
                sw.WriteLine(" &nbsp;•&nbsp; Generated: {0}</p>", System.Net.WebUtility.HtmlEncode(datetime.ToUniversalTime().ToString("d/M/yyyy HH:mm")));

                sw.WriteLine(@"
                <!-- Right-rail ToC scroll spy + user-table search -->");

                HtmlExtensions.AddSidebarTocScript(sw);

                HtmlExtensions.AddRedesignedFooter(sw);
            }
        }
        catch (Exception ex)
        {
            // Logged only. If the failure happens before the delete, the temporary rows stay on
            // disk for the next summary call.
            _logger.Error(ex, "Error writing final html report file");
        }
    }

    /// <summary>
    /// Ids here must match the section ids written by the section methods. The ACL entry uses the
    /// same nonzero test as WriteNegativeAclAnalysisSection, for non-negative counts. The Reports
    /// entry uses the same non-empty test as WriteReportsSection.
    /// </summary>
    private IEnumerable<HtmlExtensions.TocItem> BuildUnifiedScanTocItems(FileReportDataBase data, List<string>? reports)
    {
        var items = new List<HtmlExtensions.TocItem>
        {
            new("scan-summary", "Scan Summary"),
            new("scan-details", "Scan Details"),
        };

        if (data.NegativeAclFolderCount > 0 || data.NegativeAclFileCount > 0)
            items.Add(new HtmlExtensions.TocItem("scan-negative-acl-analysis", "ACL Analysis"));

        items.Add(new HtmlExtensions.TocItem("scan-statistics", "Scan Statistics"));
        items.Add(new HtmlExtensions.TocItem("scan-configuration", "Filters & Skipping"));
        items.Add(new HtmlExtensions.TocItem("scan-user-report-table", "Per-User Results"));

        // The property pattern treats a null list the same as an empty one.
        if (reports is { Count: > 0 })
            items.Add(new HtmlExtensions.TocItem("scan-reports", "Reports"));

        return items;
    }

    /// <summary>
    /// Tests license flags with a bitwise mask. The 5,000-item flag is checked first, so when both
    /// flags are set only its message is returned. An empty string means there is no alert.
    /// </summary>
    private string GenerateReportResultAlert(FileReportDataBase data)
    {
        if ((data.MigrationLimit & MigrationLimitationLicenses.PreventExportOver5000ItemsLimitNyLicense) == MigrationLimitationLicenses.PreventExportOver5000ItemsLimitNyLicense)
        {
            return string.Format("The scan was limited to {0:N0} items by the current license.", 5_000);
        }

        if ((data.MigrationLimit & MigrationLimitationLicenses.PreventExportOver400000ItemsPerDayLimitByLicense) == MigrationLimitationLicenses.PreventExportOver400000ItemsPerDayLimitByLicense)
        {
            return string.Format("The daily limit of {0:N0} scanned items was reached.", 400_000);
        }

        return string.Empty;
    }

    /// <summary>
    /// Selective scans are the Environment scan type. Null options count as a full scan.
    /// </summary>
    private static bool IsEnvironmentScan(BaseScanEnvironmentOptions? options) =>
        options is not null && options.ScanType == EnvironmentScanType.Environment;

    private static bool ShouldUseExportDateParameters(FileReportDataBase data) =>
        HtmlExtensions.ShouldShowScanRange(data.From, data.To);

    /// <summary>
    /// Picks the Items Scanned number. It uses the actual scanned count when positive; otherwise,
    /// for a selective scan only, it uses the number of submitted items; null hides the tile and
    /// the table row. Example: a full scan with ScannedItemCount 0 gives null, and a selective scan
    /// with 12 submitted items and nothing counted gives 12.
    /// </summary>
    private static long? GetItemsToScanCountForStat(FileReportDataBase? data, BaseScanEnvironmentOptions? options)
    {
        if (data is not null && data.ScannedItemCount > 0)
        {
            return data.ScannedItemCount;
        }

        // The null-forgiving operator on options depends on IsEnvironmentScan returning false for
        // null, which ends the method here first.
        if (!IsEnvironmentScan(options) || options!.ItemsToScan is null)
        {
            return null;
        }

        var n = options.ItemsToScan.Count;
        // An empty selection returns null rather than 0, so no zero tile is shown.
        return n > 0 ? n : null;
    }

    /// <summary>
    /// Note on the "Items Scanned" stat tile explaining how the number was derived.
    /// </summary>
    private static string GetItemsToScanSource(FileReportDataBase? data)
    {
        // The first note applies whenever the real scanned count was used. Every other case gets
        // the selective and full scan explanation, including null data.
        if (data is not null && data.ScannedItemCount > 0)
        {
            return "Sum of the breakdown chips below — the actual count of rows the source actually scanned.";
        }
        return
            "Selective Scan: the items selected for this scan, not a full source count. Every chip below is an " +
            "entity type you explicitly selected. Full Scan: the per-type chip total can differ because some " +
            "sources use a cheap GET*Count shortcut that isn't tied to the scanner exclusion rules — hidden-drive " +
            "filtering for OneDrive, shared-drive filtering for Google, etc. The chips always match the actual rows.";
    }

    /// <summary>
    /// Builds the "Items Scanned" type chips. Prefers the per-type breakdown accumulated during the scan,
    /// and falls back to grouping the submitted selection.
    /// </summary>
    private static List<KeyValuePair<string, int>> GetScannedTypeBreakdownForStat(FileReportDataBase? data, BaseScanEnvironmentOptions? options)
    {
        // A breakdown gathered during the scan keeps its stored order and is only relabelled, with
        // values narrowed to int. The fallback grouping is sorted instead.
        if (data is not null && data.ScannedTypeBreakdown is { Count: > 0 })
        {
            return data.ScannedTypeBreakdown
                .Select(p => new KeyValuePair<string, int>(FormatTypeLabel(p.Key), (int)p.Value))
                .ToList();
        }

        return GetItemsByType(options);
    }

    private static List<KeyValuePair<string, int>> GetItemsByType(BaseScanEnvironmentOptions? options)
    {
        // Null options, a null list and an empty list all give no chips, and the caller then shows
        // the note instead.
        if (options is null || options.ItemsToScan is null || options.ItemsToScan.Count == 0)
        {
            return new List<KeyValuePair<string, int>>();
        }

        // Groups submitted items case-insensitively by export type, so different casings merge
        // into one chip keyed by the first spelling seen. Chips are then sorted by count
        // descending and label ascending. Example: three items of one type and one of another put
        // the three-count chip first.
        return options.ItemsToScan
            .GroupBy(i => i.ExportType, StringComparer.OrdinalIgnoreCase)
            .Select(g => new KeyValuePair<string, int>(FormatTypeLabel(g.Key), g.Count()))
            .OrderByDescending(x => x.Value)
            .ThenBy(x => x.Key, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>True only when the per-type counts add up exactly to the Items Scanned total.</summary>
    private static bool BreakdownMatchesStatTotal(List<KeyValuePair<string, int>> byType, long? statTotal)
    {
        // Example: chips of 7 and 3 against a total of 10 match and are shown. Against 12 they are
        // hidden, and the tile shows the derivation note instead. A null total or no chips always
        // gives false.
        if (byType == null || byType.Count == 0 || !statTotal.HasValue)
        {
            return false;
        }

        return byType.Sum(x => x.Value) == statTotal.Value;
    }

    /// <summary>
    /// Display label for a scanner type in the per-type breakdown, routed through HtmlReport.FormatBatchType
    /// when the type is a known batch type.
    /// </summary>
    private static string FormatTypeLabel(string exportType)
    {
        // Null or empty types show an em dash.
        if (string.IsNullOrEmpty(exportType))
        {
            return "—";
        }

        // Matches enum names case-insensitively. Enum.TryParse also accepts numeric strings, so a
        // digits-only type is treated as a batch type value. Unmatched names pass through
        // unchanged, and callers encode them.
        if (Enum.TryParse<MigrationItemsBatchType>(exportType, ignoreCase: true, out var batchType))
        {
            return HtmlReport.FormatBatchType(batchType);
        }

        return exportType;
    }

    /// <summary>
    /// Writes the Scan Details panel as two tables: scan parameters, then scanned items with
    /// totals. The per-type rows follow the same match rule as the Items Scanned tile, so the table
    /// and the tile agree.
    /// </summary>
    private void WriteScanRunDetailsSection(FileReportDataBase data, DateTime runDateTime, StreamWriter sw, BaseScanEnvironmentOptions? options)
    {
        sw.WriteLine(@"
            <!-- Run Details -->
            <div class='section' id='scan-details'>
                <hr class='section-divider' />");
        sw.WriteLine("    <div class='panel'>");
        sw.WriteLine("        <div class='panel-header' style='display:flex;align-items:center;gap:0.5rem;'><div class='panel-icon'>" + GearIcon + "</div>");
        sw.WriteLine("            Scan Details");
        sw.WriteLine("            <span class='panel-badge'>UTC</span>");
        sw.WriteLine("</div>");
        sw.WriteLine("        <div class='panel-body'>");
        sw.WriteLine("                                        <table class='summary global'>");
        sw.WriteLine("                                            <caption>Scan parameters</caption>");
        sw.WriteLine("                                            <tbody>");

        // From and To are dereferenced with the null-forgiving operator, so this check must only
        // pass when both dates are set.
        if (ShouldUseExportDateParameters(data))
        {
            // Month-first dates here; the run date row below is day first and includes the time.
            sw.WriteLine($"<tr><th>Export From:</th><td>{data.From!.Value.ToString("M/d/yyyy")}</td></tr>");
            sw.WriteLine($"<tr><th>Export To:</th><td>{data.To!.Value.ToString("M/d/yyyy")}</td></tr>");

            if (IsEnvironmentScan(options))
            {
                sw.WriteLine($"<tr><th>Detail:</th><td>The data below includes the scan filters for this run.</td></tr>");
            }
        }

        // The scan type row is written only when options were supplied. With null options the page
        // does not label the scan at all.
        if (options is not null)
        {
            sw.WriteLine("<tr><th>Scan type</th><td>{0}</td></tr>", System.Net.WebUtility.HtmlEncode(IsEnvironmentScan(options) ? "Selective Scan" : "Full Scan"));
        }

        sw.WriteLine("<tr><th>Migration Source</th><td>{0}</td></tr>", System.Net.WebUtility.HtmlEncode(EnumExtensions.GetDescription(_sourceService)));
        sw.WriteLine("<tr><th>Scan Run Date (UTC)</th><td>{0}</td></tr>", runDateTime.ToUniversalTime().ToString("d/M/yyyy HH:mm"));
        sw.WriteLine("</tbody></table>");

        sw.WriteLine("                                        <table class='summary global'>");
        sw.WriteLine("                                            <caption>Scanned items</caption>");
        sw.WriteLine("                                            <tbody>");

        // WriteSecondaryStats repeats the same two calls with the same inputs, so the table and
        // the stat tile show the same number and chips.
        var itemsToScanCount = GetItemsToScanCountForStat(data, options);
        if (itemsToScanCount.HasValue)
        {
            sw.WriteLine("<tr><th>Items Scanned</th><td>{0:N0}</td></tr>", itemsToScanCount.Value);
        }

        var byType = GetScannedTypeBreakdownForStat(data, options);
        if (BreakdownMatchesStatTotal(byType, itemsToScanCount))
        {
            foreach (var typeCount in byType)
            {
                // Two non-breaking spaces indent each type row under Items Scanned. Labels are
                // encoded because unknown types pass through raw.
                sw.WriteLine("<tr><th>&nbsp;&nbsp;{0}</th><td>{1:N0}</td></tr>", System.Net.WebUtility.HtmlEncode(typeCount.Key), typeCount.Value);
            }
        }

        sw.WriteLine("<tr><th>Total Files</th><td>{0:N0}</td></tr>", data.TotalFileCount);
        sw.WriteLine("<tr><th>Total Folders</th><td>{0:N0}</td></tr>", data.TotalFolderCount);
        // Sizes are formatted to two decimals by StringUtil.StrFormatByteSizeCustom.
        sw.WriteLine("<tr><th>Total Storage</th><td>{0}</td></tr>", StringUtil.StrFormatByteSizeCustom(data.TotalFileSize, 2));
        sw.WriteLine("<tr><th>Errors:</th><td>{0:N0}</td></tr>", data.ErrorCount);
        sw.WriteLine("</tbody></table>");
        // Closes the panel body, the panel and the section.
        sw.WriteLine("</div></div></div>");
    }

    /// <summary>
    /// Builds the Scan Statistics grid from six fixed cards. An Items Scanned card is placed first
    /// when a count is known. That card carries type chips when they add up to the total, and
    /// otherwise a note from GetItemsToScanSource.
    /// </summary>
    private void WriteSecondaryStats(FileReportDataBase data, DateTime runDateTime, StreamWriter sw, BaseScanEnvironmentOptions? options)
    {
        // Each card's hint and tone depend on its count. For example, Errors gets a Requires tone
        // and points to the errors section when above zero, and otherwise shows a Success 'none'.
        var stats = new List<HtmlExtensions.StatCard>
        {
            new("Total Files", data.TotalFileCount.ToString("N0"), $"{data.UniqueFileCount:N0} unique"),
            new("Total Folders", data.TotalFolderCount.ToString("N0"), $"{data.UniqueFolderCount:N0} unique"),
            new("Total Storage", StringUtil.StrFormatByteSizeCustom(data.TotalFileSize, 2), $"{StringUtil.StrFormatByteSizeCustom(data.UniqueFileSize, 2)} unique"),
            new("Errors", data.ErrorCount.ToString("N0"), data.ErrorCount > 0 ? "see Errors section" : "none",
                data.ErrorCount > 0 ? HtmlExtensions.BadgeTone.Requires : HtmlExtensions.BadgeTone.Success),
            new("Skipped", data.TotalSkippedFilesCount.ToString("N0"),
                data.TotalSkippedFilesCount > 0 ? "see Skipped Summary" : "none",
                data.TotalSkippedFilesCount > 0 ? HtmlExtensions.BadgeTone.Warning : HtmlExtensions.BadgeTone.Neutral),
            new("Limitations", data.LimitationCount.ToString("N0"),
                data.LimitationCount > 0 ? "see Limitations section" : "none",
                data.LimitationCount > 0 ? HtmlExtensions.BadgeTone.Warning : HtmlExtensions.BadgeTone.Neutral),
        };

        var itemsToScanCount = GetItemsToScanCountForStat(data, options);
        if (itemsToScanCount.HasValue)
        {
            var byType = GetScannedTypeBreakdownForStat(data, options);
            if (BreakdownMatchesStatTotal(byType, itemsToScanCount))
            {
                var breakdown = byType.Select(p => new KeyValuePair<string, string>(p.Key, p.Value.ToString("N0"))).ToList();
                // Inserted at index 0 so Items Scanned leads the grid ahead of the six fixed
                // cards.
                stats.Insert(0, new HtmlExtensions.StatCard("Items Scanned", itemsToScanCount.Value.ToString("N0"), null, HtmlExtensions.BadgeTone.Neutral, null, breakdown));
            }
            else
            {
                // Explain how the "Items Scanned" number was derived when no matching per-type breakdown can be shown.
                stats.Insert(0, new HtmlExtensions.StatCard("Items Scanned", itemsToScanCount.Value.ToString("N0"), GetItemsToScanSource(data), HtmlExtensions.BadgeTone.Neutral, null, null));
            }
        }

        // The badge uses the run time as given, without converting to UTC, in month-first form.
        var datestamp = string.Format("as of {0}", runDateTime.ToString("M/d/yyyy"));
        sw.WriteLine(@"
                        <!-- Scan Statistics -->
            <div class='section' id='scan-statistics'>
                <hr class='section-divider' />");
        sw.WriteLine("    <div class='panel'>");
        sw.WriteLine("        <div class='panel-header' style='display:flex;align-items:center;gap:0.5rem;'><div class='panel-icon'>" + BarChartIcon + "</div>");
        sw.WriteLine("            Scan Statistics");
        sw.WriteLine("<span class='panel-badge'>{0}</span>", System.Net.WebUtility.HtmlEncode(datestamp));
        sw.WriteLine("</div>");
        HtmlExtensions.AddStatGrid(sw, stats);
        sw.WriteLine("</div></div>");
    }

    /// <summary>
    /// Writes the ACL analysis panel: fixed explanatory text and four counters, where only the
    /// counts vary.
    /// </summary>
    private void WriteNegativeAclAnalysisSection(FileReportDataBase data, StreamWriter sw)
    {
        // Only render the section when at least one gap was detected. Stays hidden for clean runs.
        if (data.NegativeAclFolderCount == 0 && data.NegativeAclFileCount == 0)
        {
            return;
        }

        sw.WriteLine(@"
            <!-- ACL Analysis -->");
        sw.WriteLine(@"            <div class='section' id='scan-negative-acl-analysis'>
                <hr class='section-divider' />");
        sw.WriteLine("    <div class='panel'>");
        sw.WriteLine(@"                    <div class='panel-header negative-acl-panel-header' style='display:flex;align-items:center;gap:0.5rem;'>");
        sw.WriteLine(@"                        ACL Analysis");
        sw.WriteLine(@"                        <span class='panel-badge'>Preview</span>");
        sw.WriteLine("</div>");
        sw.WriteLine(@"                    <div class='panel-body'>
                        <div class='alert-card warning negative-acl-summary'>
                            <div class='badge warning'>⚠</div>
                            <div class='negative-acl-summary-copy'>
                                <p>The native scanner reads the security descriptor of every item it touches and uses the Effective Access API to confirm what every principal can actually do. The counters below summarise the cases where those two sources disagreed.</p>
                                <p>Listed principals stay in the scan permissions CSV export because that dataset is intentionally exact. They are hidden from regenerated HTML report tables and counters so downstream migration metrics stay aligned with actionable permissions; these rows should be treated as informational until they are adjusted manually in the source platform.</p>
                            </div>
                        </div>
                        <div class='negative-acl-stat-strip'>");

        // Counters run folders, files, removed, downgraded. All four are shown even when some are
        // zero, as long as the section is visible.
        WriteStatCard(sw, data.NegativeAclFolderCount, "Folders with negative original ACLs");
        WriteStatCard(sw, data.NegativeAclFileCount, "Files with negative original ACLs");
        WriteStatCard(sw, data.UserRemovedCount, "Preview principals removed from report rows");
        WriteStatCard(sw, data.UserDowngradedCount, "Preview principals downgraded");

        sw.WriteLine("</div>");
        sw.WriteLine(@"                        <span class='negative-acl-note'>Preview only: migrator licensing does not discount or exclude these rows; treat this section as informational.</span>
                    </div>");
        sw.WriteLine("</div></div>");
    }

    /// <summary>
    /// The label is encoded; the value gets the current culture's thousands separators.
    /// </summary>
    private static void WriteStatCard(StreamWriter sw, long value, string label)
    {
        sw.WriteLine(@"                            <div class='card negative-acl-stat'><div class='negative-acl-stat-value'>{0:N0}</div><div class='negative-acl-stat-label'>{1}</div></div>",
            value, System.Net.WebUtility.HtmlEncode(label));
    }

    /// <summary>
    /// Lists the report paths as cards, sorted by the default string comparison. Nothing is written
    /// for a null or empty list.
    /// </summary>
    private void WriteReportsSection(StreamWriter sw, List<string>? reports)
    {
        if (reports == null || reports.Count == 0)
        {
            return;
        }

        sw.WriteLine(@"
                        <!-- Reports -->");

        // Add the number of reports to the folder report badge
        var reportsLabel = string.Format("{0} available report{1}", reports.Count, reports.Count == 1 ? string.Empty : "s");

        sw.WriteLine(@"                        <div class='section' id='scan-reports'>
                        <hr class='section-divider'/>");
        sw.WriteLine("    <div class='panel'>");
        sw.WriteLine(@"                            <div class='panel-header'><i class='fas fa-file-alt'></i>");
        sw.WriteLine(@"                                Reports");
        sw.WriteLine("<span class='panel-badge'>{0}</span>", System.Net.WebUtility.HtmlEncode(reportsLabel));
        sw.WriteLine("</div>");
        sw.WriteLine(@"                            <div class='panel-body'>");

        foreach (var path in reports.OrderBy(x => x))
        {
            // The encoded path is used both as the tooltip and as the card text.
            var reportNameForDisplay = System.Net.WebUtility.HtmlEncode(path);
            sw.WriteLine(@"                                <div class='action-card' title='{0}'>", reportNameForDisplay);
            sw.WriteLine(@"                                    <p class='action-card-text'>");
            sw.WriteLine(@"                                        {0}", reportNameForDisplay);
            sw.WriteLine(@"                                    </p></div>");
        }

        sw.WriteLine("</div></div></div>");
    }

    /// <summary>
    /// Builds one table row as a string and writes it in a single call. For each platform, the
    /// cells mirror the header chosen by InitContents. That is eight cells for Google, Google
    /// shared drives and Dropbox, eleven for the three SharePoint site types, twelve for SharePoint
    /// metadata and ten for Google team drives.
    /// </summary>
    private async Task WriteSingleUserFileReportRow(ScanProcessUserContextBase userContext, StreamWriter sw)
    {
        // A null export name becomes empty, which later shows 'unknown' in the avatar.
        var valueForMetadata = userContext.ExportName ?? string.Empty;

        // The over-limit flag only adds a badge in the first cell; the row status is unaffected.
        var isOverLimit = OverLimitChecker.CheckLimits(_scanTargetService, userContext);

        // Both values come from the status set by the public caller, so zero-item users get the
        // warning class and a warning badge.
        var statusClass = GetStatusClass(userContext.ScanStatus);
        var statusClassDescription = GetStatusBadge(userContext.ScanStatus, userContext.ScanStatusDescription);

        var rootFolder = System.Net.WebUtility.HtmlEncode(userContext.RootFolder ?? String.Empty);
        var totalFileSize = StringUtil.StrFormatByteSizeCustom(userContext.TotalFileSize, 2);

        // The row starts without its closing '>' so a class attribute can be added first. Rows
        // with no class get a bare <tr>.
        var reportBuilder = new StringBuilder("<tr");

        // Row-level class on <tr> when set.
        if (!string.IsNullOrEmpty(statusClass))
        {
            reportBuilder.Append(" class='").Append(statusClass).Append('\'');
        }
        reportBuilder.Append('>');

        switch (_sourceService)
        {
            case MigrationPlatformExport.GoogleDriveSharedDrives:
            case MigrationPlatformExport.Google:
            case MigrationPlatformExport.Dropbox:
                WriteReportScanCell(reportBuilder, valueForMetadata, isOverLimit);

                reportBuilder.Append($"<td>{rootFolder}</td>");
                AppendCount(reportBuilder, userContext.UserFilesCount);
                AppendCount(reportBuilder, userContext.UserFoldersCount);
                reportBuilder.Append($"<td class='num'>{System.Net.WebUtility.HtmlEncode(totalFileSize)}</td>");
                AppendCount(reportBuilder, userContext.TotalSkippedFilesCount);
                AppendCount(reportBuilder, userContext.TotalPermissionCount);
                reportBuilder.Append($"<td>{statusClassDescription}</td>");
                break;
            case MigrationPlatformExport.SharepointOnline:
            case MigrationPlatformExport.SharepointDocuments:
            case MigrationPlatformExport.SharepointOnlineRoleAssignments:
                // A failed cast leaves the context null. The name then falls back to the export
                // name, and the three SharePoint counts show 0.
                var siteDocumentsContext = userContext as SharePointScanProcessUserContext;
                // Team sites show their site title; other sites show the export name.
                var displayNameDocuments = siteDocumentsContext?.IsTeamSite == true ? siteDocumentsContext.SiteTitle : valueForMetadata;

                WriteReportScanCell(reportBuilder, displayNameDocuments, isOverLimit);

                reportBuilder.Append($"<td>{rootFolder}</td>");
                AppendCount(reportBuilder, userContext.UserFilesCount);
                AppendCount(reportBuilder, userContext.UserFoldersCount);
                reportBuilder.Append($"<td class='num'>{System.Net.WebUtility.HtmlEncode(totalFileSize)}</td>");
                AppendCount(reportBuilder, userContext.TotalSkippedFilesCount);
                AppendCount(reportBuilder, userContext.TotalPermissionCount);
                AppendCount(reportBuilder, siteDocumentsContext?.TotalUserLibraries ?? 0);
                AppendCount(reportBuilder, siteDocumentsContext?.TotalUserCheckedOutFiles ?? 0);
                AppendCount(reportBuilder, siteDocumentsContext?.TotalSiteCollectionAdministrators ?? 0);
                reportBuilder.Append($"<td>{statusClassDescription}</td>");
                break;
            case MigrationPlatformExport.SharepointMetadata:
                // Same fallback as the site case. This variant adds the external permission count
                // before the SCA count.
                var metadataContext = userContext as SharePointScanProcessUserContext;
                var displayName = metadataContext?.IsTeamSite == true ? metadataContext.SiteTitle : valueForMetadata;

                WriteReportScanCell(reportBuilder, displayName, isOverLimit);

                reportBuilder.Append($"<td>{rootFolder}</td>");
                AppendCount(reportBuilder, userContext.UserFilesCount);
                AppendCount(reportBuilder, userContext.UserFoldersCount);
                reportBuilder.Append($"<td class='num'>{System.Net.WebUtility.HtmlEncode(totalFileSize)}</td>");
                AppendCount(reportBuilder, userContext.TotalSkippedFilesCount);
                AppendCount(reportBuilder, userContext.TotalPermissionCount);
                AppendCount(reportBuilder, metadataContext?.TotalUserLibraries ?? 0);
                AppendCount(reportBuilder, metadataContext?.TotalUserCheckedOutFiles ?? 0);
                AppendCount(reportBuilder, metadataContext?.TotalUserExternalPermissionCount ?? 0);
                AppendCount(reportBuilder, metadataContext?.TotalSiteCollectionAdministrators ?? 0);
                reportBuilder.Append($"<td>{statusClassDescription}</td>");
                break;
            case MigrationPlatformExport.GoogleTeamDrives:
                // Shared and owned externally counts show 0 when the context is not a Google Drive
                // context.
                var activityContext = userContext as GoogleDriveScanProcessUserContext;

                WriteReportScanCell(reportBuilder, valueForMetadata, isOverLimit);

                reportBuilder.Append($"<td>{rootFolder}</td>");
                AppendCount(reportBuilder, userContext.UserFilesCount);
                AppendCount(reportBuilder, userContext.UserFoldersCount);
                reportBuilder.Append($"<td class='num'>{System.Net.WebUtility.HtmlEncode(totalFileSize)}</td>");
                AppendCount(reportBuilder, userContext.TotalSkippedFilesCount);
                AppendCount(reportBuilder, userContext.TotalPermissionCount);
                AppendCount(reportBuilder, activityContext?.SharedExternally ?? 0);
                AppendCount(reportBuilder, activityContext?.OwnedExternally ?? 0);
                reportBuilder.Append($"<td>{statusClassDescription}</td>");
                break;
            default:
                // Reached for platforms without columns in InitContents. The public caller logs
                // this, so such platforms never get rows.
                throw new NotImplementedException("Report Writer for option not implemented yet");
        }

        reportBuilder.Append("</tr>");

        // No newline is written, so consecutive rows run together on one line in the temporary
        // file.
        await sw.WriteAsync(reportBuilder.ToString());
    }

    /// <summary>
    /// Emits the first content cell of a per-user scan row: an avatar with the user's initials,
    /// the user name, and — when the per-user limit is reached — a small inline badge underneath.
    /// </summary>
    private static void WriteReportScanCell(StringBuilder builder, string value, bool isOverLimit)
    {
        // Null becomes empty before encoding and before building the initials.
        var safeValue = value ?? string.Empty;
        var avatarLabel = ToDisplayName(safeValue);
        var encodedValue = System.Net.WebUtility.HtmlEncode(safeValue);
        // A value containing '@' is split: text before the first '@' becomes the name line, and
        // the full value becomes the identity line. A leading '@' gives an empty name line.
        var hasDistinctDisplayName = safeValue.Contains("@");

        builder.Append("<td>");
        builder.Append("<div class='report-row-scan-user'>");
        builder.Append("<div class='report-row-scan-avatar' aria-hidden='true'>").Append(System.Net.WebUtility.HtmlEncode(avatarLabel)).Append("</div>");
        builder.Append("<div class='report-row-scan-user-copy'>");
        if (hasDistinctDisplayName)
        {
            var encodedDisplayName = System.Net.WebUtility.HtmlEncode(safeValue.Substring(0, safeValue.IndexOf('@')));
            builder.Append("<div class='report-row-scan-name'>").Append(encodedDisplayName).Append("</div>");
            builder.Append("<div class='report-row-scan-identity'>").Append(encodedValue).Append("</div>");
        }
        else
        {
            builder.Append("<div class='report-row-scan-name'>").Append(encodedValue).Append("</div>");
        }
        builder.Append("</div>");
        builder.Append("</div>");

        if (isOverLimit)
        {
            // Fixed badge text under the name, added when the over-limit check returned true.
            builder.Append("<div class='report-row-scan-limited'>Limit of 5,000 items per day reached</div>");
        }

        builder.Append("</td>");
    }

    private static void AppendCount(StringBuilder builder, long value)
    {
        // N0 formatting adds group separators and no decimals.
        builder.Append("<td class='num'>").Append(value.ToString("N0")).Append("</td>");
    }

    /// <summary>
    /// Returns the status badge markup for the per-row "Status" cell, including the encoded status description.
    /// </summary>
    private static string GetStatusBadge(ScanProcessUserContextBase.ScanProcessStatus status, string? description)
    {
        // None shares the warning tone with Warning, and only Failed is error; every other status
        // is success. The description is encoded, and null gives an empty badge.
        string tone;
        switch (status)
        {
            case ScanProcessUserContextBase.ScanProcessStatus.Failed:
                tone = "error";
                break;
            case ScanProcessUserContextBase.ScanProcessStatus.None:
            case ScanProcessUserContextBase.ScanProcessStatus.Warning:
                tone = "warning";
                break;
            default:
                tone = "success";
                break;
        }

        return string.Format("<div class='scan-status-badge {0}'>{1}</div>", tone, System.Net.WebUtility.HtmlEncode(description ?? string.Empty));
    }

    /// <summary>
    /// Returns the CSS class for a per-user row; successful rows get no class.
    /// </summary>
    private static string GetStatusClass(ScanProcessUserContextBase.ScanProcessStatus status) => status switch
    {
        ScanProcessUserContextBase.ScanProcessStatus.Failed => "failed",
        ScanProcessUserContextBase.ScanProcessStatus.None or ScanProcessUserContextBase.ScanProcessStatus.Warning => "warning",
        _ => string.Empty,
    };

    // Builds up to two upper-case initials from a user name or e-mail address.
    private static string ToDisplayName(string username)
    {
        // Blank input returns the word 'unknown' rather than initials.
        if (string.IsNullOrWhiteSpace(username)) return "unknown";
        // Only text before an '@' at a position above zero is used; a leading '@' keeps the whole
        // string.
        var at = username.IndexOf('@');
        var role = at > 0 ? username[..at] : username;
        // Dots, spaces, underscores and hyphens separate words. Examples: 'ab_cd' gives 'AC',
        // 'Sales' gives 'SA', 'x' gives 'X', and 'team-site-two' gives 'TS' because only the first
        // two words count.
        var parts = role.Split(['.', ' ', '_', '-'], StringSplitOptions.RemoveEmptyEntries);
        return parts.Length >= 2
            ? $"{char.ToUpperInvariant(parts[0][0])}{char.ToUpperInvariant(parts[1][0])}"
            : role.Trim().Length >= 2
                ? role.Trim()[..2].ToUpperInvariant()
                : role.Trim().ToUpperInvariant();
    }

    /// <summary>
    /// Writes the summary panel's tables: an overview table, an items breakdown table, then one
    /// platform-specific table when the platform matches. Dropbox and Google team drives also need
    /// the matching data subtype.
    /// </summary>
    public void WriteSummaryInternal(FileReportDataBase analysisData, StreamWriter sw)
    {
        WriteOpeningSummaryTable(sw, description: "Export and summary overview");
        // Dates are shown only when both bounds are present, in the sortable 's' format.
        if (analysisData.From.HasValue)
        {
            if (analysisData.To.HasValue)
            {
                WriteSummaryRow(sw, "Export From:", analysisData.From.Value.ToString("s"));
                WriteSummaryRow(sw, "Export To:", analysisData.To.Value.ToString("s"));
            }
        }

        WriteSummaryRow(sw, "Unique Files:", analysisData.UniqueFileCount.ToString("N0"));
        WriteSummaryRow(sw, "Unique Folders:", analysisData.UniqueFolderCount.ToString("N0"));
        WriteSummaryRow(sw, "Unique Storage:", StringUtil.StrFormatByteSizeCustom(analysisData.UniqueFileSize, 2));

        WriteSummaryRow(sw, "Skipped files, Skipped folders & Permissions:", analysisData.TotalSkippedFilesCount.ToString("N0"));
        WriteSummaryRow(sw, "Limitations", analysisData.LimitationCount.ToString("N0"));

        // With errors, the row is written with the _footerContentStyle value as an extra argument;
        // otherwise the plain three-argument form is used.
        if (analysisData.ErrorCount > 0)
            WriteSummaryRow(sw, "Errors", analysisData.ErrorCount.ToString("N0"), _footerContentStyle);
        else
            WriteSummaryRow(sw, "Errors", analysisData.ErrorCount.ToString("N0"));

        WriteClosingSummaryTable(sw);
        sw.WriteLine(@"                                    </td>");

        // Other table, summary
        WriteOpeningSummaryTable(sw, description: "Export items breakdown");

        WriteSummaryRow(sw, "Total Export Size:", StringUtil.StrFormatByteSizeCustom(analysisData.TotalFileSize, 2));
        WriteSummaryRow(sw, "Total Files:", analysisData.TotalFileCount.ToString("N0"));
        WriteSummaryRow(sw, "Total Folders:", analysisData.TotalFolderCount.ToString("N0"));
        WriteSummaryRow(sw, "Total Permissions:", analysisData.TotalPermissionCount.ToString("N0"));
        // External permission totals are shown only for these four platforms.
        if (_sourceService == MigrationPlatformExport.Dropbox ||
            _sourceService == MigrationPlatformExport.Google ||
            _sourceService == MigrationPlatformExport.GoogleTeamDrives ||
            _sourceService == MigrationPlatformExport.SharepointMetadata)
        {
            WriteSummaryRow(sw, "Total External Permissions:", analysisData.TotalExternalPermissionCount.ToString("N0"));
        }

        WriteClosingSummaryTable(sw);

        switch (_sourceService)
        {
            // Dropbox and Google team drives add a table only when the data object is the matching
            // subtype; otherwise nothing extra is written.
            case MigrationPlatformExport.Dropbox
                when analysisData is DropboxReportAnalysisData data:

                WriteOpeningSummaryTable(sw, description: "Dropbox team items breakdown");
                WriteSummaryRow(sw, "Total Team Folders:", data.TeamFoldersCount.ToString("N0"));
                WriteSummaryRow(sw, "Total Team Files:", data.TeamFilesCount.ToString("N0"));
                WriteSummaryRow(sw, "Total Team Storage:", StringUtil.StrFormatByteSizeCustom(data.TeamFilesSize, 2));
                WriteClosingSummaryTable(sw);
            break;
            case MigrationPlatformExport.GoogleTeamDrives
                when analysisData is GoogleDriveReportAnalysisData data:

                WriteOpeningSummaryTable(sw, description: "Google Drive items breakdown");
                WriteSummaryRow(sw, "Files owned outside Organization:", data.FileCountOwnedExternally.ToString("N0"));
                WriteSummaryRow(sw, "Files shared outside Organization:", data.FileCountSharedExternally.ToString("N0"));
                WriteSummaryRow(sw, "Folders owned outside Organization:", data.FolderCountOwnedExternally.ToString("N0"));
                WriteSummaryRow(sw, "Folders shared outside Organization:", data.FolderCountSharedExternally.ToString("N0"));
                WriteClosingSummaryTable(sw);
            break;

            case MigrationPlatformExport.SharepointMetadata:
                // SharePoint tables are written even when the cast fails. In that case only the
                // administrators row appears, showing 0.
                var metadataData = analysisData as SharePointReportAnalysisDatabase;

                WriteOpeningSummaryTable(sw, description: "Sharepoint items breakdown");
                WriteSummaryRow(sw, "Total Site Collection Administrators:", (metadataData is not null) ? metadataData.TotalSiteCollectionAdministrators.ToString("N0") : "0");
                if (metadataData is not null)
                {
                    WriteSummaryRow(sw, "Total Libraries:", metadataData.TotalLibraryCount.ToString("N0"));
                    WriteSummaryRow(sw, "Total Empty Libraries:", metadataData.TotalLibraryCountEmpty.ToString("N0"));
                    WriteSummaryRow(sw, "Total libraries with last modified > 12 months:", metadataData.TotalLibraryCountLastModifiedOver12Months.ToString("N0"));
                    WriteSummaryRow(sw, "Total Libraries with versioning:", metadataData.TotalLibraryCountVersioningEnabled.ToString("N0"));
                }
                WriteClosingSummaryTable(sw);
            break;
            // The three site platforms write the same table as the metadata case.
            case MigrationPlatformExport.SharepointOnline:
            case MigrationPlatformExport.SharepointDocuments:
            case MigrationPlatformExport.SharepointOnlineRoleAssignments:
                var siteData = analysisData as SharePointReportAnalysisDatabase;

                WriteOpeningSummaryTable(sw, description: "Sharepoint items breakdown");
                WriteSummaryRow(sw, "Total Site Collection Administrators:", (siteData is not null) ? siteData.TotalSiteCollectionAdministrators.ToString("N0") : "0");
                if (siteData is not null)
                {
                    WriteSummaryRow(sw, "Total Libraries:", siteData.TotalLibraryCount.ToString("N0"));
                    WriteSummaryRow(sw, "Total Empty Libraries:", siteData.TotalLibraryCountEmpty.ToString("N0"));
                    WriteSummaryRow(sw, "Total libraries with last modified > 12 months:", siteData.TotalLibraryCountLastModifiedOver12Months.ToString("N0"));
                    WriteSummaryRow(sw, "Total Libraries with versioning:", siteData.TotalLibraryCountVersioningEnabled.ToString("N0"));
                }
                WriteClosingSummaryTable(sw);
            break;
        }
    }
    /// <summary>
    /// A null or empty description leaves out the caption element.
    /// </summary>
    private static void WriteOpeningSummaryTable(StreamWriter sw, string? description)
    {
        sw.WriteLine("                                        <table class='summary global'>");

        if (!string.IsNullOrEmpty(description))
        {
            sw.WriteLine("                                                <caption>{0}</caption>", System.Net.WebUtility.HtmlEncode(description));
        }

        sw.WriteLine("                                            <tbody>");
    }

    private static void WriteClosingSummaryTable(StreamWriter sw)
    {
        sw.WriteLine("</tbody></table>");
    }

    /// <summary>
    /// A null value drops the whole row. Key and value are both encoded.
    /// </summary>
    private static void WriteSummaryRow(StreamWriter sw, string key, string? value)
    {
        // Value is required
        if (value is null)
        {
            return;
        }

        sw.WriteLine(@$"
                                                <tr>
                                                    <th>
                                                        {System.Net.WebUtility.HtmlEncode(key)}
                                                    </th>
                                                    <td>
                                                        {System.Net.WebUtility.HtmlEncode(value)}
                                                    </td>
                                                </tr>");
    }

    /// <summary>
    /// Chooses the per-user table header and closing markup from the export platform. Each header's
    /// columns must match the cells the row builder writes for that platform. Unsupported platforms
    /// get an empty header and an error table as closing markup, and the summary then writes no
    /// placeholder row.
    /// </summary>
    private void InitContents()
    {
        _footerContent = string.Empty;
        // Closes the tbody and table opened by every header, and the panel-body div they open.
        _footerContentEnd = @"
                                </tbody>
                            </table>
                         </div>";

        switch (_sourceService)
        {
            case MigrationPlatformExport.GoogleDriveSharedDrives:
            case MigrationPlatformExport.Google:
            case MigrationPlatformExport.Dropbox:

                _headerContent = @"
        <div class='panel-body'>
            <table class='data display'>
                <thead>
                <tr>
                    <th>User</th>
                    <th>Folder Path</th>
                    <th>Files</th>
                    <th>Folders</th>
                    <th>Size</th>
                    <th>Skipped</th>
                    <th>Permissions</th>
                    <th>Status</th>
                </tr>
            </thead>
            <tbody>
";
                return;

            case MigrationPlatformExport.SharepointOnline:
            case MigrationPlatformExport.SharepointDocuments:
            case MigrationPlatformExport.SharepointOnlineRoleAssignments:
                _headerContent = @"
        <div class='panel-body'>
            <table class='data display'>
                <thead>
                <tr>
                    <th>Site title</th>
                    <th>Site URL</th>
                    <th>Files</th>
                    <th>Folders</th>
                    <th>Size</th>
                    <th>Skipped</th>
                    <th>Permissions</th>
                    <th>Libraries</th>
                    <th>Checked out files</th>
                    <th>SCAs</th>
                    <th>Status</th>
                </tr>
            </thead>
            <tbody>
";
                return;

            case MigrationPlatformExport.SharepointMetadata:
                _headerContent = @"
        <div class='panel-body'>
            <table class='data display'>
                <thead>
                <tr>
                    <th>Site title</th>
                    <th>Site URL</th>
                    <th>Files</th>
                    <th>Folders</th>
                    <th>Size</th>
                    <th>Skipped</th>
                    <th>Permissions</th>
                    <th>Libraries</th>
                    <th>Checked out files</th>
                    <th>External Permissions</th>
                    <th>SCAs</th>
                    <th>Status</th>
                </tr>
            </thead>
            <tbody>
";
                return;

            case MigrationPlatformExport.GoogleTeamDrives:
                _headerContent = @"
        <div class='panel-body'>
            <table class='data display'>
                <thead>
                <tr>
                    <th>Team Drives</th>
                    <th>Path</th>
                    <th>Files</th>
                    <th>Folders</th>
                    <th>Size</th>
                    <th>Skipped</th>
                    <th>Permissions</th>
                    <th>Shared Externally</th>
                    <th>Owned Externally</th>
                    <th>Status</th>
                </tr>
            </thead>
            <tbody>
";
                return;
            // With no header there is no open table, so the closing markup becomes a standalone
            // error table.
            default:
                _headerContent = string.Empty;
                _footerContentEnd = @"
        <div class='panel-body'>
            <table class='data display'>
                <thead>
                <tr>
                    <th>ERROR</th>
                    <th>Logical Error, No columns provided</th>
                </tr>
            </thead>
            </table>
        </div>";
                return;
        }
    }

    /// <summary>
    /// Counts the header cells in <paramref name="haystack"/>. Used for sizing the
    /// "no rows" placeholder row so it spans all table columns.
    /// </summary>
    private static int CountOccurrences(string haystack)
    {
        // Empty input returns 1, and so does finding no match, so the colspan is never zero.
        if (string.IsNullOrEmpty(haystack))
        {
            return 1;
        }
        var count = 0;
        var pos = 0;
        // Matching ignores case. Example: in '<thead><tr><th>User</th>', the '<th' of '<thead>' is
        // followed by 'e' and skipped, while '<th>' is counted.
        while ((pos = haystack.IndexOf("<th", pos, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            // Only count the literal open tag, not longer tags such as '<thead'.
            if (pos + 3 < haystack.Length && (haystack[pos + 3] == '>' || char.IsWhiteSpace(haystack[pos + 3])))
            {
                count++;
            }
            // Advancing by three moves past the match, so the search always makes progress.
            pos += 3;
        }
        return count > 0 ? count : 1;
    }

    /// <summary>
    /// Writes the access-scope block only when the import target is a Google import and the export
    /// platform is one of the seven listed. Otherwise it logs the reason and writes nothing.
    /// </summary>
    private void WriteReportPlatformInformation(StreamWriter sw)
    {
        _logger.Debug($"Writing report content for Source platform = {_sourceService}, Target platform = {_scanTargetService}");

        if (!PlatformHelper.IsGoogleImport(_scanTargetService))
        {
            _logger.Debug($"Access token Scope for report not added due to target service {_scanTargetService}");
            return;
        }

        // GoogleTeamDrives is not in this list, so that platform gets no block.
        if (_sourceService != MigrationPlatformExport.Google &&
            _sourceService != MigrationPlatformExport.Dropbox &&
            _sourceService != MigrationPlatformExport.SharepointOnline &&
            _sourceService != MigrationPlatformExport.SharepointDocuments &&
            _sourceService != MigrationPlatformExport.SharepointOnlineRoleAssignments &&
            _sourceService != MigrationPlatformExport.SharepointMetadata &&
            _sourceService != MigrationPlatformExport.GoogleDriveSharedDrives)
        {
            _logger.Debug($"Access token Scope for report not added due to source service {_sourceService}");
            return;
        }

        _logger.Debug($"About to add access tokens scopes");
        // The block holds a heading and one fixed sentence; no scope values are listed.
        sw.WriteLine(@"
                        <!-- Access token scopes -->");
        sw.WriteLine(@"                        <h2>App Friendly Names - Read Only Access Tokens Scopes</h2>");
        sw.WriteLine(@"                        <table class='information'><tbody>");
        sw.WriteLine(@"                            <tr><td><p><strong>Service has temporarily read-only access to:</strong></p>");
        sw.WriteLine(@"                            </td></tr>");
        sw.WriteLine("</tbody></table>");
    }

    private bool ShowMigrateObbeNo()
    {
        // The "obbeno" mark in the top bar is shown only for Migrate migrations.
        return _configuration.MigrationType == MigrationType.Migrate;
    }
}
