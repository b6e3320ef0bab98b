using Google.Apis.Calendar.v3.Data;
using System;
using System.Globalization;

namespace MelveVia.Migrate.Migration.Google
{
    /// <summary>
    /// Static class that can parse Google Calendar event dates into DateTime values
    /// </summary>
    public static class GoogleAppointmentDateParser
    {
        public const string AllDayDateFormat = "yyyy-MM-dd";

        public static DateTime ParseStartDate(Event entry)
        {
            // Start and end are parsed the same way; only the flag picks which EventDateTime is
            // read.
            return ParseAppointmentDate(entry, true);
        }

        public static DateTime ParseEndDate(Event entry)
        {
            return ParseAppointmentDate(entry, false);
        }

        /// <summary>
        /// Gets the date and time value from the given EventDateTime. If the eventDateTime is a full-day event, <paramref name="isDateOnly"/> is set to true - otherwise to false.
        /// The <paramref name="value"/> is returned with UTC DateTimeKind: a full-day date is taken as is, a timed event is converted to its UTC time.
        /// </summary>
        /// 
        /// <param name="eventDateTime">The Google Calendar object, based on which to fetch the date</param>
        /// <param name="value">DateTime value with UTC DateTimeKind</param>
        /// <param name="isDateOnly">Flag indicating if the eventDateTime was full-day event</param>
        /// <returns>true if a value could be read</returns>
        public static bool TryGetUtcDateTime(EventDateTime eventDateTime, out DateTime value, out bool isDateOnly)
        {
            // The out values are reset first so that every false return leaves default and false
            // behind.
            value = default;
            isDateOnly = false;
            if (eventDateTime == null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(eventDateTime.Date))
            {
                isDateOnly = true;
                // Only the exact form yyyy-MM-dd is accepted, so "2024-03-05" parses, but a value
                // with a time part returns false.
                if (!DateTime.TryParseExact(eventDateTime.Date, AllDayDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
                {
                    return false;
                }
                // An all-day date carries no zone, so it is tagged as UTC without shifting it;
                // 2024-03-05 stays midnight of that day.
                value = DateTime.SpecifyKind(value, DateTimeKind.Utc);
                return true;
            }
            else if (eventDateTime.DateTimeDateTimeOffset.HasValue)
            {
                // A timed value is moved to UTC, so 10:00 at +02:00 becomes 08:00 UTC.
                value = eventDateTime.DateTimeDateTimeOffset.Value.UtcDateTime;
                return true;
            }
            return false;
        }

        private static DateTime ParseAppointmentDate(Event entry, bool isStartTime)
        {
            // Date and DateTimeDateTimeOffset are parallel: Google API sets only one of them.
            var dataTimeValue = isStartTime ? entry?.Start?.Date : entry?.End?.Date;
            DateTime? timeValue = null;
            if (isStartTime)
            {
                if(entry?.Start?.DateTimeDateTimeOffset != null)
                {
                    var offsetValue = entry.Start.DateTimeDateTimeOffset.Value;
                    timeValue = offsetValue.UtcDateTime;
                }
            }
            else
            {
                if(entry?.End?.DateTimeDateTimeOffset != null)
                {
                    var offsetValue = entry.End.DateTimeDateTimeOffset.Value;
                    timeValue = offsetValue.UtcDateTime;
                }
            }

            // An all-day date takes precedence over a timed value when both are present.
            if (!string.IsNullOrEmpty(dataTimeValue))
            {
                // Returns a date at 00:00:00 (midnight) at the beginning of the day
                DateTime startDate = DateTime.ParseExact(dataTimeValue, AllDayDateFormat, CultureInfo.InvariantCulture);
                // Unlike TryGetUtcDateTime, this date is returned with Unspecified kind and not
                // tagged as UTC.
                return startDate;
            }

            string exceptionMessage = $"Unable to parse appointment {(isStartTime ? "Start" : "End")} date.";
            if (timeValue.HasValue)
            {
                return timeValue.Value;
            }

            // DateTime is null
            exceptionMessage += $" DateTime object is null.";

            // This is reached only when neither an all-day date nor a timed value is set,
            // including a null entry or a null Start or End.
            throw new GoogleExporterException(exceptionMessage);
        }
    }
}
