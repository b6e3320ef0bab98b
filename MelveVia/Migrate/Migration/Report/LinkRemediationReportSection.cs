/*
 * Renders the Link Remediation card of the HTML migration report, either for the whole job from
 * aggregate link-parser statistics or for one user from per-user statistics. ShouldShow and
 * ShouldShowForUser decide whether to emit the card: each requires a Google export or Google
 * Takeout source, a Google import destination and at least one non-zero counter. WriteOverall and
 * WriteForUser then follow the same sequence, writing straight to the caller's StreamWriter:
 * OpenCard, a stat grid, a replaced-of-mapped ratio line, a by-target-type bar and CloseCard. The
 * bar helpers turn five per-type counts into percentage segments of their sum.
 */
namespace MelveVia.Migrate.Migration.Report;

using System.Globalization;
using System.IO;
using System.Net;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;

/// <summary>
/// HTML rendering for the "Link Remediation" migration-report section.
/// </summary>
public static class LinkRemediationReportSection
{
    /// <summary>
    /// Anchor id of the section.
    /// </summary>
    public const string Anchor = "linkremediation";

    /// <summary>Card title shown in the report body and the left navigation.</summary>
    public const string Title = "Link Remediation";

    /// <summary>
    /// Label of the document category that belongs to this report section.
    /// </summary>
    public const string DocumentCategoryLinkParsingLabel = "Link parsing";

    /// <summary>
    /// Decides whether to emit the job-level Link Remediation section. Returns true only when
    /// the source is a Google export route, the destination is a Google import platform and the
    /// statistics show any link activity.
    /// </summary>
    public static bool ShouldShow(MigrationPlatformExport sourcePlatform, MigrationPlatformImport destinationPlatform, MelveVia.Migrate.Migration.Core.TotalStats.LinkParserStatistics overall)
    {
        // With no statistics object the card is suppressed outright, whereas the write methods
        // substitute empty statistics and still render.
        if (overall == null)
        {
            return false;
        }
        // Any single positive counter counts as activity; e.g. Scanned 0, Mapped 0 and
        // NoLinksUsers 3 still make hasActivity true, so the card shows on a Google route.
        bool hasActivity = overall.Scanned > 0 || overall.Mapped > 0 || overall.Replaced > 0
                                               || overall.AlreadyReplaced > 0 || overall.NoLinksUsers > 0;
        return IsGoogleRoute(sourcePlatform, destinationPlatform) && hasActivity;
    }

    /// <summary>
    /// Per-user variant — drops the NoLinksUsers gauge and checks activity via
    /// <see cref="LinkParserUserStatistics"/>.
    /// </summary>
    public static bool ShouldShowForUser(MigrationPlatformExport sourcePlatform, MigrationPlatformImport destinationPlatform, LinkParserUserStatistics perUser)
    {
        if (perUser == null)
        {
            return false;
        }
        // Same test as the job level, but GoogleDriveLinksFound takes the place of NoLinksUsers,
        // because per-user statistics carry a found-link count rather than a users-without-links
        // count.
        bool hasActivity = perUser.Scanned > 0 || perUser.Mapped > 0 || perUser.Replaced > 0
                                               || perUser.AlreadyReplaced > 0 || perUser.GoogleDriveLinksFound > 0;
        return IsGoogleRoute(sourcePlatform, destinationPlatform) && hasActivity;
    }

    /// <summary>
    /// GoogleTakeout is accepted by its own comparison on top of whatever IsGoogleExport accepts;
    /// the destination must pass IsGoogleImport in every case.
    /// </summary>
    private static bool IsGoogleRoute(MigrationPlatformExport sourcePlatform, MigrationPlatformImport destinationPlatform)
    {
        return (PlatformHelper.IsGoogleExport(sourcePlatform) || sourcePlatform == MigrationPlatformExport.GoogleTakeout)
               && PlatformHelper.IsGoogleImport(destinationPlatform);
    }

