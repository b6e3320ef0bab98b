using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using TimeZoneConverter;

namespace MelveVia.Migrate.Common
{
    public static class DateTimeUtility
    {
        private static NLog.Logger logger = NLog.LogManager.GetLogger("DateTimeUtility");

        public static string ToStringWithoutFractionalDigits(this TimeSpan timeSpan)
        {
            // Days are shown only when at least one, e.g. 1.02:03:04 versus 02:03:04; fractions
            // are always dropped.
            return timeSpan.ToString(timeSpan.Days >= 1 ? "d\\.hh\\:mm\\:ss" : "hh\\:mm\\:ss");
        }

        public static string ParseUtcDateToLocal(string dateString)
        {
            if (String.IsNullOrWhiteSpace(dateString))
            {
                return string.Empty;
            }

            if (DateTime.TryParse(dateString, out DateTime dateTime))
            {
                return ParseUtcDateToLocalUsingCulture(dateTime);
            }

            // Unparseable input is returned unchanged, not treated as an error.
            return dateString;
        }

        public static string ParseUtcDateToLocal(DateTime dateTime)
        {
            DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return dateTime.ToLocalTime().ToString();
        }

        public static string ParseUtcDateToLocalUsingCulture(DateTime dateTime)
        {
            DateTimeFormatInfo dfi = CultureInfo.CurrentCulture.DateTimeFormat;
            return dateTime.ToLocalTime().ToString(dfi.ShortDatePattern);
        }

