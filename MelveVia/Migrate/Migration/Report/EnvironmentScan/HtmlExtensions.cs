/*
 * Writes a report page as HTML straight to a TextWriter, piece by piece, with nothing buffered and
 * no check that tags match. Each opening call (AddHtmlHeader, OpenShell, OpenMain,
 * OpenCollapsibleContentBlock) writes only start tags, so the caller must make the matching
 * closing calls (CloseCollapsibleContentBlock, CloseShell, AddRedesignedFooter) in reverse order
 * for the markup to nest. The stylesheet is inlined into the head and the script is written
 * wherever the caller places it, so a page needs no other file. Report states and badge tones
 * become CSS classes by lower-casing their enum names, which ties those members to the selectors
 * in Style.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace MelveVia.Migrate.Migration.Report.EnvironmentScan
{
    /// <summary>
    /// The page frame shared by the migration and scan reports: the head with its stylesheet, the
    /// top bars, the shell with the sidebar table of contents and the main column, and the small
    /// building blocks (stat cards, badges, alert and card heads, ratio lines, collapsible blocks).
    /// Every text is HTML-encoded here; markup the callers pass (icons) is written as it is.
    /// </summary>
    public static class HtmlExtensions
    {
        /// <summary>
        /// The state of a whole run, shown as the colour of the page's state bar.
        /// </summary>
        public enum ReportState
        {
            /// <summary>
            /// Each member is lower-cased into a body class ("state-success", "state-warning",
            /// "state-error") that picks the state bar's colour in Style.
            /// </summary>
            Success,
            Warning,
            Error,
            /// <summary>
            /// Ok has the same value as Success, so the two cannot be told apart once set.
            /// </summary>
            Ok = Success
        }

        /// <summary>
        /// The colour of a badge, stat card or alert; ToneClass turns it into a "tone-*" class
        /// defined in Style.
        /// </summary>
        public enum BadgeTone
        {
            Neutral,
            Success,
            Warning,
            Danger,
            /// <summary>
            /// Error and Requires share Danger's value and are the same tone, not separate ones.
            /// </summary>
            Error = Danger,
            Requires = Danger
        }

        /// <summary>
        /// CardHeadIcon has a single member, and AddCardHead always draws the layers icon.
        /// </summary>
        public enum CardHeadIcon
        {
            Layers
        }

        /// <summary>
        /// One entry of the sidebar table of contents; it links to the element whose id is
        /// anchor, or to another file when anchor names one.
        /// </summary>
        public sealed class TocItem
        {
            /// <summary>
            /// By default an entry is expandable, has no badge and a neutral tone.
            /// </summary>
            public TocItem(string anchor, string label, bool expandable = true, string badge = null, BadgeTone tone = BadgeTone.Neutral)
            {
                Anchor = anchor;
                Label = label;
                Expandable = expandable;
                Badge = badge;
                Tone = tone;
            }

            public string Anchor { get; }
            public string Label { get; }
            public bool Expandable { get; }
            public string Badge { get; }
            public BadgeTone Tone { get; }
        }

        /// <summary>
        /// One tile of a stat grid: a label, a headline value, an optional detail line, an optional
        /// badge and optional breakdown chips (name, value).
        /// </summary>
        public sealed class StatCard
        {
            /// <summary>
            /// Value is text, so the caller formats any number before passing it; detail, badge and
            /// breakdown are left out of the markup when empty.
            /// </summary>
            public StatCard(string label, string value, string detail = null, BadgeTone tone = BadgeTone.Neutral, string badge = null, List<KeyValuePair<string, string>> breakdown = null)
            {
                Label = label;
                Value = value;
                Detail = detail;
                Tone = tone;
                Badge = badge;
                Breakdown = breakdown;
            }

            public string Label { get; }
            public string Value { get; }
            public string Detail { get; }
            public BadgeTone Tone { get; }
            public string Badge { get; }
            public List<KeyValuePair<string, string>> Breakdown { get; }
        }

        /// <summary>
        /// Inlined into the head by AddHtmlHeader; the class names here are the ones the writer
        /// methods emit, so renaming one side breaks the look without any error.
        /// </summary>
        const string Style = @"
body{margin:0;font-family:Segoe UI,Helvetica,Arial,sans-serif;font-size:14px;color:#1f2933;background:#f5f7fa}
.state-bar{height:4px}.state-success .state-bar{background:#2e7d32}.state-warning .state-bar{background:#ed8b00}.state-error .state-bar{background:#c62828}
.topbar{display:flex;align-items:center;gap:1rem;padding:.75rem 1.5rem;background:#fff;border-bottom:1px solid #dde3ea}
.topbar img{max-height:32px}.topbar__title{font-size:1.25rem;font-weight:600}.topbar__meta{margin-left:auto;color:#52606d}
.shell{display:flex;gap:1.5rem;padding:1.5rem}.sidebar{flex:0 0 220px;position:sticky;top:1rem;align-self:flex-start}
.sidebar a{display:block;padding:.3rem .5rem;color:#1f2933;text-decoration:none;border-radius:4px}.sidebar a.active{background:#e4e7eb}
.main{flex:1;min-width:0}.card,.panel,.section{background:#fff;border:1px solid #dde3ea;border-radius:6px;padding:1rem;margin-bottom:1rem}
.stat-grid{display:grid;grid-template-columns:repeat(auto-fill,minmax(170px,1fr));gap:.75rem}
.stat-card{border:1px solid #dde3ea;border-radius:6px;padding:.75rem}.stat-card__value{font-size:1.5rem;font-weight:600}
.stat-card__label,.stat-card__detail{color:#52606d}.chip{display:inline-block;margin:.1rem;padding:0 .4rem;border-radius:8px;background:#e4e7eb}
.badge{display:inline-block;padding:0 .5rem;border-radius:10px;font-size:.85em}.tone-neutral{background:#e4e7eb}
.tone-success{background:#e3f4e4;color:#1b5e20}.tone-warning{background:#fff3e0;color:#8a4b00}.tone-danger{background:#fdecea;color:#8e1b1b}
.alert{border-left:4px solid #ed8b00}.ratio{height:6px;background:#e4e7eb;border-radius:3px}.ratio>span{display:block;height:6px;background:#2e7d32;border-radius:3px}
table{border-collapse:collapse;width:100%}th,td{text-align:left;padding:.35rem .5rem;border-bottom:1px solid #eef1f4}
.report-footer{padding:1rem 1.5rem;color:#52606d;font-size:.85em}";

        /// <summary>
        /// Marks as active the last sidebar link whose target's top lies less than 120 pixels below
        /// the viewport top, rechecked on each scroll; only "#" links are watched, so file links
        /// are never marked. Each box with class "user-table-search" hides the body rows of its
        /// nearest panel (or of the whole document) whose text does not contain the typed text,
        /// ignoring case.
        /// </summary>
        const string TocScript = @"<script>
(function(){var links=[].slice.call(document.querySelectorAll('.sidebar a[href^=""#""]'));
function spy(){var current=null;links.forEach(function(a){var t=document.getElementById(a.getAttribute('href').substring(1));
if(t&&t.getBoundingClientRect().top<120){current=a;}});links.forEach(function(a){a.classList.toggle('active',a===current);});}
window.addEventListener('scroll',spy);spy();
[].slice.call(document.querySelectorAll('.user-table-search')).forEach(function(box){box.addEventListener('input',function(){
var q=box.value.toLowerCase();var panel=box.closest('.panel')||document;[].slice.call(panel.querySelectorAll('tbody tr')).forEach(function(r){
r.style.display=r.textContent.toLowerCase().indexOf(q)>=0?'':'none';});});});})();
</script>";

        /// <summary>
        /// Null becomes empty text, so optional values write nothing instead of failing; the
        /// encoding escapes angle brackets, ampersands and quotes, so the result can go into
        /// element text or a double-quoted attribute.
        /// </summary>
        static string Encode(string text) => WebUtility.HtmlEncode(text ?? string.Empty);

        /// <summary>
        /// For example BadgeTone.Warning gives "tone-warning", matching the selector in Style.
        /// </summary>
        static string ToneClass(BadgeTone tone) => "tone-" + tone.ToString().ToLowerInvariant();

        /// <summary>
        /// One stroked path in a 24-unit box scaled to size pixels; currentColor makes it take the
        /// surrounding text colour, and aria-hidden keeps screen readers from reading it. The path
        /// is inserted unencoded.
        /// </summary>
        static string Svg(int size, string path) =>
            $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{size}\" height=\"{size}\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\"><path d=\"{path}\"/></svg>";

        /// <summary>
        /// Returns the markup instead of writing it, so a caller can embed it inside its own
        /// element.
        /// </summary>
        public static string GearIcon(int size) =>
            Svg(size, "M12 15a3 3 0 1 0 0-6 3 3 0 0 0 0 6zM19.4 15a1.7 1.7 0 0 0 .3 1.8l.1.1a2 2 0 1 1-2.8 2.8l-.1-.1a1.7 1.7 0 0 0-1.8-.3 1.7 1.7 0 0 0-1 1.5V21a2 2 0 1 1-4 0v-.1a1.7 1.7 0 0 0-1.1-1.5 1.7 1.7 0 0 0-1.8.3l-.1.1a2 2 0 1 1-2.8-2.8l.1-.1a1.7 1.7 0 0 0 .3-1.8 1.7 1.7 0 0 0-1.5-1H3a2 2 0 1 1 0-4h.1a1.7 1.7 0 0 0 1.5-1.1 1.7 1.7 0 0 0-.3-1.8l-.1-.1a2 2 0 1 1 2.8-2.8l.1.1a1.7 1.7 0 0 0 1.8.3H9a1.7 1.7 0 0 0 1-1.5V3a2 2 0 1 1 4 0v.1a1.7 1.7 0 0 0 1 1.5 1.7 1.7 0 0 0 1.8-.3l.1-.1a2 2 0 1 1 2.8 2.8l-.1.1a1.7 1.7 0 0 0-.3 1.8V9a1.7 1.7 0 0 0 1.5 1H21a2 2 0 1 1 0 4h-.1a1.7 1.7 0 0 0-1.5 1z");

        public static string BarChartIcon(int size) => Svg(size, "M12 20V10M18 20V4M6 20v-4");

        /// <summary>
        /// Used by AddCardHead at 18 pixels.
        /// </summary>
        static string LayersIcon(int size) => Svg(size, "M12 2 2 7l10 5 10-5-10-5zM2 17l10 5 10-5M2 12l10 5 10-5");

        /// <summary>
        /// No failures is Success; failures with no success at all is Error; a mix is Warning.
        /// </summary>
        public static ReportState ComputeReportState(long successCount, long failureCount)
        {
            // Examples: 10 succeeded and 0 failed gives Success; 0 and 3 gives Error; 7 and 3
            // gives Warning. A failure count at or below zero counts as none.
            if (failureCount <= 0)
            {
                return ReportState.Success;
            }
            return successCount <= 0 ? ReportState.Error : ReportState.Warning;
        }

        /// <summary>
        /// A scan range is worth showing when either end was set to a real date.
        /// </summary>
        public static bool ShouldShowScanRange(DateTime? from, DateTime? to)
        {
            // Null, MinValue and MaxValue all count as unset, so (null, MaxValue) is false while
            // (null, any other date) is true.
            static bool IsSet(DateTime? date) => date.HasValue && date.Value != DateTime.MinValue && date.Value != DateTime.MaxValue;
            return IsSet(from) || IsSet(to);
        }

        /// <summary>
        /// A report file name must be a plain file name: not empty, with no folder part and no
        /// character that a file name cannot hold.
        /// </summary>
        public static void ValidateReportFileName(string fileName)
        {
            // Null, empty and whitespace-only names are all refused here, before the character
            // checks.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("The report file name is empty.", nameof(fileName));
            }
            // Slash and backslash are checked apart from the invalid-character set, because that
            // set depends on the operating system. Examples: "report.html" passes;
            // "out/report.html", "a\b" and ".." throw.
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || fileName.Contains('/') || fileName.Contains('\\') || fileName == "." || fileName == "..")
            {
                throw new ArgumentException($"The report file name '{fileName}' is not a plain file name.", nameof(fileName));
            }
        }

        /// <summary>
        /// Must be the first call; it leaves html, body and the page div open for
        /// AddRedesignedFooter to close.
        /// </summary>
        public static void AddHtmlHeader(TextWriter writer, ReportState state)
        {
            writer.WriteLine("<!DOCTYPE html>");
            writer.WriteLine("<html lang=\"en\">");
            writer.WriteLine("<head>");
            writer.WriteLine("  <meta charset=\"utf-8\" />");
            writer.WriteLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\" />");
            writer.WriteLine("  <title>Report</title>");
            writer.WriteLine("  <style>" + Style + "</style>");
            writer.WriteLine("</head>");
            // ReportState.Warning gives the class "state-warning", which colours the state bar.
            writer.WriteLine($"<body class=\"state-{state.ToString().ToLowerInvariant()}\">");
            writer.WriteLine("<div class=\"page\">");
            writer.WriteLine("  <div class=\"state-bar\"></div>");
        }

        /// <summary>
        /// The image path goes into src encoded but otherwise as given, so a relative path resolves
        /// against the page's own location.
        /// </summary>
        static void AddTopBar(TextWriter writer, string title, string imagePath, string meta, bool highlighted)
        {
            writer.WriteLine($"  <header class=\"topbar{(highlighted ? " topbar--highlighted" : string.Empty)}\">");
            if (!string.IsNullOrEmpty(imagePath))
            {
                writer.WriteLine($"    <img src=\"{Encode(imagePath)}\" alt=\"\" />");
            }
            writer.WriteLine($"    <div class=\"topbar__title\">{Encode(title)}</div>");
            writer.WriteLine($"    <div class=\"topbar__meta\">{Encode(meta)}</div>");
            writer.WriteLine("  </header>");
        }

        public static void AddFullReportTopBar(TextWriter writer, string title, string imagePath, string domain, string dateString, bool highlighted)
        {
            // Null or empty parts are dropped before joining, so there is no stray separator: only
            // a date gives just the date, both give "domain • date".
            AddTopBar(writer, title, imagePath, string.Join(" • ", new[] { domain, dateString }.Where(s => !string.IsNullOrEmpty(s))), highlighted);
        }

        public static void AddUserReportTopBar(TextWriter writer, string title, string imagePath, string domain, string userId, string dateString)
        {
            // Same joining as the full report, with the user id put first.
            AddTopBar(writer, title, imagePath, string.Join(" • ", new[] { userId, domain, dateString }.Where(s => !string.IsNullOrEmpty(s))), false);
        }

        /// <summary>
        /// Opens the flex row; write the sidebar between this and OpenMain so it sits left of the
        /// main column, and close both with CloseShell.
        /// </summary>
        public static void OpenShell(TextWriter writer) => writer.WriteLine("  <div class=\"shell\">");

        public static void OpenMain(TextWriter writer) => writer.WriteLine("    <main class=\"main\">");

        /// <summary>
        /// Closes the main column and the shell that OpenMain and OpenShell opened.
        /// </summary>
        public static void CloseShell(TextWriter writer)
        {
            // Closes main before the shell div, the reverse of the opening order.
            writer.WriteLine("    </main>");
            writer.WriteLine("  </div>");
        }

        /// <summary>
        /// A null item list writes an empty nav; a null anchor becomes the bare link "#".
        /// </summary>
        public static void AddSidebarToc(TextWriter writer, IEnumerable<TocItem> items, string ariaLabel)
        {
            writer.WriteLine($"    <nav class=\"sidebar\" aria-label=\"{Encode(ariaLabel)}\">");
            foreach (var item in items ?? Enumerable.Empty<TocItem>())
            {
                // An anchor that names a file (a per-user report) links to it; any other is a
                // section id on this page.
                string href = item.Anchor != null && item.Anchor.Contains('.') ? item.Anchor : "#" + item.Anchor;
                // The badge appears only when its text is non-empty, coloured by the entry's tone.
                string badge = string.IsNullOrEmpty(item.Badge) ? string.Empty : $" <span class=\"badge {ToneClass(item.Tone)}\">{Encode(item.Badge)}</span>";
                writer.WriteLine($"      <a href=\"{Encode(href)}\" data-expandable=\"{(item.Expandable ? "true" : "false")}\">{Encode(item.Label)}{badge}</a>");
            }
            writer.WriteLine("    </nav>");
        }

        /// <summary>
        /// The scroll spy of the sidebar and the filter of the per-user tables.
        /// </summary>
        public static void AddSidebarTocScript(TextWriter writer) => writer.WriteLine(TocScript);

        public static void AddReportFooter(TextWriter writer)
        {
            // The version string is encoded like any other text.
            writer.WriteLine($"  <div class=\"report-footer\">Application Version: {Encode(MelveVia.Migrate.Common.VersionHelper.GetAppVersionString())}</div>");
        }

        /// <summary>
        /// Closes the page that AddHtmlHeader opened.
        /// </summary>
        public static void AddRedesignedFooter(TextWriter writer)
        {
            // Must be the last call: it closes the page div, body and html opened by
            // AddHtmlHeader.
            writer.WriteLine("</div>");
            writer.WriteLine("</body>");
            writer.WriteLine("</html>");
        }

        /// <summary>
        /// Writes the cards in one grid and returns how many were written.
        /// </summary>
        public static int AddStatGrid(TextWriter writer, IEnumerable<StatCard> cards)
        {
            // The returned count lets a caller tell whether anything was shown; a null or empty
            // list still writes an empty grid element and returns 0.
            int count = 0;
            writer.WriteLine("      <div class=\"stat-grid\">");
            foreach (var card in cards ?? Enumerable.Empty<StatCard>())
            {
                // The tone class goes on both the card and its badge, so they share one colour.
                writer.WriteLine($"        <div class=\"stat-card {ToneClass(card.Tone)}\">");
                string badge = string.IsNullOrEmpty(card.Badge) ? string.Empty : $" <span class=\"badge {ToneClass(card.Tone)}\">{Encode(card.Badge)}</span>";
                writer.WriteLine($"          <div class=\"stat-card__label\">{Encode(card.Label)}{badge}</div>");
                writer.WriteLine($"          <div class=\"stat-card__value\">{Encode(card.Value)}</div>");
                if (!string.IsNullOrEmpty(card.Detail))
                {
                    writer.WriteLine($"          <div class=\"stat-card__detail\">{Encode(card.Detail)}</div>");
                }
                // The pattern is true only for a non-null list with at least one pair; each pair
                // becomes a chip reading "Key: Value".
                if (card.Breakdown is { Count: > 0 })
                {
                    writer.WriteLine("          <div class=\"stat-card__breakdown\">" +
                        string.Concat(card.Breakdown.Select(p => $"<span class=\"chip\">{Encode(p.Key)}: {Encode(p.Value)}</span>")) + "</div>");
                }
                writer.WriteLine("        </div>");
                count++;
            }
            writer.WriteLine("      </div>");
            return count;
        }

        public static void AddBadge(TextWriter writer, string text, BadgeTone tone, bool leadingIcon = false, bool trailingChevron = false)
        {
            // Uses Write, not WriteLine, so the badge can sit inline within a line of surrounding
            // markup; the dot and chevron are literal characters added around the encoded text.
            writer.Write($"<span class=\"badge {ToneClass(tone)}\">{(leadingIcon ? "● " : string.Empty)}{Encode(text)}{(trailingChevron ? " ›" : string.Empty)}</span>");
        }

        public static void AddAlertCard(TextWriter writer, string title, string description, BadgeTone tone)
        {
            // role="alert" makes screen readers announce the card; the border comes from the
            // "alert" class and the tone sets its background.
            writer.WriteLine($"      <div class=\"card alert {ToneClass(tone)}\" role=\"alert\"><strong>{Encode(title)}</strong><p>{Encode(description)}</p></div>");
        }

        public static void AddCardHead(TextWriter writer, string title, CardHeadIcon icon, string subtitle)
        {
            // Writes no wrapping element; the caller supplies the container for the icon, title
            // and subtitle.
            writer.WriteLine($"<div class=\"card-head__icon\">{LayersIcon(18)}</div>");
            writer.WriteLine($"<h2 class=\"card-head__title\">{Encode(title)}</h2>");
            if (!string.IsNullOrEmpty(subtitle))
            {
                writer.WriteLine($"<p class=\"card-head__subtitle\">{Encode(subtitle)}</p>");
            }
        }

        public static void AddText(TextWriter writer, string text) => writer.WriteLine($"<p class=\"card-text\">{Encode(text)}</p>");

        public static void AddBasicTitleRow(TextWriter writer, string title) => writer.WriteLine($"<h3 class=\"title-row\">{Encode(title)}</h3>");

        /// <summary>
        /// "part / whole label" with a bar; a zero whole shows an empty bar.
        /// </summary>
        public static void AddRatioLine(TextWriter writer, int part, int whole, string label)
        {
            // Examples: 3 of 4 gives 75; 5 of 4 is capped at 100; a whole of 0 gives 0 instead of
            // dividing by zero.
            double percent = whole > 0 ? Math.Min(100.0, part * 100.0 / whole) : 0;
            // Counts use the current culture's grouping, but the width uses the invariant culture
            // so CSS always gets a "." decimal point: 2 of 3 gives "66.7%".
            writer.WriteLine($"<div class=\"ratio-line\">{part:N0} / {whole:N0} {Encode(label)}" +
                $"<div class=\"ratio\"><span style=\"width:{percent.ToString("0.#", CultureInfo.InvariantCulture)}%\"></span></div></div>");
        }

        public static void OpenCollapsibleContentBlock(TextWriter writer, string title, string id, bool open)
        {
            // The id lets a sidebar entry link to the block and is left out when empty; open shows
            // the block expanded at first.
            string idAttribute = string.IsNullOrEmpty(id) ? string.Empty : $" id=\"{Encode(id)}\"";
            writer.WriteLine($"        <details class=\"card collapsible\"{idAttribute}{(open ? " open" : string.Empty)}>");
            writer.WriteLine($"          <summary>{Encode(title)}</summary>");
        }

        /// <summary>
        /// Closes one block opened by OpenCollapsibleContentBlock; each open needs one close.
        /// </summary>
        public static void CloseCollapsibleContentBlock(TextWriter writer) => writer.WriteLine("        </details>");
    }
}