    /// <summary>
    /// Write the overall (job-level) Link Remediation card — KPI strip + per-MIME-type bar.
    /// </summary>
    public static void WriteOverall(StreamWriter writer, MelveVia.Migrate.Migration.Core.TotalStats.LinkParserStatistics overall)
    {
        // The writer is the only required argument, and a null writer fails before any HTML is
        // written, so the stream is not left with a half-open card.
        if (writer == null)
        {
            throw new ArgumentNullException(nameof(writer));
        }

        // A null overall renders an all-zero card instead of throwing. A null per-type map becomes
        // an empty dictionary, so the lookups below still succeed.
        MelveVia.Migrate.Migration.Core.TotalStats.LinkParserStatistics stats = overall ?? new();
        Dictionary<string, int> byType = stats.ReplacedByMimeType ?? [];

        // N0 uses the current culture's group separator, so 1234 scanned links show as "1,234"
        // under an English culture.
        OpenCard(writer, $"Across {stats.Scanned:N0} scanned Google Drive link(s).");

        _ = HtmlExtensions.AddStatGrid(writer,
        [
            new HtmlExtensions.StatCard("Scanned", stats.Scanned.ToString("N0"), "drive links walked"),
            new HtmlExtensions.StatCard("Mapped", stats.Mapped.ToString("N0"), "permalink map hit"),
            new HtmlExtensions.StatCard("Replaced", stats.Replaced.ToString("N0"), $"of {stats.Mapped:N0} mapped", stats.Replaced > 0 ? HtmlExtensions.BadgeTone.Success : HtmlExtensions.BadgeTone.Neutral),
            new HtmlExtensions.StatCard("Already replaced", stats.AlreadyReplaced.ToString("N0"), "destination link already"),
            new HtmlExtensions.StatCard("Users w/o links", stats.NoLinksUsers.ToString("N0"), "scanned, no drive links"),
        ]);

        // The ratio is Replaced over Mapped, the same base as the Replaced card's "of N mapped"
        // hint, not over Scanned.
        WriteRatioLine(writer, stats.Replaced, stats.Mapped);
        // A missing key leaves the out value at 0, so a type with no replacements still gets its
        // segment, shown with a dash.
        _ = byType.TryGetValue(StorageNames.StorageNameGoogleDocs, out int docs);
        _ = byType.TryGetValue(StorageNames.StorageNameGoogleSheets, out int sheets);
        _ = byType.TryGetValue(StorageNames.StorageNameGoogleSlides, out int slides);
        _ = byType.TryGetValue(StorageNames.StorageNameGoogleFolder, out int folders);
        _ = byType.TryGetValue(StorageNames.StorageNameGoogleUnknown, out int unknown);
        WriteByTypeBar(writer, docs, sheets, slides, folders, unknown);
        CloseCard(writer);
    }

