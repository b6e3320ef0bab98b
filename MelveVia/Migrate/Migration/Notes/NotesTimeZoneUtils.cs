using MelveVia.Migrate.Common;
using NLog;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Notes
{
    public static class NotesTimeZoneUtils
    {
        private static Logger logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Lotus.Notes.NotesTimeZoneUtils");

        /// <summary>
        /// Maps Notes zone names to Olson ids. A name missing from this map gives no time zone for
        /// recurring items.
        /// </summary>
        private static Dictionary<string, string> _notesOlsonMap = new Dictionary<string, string> 
        { 
            { "US-Eastern",  "America/New_York" }
        };

        /// <summary>
        /// Parses the notes time zone information from the item (which may be an NSF or Notes item.
        /// Returns a time zone detail object specifying Olson and Windows identifiers or null if no
        /// contents could be derived from the item.<br/>
        /// Notes item that may be speicifed: "TZ", StartDateTime etc.
        /// </summary>
        /// <param name="startTimeZone">Notes item specifying timezone information</param>
        /// <returns>TimezoneDetail object</returns>
        public static TimeZoneDetail GetTimeZone(string startTimeZone)
        {
            // The return value
            TimeZoneDetail timeZone = null;

            // 1. Parse recurring/ordinary seperattly
            var tokenStore = ICalHelper.GetRecurrenceParts(startTimeZone, '$');

            // Recurring item
            if ((timeZone == null) && tokenStore.ContainsKey("TIME_ZONE_MAP"))
            {
                // The recurring field is tried first, and the simple offset is used only when that
                // yields nothing.
                timeZone = ParseRecurringTimeZoneField(tokenStore["TIME_ZONE_MAP"]);
            }
            // Ordinary or simple item
            double iGMTOffset;

            if ((timeZone == null) && tokenStore.ContainsKey("TIME_ZONE_PLUS_FLAG") && double.TryParse(tokenStore["TIME_ZONE_PLUS_FLAG"], out iGMTOffset))
            {
                timeZone = ParseSimpleTimeZoneField(iGMTOffset);
            }

            return timeZone;
        }

        /// <summary>
        /// The offset sign is flipped before lookup, so the Notes value is treated as the reverse
        /// of the map's key. Unknown offsets give null.
        /// </summary>
        private static TimeZoneDetail ParseSimpleTimeZoneField(double iGMTOffset)
        {
            // Check if we have the offset in our map
            if (TimeZoneUtil.OffsetMap.ContainsKey(-iGMTOffset))
            {
                // Get the appropriate id
                string timeZoneId = TimeZoneUtil.OffsetMap[-iGMTOffset];

                // Return the time zone detail that relates to this offset
                TimeZoneDetail timeZone = TimeZoneUtil.OlsonMap[timeZoneId];
                logger.Debug("Time zone ordinary item parsed to Olson id \"{olsonId}\" and Windows id \"{windowsId}\"", timeZone.OlsonId, timeZone.WindowsName);
                return timeZone;
            }
            else
            {
                logger.Debug("Could not parse offset {gmtOffset}; no known Olson equivalent", -iGMTOffset);
                return null;
            }
        }

        private static TimeZoneDetail ParseRecurringTimeZoneField(string localisedTimeZoneName)
        {
            // Check if we have a windows name in our simple (non recurring) table
            string olsonId;
            if (_notesOlsonMap.ContainsKey(localisedTimeZoneName))
            {
                // Get the appropriate id
                olsonId = _notesOlsonMap[localisedTimeZoneName];

                // Return the time zone detail that relates to this offset
                TimeZoneDetail timeZone = TimeZoneUtil.OlsonMap[olsonId];
                logger.Debug("Time zone field parsed to Olson id \"{olsonId}\" and Windows id \"{windowsId}\"", timeZone.OlsonId, timeZone.WindowsName);
                return timeZone;
            }
            else
            {
                return null;
            }
        }
    }
}
