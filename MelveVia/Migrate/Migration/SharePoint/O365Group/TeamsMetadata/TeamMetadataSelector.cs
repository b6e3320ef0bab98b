using MelveVia.Migrate.Migration.Microsoft;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata
{
    /// <summary>
    /// Picks one Team row when duplicates exist for the same source id.
    /// </summary>
    public static class TeamMetadataSelector
    {
        public static TeamMetadataEntry SelectCanonicalTeamRow(IEnumerable<TeamMetadataEntry> entries, string sourceId)
        {
            return SelectCanonicalTeamRow(entries, sourceId, out _);
        }

        /// <summary>
        /// Selects the canonical metadata row for a given team source ID.
        /// Rule: if two item rows share the same SourceId, prefer the one with
        ///       a non-null DestinationId (the team.created row). If both have
        ///       or both lack DestinationId, fall back to the highest ListItemId
        ///       because item IDs are monotonically increasing.
        /// Returns null if no matching row is found.
        /// </summary>
        public static TeamMetadataEntry SelectCanonicalTeamRow(
            IEnumerable<TeamMetadataEntry> entries,
            string sourceId,
            out int matchCount)
        {
            // matchCount counts every matching row, so a value above one shows duplicates.
            if (entries == null) { matchCount = 0; return null; }

            matchCount = 0;
            TeamMetadataEntry best = null;
            bool bestHasDestination = false;

            foreach (var entry in entries)
            {
                if (entry.TeamMetadataItemType != TeamMetadataItemType.Team) { continue; }
                // Source ids are compared ordinally, ignoring case. Channel and private channel
                // rows are never considered.
                if (!string.Equals(entry.TeamMetadataSourceId, sourceId, StringComparison.OrdinalIgnoreCase)) { continue; }

                matchCount++;
                bool hasDestination = !string.IsNullOrEmpty(entry.TeamMetadataDestinationId);

                // A row with a destination id beats one without, and a tie goes to the higher
                // ListItemId. Example: rows 5 (with destination) and 9 (without) give 5, while
                // rows 5 and 9 both with destination give 9.
                if (best == null
                    || (hasDestination && !bestHasDestination)
                    || (hasDestination == bestHasDestination && entry.ListItemId > best.ListItemId))
                {
                    best = entry;
                    bestHasDestination = hasDestination;
                }
            }
            return best;
        }
    }
}