    /// <summary>
    /// Write the per-user Link Remediation card.
    /// </summary>
    public static void WriteForUser(StreamWriter writer, MelveVia.Migrate.Migration.Core.LinkParserUserStatistics perUser)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(nameof(writer));
        }

        MelveVia.Migrate.Migration.Core.LinkParserUserStatistics stats = perUser ?? new();
        // The subtitle shows the user's found-link count; the job-level card shows the scanned
        // count instead.
        OpenCard(writer, $"For this migrated user ({stats.GoogleDriveLinksFound:N0} link(s) found).");
        _ = HtmlExtensions.AddStatGrid(writer,
        [
            new HtmlExtensions.StatCard("Scanned", stats.Scanned.ToString("N0"), "drive links walked"),
            new HtmlExtensions.StatCard("Found", stats.GoogleDriveLinksFound.ToString("N0"), "any Google Drive link"),
            new HtmlExtensions.StatCard("Mapped", stats.Mapped.ToString("N0"), "permalink map hit"),
            new HtmlExtensions.StatCard("Replaced", stats.Replaced.ToString("N0"), $"of {stats.Mapped:N0} mapped", stats.Replaced > 0 ? HtmlExtensions.BadgeTone.Success : HtmlExtensions.BadgeTone.Neutral),
            new HtmlExtensions.StatCard("Already replaced", stats.AlreadyReplaced.ToString("N0"), "destination link already"),
        ]);
        WriteRatioLine(writer, stats.Replaced, stats.Mapped);
        // Per-user counts come from dedicated fields rather than a MIME-type map, and
        // ReplacedOther fills the slot that the job level reads from the unknown-type key.
        WriteByTypeBar(writer, stats.ReplacedDocs, stats.ReplacedSheets, stats.ReplacedSlides, stats.ReplacedFolders, stats.ReplacedOther);
        CloseCard(writer);
    }

    #region html helpers

    /// <summary>
    /// OpenCard opens two divs and closes the card-head div itself; CloseCard closes the card div,
    /// so the nesting stays balanced.
    /// </summary>
    private static void OpenCard(StreamWriter writer, string subtitle)
    {
        writer.WriteLine("<div class=\"card\">");
        writer.WriteLine("<div class=\"card-head\">");
        HtmlExtensions.AddCardHead(writer, Title, HtmlExtensions.CardHeadIcon.Layers, subtitle);
        // Only card-head is closed here. The outer card div stays open for the stat grid, ratio
        // line and bar that the caller writes before CloseCard.
        writer.WriteLine("</div>");
        // Both the job-level card and the per-user card get this same explanatory paragraph under
        // the head.
        HtmlExtensions.AddText(writer, "Per-user outcomes of the bonus Google Drive link-remediation pass — links the migration could not pre-translate that map to a recently migrated item, replaced in place in the destination tenant. Counts are per drive link walked, not per file.");
    }

    /// <summary>
    /// Must be called exactly once after each OpenCard. It writes a single closing tag and does not
    /// check whether a card is open.
    /// </summary>
    private static void CloseCard(StreamWriter writer) => writer.WriteLine("</div>");

    /// <summary>
    /// All ratio formatting is left to the shared helper; e.g. 8 replaced of 10 mapped are passed
    /// as 8 and 10 under the label "links replaced".
    /// </summary>
    private static void WriteRatioLine(StreamWriter writer, int replaced, int mapped) =>
        HtmlExtensions.AddRatioLine(writer, replaced, mapped, "links replaced");

    private static void WriteByTypeBar(StreamWriter writer, int docs, int sheets, int slides, int folders, int unknown)
    {
        // Percentages are shares of the replaced links across the five types; e.g. docs 3 and
        // sheets 1 with the rest 0 give a total of 4, so docs show 75% and sheets 25%.
        int total = docs + sheets + slides + folders + unknown;
        HtmlExtensions.AddBasicTitleRow(writer, "Replaced — by target type");
        writer.WriteLine("<div class=\"bar breakdown\" style=\"height:14px\">");
        WriteBarSegment(writer, StorageNames.StorageNameGoogleDocs, docs, total);
        WriteBarSegment(writer, StorageNames.StorageNameGoogleSheets, sheets, total);
        WriteBarSegment(writer, StorageNames.StorageNameGoogleSlides, slides, total);
        WriteBarSegment(writer, StorageNames.StorageNameGoogleFolder, folders, total);
        // The four named types always get a segment, even at zero. The unknown segment appears
        // only when it has a count.
        if (unknown > 0)
        {
            WriteBarSegment(writer, StorageNames.StorageNameGoogleUnknown, unknown, total);
        }

        writer.WriteLine("</div>");
    }

    private static void WriteBarSegment(StreamWriter writer, string label, int count, int total)
    {
        // The zero guard avoids dividing by zero when no link was replaced of any type; each
        // segment then shows a dash and no percentage.
        double pct = total > 0 ? count * 100.0 / total : 0;
        CultureInfo culture = CultureInfo.InvariantCulture;
        writer.WriteLine("<div class=\"bar-segment\">");
        // The label is HTML-encoded for the visible text. The CSS variable name comes from the
        // fixed mapping below, so the raw label never reaches the style attribute.
        writer.WriteLine($"<span class=\"bar-label\"><span class=\"cat-dot\" style=\"background:var(--cat-{SanitiseAttributeForBadgeName(label)})\"></span> <strong>{WebUtility.HtmlEncode(label)}</strong></span>");
        writer.WriteLine("<span class=\"bar-numbers\">");
        if (count > 0)
        {
            // "0.#" with the invariant culture keeps at most one decimal and always uses a dot: 1
            // of 3 gives "33.3", and 1 of 4 gives "25".
            writer.WriteLine($"<strong style=\"font-weight:500\">{pct.ToString("0.#", culture)}%</strong> of links replaced.");
        }

        writer.WriteLine("</span>");
        // A zero count shows an em dash instead of "0", matching the empty percentage span above.
        writer.WriteLine(count > 0 ? string.Format(culture, "<span class=\"value-muted\">{0:N0}</span>", count) : "<span class=\"value-muted\">—</span>");
        writer.WriteLine("</div>");
    }

    /// <summary>
    /// Maps a storage type label to the CSS category token used for its colour dot.
    /// </summary>
    private static string SanitiseAttributeForBadgeName(string value) =>
        value switch
        {
            StorageNames.StorageNameGoogleDocs => "google-docs",
            StorageNames.StorageNameGoogleSheets => "google-sheets",
            StorageNames.StorageNameGoogleSlides => "google-slides",
            StorageNames.StorageNameGoogleFolder => "google-folder",
            _ => "google-unknown",
        };
    #endregion
}
