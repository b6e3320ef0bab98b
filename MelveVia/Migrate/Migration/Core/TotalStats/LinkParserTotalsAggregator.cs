/*
 * Sums per-user link-parser figures into one LinkParserStatistics. The counters add up directly,
 * and each user flagged HadNoLinks adds one to NoLinksUsers. The per-type replacement counts go
 * under five fixed keys.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.TotalStats
{
    public static class LinkParserTotalsAggregator
    {
        public static LinkParserStatistics Aggregate(IEnumerable<LinkParserUserStatistics> perUser)
        {
            // The five keys are seeded with 0, so the += below never meets a missing key, and a
            // null or empty input still yields every key at zero.
            var totals = new LinkParserStatistics
            {
                ReplacedByMimeType = new Dictionary<string, int>
                {
                    ["document"] = 0,
                    ["spreadsheet"] = 0,
                    ["presentation"] = 0,
                    ["folder"] = 0,
                    ["other"] = 0
                }
            };

            if (perUser == null) return totals;

            foreach (var item in perUser)
            {
                // Null entries are skipped rather than counted.
                if (item == null) continue;

                totals.Scanned += item.Scanned;
                totals.Mapped += item.Mapped;
                totals.Replaced += item.Replaced;
                totals.AlreadyReplaced += item.AlreadyReplaced;
                // Counts users, not links: three users with HadNoLinks set give NoLinksUsers 3,
                // whatever their other figures.
                if (item.HadNoLinks) totals.NoLinksUsers += 1;

                totals.ReplacedByMimeType["document"] += item.ReplacedDocs;
                totals.ReplacedByMimeType["spreadsheet"] += item.ReplacedSheets;
                totals.ReplacedByMimeType["presentation"] += item.ReplacedSlides;
                totals.ReplacedByMimeType["folder"] += item.ReplacedFolders;
                totals.ReplacedByMimeType["other"] += item.ReplacedOther;
            }

            return totals;
        }
    }
}
