using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// Folds an in-memory <see cref="LinkUpdateResult"/> into the persistent
/// <see cref="IUserStatistics"/> aggregate. Centralised so the Slides / Sheets /
/// Drive processors stay simple and the rule for "one Google-equivalent mime
/// component per native type" lives in a single place.
/// </summary>
public static class LinkParserStatisticsRecorder
{
    /// <summary>
    /// Atomically merge counters from <paramref name="source"/> into the
    /// per-user <see cref="LinkParserUserStatistics"/> held by
    /// <paramref name="statistics"/>.
    /// </summary>
    public static void Record(IUserStatistics statistics, LinkUpdateResult source)
    {
        ThrowIf.Argument.IsNull(statistics);
        ThrowIf.Argument.IsNull(source);

        var stats = statistics.LinkParserStats;
        // Statistics without a LinkParserStats aggregate are rejected instead of having one
        // created on the fly.
        ThrowIf.Argument.IsNull(stats, nameof(statistics.LinkParserStats));

        // The aggregate object itself is locked, so concurrent records for the same user add up
        // without lost updates. This only holds if every writer locks on the same instance.
        lock (stats)
        {
            stats.Scanned += source.TotalLinksScanned;
            stats.Mapped += source.MappingsMatched;
            stats.Replaced += source.LinksReplaced;
            stats.AlreadyReplaced += source.AlreadyReplaced;
            stats.GoogleDriveLinksFound += source.GoogleDriveLinksFound;
            stats.LinkParserRan = true;

            foreach (var entry in source.ReplacedByMimeType)
            {
                // Native Office and other types are folded into their Google equivalents, so a
                // converted Word file is counted under ReplacedDocs. Anything with no document,
                // spreadsheet, slides or folder equivalent goes to ReplacedOther.
                string google = MimeTypes.ToGoogleEquivalentMimeType(entry.Key);
                if (google == "application/vnd.google-apps.document")
                {
                    stats.ReplacedDocs += entry.Value;
                }
                else if (google == "application/vnd.google-apps.spreadsheet")
                {
                    stats.ReplacedSheets += entry.Value;
                }
                else if (google == "application/vnd.google-apps.presentation")
                {
                    stats.ReplacedSlides += entry.Value;
                }
                else if (google == "application/vnd.google-apps.folder")
                {
                    stats.ReplacedFolders += entry.Value;
                }
                else
                {
                    stats.ReplacedOther += entry.Value;
                }
            }

            // Persist the mutated aggregate.
            statistics.UpdateItem("LinkParserStats", stats.Clone());
        }
    }
}