        /// <summary>
        /// The date as a folder or file name part, "yyyy-MM-dd HH-mm-ss" (e.g. "2020-01-31
        /// 13-05-00"), which ConvertFolderStringToDate reads back.
        /// </summary>
        public static string FormatAsFolderString(this DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Converts a string returned from <see cref="FormatDateFolder"/> back into a <see cref="DateTime"/>
        /// </summary>
        /// <param name="dateString"></param>
        /// <returns></returns>
        public static DateTime ConvertFolderStringToDate(string dateString)
        {
            ThrowIf.Argument.IsEmpty(dateString, nameof(dateString));
            // Parses the "yyyy-MM-dd HH-mm-ss" folder format, e.g. "2020-01-31 13-05-00"; other
            // shapes throw FormatException.
            return DateTime.ParseExact(dateString, "yyyy-MM-dd HH-mm-ss", CultureInfo.CurrentCulture);
        }

        public static string GetRFC3339String(DateTime dateTime)
        {
            // Unspecified times are taken as local and converted to UTC so the K specifier writes
            // "Z".
            if (dateTime.Kind == DateTimeKind.Unspecified)
            {
                dateTime = dateTime.ToUniversalTime();
            }

            return dateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// A time as a Google API timestamp: RFC 3339 in UTC with microseconds, for example
        /// 2024-01-31T07:59:59.000000Z for 08:59:59 at +01:00.
        /// </summary>
        public static string ConvertDateTimeOffsetToTimestamp(DateTimeOffset time)
        {
            return time.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.ffffff'Z'", DateTimeFormatInfo.InvariantInfo);
        }

        public static string GetRFC3339StringForGoogleTasks(DateTime dateTime)
        {
            // UTC or local times are converted to UTC; Unspecified times are taken as already UTC
            // before the "Z" is appended.
            return (dateTime.Kind == DateTimeKind.Unspecified ? dateTime : dateTime.ToUniversalTime()).ToString("yyyy-MM-dd'T'HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo) + "Z";
        }

        public static DateTime GetDateTimeFromRFC3339String(string rfc3339Date)
        {
            return DateTime.Parse(rfc3339Date);
        }

        public static DateTime EpochTime
        {
            get
            {
                // Kind is Unspecified, so epoch arithmetic ignores time zones.
                return new DateTime(1970, 1, 1);
            }
        }

        public static DateTime GroupWiseNoDueDateTime
        {
            get
            {
                return new DateTime(1899, 12, 30);
            }
        }

        public static long MillisecondsSinceEpoch(this DateTime time)
        {
            // Example: one second after the epoch gives 10,000,000 ticks / 10,000 = 1000 ms;
            // earlier times give negative values.
            return ((time.Ticks - EpochTime.Ticks) / TimeSpan.TicksPerMillisecond);
        }

        public static DateTime FromEpochMilliseconds(long epochMs)
        {

            return EpochTime.Add(new TimeSpan(epochMs * TimeSpan.TicksPerMillisecond));


        }

        /// <summary>
        /// Converts a DateTime to a target time zone identifier.
        /// </summary>
        /// <param name="time">The date time to convert from local time zone to UTC.</param>
        /// <param name="destinationTimeZoneId">Destination Timezone identifier can be IANA format or Windows format.</param>
        /// <returns>Converted DateTime in UTC.</returns>
        /// <exception cref="ArgumentException">dateTimeKind is invalid</exception>
        public static DateTime ConvertTime(DateTime time, string destinationTimeZoneId)
        {
            try
            {
                logger.Trace("Attempting timezone lookup ({DestinationTimeZoneId})", destinationTimeZoneId);
                TimeZoneInfo destinationTimeZone = TZConvert.GetTimeZoneInfo(destinationTimeZoneId);
                logger.Trace("Attempting to convert date time ({Time}) to timezone ({TimeZoneDisplayName})", time, destinationTimeZone?.DisplayName);
                DateTime result = TimeZoneInfo.ConvertTime(time, destinationTimeZone);
                logger.Trace("Date time convert success ({Result})", result);

                return result;
            }
            catch (TimeZoneNotFoundException ex)
            {
                logger.Trace(ex, "Could not parse timezone Destination:{DestinationTimeZoneId}, using universal time instead.", destinationTimeZoneId);
                return time.ToUniversalTime();
            }
            catch (InvalidTimeZoneException ex)
            {
                logger.Trace(ex, "Could not parse timezone Destination:{DestinationTimeZoneId}, using universal time instead.", destinationTimeZoneId);
                return time.ToUniversalTime();
            }
            catch (Exception ex)
            {
                logger.Trace(ex, "Could not parse timezones Destination:" + destinationTimeZoneId + ", using universal time instead.");
                return time.ToUniversalTime();
            }
        }

        /// <summary>
        /// Converts a wall-clock time of the source time zone to the destination time zone; both
        /// identifiers can be IANA or Windows ids. If either zone is unknown, the time is returned
        /// unchanged.
        /// </summary>
        public static DateTime ConvertTime(DateTime time, string sourceTimeZoneId, string destinationTimeZoneId)
        {
            try
            {
                TimeZoneInfo sourceTimeZone = TZConvert.GetTimeZoneInfo(sourceTimeZoneId);
                TimeZoneInfo destinationTimeZone = TZConvert.GetTimeZoneInfo(destinationTimeZoneId);
                return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), sourceTimeZone, destinationTimeZone);
            }
            catch (Exception ex)
            {
                logger.Trace(ex, "Could not convert time from {SourceTimeZoneId} to {DestinationTimeZoneId}", sourceTimeZoneId, destinationTimeZoneId);
                return time;
            }
        }

        /// <summary>
        /// Converts a DateTime from UTC to a target time zone identifier.
        /// Unlike ConvertTime, this method assumes the input time is already in UTC.
        /// </summary>
        /// <param name="time">The UTC date time to convert.</param>
        /// <param name="destinationTimeZoneId">Destination Timezone identifier can be IANA format or Windows format.</param>
        /// <returns>Converted DateTime in the target timezone.</returns>
        public static DateTime ConvertTimeFromUtc(DateTime time, string destinationTimeZoneId)
        {
            try
            {
                logger.Trace("Attempting timezone lookup ({DestinationTimeZoneId})", destinationTimeZoneId);
                TimeZoneInfo destinationTimeZone = TZConvert.GetTimeZoneInfo(destinationTimeZoneId);
                logger.Trace("Attempting to convert date time from utc ({Time}) to timezone ({TimeZoneDisplayName})", time, destinationTimeZone?.DisplayName);
                DateTime result = TimeZoneInfo.ConvertTimeFromUtc(time, destinationTimeZone);
                logger.Trace("Date time convert success ({Result})", result);

                return result;
            }
            catch (TimeZoneNotFoundException ex)
            {
                logger.Trace(ex, "Could not parse timezone Destination:{DestinationTimeZoneId}, using universal time instead.", destinationTimeZoneId);
                return time.ToUniversalTime();
            }
            catch (InvalidTimeZoneException ex)
            {
                logger.Trace(ex, "Could not parse timezone Destination:{DestinationTimeZoneId}, using universal time instead.", destinationTimeZoneId);
                return time.ToUniversalTime();
            }
            catch (Exception ex)
            {
                logger.Trace(ex, "Could not parse timezones Destination:" + destinationTimeZoneId + ", using universal time instead.");
                return time.ToUniversalTime();
            }
        }
    }
}
