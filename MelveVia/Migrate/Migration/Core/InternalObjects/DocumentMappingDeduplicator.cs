/*
 * Reduces document mapping records to one per OriginalLocation and returns the survivors sorted
 * ordinally by that location. Picking a survivor does not depend on input order unless two records
 * match on every compared field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    public static class DocumentMappingDeduplicator
    {
        public static IEnumerable<InternalDocumentRecord> Deduplicate(IEnumerable<InternalDocumentRecord> records)
        {
            // A null sequence gives an empty result rather than an exception. Null entries inside
            // the sequence are skipped.
            if (records == null)
            {
                return Enumerable.Empty<InternalDocumentRecord>();
            }

            Dictionary<ValueTuple<string>, InternalDocumentRecord> selectedRecords =
                new Dictionary<ValueTuple<string>, InternalDocumentRecord>();

            foreach (InternalDocumentRecord record in records)
            {
                if (record == null)
                {
                    continue;
                }

                // The key compares OriginalLocation case-sensitively and ordinally. A null
                // location is a valid key, so all null-location records collapse into one.
                ValueTuple<string> recordKey = ValueTuple.Create(record.OriginalLocation);

                InternalDocumentRecord selectedRecord;
                // The first record for a key is stored. A later record replaces it only when
                // IsMoreRecent says it wins.
                if (!selectedRecords.TryGetValue(recordKey, out selectedRecord) || IsMoreRecent(record, selectedRecord))
                {
                    selectedRecords[recordKey] = record;
                }
            }

            // Sorting is deferred until the result is enumerated. Under ordinal comparison, null
            // sorts first, then "A" before "a".
            return selectedRecords.Values.OrderBy((InternalDocumentRecord c) => {
                return c.OriginalLocation;
            }, StringComparer.Ordinal);
        }

        private static bool IsMoreRecent(InternalDocumentRecord candidate, InternalDocumentRecord selected)
        {
            // A later Timestamp wins. On a tie, the larger SourceId wins, then the larger
            // DestinationId, then the larger DestinationLocation. For example, equal timestamps
            // with SourceIds "A" and "B" keep "B". If all four fields are equal, the comparison
            // returns false and the record seen first is kept.
            if (candidate.Timestamp != selected.Timestamp)
            {
                return candidate.Timestamp > selected.Timestamp;
            }

            int sourceComparison = string.CompareOrdinal(candidate.SourceId, selected.SourceId);
            if (sourceComparison != 0)
            {
                return sourceComparison > 0;
            }

            int destinationComparison = string.CompareOrdinal(candidate.DestinationId, selected.DestinationId);
            if (destinationComparison != 0)
            {
                return destinationComparison > 0;
            }

            return string.CompareOrdinal(candidate.DestinationLocation, selected.DestinationLocation) > 0;
        }
    }
}
