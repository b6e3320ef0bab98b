using MelveVia.Migrate.Common;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Helpers
{
    /// <summary>
    ///     Resolves the IANA timezone to write on a recurring calendar series.
    ///     
    ///     Two Graph properties on a recurring event can carry the timezone:
    ///       - <c>event.originalStartTimeZone</c>
    ///       - <c>recurrence.range.recurrenceTimeZone</c>
    ///     
    ///     OriginalStartTimeZone is preferred; the recurrence-range value is only used
    ///     when the OST is missing or unmappable.
    /// </summary>
    public static class CalendarSeriesTimeZoneResolver
    {
        /// <summary>
        /// Returns null for a null event or for an event without a recurrence pattern, so single
        /// occurrences never get a series timezone.
        /// </summary>
        public static string Resolve(Event evt)
        {
            if (evt?.Recurrence?.Pattern == null)
            {
                return null;
            }

            // OriginalStartTimeZone wins; the range's RecurrenceTimeZone is tried only when the
            // first value maps to null.
            return ToOlson(evt.OriginalStartTimeZone)
                   ?? ToOlson(evt.Recurrence?.Range?.RecurrenceTimeZone);
        }

        /// <summary>
        /// Maps a timezone string returned by Graph to an IANA-shaped string.
        /// "UTC" is kept verbatim; strings in the structured form are accepted only
        /// when OlsonMap knows them; all other values are looked up in TimeZoneUtil.WindowsMap.
        /// </summary>
        private static string ToOlson(string x)
        {
            // Null, empty or blank input yields null, which lets the caller's ?? fall through to
            // the next candidate.
            if (string.IsNullOrWhiteSpace(x))
            {
                return null;
            }

            // Explicit UTC sentinel — preserve verbatim.
            if (x.Equals("UTC", System.StringComparison.OrdinalIgnoreCase))
            {
                return "UTC";
            }

            // Structured strings are never run through WindowsMap; an unknown one returns null,
            // not the raw string.
            if (x.Contains(";Id=\""))
            {
                // Structured form: accepted as is when OlsonMap knows it.
                return !TimeZoneUtil.OlsonMap.ContainsKey(x) ? null : x;
            }

            // Any other string counts as a Windows zone name; if it is missing from WindowsMap,
            // the result is null.
            return TimeZoneUtil.WindowsMap.TryGetValue(x, out var wx) ? wx : null;
        }
    }
}
